/*
 * Describes one computer bound to a product number and decides whether it matches the current
 * machine or another record. A match on the checksum or on either host name is enough.
 */
using System;

namespace TormeNia.Main {
	public class MyRegWebProductNumberComputer {
		public string computer;
		public string computerchecksum;
		public string host1;
		public string host2;
		public string platform;
		public string ossystem;
		public DateTime createdate;

		public bool isThisCoumputer() {
			// The current machine's checksum and host names are read again on every call.
			string chechksumStr = MyRegUtil.getComputerCheckSumStr();
			string hostStr1 = MyUtil.getHostName();
			string hostStr2 = MyUtil.getHostName2();

			bool retB = false;
			if (MyExtensions.equalsIgnoreCase(this.computerchecksum, chechksumStr)) {
				retB = true;
			}

			// An empty local host name never counts as a match, even when the stored host is empty
			// too.
			if (!MyUtilBase.isEmpty(hostStr1) && MyExtensions.equalsIgnoreCase(hostStr1, this.host1)) {
				retB = true;
			}
			if (!MyUtilBase.isEmpty(hostStr2) && MyExtensions.equalsIgnoreCase(hostStr2, this.host2)) {
				retB = true;
			}

			return retB;
		}

		/// <summary>
		/// Uses the same any-one-field rule, but a host field counts only when it is nonempty on
		/// both records; the checksums are compared with no emptiness check.
		/// </summary>
		public bool isSameAs(MyRegWebProductNumberComputer computer2) {
			bool retB = false;
			if (MyExtensions.equalsIgnoreCase(this.computerchecksum, computer2.computerchecksum)) {
				retB = true;
			}
			if (!MyUtilBase.isEmpty(this.host1) && !MyUtilBase.isEmpty(computer2.host1) && MyExtensions.equalsIgnoreCase(computer2.host1, this.host1)) {
				retB = true;
			}
			if (!MyUtilBase.isEmpty(this.host2) && !MyUtilBase.isEmpty(computer2.host2) && MyExtensions.equalsIgnoreCase(computer2.host2, this.host2)) {
				retB = true;
			}

			return retB;
		}
		public override string ToString() {
			return this.computer;
		}
	}
}

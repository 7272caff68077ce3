/*
 * Describes a registered product number: its license count, the computers it is registered on, and
 * the shareware type taken from the number's text. A license allows a number of computers, and the
 * free count is that limit minus the stored computers. getSharewareTypes parses the type from the
 * number once and caches it.
 */
using System;

namespace TormeNia.Main {
	public class MyRegWebProductNumber {
		public string productnumber;
		/// <summary>
		/// Holds MyRegWebProductNumberComputer entries, one per registered computer; the count of
		/// entries is the used license count.
		/// </summary>
		public MyVector computerV = new MyVector(2);
		public int reglevel;
		public int licensenumber;
		public string salesperson;
		public string string1Str;
		public DateTime? expirationDate;
		public DateTime? createdate;
		public DateTime? requestDate;

		/// <summary>
		/// True as soon as any stored computer reports a match with the machine this code runs on.
		/// </summary>
		public bool isThisCoumputer() {
			for (int i = 0; i < this.computerV.size(); i++) {
				if (((MyRegWebProductNumberComputer)(this.computerV.get(i))).isThisCoumputer()) {
					return true;
				}
			}

			return false;
		}

		public int getMaxLicenseNumber() {
			// A zero or negative limit is replaced by 2 and written back to the field, so calling
			// this getter can change state.
			if (this.licensenumber <= 0) {
				this.licensenumber = 2;
			}

			return this.licensenumber;
		}

		public int getUsedLicenseNumber() {
			return this.computerV.size();
		}

		public int getAvailableLicenseNumber() {
			// For example, limit 0 and one stored computer gives 2 - 1 = 1 free license.
			return this.getMaxLicenseNumber() - this.getUsedLicenseNumber();
		}

		private SharewareTypes sharewareTypes;

		public SharewareTypes getSharewareTypes() {
			// Parsed on first call only, so later edits to productnumber are not reflected.
			if (this.sharewareTypes == null) {
				this.sharewareTypes = getSharewareTypes(this.productnumber);
			}

			return this.sharewareTypes;
		}

		/// <summary>
		/// Example: "xpcabc-123" becomes "XPCABC-123", the prefix before the dash is "XPCABC", then
		/// X is dropped to give "PCABC" and PC is dropped to give "ABC".
		/// </summary>
		public static SharewareTypes getSharewareTypes(string cdNumberStr) {
			SharewareTypes retV = new SharewareTypes();

			if (cdNumberStr == null) {
				cdNumberStr = "";
			}
			cdNumberStr = MyExtensions.toUpperCase(cdNumberStr);

			string productTypeStr = "";
			int pos = MyExtensions.indexOf(cdNumberStr, "-");
			if (pos != -1) {
				productTypeStr = MyExtensions.substring(cdNumberStr, 0, pos);
			} else if (MyExtensions.startsWith(cdNumberStr, "CD") && MyExtensions.length(cdNumberStr) == 8) {
				productTypeStr = "CD";
			}
			retV.sharewareTypeV = new MyVector(1);

			if (MyExtensions.startsWith(productTypeStr, "X") && MyExtensions.length(productTypeStr) > 2) {
				productTypeStr = MyExtensions.substring(productTypeStr, 1);
			}

			if (MyExtensions.startsWith(productTypeStr, "PC") && MyExtensions.length(productTypeStr) > 2) {
				productTypeStr = MyExtensions.substring(productTypeStr, 2);
			} else if (MyExtensions.startsWith(productTypeStr, "AND")) {
				productTypeStr = MyExtensions.substring(productTypeStr, 3);
			} else if (MyExtensions.startsWith(productTypeStr, "DEV")) {
				productTypeStr = MyExtensions.substring(productTypeStr, 3);
			}

			// An empty type, for instance from null input, leaves the vector empty.
			if (!MyUtilBase.isEmpty(productTypeStr) && retV.sharewareTypeV.size() == 0) {
				retV.sharewareTypeV.addAll(new string[] { productTypeStr });
			}

			return retV;
		}

		public class SharewareTypes {
			public MyVector sharewareTypeV;

			public override string ToString() {
				return $"{this.sharewareTypeV}";
			}
		}
		public override string ToString() {
			return this.productnumber;
		}
	}
}

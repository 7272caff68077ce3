/*
 * Holds one registration's account details: login, name, languages, creation date and address
 * fields, with the address fields starting as empty strings.
 */
using System;

namespace TormeNia.Main {
	public class MyRegWebEmail {
		public string email;
		public string password;
		public string fullname;
		public string language;
		public string hostlanguage;
		public MyRegWebEmail() {
		}
		public DateTime createdate;
		public string countrycode = "";
		public string city = "";
		public string address_1 = "";
		public string address_2 = "";
		public string zip = "";
		public string company = "";
		public string taxnumber = "";

		/// <summary>
		/// Shows the record as its email alone.
		/// </summary>
		public override string ToString() {
			return this.email;
		}
	}
}

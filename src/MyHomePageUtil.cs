/*
 * Builds the program's web addresses from single-character constants: a short host chosen by build
 * flag, an optional build-specific subfolder, and a full form with a prefix before the host. The
 * overloads without a language argument use the current language code once one is loaded, fall
 * back to "en", and call the two-argument forms. The privacy-policy address extends the full
 * address with its subfolder, and the social page address is picked per build.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace TormeNia.Main
{
	class MyHomePageUtil
	{
		/// <summary>
		/// Reading the field first means no stored setting is loaded while none has been read yet;
		/// "en" is used instead.
		/// </summary>
		public static string getMyHomePage(bool withSubDirectory)
		{
			string curLang = "en";
			if (MyLanguageUtil.curLanguageCode != null)
			{
				curLang = MyLanguageUtil.getCurLanguageCode();
			}
			return getMyHomePage(curLang, withSubDirectory);
		}
		/// <summary>
		/// The prefix characters come from MyConstants, the host from getMyShortHomePage, and the
		/// optional subfolder follows CHAR_SLASH. Only ENRU, ENDE and ENSK builds have a subfolder;
		/// other builds get none even when it is asked for.
		/// </summary>
		public static string getMyHomePage(string langStr, bool withSubDirectory)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(MyConstants.CHAR_h);
			sb.Append(MyConstants.CHAR_t);
			sb.Append(MyConstants.CHAR_t);
			sb.Append(MyConstants.CHAR_p);
			sb.Append(MyConstants.CHAR_COLON);
			sb.Append(MyConstants.CHAR_SLASH);
			sb.Append(MyConstants.CHAR_SLASH);
			sb.Append(MyConstants.CHAR_w);
			sb.Append(MyConstants.CHAR_w);
			sb.Append(MyConstants.CHAR_w);
			sb.Append(MyConstants.CHAR_POINT);
			sb.Append(getMyShortHomePage(langStr));
			if (withSubDirectory)
			{
				if (AppConstants.isENRU_VERSION)
				{
					sb.Append(MyConstants.CHAR_SLASH);
					sb.Append(MyConstants.CHAR_r);
					sb.Append(MyConstants.CHAR_u);
				}
				else if (AppConstants.isENDE_VERSION)
				{
					sb.Append(MyConstants.CHAR_SLASH);
					sb.Append(MyConstants.CHAR_d);
					sb.Append(MyConstants.CHAR_e);
				}
				else if (AppConstants.isENSK_VERSION)
				{
					sb.Append(MyConstants.CHAR_SLASH);
					sb.Append(MyConstants.CHAR_s);
					sb.Append(MyConstants.CHAR_k);
				}
			}
			return sb.ToString();
		}

		public static string getMyWWWHomePage(bool withSubDirectory)
		{
			string curLang = "en";
			if (MyLanguageUtil.curLanguageCode != null)
			{
				curLang = MyLanguageUtil.getCurLanguageCode();
			}
			return getMyWWWHomePage(curLang, withSubDirectory);
		}
		/// <summary>
		/// Matches getMyHomePage except that the first seven characters are not appended.
		/// </summary>
		public static string getMyWWWHomePage(string langStr, bool withSubDirectory)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(MyConstants.CHAR_w);
			sb.Append(MyConstants.CHAR_w);
			sb.Append(MyConstants.CHAR_w);
			sb.Append(MyConstants.CHAR_POINT);
			sb.Append(getMyShortHomePage(langStr));
			if (withSubDirectory)
			{
				if (AppConstants.isENRU_VERSION)
				{
					sb.Append(MyConstants.CHAR_SLASH);
					sb.Append(MyConstants.CHAR_r);
					sb.Append(MyConstants.CHAR_u);
				}
				else if (AppConstants.isENDE_VERSION)
				{
					sb.Append(MyConstants.CHAR_SLASH);
					sb.Append(MyConstants.CHAR_d);
					sb.Append(MyConstants.CHAR_e);
				}
				else if (AppConstants.isENSK_VERSION)
				{
					sb.Append(MyConstants.CHAR_SLASH);
					sb.Append(MyConstants.CHAR_s);
					sb.Append(MyConstants.CHAR_k);
				}
			}
			return sb.ToString();
		}

		public static string getMyShortHomePage()
		{
			string curLang = "en";
			if (MyLanguageUtil.curLanguageCode != null)
			{
				curLang = MyLanguageUtil.getCurLanguageCode();
			}
			return getMyShortHomePage(curLang);
		}
		/// <summary>
		/// The three English-pair builds get one host, and every other build gets the second one.
		/// Each character is taken from MyUtilBase.
		/// </summary>
		public static string getMyShortHomePage(string langStr)
		{
			StringBuilder sb = new StringBuilder();
			if (AppConstants.isENRU_VERSION || AppConstants.isENDE_VERSION || AppConstants.isENSK_VERSION)
			{
				sb.Append(MyUtilBase.char_e());
				sb.Append(MyUtilBase.char_n());
				sb.Append(MyUtilBase.char_g());
				sb.Append(MyUtilBase.char_l());
				sb.Append(MyUtilBase.char_i());
				sb.Append(MyUtilBase.char_s());
				sb.Append(MyUtilBase.char_h());
				sb.Append(MyUtilBase.char_w());
				sb.Append(MyUtilBase.char_o());
				sb.Append(MyUtilBase.char_r());
				sb.Append(MyUtilBase.char_d());
				sb.Append(MyUtilBase.char_l());
				sb.Append(MyUtilBase.char_e());
				sb.Append(MyUtilBase.char_a());
				sb.Append(MyUtilBase.char_r());
				sb.Append(MyUtilBase.char_n());
				sb.Append(MyUtilBase.char_i());
				sb.Append(MyUtilBase.char_n());
				sb.Append(MyUtilBase.char_g());
				sb.Append(MyUtilBase.CHAR_POINT);
				sb.Append(MyUtilBase.char_c());
				sb.Append(MyUtilBase.char_o());
				sb.Append(MyUtilBase.char_m());
			}
			else
			{
				sb.Append(MyUtilBase.char_a());
				sb.Append(MyUtilBase.char_n());
				sb.Append(MyUtilBase.char_g());
				sb.Append(MyUtilBase.char_o());
				sb.Append(MyUtilBase.char_l());
				sb.Append(MyUtilBase.char_s());
				sb.Append(MyUtilBase.char_z());
				sb.Append(MyUtilBase.char_o());
				sb.Append(MyUtilBase.char_t());
				sb.Append(MyUtilBase.char_a());
				sb.Append(MyUtilBase.char_n());
				sb.Append(MyUtilBase.char_i());
				sb.Append(MyUtilBase.char_t());
				sb.Append(MyUtilBase.char_o());
				sb.Append(MyUtilBase.CHAR_POINT);
				sb.Append(MyUtilBase.char_h());
				sb.Append(MyUtilBase.char_u());
			}
			string res = sb.ToString();
			return res;
		}

		/// <summary>
		/// For the ENRU, ENDE and ENSK builds the page lies in the language subfolder; other
		/// builds add a path under index.php.
		/// </summary>
		public static string getMyHomePagePrivacyPolicy() 
		{
			// Passing true means the subfolder is already present before the page suffix is added.
			string res = getMyHomePage(true);
			if (AppConstants.isENRU_VERSION)
			{
				res += "/privacy-policy-ru";
			}
			else if (AppConstants.isENDE_VERSION)
			{
                res += "/privacy-policy-de";
			}
			else if (AppConstants.isENSK_VERSION)
			{
                res += "/privacy-policy-sk";
			}
			else
			{
				res += "/index.php/privacy-policy";
			}
			return res;
		}


		/// <summary>
		/// The ENRU, ENDE and ENSK builds share one address; DEHU and the default build share the
		/// other.
		/// </summary>
		public static string getMyFacebook()
		{
			if (AppConstants.isENRU_VERSION)
			{
				return "https://www.facebook.com/SamplePageOne/";
			}
			else if (AppConstants.isENDE_VERSION)
			{
				return "https://www.facebook.com/SamplePageOne/";
			}
			else if (AppConstants.isENSK_VERSION)
			{
				return "https://www.facebook.com/SamplePageOne/";
			}
			else if (AppConstants.isDEHU_VERSION)
			{
				return "https://www.facebook.com/SamplePageTwo/";
			}
			else
			{
				return "https://www.facebook.com/SamplePageTwo/";
			}
		}
	}
}

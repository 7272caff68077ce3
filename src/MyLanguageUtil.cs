/*
 * Holds the two interface languages each build offers and the current choice. getLanguageCodes and
 * getLanguageNames return parallel two-entry arrays: the first entry is a fixed language and the
 * second is the build default. Position lookups tie codes to names. The current code is read
 * lazily from the LANGUAGE property of AppUtil.sysDataDb and cached. initCurLocale checks the
 * stored value, writes a default back when needed, and applies it as the thread's UI culture.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TormeNia.Main
{
	class MyLanguageUtil
	{
		public static MyProperties languageProperties = new MyProperties(false, true);
		/// <summary>
		/// A null or empty value makes getCurLanguageCode load the stored setting again.
		/// </summary>
		public static String curLanguageCode = null;

		public static string getDefLanguage()
		{
			if (AppConstants.isENRU_VERSION)
			{
				return "ru";
			}
			else if (AppConstants.isENDE_VERSION)
			{
				return "de";
			}
			else if (AppConstants.isENSK_VERSION)
			{
				return "sk";
			}
			else if (AppConstants.isDEHU_VERSION)
			{
				return "hu";
			}
			else
			{
				return "hu";
			}
		}
		public static string getDefStudyLanguage()
		{
			if (AppConstants.isDEHU_VERSION)
			{
				return "de";
			}
			else
			{
				return "us";
			}
		}
		public static string getDefLanguageName()
		{
			if (AppConstants.isENRU_VERSION)
			{
				return "Русский (Russian)";
			}
			else if (AppConstants.isENDE_VERSION)
			{
				return "Deutsch (German)";
			}
			else if (AppConstants.isENSK_VERSION)
			{
				return "Slovenčina (Slovak)";
			}
			else if (AppConstants.isDEHU_VERSION)
			{
				return "Magyar (Hungarian)";
			}
			else
			{
				return "Magyar (Hungarian)";
			}
		}
		/// <summary>
		/// Index 0 is the fixed first language and index 1 the build default, in step with
		/// getLanguageCodes. For example, a DEHU build gives names {"Német", "Magyar (Hungarian)"}
		/// for codes {"de", "hu"}.
		/// </summary>
		public static string[] getLanguageNames()
		{
			string first = "English";
			if (AppConstants.isDEHU_VERSION)
			{
				first = "Német";
			}
			string[] names = new string[] { first, MyLanguageUtil.getDefLanguageName() };
			return names;
		}
		public static string[] getLanguageCodes()
		{
			string first = "en";
			if (AppConstants.isDEHU_VERSION)
			{
				first = "de";
			}
			string[] codes = new string[] { first, MyLanguageUtil.getDefLanguage() };
			return codes;
		}
		public static string getCurLanguageName()
		{
			return getCurLanguageName(getCurLanguageCode());
		}
		/// <summary>
		/// Maps a code to its name through its array position. For example, "hu" in a DEHU build is
		/// position 1, giving "Magyar (Hungarian)". A code not in the table gives an empty string.
		/// </summary>
		public static string getCurLanguageName(string languageCode)
		{
			int pos = getLanguageCodePos(languageCode);
			if (pos == -1)
			{
				return "";
			}
			else
			{
				return getLanguageNames() [pos];
			}
		}
		public static int getLanguageCodePos(string languageCode)
		{
			String[] codes = getLanguageCodes();
			for (int i = 0; i < codes.Length; i++)
			{
				if ((codes[i]).equals(languageCode))
					return i;
			}
			return -1;
		}
		/// <summary>
		/// Loads the LANGUAGE property, with the build default, only when the cache is null or
		/// empty, and caches the result. If reading fails, an error is shown and the default is
		/// cached instead.
		/// </summary>
		public static string getCurLanguageCode()
		{
			if (MyLanguageUtil.curLanguageCode == null || MyLanguageUtil.curLanguageCode.equals(""))
			{
				try
				{
					MyLanguageUtil.curLanguageCode = AppUtil.sysDataDb.getProperty("LANGUAGE", MyLanguageUtil.getDefLanguage());
				}
				catch (Exception e)
				{
					MyUtil.msgError(e);
					MyLanguageUtil.curLanguageCode = MyLanguageUtil.getDefLanguage();
				}
			}
			return MyLanguageUtil.curLanguageCode;
		}

		public static void setResourceLanguage(string lang)
		{
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);
			// Worker threads adopt the UI culture from here.
			TormeNiaMain.cultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;
		}
		public static string getLocaleLanguage()
		{
			return System.Globalization.CultureInfo.CurrentCulture.Name;
		}
		/// <summary>
		/// The saved language is used when the OS culture's language is English; otherwise the
		/// culture's two-letter language, such as "de", is returned.
		/// </summary>
		public static string getMainLanguage()
		{
			string curLanguage = MyLanguageUtil.getCurLanguageCode();
			string locale = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			if ("en".equals(locale))
				return curLanguage;
			return locale;
		}

		/// <summary>
		/// The order is: take the stored value, store the default if it is missing, then replace
		/// any code outside the two-entry table with the default and store that too. For example,
		/// "fr" stored in an ENDE build becomes "de". The cached curLanguageCode is not updated
		/// here.
		/// </summary>
		public static void initCurLocale()
		{
			string lang = AppUtil.sysDataDb.getProperty("LANGUAGE");
			if (lang == null || "".equals(lang))
			{
				lang = MyLanguageUtil.getDefLanguage();
				AppUtil.sysDataDb.setProperty("LANGUAGE", lang);
			}
			if (lang == null || "".equals(lang))
			{
				lang = MyLanguageUtil.getLocaleLanguage();
				if (MyLanguageUtil.getLanguageCodePos(lang) == -1)
				{
					lang = MyLanguageUtil.getDefLanguage();
				}
				if ("4.5.0".equals("1.0.0"))
				{
					lang = MyLanguageUtil.getDefLanguage();
				}
				AppUtil.sysDataDb.setProperty("LANGUAGE", lang);
			}
			if (MyLanguageUtil.getLanguageCodePos(lang) == -1)
			{
				lang = MyLanguageUtil.getDefLanguage();
				AppUtil.sysDataDb.setProperty("LANGUAGE", lang);
			}
			MyLanguageUtil.setResourceLanguage(lang);
		}
	}
}

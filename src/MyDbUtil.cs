/*
 * Finds the program's data folder, builds the paths of its database, image, config and module
 * files inside it, and keeps the loaded word-list and dictionary databases in static lists.
 * getDataDirMode picks a storage mode and getDataDirModePath turns it into a base folder; every
 * path getter without a mode argument resolves the mode again on each call. openDatabases scans
 * the database folder, opens each .wl and .wdic file into the word-list or dictionary lists and
 * sorts them by module code. The lookup methods then search these lists, word lists before
 * dictionaries. openDatabases calls closeDatabases first, so the old databases are closed before
 * the lists are rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TormeNia.Main
{
	public class MyDbUtil
	{

		/// <summary>
		/// The wl fields are parallel lists for word-list modules. After openDatabases, index i of
		/// wlCodeV holds the module code of the database at index i of wlV, and wlVisibleV holds a
		/// flag for it. openDatabases and closeDatabases replace these lists with new ones instead
		/// of clearing them.
		/// </summary>
		public static MyVector wlCodeV;
		public static MyVector wlV;
		public static MyVector wlVisibleV;
		/// <summary>
		/// The same parallel-list layout as the wl fields, for dictionary (.wdic) modules.
		/// </summary>
		public static MyVector dictCodeV;
		public static MyVector dictV;
		public static MyVector dictVisibleV;
		// runtime only
		private static string internalUserHomePath;
		// runtime only
		private static string internalRunPath;
		// runtime only
		private static string internalSdcardRunPath;



		public static string getSharedPreference(string key)
		{
			return "USERHOME";
		}
		public static void setSharedPreference(string key, string value)
		{
		}


		/// <summary>
		/// Resolves the storage mode in a fixed order: a non-empty saved preference wins. Otherwise
		/// USERHOME is chosen if its MySysData.db exists. Otherwise SDRUNDIR or RUNDIR is chosen if
		/// that mode's databases folder exists and lists at least one entry. The last fallback is
		/// SDRUNDIR. Whatever the fallback chain picks is saved back as the preference.
		/// </summary>
		public static string getDataDirMode()
		{
			string res = getSharedPreference("DATA_DIR_MODE");
			if (MyUtilBase.isEmpty(res) &&
				new File(getConfigSysDataDbPath(MyConstants.DATA_DIR_MODE_USERHOME)).exists()) 
			{
				res = MyConstants.DATA_DIR_MODE_USERHOME;
				setSharedPreference("DATA_DIR_MODE", res);
			}
			if (MyUtilBase.isEmpty(res))
			{
				// An existing but empty databases folder does not count; the check falls through
				// to the next mode.
				File file = new File(getDatabasePath("SDRUNDIR"));
				if (file.exists())
				{
					string[] list = file.list();
					if (list != null && list.Length > 0)
					{
						res = MyConstants.DATA_DIR_MODE_SDRUNDIR;
						setSharedPreference("DATA_DIR_MODE", res);
					}
				}
			}
			if (MyUtilBase.isEmpty(res))
			{
				File file = new File(getDatabasePath("RUNDIR"));
				if (file.exists())
				{
					string[] list = file.list();
					if (list != null && list.Length > 0)
					{
						res = MyConstants.DATA_DIR_MODE_RUNDIR;
						setSharedPreference("DATA_DIR_MODE", res);
					}
				}
			}
			if (MyUtilBase.isEmpty(res))
			{
				res = MyConstants.DATA_DIR_MODE_SDRUNDIR;
				setSharedPreference("DATA_DIR_MODE", res);
			}
			return res;
		}
		public static string getDataDirModePath()
		{
			return getDataDirModePath(getDataDirMode());
		}
		/// <summary>
		/// Any mode other than USERHOME or RUNDIR, including null and unknown strings, maps to the
		/// SD run path.
		/// </summary>
		public static string getDataDirModePath(string mode)
		{
			if (MyConstants.DATA_DIR_MODE_USERHOME.equals(mode))
			{
				return getUserHomePath();
			}
			else if (MyConstants.DATA_DIR_MODE_RUNDIR.equals(mode))
			{
				return getRunPath();
			}
			else
			{
				return getSdcardRunPath();
			}
		}
		/// <summary>
		/// Computed once and cached. The result is the user profile folder plus a folder name
		/// chosen by the build flag. For example, in a build with none of the four flags set,
		/// profile P gives P, then the separator, then TormeNia, made absolute.
		/// </summary>
		public static string getUserHomePath()
		{
			if (internalUserHomePath == null)
			{
				string extDir;
				extDir = getSdcardPath();
				if (AppConstants.isENRU_VERSION)
				{
					extDir = extDir + File.separator + "EnglishWordLearningRussian";
				}
				else if (AppConstants.isENDE_VERSION)
				{
					extDir = extDir + File.separator + "EnglishWordLearningGerman";
				}
				else if (AppConstants.isENSK_VERSION)
				{
					extDir = extDir + File.separator + "EnglishWordLearningSlovak";
				}
				else if (AppConstants.isDEHU_VERSION)
				{
					extDir = extDir + File.separator + "NemetSzotanito";
				}
				else
				{
					// angol
					extDir = extDir + File.separator + "TormeNia";
				}
				internalUserHomePath = MyUtilBase.getAbsolutePath(new File(extDir));
			}
			return internalUserHomePath;
		}
		/// <summary>
		/// Caches the process working directory on first use. Later changes of the working
		/// directory are not seen.
		/// </summary>
		public static string getRunPath()
		{
			if (internalRunPath == null)
			{
				string dir;
				dir = System.IO.Directory.GetCurrentDirectory();
				internalRunPath = dir;
			}
			return internalRunPath;
		}
		/// <summary>
		/// Also caches the working directory, so SDRUNDIR and RUNDIR resolve to the same folder
		/// here.
		/// </summary>
		public static string getSdcardRunPath()
		{
			if (internalSdcardRunPath == null)
			{
				string dir;
				dir = System.IO.Directory.GetCurrentDirectory();
				internalSdcardRunPath = dir;
			}
			return internalSdcardRunPath;
		}
		/// <summary>
		/// Not cached: the profile folder is looked up and made absolute on every call.
		/// </summary>
		public static string getSdcardPath()
		{
			string dir;
			dir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			string absPath = MyUtilBase.getAbsolutePath(dir);
			return absPath;
		}
		public static string getDatabasePath()
		{
			return getDatabasePath(getDataDirMode());
		}
		public static string getDatabasePath(string mode)
		{
			return getDataDirModePath(mode) + File.separator + "databases";
		}
		public static string getImagePath()
		{
			return getImagePath(getDataDirMode());
		}
		public static string getImagePath(string mode)
		{
			return getDataDirModePath(mode) + File.separator + "images";
		}
		public static string getConfigPath()
		{
			return getConfigPath(getDataDirMode());
		}
		/// <summary>
		/// Ends with a separator, so callers append a bare file name. For example, base B gives
		/// B/CONFIG/, and getConfigSysDataDbPath then gives B/CONFIG/MySysData.db.
		/// </summary>
		public static string getConfigPath(string mode)
		{
			return getDataDirModePath(mode) + File.separator + "CONFIG" + File.separator;
		}
		public static string getConfigSysDataDbPath()
		{
			return getConfigSysDataDbPath(getDataDirMode());
		}
		public static string getConfigSysDataDbPath(string mode)
		{
			return getConfigPath(mode) + "MySysData.db";
		}
		/// <summary>
		/// Always uses the RUNDIR config folder, whatever the current mode is.
		/// </summary>
		public static string getConfigRunPath()
		{
			return getConfigPath(MyConstants.DATA_DIR_MODE_RUNDIR);
		}
		/// <summary>
		/// Fixed to the "USERHOME" mode's databases folder, regardless of the current mode.
		/// </summary>
		public static string getInstallTemp1_Path()
		{
			return getDatabasePath("USERHOME") + File.separator + ".db_history";
		}
		public static string getInstallTemp2_Path()
		{
			return getSdcardPath() + File.separator + "tmp" + File.separator + ".dirbuf.tce";
		}
		public static string propertiesStr()
		{
			return "properties";
		}
		/// <summary>
		/// The directory comes from the SAVEDIR property of the system database; when that property
		/// is null, the user profile folder is used.
		/// </summary>
		public static string completeFileNameWithDirectoryName(string fileName)
		{
			string dirName = null;
			dirName = AppUtil.sysDataDb.getProperty("SAVEDIR");
			if (dirName == null)
			{
				dirName = getSdcardPath();
			}
			return completeFileNameWithDirectoryName(fileName, dirName);
		}
		/// <summary>
		/// Only a leading slash or backslash marks a name as already complete; any other name is
		/// joined to dirName. For example, ("a.txt", "/d") gives "/d" plus the separator plus
		/// "a.txt", while ("/d/", "x") gives "/d/x" with no extra separator.
		/// </summary>
		public static string completeFileNameWithDirectoryName(string fileName, string dirName)
		{
			if (!fileName.startsWith("\\") && !fileName.startsWith("/"))
			{
				string fullName = dirName;
				if (!dirName.endsWith("\\") && !dirName.endsWith("/"))
				{
					fullName += File.separator;
				}
				fullName += fileName;
				fileName = fullName;
			}
			return fileName;
		}

		public static MyVector getDbs()
		{
			return getDbs(true, true);
		}
		/// <summary>
		/// Returns a new vector holding the word lists first, then the dictionaries, with null
		/// entries skipped. Adding to or removing from the result does not change the shared lists.
		/// </summary>
		public static MyVector getDbs(bool includeWL, bool includeDicts)
		{
			MyVector v = new MyVector();
			if (includeWL)
			{
				for (int i = 0; i < wlV.size(); i++)
				{
					MyWordLearningDbFile db = (MyWordLearningDbFile)wlV.get(i);
					if (db != null)
						v.add(db);
				}
			}
			if (includeDicts)
			{
				for (int i = 0; i < dictV.size(); i++)
				{
					MyWordLearningDbFile db = (MyWordLearningDbFile)dictV.get(i);
					if (db != null)
						v.add(db);
				}
			}
			return v;
		}
		/// <summary>
		/// Returns the first database whose module code equals wordType. Word lists are searched
		/// before dictionaries, so a code present in both resolves to the word list. A null
		/// wordType or no match gives null.
		/// </summary>
		public static MyWordLearningDbFile getWordDb(string wordType)
		{
			if (wordType == null)
			{
				return null;
			}
			for (int i = 0; i < wlV.size(); i++)
			{
				MyWordLearningDbFile db = (MyWordLearningDbFile)wlV.get(i);
				if (db != null)
				{
					string moduleCode = db.getModuleCode();
					if (wordType.equals(moduleCode))
						return db;
				}
			}
			for (int i = 0; i < dictV.size(); i++)
			{
				MyWordLearningDbFile db = (MyWordLearningDbFile)dictV.get(i);
				if (db != null)
				{
					string moduleCode = db.getModuleCode();
					if (wordType.equals(moduleCode))
						return db;
				}
			}
			return null;
		}
		public static MyDb getDb(string dbType)
		{
			return getWordDb(dbType);
		}
		/// <summary>
		/// Opens a module straight from its expected file path without adding it to the shared
		/// lists. It returns null when the file does not exist. Errors from the constructor are not
		/// caught here.
		/// </summary>
		public static MyWordLearningDbFile getModuleFromFile(string module_code)
		{
			string file_fullname = getModuleFileName(module_code);
			File file = new File(file_fullname);
			MyWordLearningDbFile wordDb = null;
			if (file.exists())
				wordDb = new MyWordLearningDbFile(file_fullname);
			return wordDb;

		}

		/// <summary>
		/// These checks test only the prefix, so a code such as "A10" also counts. A null code
		/// gives false.
		/// </summary>
		public static bool isA1A2(string module_code)
		{
			if (module_code == null)
			{
				return false;
			}
			if (module_code.startsWith("A1"))
			{
				return true;
			}
			else if (module_code.startsWith("A2"))
			{
				return true;
			}
			return false;
		}

		public static bool isA1A2B1B2(string module_code)
		{
			if (module_code == null)
			{
				return false;
			}
			if (module_code.startsWith("A1"))
			{
				return true;
			}
			else if (module_code.startsWith("A2"))
			{
				return true;
			}
			else if (module_code.startsWith("B1"))
			{
				return true;
			}
			else if (module_code.startsWith("B2"))
			{
				return true;
			}
			return false;
		}
		public static bool isA1A2B1B2TOURECON(string module_code)
		{
			if (module_code == null)
			{
				return false;
			}
			if (module_code.startsWith("A1"))
			{
				return true;
			}
			else if (module_code.startsWith("A2"))
			{
				return true;
			}
			else if (module_code.startsWith("B1"))
			{
				return true;
			}
			else if (module_code.startsWith("B2"))
			{
				return true;
			}
			else if (module_code.startsWith("TOUR"))
			{
				return true;
			}
			else if (module_code.startsWith("ECON"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds the path of a module file in the current databases folder. ENRU, ENDE and ENSK
		/// builds always put their prefix before the code. A DEHU build adds "DEHU_" only for A1,
		/// A2, B1, B2, TOUR or ECON codes. For example, "B1X" gives DEHU_B1X.wl, while "XYZ" gives
		/// XYZ.wl.
		/// </summary>
		public static string getModuleFileName(string module_code)
		{
			string file_fullname;
			if (AppConstants.isENRU_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENRU_" + module_code + ".wl";
			}
			else if (AppConstants.isENDE_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENDE_" + module_code + ".wl";
			}
			else if (AppConstants.isENSK_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENSK_" + module_code + ".wl";
			}
			else if (AppConstants.isDEHU_VERSION)
			{
				if (isA1A2B1B2TOURECON(module_code))
				{
					file_fullname = getDatabasePath() + File.separator + "DEHU_" + module_code + ".wl";
				}
				else
				{
					file_fullname = getDatabasePath() + File.separator + module_code + ".wl";
				}
			}
			else
			{
				file_fullname = getDatabasePath() + File.separator + module_code + ".wl";
			}
			return file_fullname;
		}
		/// <summary>
		/// Follows the same prefix rules as getModuleFileName, with the .audx extension.
		/// </summary>
		public static string getAudioFileName(string audio_module_code)
		{
			string file_fullname;
			if (AppConstants.isENRU_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENRU_" + audio_module_code + ".audx";
			}
			else if (AppConstants.isENDE_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENDE_" + audio_module_code + ".audx";
			}
			else if (AppConstants.isENSK_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENSK_" + audio_module_code + ".audx";
			}
			else if (AppConstants.isDEHU_VERSION)
			{
				if (isA1A2B1B2TOURECON(audio_module_code))
				{
					file_fullname = getDatabasePath() + File.separator + "DEHU_" + audio_module_code + ".audx";
				}
				else
				{
					file_fullname = getDatabasePath() + File.separator + audio_module_code + ".audx";
				}
			}
			else
			{
				file_fullname = getDatabasePath() + File.separator + audio_module_code + ".audx";
			}
			return file_fullname;
		}
		/// <summary>
		/// Follows the same prefix rules as getModuleFileName, with the .imgx extension.
		/// </summary>
		public static string getImageFileName(string image_module_code)
		{
			string file_fullname;
			if (AppConstants.isENRU_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENRU_" + image_module_code + ".imgx";
			}
			else if (AppConstants.isENDE_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENDE_" + image_module_code + ".imgx";
			}
			else if (AppConstants.isENSK_VERSION)
			{
				file_fullname = getDatabasePath() + File.separator + "ENSK_" + image_module_code + ".imgx";
			}
			else if (AppConstants.isDEHU_VERSION)
			{
				if (isA1A2B1B2TOURECON(image_module_code))
				{
					file_fullname = getDatabasePath() + File.separator + "DEHU_" + image_module_code + ".imgx";
				}
				else
				{
					file_fullname = getDatabasePath() + File.separator + image_module_code + ".imgx";
				}
			}
			else
			{
				file_fullname = getDatabasePath() + File.separator + image_module_code + ".imgx";
			}
			return file_fullname;
		}
		/// <summary>
		/// Dictionary files never get a build prefix.
		/// </summary>
		public static string getExternalDictFileName(string dict_code)
		{
			string file_fullname;
			file_fullname = getDatabasePath() + File.separator + dict_code + ".wdic";
			return file_fullname;
		}
		/// <summary>
		/// A null or empty type gives an empty vector. Otherwise every loaded database whose
		/// shareware type equals the argument is returned, word lists first.
		/// </summary>
		public static MyVector getDbsForShareware(string shareware)
		{
			MyVector rv = new MyVector();
			if (MyUtilBase.isEmpty(shareware))
			{
				return rv;
			}
			MyVector v = getDbs();
			for (int i = 0; i < v.size(); i++)
			{
				MyDb db = (MyDb)v.get(i);
				string tmp_shareware = db.getSharewareType();
				if (shareware.equals(tmp_shareware))
				{
					rv.add(db);
				}
			}
			return rv;
		}
		/// <summary>
		/// Both sides are made absolute before comparing, so a relative and an absolute spelling of
		/// the same path match. The comparison itself is an exact string match. Word lists are
		/// searched before dictionaries, and null gives no match.
		/// </summary>
		public static MyDb getDbFromFileName(string fileName)
		{
			fileName = MyUtilBase.getAbsolutePath(new File(fileName));
			for (int i = 0; i < wlV.size(); i++)
			{
				MyWordLearningDbFile db = (MyWordLearningDbFile)wlV.get(i);
				if (db != null)
				{
					if (db.fileName != null)
					{
						string abs_db_fileName = MyUtilBase.getAbsolutePath(new File(db.fileName));
						if (fileName.equals(abs_db_fileName))
						{
							return db;
						}
					}
				}
			}
			for (int i = 0; i < dictV.size(); i++)
			{
				MyWordLearningDbFile db = (MyWordLearningDbFile)dictV.get(i);
				if (db != null)
				{
					if (db.fileName != null)
					{
						string abs_db_fileName = MyUtilBase.getAbsolutePath(new File(db.fileName));
						if (fileName.equals(abs_db_fileName))
						{
							return db;
						}
					}
				}
			}
			return null;
		}
		/// <summary>
		/// The program's own shareware type short-circuits to the program name. Otherwise the first
		/// matching database supplies a default name, and any database in the current language
		/// overrides it. The last such match wins. For example, A(en), B(hu), C(hu) with current
		/// language hu give C's name. No match gives null.
		/// </summary>
		public static string getSharewareName(string shareware)
		{
			string curLanguage = MyLanguageUtil.getCurLanguageCode();
			if (MyModule.getPrgSharewareType().equals(shareware))
			{
				return AppUtil.getProgramNameStr();
			}
			MyVector v = getDbsForShareware(shareware);
			string res = null;
			for (int i = 0; i < v.size(); i++)
			{
				MyDb db = (MyDb)v.get(i);
				if (res == null)
					res = db.getSharewareName();
				if (curLanguage.equals(db.getLanguage()))
				{
					res = db.getSharewareName();
				}
			}
			return res;
		}
		/// <summary>
		/// Uses the same selection as getSharewareName, without the program-name shortcut.
		/// </summary>
		public static string getSharewareText(string shareware)
		{
			string curLanguage = MyLanguageUtil.getCurLanguageCode();
			MyVector v = getDbsForShareware(shareware);
			string res = null;
			for (int i = 0; i < v.size(); i++)
			{
				MyDb db = (MyDb)v.get(i);
				if (res == null)
					res = db.getSharewareText();
				if (curLanguage.equals(db.getLanguage()))
				{
					res = db.getSharewareText();
				}
			}
			return res;
		}

		/// <summary>
		/// Orders databases by module code with string CompareTo. A null or failing module code is
		/// treated as an empty string, which sorts before any non-empty code.
		/// </summary>
		public class MyDbOrderComparator : Comparer<object>
		{
			public MyDbOrderComparator()
			{
			}
			public override int Compare(object o1, object o2)
			{
				if (o1 == null && o2 == null)
				{
					return 0;
				}
				// A null first argument sorts after the second.
				if (o1 == null)
				{
					return 1;
				}
				if (!(o1 is MyDb))
				{
					return 0;
				}
				if (!(o2 is MyDb))
				{
					return 0;
				}
				MyDb v1 = (MyDb)o1;
				string s1 = "";
				try
				{
					s1 = v1.getModuleCode();
				}
				catch (Exception)
				{
				}
				if (s1 == null)
					s1 = "";
				MyDb v2 = (MyDb)o2;
				string s2 = null;
				try
				{
					s2 = v2.getModuleCode();
				}
				catch (Exception)
				{
				}
				if (s2 == null)
					s2 = "";
				int res = s1.CompareTo(s2);
				return res;
			}
			public override bool Equals(object obj)
			{
				return true;
			}
		}

		/// <summary>
		/// Each stored code is looked up with getWordDb and the database found is closed. Both
		/// kinds of list are then replaced with empty vectors. The visible-flag lists are left as
		/// they are; openDatabases resets them.
		/// </summary>
		public static void closeDatabases()
		{
			if (wlCodeV != null)
			{
				for (int i = 0; i < wlCodeV.size(); i++)
				{
					string dbKey = (string)wlCodeV.get(i);
					MyWordLearningDbFile db = getWordDb(dbKey);
					if (db != null)
					{
						db.close();
					}
				}
			}
			wlCodeV = new MyVector();
			wlV = new MyVector();
			if (dictCodeV != null)
			{
				for (int i = 0; i < dictCodeV.size(); i++)
				{
					string dbKey = (string)dictCodeV.get(i);
					MyWordLearningDbFile db = getWordDb(dbKey);
					if (db != null)
					{
						db.close();
					}
				}
			}
			dictCodeV = new MyVector();
			dictV = new MyVector();
		}


		/// <summary>
		/// Rebuilds all six lists from the files in the current databases folder. The databases
		/// folder is created if it is missing, so an empty folder yields empty lists.
		/// </summary>
		public static void openDatabases()
		{
			closeDatabases();
			wlCodeV = new MyVector();
			wlV = new MyVector();
			wlVisibleV = new MyVector();
			dictCodeV = new MyVector();
			dictV = new MyVector();
			dictVisibleV = new MyVector();
			String[] fileV;
			File curAllDbFile;
			string curAllDbPath = getDatabasePath();
			curAllDbFile = new File(curAllDbPath);
			if (!curAllDbFile.exists()) {
				curAllDbFile.mkdirs();
			}
			fileV = curAllDbFile.list();
			// Treats a null listing as no files so that the loops below run zero times.
			if (fileV == null) {
				fileV = new String [] {};
			}
			string[] fileFullNameV = new string[fileV.Length];
			for (int i = 0; i < fileV.Length; i++)
			{
				fileFullNameV [i] = curAllDbFile + File.separator + fileV [i];
			}

			for (int i = 0; i < fileV.Length; i++)
			{
				// The extension test is made on a lower-cased copy of the name, so ".WL" and
				// ".Wdic" match too.
				string fileName = fileV [i].toLowerCase();
				if (fileName.endsWith(".wl"))
				{
					string curDbPath = fileFullNameV [i];
					try
					{
						MyWordLearningDbFile db = new MyWordLearningDbFile(curDbPath);
						// A negative result from comparing "4.5.0" with the module's minimum
						// program version leaves the file out: it is opened but added to no list.
						if (MyUtilBase.compare("4.5.0", db.getModuleMinimumAndroidProgramVersion()) < 0)
						{
						}
						else
						{
							wlCodeV.add(db.getModuleCode());
							wlV.add(db);
							wlVisibleV.add(true);
						}
					}
					catch (Exception e)
					{
						// A file that fails to open is logged and reported, and the scan goes on
						// with the next file.
						MyUtil.errorLog(e);
						MyUtil.msgError("", MyUtil.fordit("This database file may be damaged:") + " " + curDbPath + "\n(" + MyUtil.getExceptionMessage(e) + ")");
					}
				}
				else if (fileName.endsWith(".wdic"))
				{
					string curDbPath = fileFullNameV [i];
					try
					{
						MyWordLearningDbFile db = new MyWordLearningDbFile(curDbPath);
						if (MyUtilBase.compare("4.5.0", db.getModuleMinimumAndroidProgramVersion()) < 0)
						{
						}
						else
						{
							dictCodeV.add(db.getModuleCode());
							dictV.add(db);
							dictVisibleV.add(true);
						}
					}
					catch (Exception e)
					{
						MyUtil.errorLog(e);
						MyUtil.msgError("", MyUtil.fordit("This database file may be damaged:") + " " + curDbPath + "\n(" + MyUtil.getExceptionMessage(e) + ")");
					}
				}
			}

			// Only the database lists are sorted. Every visible flag added above is true, so their
			// order still matches.
			MyDbOrderComparator myComp = new MyDbOrderComparator();
			MyUtilBase.sortVectorOneDimension(wlV, -1, true, myComp);
			// The code list is rewritten after sorting so that index i again names the database at
			// index i.
			for (int i = 0; i < wlV.size(); i++)
			{
				MyDb myDb = (MyDb)wlV.get(i);
				string moduleCode = myDb.getModuleCode();
				wlCodeV.set(i, moduleCode);
			}

			MyUtilBase.sortVectorOneDimension(dictV, -1, true, myComp);
			for (int i = 0; i < dictV.size(); i++)
			{
				MyDb myDb = (MyDb)dictV.get(i);
				string moduleCode = myDb.getModuleCode();
				dictCodeV.set(i, moduleCode);
			}
		}
	}
}

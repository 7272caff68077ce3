/*
 * Holds the application's shared static state and sets up its stored settings at startup.
 * initSysProperties prepares the temp, config and image folders, then opens the system settings
 * database, or creates it when it is missing or empty. If that fails, it hands the user a message
 * together with a worker that shuts the application down. Otherwise it sets up locale, proxy and
 * registration data, records the first and last install versions, and runs one-time data
 * migrations after an upgrade. The install-day counters and setInternetProxy read sysDataDb, so
 * they depend on initSysProperties having set it. The rest are folder write probes, fixed platform
 * answers, the language-pair code and the daily registration countdown.
 */
using System;
using System.Linq;
using System.Text;

using System.ComponentModel;

namespace TormeNia.Main {
public class AppUtil {

	public static MyVector fontCodeV;

	public static MyVector fontV;
	public static bool errorOnApp { get; set; }

	public static bool testVersion = false;
	public static string oldTitle = "";

	public static bool isPlayPanelVisible = true;

    public static bool appStarted = false;

	public static MyRegUtil myRegUtil;

	/// <summary>
	/// Assigned only once the system database has opened or been created without error.
	/// </summary>
	public static MySysDataDbSQL sysDataDb;

    public static TormeNiaMain bibleDiscovery { get; private set; }
    public static MainPage mainPageInstance { get; set; }

    /// <summary>
    /// Besides creating the registration helper, the constructor stores the main window in a static
    /// property, so the last instance built decides what every caller sees.
    /// </summary>
    public AppUtil(TormeNiaMain bibleDiscovery) {
		myRegUtil = new MyRegUtil();
		AppUtil.bibleDiscovery = bibleDiscovery;
	}

	public static String getProgramNameStr() {
		StringBuilder prgName = new StringBuilder();
		// The resource key is picked with the same flag order as getProgramType and then
		// translated through fordit.
		if (AppConstants.isENRU_VERSION) {
			prgName.append(MyUtil.fordit("app_name_enru"));
		} else if (AppConstants.isENDE_VERSION) {
			prgName.append(MyUtil.fordit("app_name_ende"));
		} else if (AppConstants.isENSK_VERSION) {
			prgName.append(MyUtil.fordit("app_name_ensk"));
		} else if (AppConstants.isDEHU_VERSION) {
			prgName.append(MyUtil.fordit("app_name_dehu"));
		} else {
			prgName.append(MyUtil.fordit("app_name_enhu"));
		}
		return prgName.ToString();
	}

	public static String getAuthorStr() {
		StringBuilder authorText = new StringBuilder();
		authorText.append("Example Author");
		return authorText.ToString();
	}

	public static void initSysProperties() {

		// Replaces any earlier save list with the first temp path and then the second one. Between
		// the two adds, the second path's parent folder is created and any failure there is
		// ignored.
		MyRegUtil.myReg.saveFileNameV = new MyVector();
		MyRegUtil.myReg.saveFileNameV.add(MyDbUtil.getInstallTemp1_Path());
		try {
			File dir = new File(new File(MyDbUtil.getInstallTemp2_Path()).getDirectoryName());
			dir.mkdir();
		} catch (Exception) { }
		MyRegUtil.myReg.saveFileNameV.add(MyDbUtil.getInstallTemp2_Path());

		// Config and image folders are created with all missing parents.
		File dir2 = new File(MyDbUtil.getConfigPath());
		if (!dir2.exists()) {
			dir2.mkdirs();
		}

		dir2 = new File(MyDbUtil.getImagePath());
		if (!dir2.exists()) {
			dir2.mkdirs();
		}

		bool errorInit = false;

		String sysDataDbFileName = MyDbUtil.getConfigSysDataDbPath();

		try {
			File fileSys = new File(sysDataDbFileName);
			// A zero-length database file is deleted, so it is treated as missing and rebuilt with
			// the schema and initial data below.
			if (fileSys.exists() && fileSys.length() == 0) {
				fileSys.delete();
			}
			// The database is built in a local variable and copied to the static field only at the
			// end, so a failure part way through does not leave a half-set field.
			MySysDataDbSQL sysDataDb;
			if (!fileSys.exists()) {
				sysDataDb = new MySysDataDbSQL(sysDataDbFileName, true);
				sysDataDb.createDb("MySysData", "MySysData", null);
				sysDataDb.myInit();
			} else {
				sysDataDb = new MySysDataDbSQL(sysDataDbFileName);
			}
			AppUtil.sysDataDb = sysDataDb;
		} catch (Exception ex) {
			String text1 = "No system database.\n\n" + sysDataDbFileName + MyUtil.getExceptionMessage(ex);
            // The worker given to msgInfo posts an application shutdown when it runs, so a missing
            // system database ends the program after the message.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += new DoWorkEventHandler(delegate (object s, DoWorkEventArgs args) {
                MyUtil.post(new Action(delegate ()
                {
                    System.Windows.Application.Current.Shutdown();
                }));
            });

            MyUtil.errorLog(ex);
            MyUtil.msgInfo(MyUtil.fordit("Error")+" !", text1, backgroundWorker);
			// Returns before locale, proxy and registration setup, and before any migration.
			return;
		}

		String lastLanguageStr = MyLanguageUtil.getCurLanguageCode();
		String hostName = MyUtil.getHostNameRandomID();

		MyLanguageUtil.initCurLocale();

		// With the check on, the proxy is set only when a proxy host is stored.
		setInternetProxy(true);

		if (errorInit) {
			String msgText = "";
			msgText += "Do you have free space on your sd card?\n";
			msgText += "\n";
			msgText += "Another possible reason:\n";
			msgText += "The program has not (enough) write permission to '" + MyDbUtil.getDataDirModePath()
					+ "' folder.\n";
			msgText += "\n";
			msgText += "A solution if the program has not write permissions:\n";
			msgText += "\n";
			msgText += "1) Quit the program\n";
			msgText += "2) Connect the Android phone/tablet to a PC (with a USB cable)\n";
			msgText += "3) Move (not only copy) the entire '" + MyDbUtil.getDataDirModePath()
					+ "' folder (including all subfolders and files) into an arbitrary folder on PC\n";
			msgText += "4) Then move back this folder from PC to Android, into the original place\n";
			msgText += "\n";
			msgText += "So the folders and files will be recreated with new write permissions.\n";
			msgText += "\n";

			MyUtil.msgError("ERROR", msgText);
		}

		try {
			// A registration setup failure is shown and the rest of the setup still runs.
			MyRegUtil.myReg.myInit();
		} catch (Exception ex) {
			MyUtil.msgError(ex);
		}

		Date today = MyUtilBase.getTodayNow();

		try {
			// The first install date is written once. It is taken from the data folder's
			// last-modified time when that folder exists, otherwise from now, so a data folder
			// left by an earlier install gives an earlier date.
			if (MyUtilBase.isEmpty(sysDataDb.getProperty("INSTALL_DATETIME"))) {
				Date dateTime = today;
				sysDataDbFileName = MyDbUtil.getDataDirModePath();
				File fileSys = new File(sysDataDbFileName);
				if (fileSys.exists()) {
					dateTime = MyUtilBase.getDateTime(fileSys.lastModified());
				}
				sysDataDb.setProperty("INSTALL_DATETIME", MyUtilBase.getInstallDateTimeString(dateTime));
                sysDataDb.setProperty("INSTALL_VERSION", "4.5.0");
			}
		} catch (Exception ex) {
			MyUtil.msgError(ex);
		}

		try {
			String lastInstallDate = sysDataDb.getProperty("INSTALL_LAST_DATETIME");
			String lastInstallVersion = sysDataDb.getProperty("INSTALL_LAST_VERSION");

			// Each migration runs after an upgrade, when the last stored version differs from "4.5.0"
			// and is at or below its threshold, so an old install can run several in turn, oldest first.
			bool upgraded = !MyExtensions.equals("4.5.0", lastInstallVersion);
			// Example: a stored "7.0.0" is at or below 7.5.0, 8.0.0, 8.6.0 and 8.8.0 but above
			// 6.6.0, so four of the five migrations run. This first one counts download detail
			// rows whose module date falls outside 2010 to 2030, and if any exist it clears all
			// download details and downloads.
			if (upgraded && !MyUtilBase.isEmpty(lastInstallVersion) && MyUtilBase.compare(lastInstallVersion, "6.6.0") <= 0) {
                String sql = "SELECT count(*) FROM download_detail WHERE module_date > '2030-01-01' OR module_date < '2010-01-01'";
				MyVector argsV = new MyVector();
				argsV.addAgain(1);

				MyDataStore ds = sysDataDb.query(sql, argsV);
				int count = 0;
				if (ds != null && ds.getRowCount() > 0) {
					count = (int) ds.getIntegerValueAt(0, 0);
				}
				if (count > 0) {
					sysDataDb.deleteDownloadDetails();
					sysDataDb.deleteDownloads();
				}
			}

			if (upgraded && !MyUtilBase.isEmpty(lastInstallVersion) && MyUtilBase.compare(lastInstallVersion, "7.5.0") <= 0) {
				// The three removed modes keep their repeat-count settings. Every other learn mode
				// loses its four repeat-count properties.
				MyVector learnModeV = MyLearnProperties.getLearnModeV();
				learnModeV.removeElement("LEARN");
				learnModeV.removeElement("LEARNQUICK");
				learnModeV.removeElement("LEARNCAR");
				for (int i = 0; i < learnModeV.size(); i++) {
					String learnMode = (String) learnModeV.get(i);
					sysDataDb.removeProperty(learnMode + "_REPEATENWORDCOUNT");
					sysDataDb.removeProperty(learnMode + "_REPEATHUWORDCOUNT");
					sysDataDb.removeProperty(learnMode + "_REPEATENEXAMPLECOUNT");
					sysDataDb.removeProperty(learnMode + "_REPEATHUEXAMPLECOUNT");
				}
			}
			if (upgraded && !MyUtilBase.isEmpty(lastInstallVersion) && MyUtilBase.compare(lastInstallVersion, "8.0.0") <= 0) {
				// Databases are opened first when none are loaded, before the category
				// recalculation.
				if (MyDbUtil.wlV == null || MyDbUtil.wlV.size() == 0) {
					MyDbUtil.openDatabases();
				}
				MyLearnUtil.recalculateAllCategories(null, true);
			}
			if (upgraded && !MyUtilBase.isEmpty(lastInstallVersion) && MyUtilBase.compare(lastInstallVersion, "8.6.0") <= 0) {
				if (MyDbUtil.wlV == null || MyDbUtil.wlV.size() == 0) {
					MyDbUtil.openDatabases();
				}
				MyDataStore ds = sysDataDb.getLearnCategories(MyLearnProperties.CUSTOM, null, true);
				for (int i = 0; i < ds.getRowCount(); i++) {
					String category_code = ds.getStringValueAt(i, "category_code");
					// A CUSTOM category is deleted only when its name is empty, its code is not
					// empty and it has no detail rows; the CUSTOM totals are recalculated
					// afterwards.
					if (MyUtilBase.isEmpty(ds.getStringValueAt(i, "name")) && !MyUtilBase.isEmpty(category_code)
							&& sysDataDb.getLearnCategoryDetailCount(MyLearnProperties.CUSTOM, category_code, null) == 0) {
						sysDataDb.deleteLearnCategory(MyLearnProperties.CUSTOM, category_code, true);
					}
				}
				MyLearnUtil.recalculateAllCategories(MyLearnProperties.CUSTOM, true);
			}
			if (upgraded && !MyUtilBase.isEmpty(lastInstallVersion) && MyUtilBase.compare(lastInstallVersion, "8.8.0") <= 0) {
				if (MyDbUtil.wlV == null || MyDbUtil.wlV.size() == 0) {
					MyDbUtil.openDatabases();
				}
				// This pass removes CUSTOM categories whose code is null or empty, which the
				// name-based pass above never deletes.
				String sql = "DELETE FROM learncategory WHERE module_code='CUSTOM' and (category_code IS NULL or category_code='')";
				sysDataDb.execSQL(sql);
				MyLearnUtil.recalculateAllCategories(MyLearnProperties.CUSTOM, true);
			}

			// Writing the current version here makes upgraded false on the next start, so each
			// migration runs once. If a migration throws, this write is skipped and the migrations
			// run again on the next start. A first install has no stored version, so it runs no
			// migration and is only recorded.
			if (MyUtilBase.isEmpty(lastInstallDate) || MyUtilBase.isEmpty(lastInstallVersion)
					|| !MyExtensions.equals("4.5.0", lastInstallVersion)) {
				Date dateTime = today;
				sysDataDb.setProperty("INSTALL_LAST_DATETIME", MyUtilBase.getInstallDateTimeString(dateTime));
				sysDataDb.setProperty("INSTALL_LAST_VERSION", "4.5.0");
				sysDataDb.updateEmptyDisplayedDateTime();
			}

		} catch (Exception ex) {
			MyUtil.msgError(ex);
		}

	}

	public static int getDaysFromLastInstall() {
		// Returns whole days from the stored last install date to now, or 0 when the date is
		// missing or cannot be parsed.
		String lastInstallDate = sysDataDb.getProperty("INSTALL_LAST_DATETIME");
		if (!MyUtilBase.isEmpty(lastInstallDate)) {
			Date lastInstallDateTime = MyUtilBase.getInstallDateTime(lastInstallDate);
			if (lastInstallDateTime != (Date) null) {
				Date nextInstallDateTime = MyUtilBase.getTodayNow();
				int dayDiff = MyUtilBase.getDateDiffInDay(lastInstallDateTime, nextInstallDateTime);
				return dayDiff;
			}
		}
		return 0;
	}

	public static int getDaysFromFirstInstall() {
		// Same count as getDaysFromLastInstall, but starting from the first install date.
		String firstInstallDate = sysDataDb.getProperty("INSTALL_DATETIME");
		if (!MyUtilBase.isEmpty(firstInstallDate)) {
			Date firstInstallDateTime = MyUtilBase.getInstallDateTime(firstInstallDate);
			if (firstInstallDateTime != (Date) null) {
				Date nextInstallDateTime = MyUtilBase.getTodayNow();
				int dayDiff = MyUtilBase.getDateDiffInDay(firstInstallDateTime, nextInstallDateTime);
				return dayDiff;
			}
		}
		return 0;
	}

    public static void setInternetProxy(bool withCheck)
    {
        try
        {
            String httpProxyHost = sysDataDb.getProperty("http.proxyHost");
            String httpProxyPort = sysDataDb.getProperty("http.proxyPort");
            String httpProxyUser = sysDataDb.getProperty("http.proxyUser");
            String httpProxyPassword = sysDataDb.getProperty("http.proxyPassword");
            bool isSet = true;
            // When withCheck is false the proxy is set even with no stored host; missing host,
            // port, user or password values become empty strings.
            if (withCheck && MyUtilBase.isEmpty(httpProxyHost))
            {
                isSet = false;
            }
            if (isSet)
            {
                // The address is built as host:port, the second constructor argument makes local
                // addresses bypass the proxy, and the stored user and password are always attached
                // as credentials.
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(MyUtilBase.isNull(httpProxyHost, "") + ":" + MyUtilBase.isNull(httpProxyPort, ""), true)
                {
                    Credentials = new System.Net.NetworkCredential(MyUtilBase.isNull(httpProxyUser, ""), MyUtilBase.isNull(httpProxyPassword, ""))
                };
            }
        }
        catch (Exception ex)
        {
            MyUtil.msgError(ex);
        }
    }

    public static bool isDatabaseDirWritable(bool withMessageBox)
    {
        return isDirWritable(MyUtilBase.getAbsolutePath(MyDbUtil.getDatabasePath()), withMessageBox);
    }
    public static bool isRunDirWritable(bool withMessageBox)
    {
        return isDirWritable(MyUtilBase.getAbsolutePath(MyDbUtil.getRunPath()), withMessageBox);
    }
    public static bool isRunConfigDirWritable(bool withMessageBox)
    {
        return isDirWritable(MyUtilBase.getAbsolutePath(MyDbUtil.getConfigRunPath()), withMessageBox);
    }
    public static bool isDirWritable(String dirStr, bool withMessageBox)
    {
        return isDirWritable(new File(dirStr), withMessageBox);
    }

    /// <summary>
    /// Tests write access by writing "test" to a temporary file in the folder. Any leftover probe
    /// file is deleted first, and the new one is closed and deleted afterwards. Only an exception
    /// while creating or writing the file makes the result false; errors while closing or deleting
    /// are ignored.
    /// </summary>
    public static bool isDirWritable(File dir, bool withMessageBox)
    {
        String dirAbsolutePath = MyUtilBase.getAbsolutePath(dir);
        File tempFile = new File(dirAbsolutePath + File.separator + "tempPermission.temp");
        try
        {
            tempFile.delete();
        }
        catch (Exception) { }
        bool result = true;
        String exMsg = "";
        System.IO.StreamWriter fos = null;
        try
        {
            fos = new System.IO.StreamWriter(tempFile.getFullName(), false);
            fos.Write("test");
        }
        catch (Exception ex)
        {
            result = false;
            exMsg = MyUtil.getExceptionMessage(ex);
        }
        finally
        {
            if (fos != null)
            {
                try
                {
                    fos.Close();
                    tempFile.delete();
                }
                catch (Exception) { }
            }
        }
        // The message is shown only when the write failed and the caller asked for it; it names
        // the folder and includes the exception text.
        if (!result & withMessageBox)
        {
            MyUtil.msgInfo("", (MyUtil.fordit("You_don_t_have_permissions_to_write_into_the_following_directory_")
                    + "\n" + dirAbsolutePath + "\n\n" + exMsg));
        }
        return result;
    }
    /// <summary>
    /// The platform answers are fixed: this build always reports a PC and never Android or iOS.
    /// </summary>
    public static bool isGoogleAndroidPlatform()
    {
        bool result = false;
        return result;
    }

    public static bool isAndroid()
    {
        return false;
    }

    public static bool isPC()
    {
        return true;
    }

    public static bool isIOS()
    {
        return false;
    }

    public static String getProgramType()
    {
        // Returns the four-letter pair code, checking the flags in the same order as the title
        // selection, with "ENHU" as the fallback.
        if (AppConstants.isENRU_VERSION)
        {
            return "ENRU";
        }
        else if (AppConstants.isENDE_VERSION)
        {
            return "ENDE";
        }
        else if (AppConstants.isENSK_VERSION)
        {
            return "ENSK";
        }
        else if (AppConstants.isDEHU_VERSION)
        {
            return "DEHU";
        }
        else
        {
            return "ENHU";
        }
    }

    public static void decreaseRegDays()
	{
		// Holds MyCon.syncVar for the whole pass, so pending registration changes are saved, the
		// records walked and saved again without another holder of that lock in between.
		lock (MyCon.syncVar) {
			try {
				MyRegUtil.myReg.saveRecordsIfChanged();
				// The cached record list is cleared before getInstalledRecords is called, so the
				// loop does not use the earlier value.
				MyRegUtil.installedRecordsV = null;
				MyVector myRegRecordList = MyRegUtil.getInstalledRecords();
				for (int j = 0; j < myRegRecordList.size(); j++) {
					MyRegRecord curRecord = (MyRegRecord) myRegRecordList.get(j);
					bool isRecordDecrease = true;
					bool isShareware = false;
					if (MyExtensions.equals(MyModule.getPrgSharewareType(), curRecord.shareware)) {
						isShareware = true;
					}
					// A record of the program's shareware type is skipped while the program is not
					// in shareware registration mode; every other record has its days lowered and
					// its counter raised.
					if (isShareware && !MyRegUtil.isPrgRegModeShareware()) {
						isRecordDecrease = false;
					}
					if (isRecordDecrease) {
						MyRegUtil.myReg.decreaseDay(curRecord.shareware);
						MyRegUtil.myReg.increaseCounter(curRecord.shareware);
					}
				}
				MyRegUtil.myReg.saveRecordsIfChanged();
			} catch (Exception ex) {
				MyUtil.msgError(ex);
			}
		}
	}

}}

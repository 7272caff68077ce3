/*
 * Starts the application and runs the check-then-download flow that comes before a word module is
 * opened. InitApp runs in a fixed order: error log path, temp folder and save list, system
 * properties, play panel, databases, dialog manager, first page, then window title and update
 * check. The download methods all show their dialogs through TormeNiaMain.myDialogManager, so they
 * need InitApp to have run first. runWithDownloadCheck looks up the module's download site and
 * either goes straight to runWithDownloadCheck2 or first refreshes the site's XML in a dialog.
 * runWithDownloadCheck2 asks whether to download, and startDownloadFileRefreshDialog does the
 * download. Each path ends by calling okRunnable or errorRunnable, or neither.
 */
using System;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Media.TextFormatting;
using System.Resources;

using LanguageResources;
using Microsoft.Win32;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;


namespace TormeNia.Main {
class AppUIUtil
{
    /// <summary>
    /// Set by InitApp from the same flag chain that sets the window title, then passed to the
    /// update checker.
    /// </summary>
    private static String UPDATE_CHECK_URL;

    public static MyLearnPlayPanel myLearnPlayPanel { get; set; }
    public static MySearchPage mySearchPanel { get; set; }
    public static void InitApp(TormeNiaMain main) {

		// Errors are logged under the user home path in an "errorlog" folder, which is set before
		// any later step can fail.
		MyUtil.setErrorLogName(MyDbUtil.getUserHomePath() +File.separator
                        + "errorlog" +File.separator + "errorlog.txt");
		try {
			// Creates the folder that holds the second install temp path if that path does not
			// exist yet; any failure is ignored and startup goes on.
			File dir = new File(MyDbUtil.getInstallTemp2_Path());
			if (!dir.exists()) {
				Directory.CreateDirectory(dir.getDirectoryName());
			}
		} catch (Exception) { }

        // initSysProperties, called below, assigns a new vector of its own to saveFileNameV, so
        // these three entries do not last past that call.
        MyRegUtil.myReg.saveFileNameV = new MyVector();
		MyRegUtil.myReg.saveFileNameV.Add(MyDbUtil.getInstallTemp1_Path());
		MyRegUtil.myReg.saveFileNameV.Add(MyDbUtil.getInstallTemp2_Path());
		MyRegUtil.myReg.saveFileNameV.Add(MyDbUtil.getUserHomePath()
				+ File.separator + "edmodule.db");

		try {
			// Opens or creates the system settings database and runs version migrations; a failure
			// is shown and startup still goes on.
			AppUtil.initSysProperties();
		} catch (Exception ex) {
			MyUtil.msgError(ex);
		}

		myLearnPlayPanel = new MyLearnPlayPanel();

		try {
			// A database failure is shown but does not stop startup, so later code can run with no
			// databases open.
			MyDbUtil.openDatabases();
		} catch (Exception ex) {
			MyUtil.msgError(ex);
		}

		// Set even when the steps above reported errors.
		AppUtil.appStarted = true;

        // Every dialog in the download flow below is created through this manager.
        TormeNiaMain.myDialogManager = new DialogManager(main, main.Dispatcher);

        // The switcher needs its target window before the first Switch call can show MainPage.
        MyPageSwitcher.PageSwitcher = main;
        MyPageSwitcher.Switch(new MainPage());

        // Flags are tested in the same order as AppUtil.getProgramType, and the first true one
        // wins; when none is set the ENHU title and update address are used, which matches
        // AppConstants.isENHU_VERSION.
        if (AppConstants.isENRU_VERSION) {
            main.Title = LanguageResources.Resources.app_name_enru;
            UPDATE_CHECK_URL = "http://www.vocabtrainer.example/download_ru/module/ru_update.xml";
        }
        else if (AppConstants.isENDE_VERSION)
        {
            main.Title = LanguageResources.Resources.app_name_ende;
            UPDATE_CHECK_URL = "http://www.vocabtrainer.example/download_de/module/de_update.xml";
        }
        else if (AppConstants.isENSK_VERSION)
        {
            main.Title = LanguageResources.Resources.app_name_ensk;
            UPDATE_CHECK_URL = "http://www.vocabtrainer.example/download_sk/module/sk_update.xml";
        }
        else if (AppConstants.isDEHU_VERSION)
        {
            main.Title = LanguageResources.Resources.app_name_dehu;
            UPDATE_CHECK_URL = "http://www.vocabtrainer.example/download_dehu/module/dehu_update.xml";
        }
        else
        {
            main.Title = LanguageResources.Resources.app_name_enhu;
            UPDATE_CHECK_URL = "http://www.hu-vocabtrainer.example/download/module/hu_update.xml";
        }

        MyUpdateChecker updateChecker = new MyUpdateChecker();
        // The current program version goes with the address so the checker has something to
        // compare against.
        updateChecker.CheckUpdate(UPDATE_CHECK_URL, MyRegUtil.getProgramVersion());
    }

    ///////////////////////////////////////////////////////////
    public static void startUpdateFromXMLProcess(Action okRunnable, Action errorRunnable, MyDownloadSite curSite, String modulCode
            , bool displayIOException)
    {
        // The dialog object gets its own dialog handle right after creation, so it can close
        // itself or raise the dialog's events while DoJob runs.
        MyDownloadXMLRefreshDialog refreshDialogObject = new MyDownloadXMLRefreshDialog(curSite, false
                , displayIOException);
        ICustomContentDialog refreshDialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(refreshDialogObject);
        refreshDialogObject.Dialog = refreshDialog;
        // Cancel is the only event wired here, so the flow moves on to the download question only
        // when the refresh dialog raises Cancel.
        refreshDialog.Cancel += () =>
        {
            refreshDialog.Close();
            // The follow-up runs through the dispatcher at ContextIdle priority, after the closed
            // dialog's higher-priority work is done.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                runWithDownloadCheck2(okRunnable, errorRunnable, curSite, modulCode);
            }), DispatcherPriority.ContextIdle);
        };
        refreshDialog.Show();
        // DoJob is posted rather than called, so the dialog is shown before the XML refresh
        // starts.
        MyUtil.post(new Action(delegate ()
        {
            refreshDialogObject.DoJob();
        }));
    }
    /// <summary>
    /// Same as the four-argument overload with the flag set to true.
    /// </summary>
    public static void runWithDownloadCheck(Action okRunnable, Action errorRunnable, String selectedModuleCode)
    {
        runWithDownloadCheck(okRunnable, errorRunnable, selectedModuleCode, true);
    }
    public static void runWithDownloadCheck(Action okRunnable, Action errorRunnable, String selectedModuleCode, bool b)
    {
        MyDownloadSite curSite = MyDownloadSite.getDownloadSiteForModuleCode(selectedModuleCode);
		// An unknown module code shows a toast and returns without calling either runnable.
		if (curSite == null) {
			MyUtil.myToast("Error: " + selectedModuleCode);
			return;
		}
		curSite.stopInterface = null;

        // With no downloaded modules recorded, the site's module and price lists are loaded from
        // their XML first.
        if (curSite.downloadedModuleV.Count == 0)
        {
            curSite.loadModuleXML();
            curSite.loadPriceXML();
        }

        // Fast path: the site has a download id and both lists were refreshed today, so the XML
        // refresh is skipped and the download question is asked at once.
        if (curSite.download_id > 0 && curSite.isTodayFreshedPrice() && curSite.isTodayFreshedModule())
        {
            runWithDownloadCheck2(okRunnable, errorRunnable, curSite, selectedModuleCode);
        }
        else
        {
            MyUtil.post(new Action(delegate ()
            {
                MyWordLearningDbFile wordDb = null;
                // "CUSTOM" has no word database lookup here, so wordDb stays null for it.
                if (!MyExtensions.equals("CUSTOM", selectedModuleCode))
                {
                    wordDb = MyDbUtil.getWordDb(selectedModuleCode);
                }
                // Errors from the refresh are hidden when the module can be used without it: the
                // site already lists downloaded modules, the code is "CUSTOM", or the local word
                // database has rows. Otherwise they are shown.
                if (curSite.downloadedModuleV.size() > 0 || MyExtensions.equals("CUSTOM", selectedModuleCode)
                        || (wordDb != null && wordDb.englishWordDS.getRowCount() > 0))
                {
                    Action okRunnable2 = new Action(delegate ()
                    {
                        try
                        {
                            runWithDownloadCheck2(okRunnable, errorRunnable, curSite, selectedModuleCode);
                        }
                        catch (Exception e)
                        {
                            MyUtil.msgError(e);
                        }
                    });
                    startUpdateFromXMLProcess(okRunnable, errorRunnable, curSite, selectedModuleCode, /*displayIOException*/ false);
                }
                else
                {
                    startUpdateFromXMLProcess(okRunnable, errorRunnable, curSite, selectedModuleCode, /*displayIOException*/ true);
                }
            }));
        }
    }
    private static void runWithDownloadCheck2(Action okRunnable, Action errorRunnable, MyDownloadSite curSite, string selectedModuleCode)
    {
        curSite.stopInterface = null;
        MyDownloadStatus downloadStatus = new MyDownloadStatus(curSite);
        // A download is offered when anything is pending for the empty key, for "MIN", or for the
        // selected module.
        if (downloadStatus.isNeedToDownload("") || downloadStatus.isNeedToDownload("MIN")
                || downloadStatus.isNeedToDownload(selectedModuleCode))
        {
            IMessageDialog msgYesNoDialog;
            bool hasNoListener = false;
            // When the module can be used without downloading, No becomes "Next" and still opens
            // the module through okRunnable. When the download is required, No only closes the
            // dialog and neither runnable runs.
            if (!downloadStatus.mustDownload(selectedModuleCode))
            {
                hasNoListener = true;
            }

            String msg = "";
            // Message choice: a pending refresh comes first, then a needed download of a
            // registered module, and any other case is treated as free word lists.
            if (downloadStatus.isNeedToRefresh("MIN") || downloadStatus.isNeedToRefresh(selectedModuleCode))
            {
                msg = MyUtil.fordit("Start update of purchased modules and audio files?");
            }
            else if (downloadStatus.isNeedToDownload(selectedModuleCode)
                    && downloadStatus.isRegistered(selectedModuleCode))
            {
                msg = MyUtil.fordit("Start download of purchased modules and audio files?");
            }
            else
            {
                msg = MyUtil.fordit("Start download of free word lists and audio files?");
            }
            if (downloadStatus.mustDownload(selectedModuleCode))
            {
                msg += "\n(" + MyUtil.fordit("The module can not be used without download") + ")";
            }
            float size = 0.0f;
            // The size reported by the status is shown in MB with 2 passed as the precision
            // argument.
            size += downloadStatus.needToDownloadSize();
            msg += "\n" + MyUtil.fordit("Download size") + ": "
                    + MyUtilBase.floatToString(size, 2) + " MB";

            msgYesNoDialog = TormeNiaMain.myDialogManager.CreateMessageDialog(msg, DialogMode.YesNo);
            msgYesNoDialog.YesText = LanguageResources.Resources.Yes;
            if (hasNoListener)
            {
                msgYesNoDialog.NoText = LanguageResources.Resources.Next;
            }
            else
            {
                msgYesNoDialog.NoText = LanguageResources.Resources.No;
            }
            // Yes closes the question and opens the file download dialog, which then decides
            // between okRunnable and errorRunnable.
            msgYesNoDialog.Yes += () =>
            {
                msgYesNoDialog.Close();
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    startDownloadFileRefreshDialog(okRunnable, errorRunnable, curSite, selectedModuleCode);
                }), DispatcherPriority.ContextIdle);
            };
            msgYesNoDialog.No += () =>
            {
                msgYesNoDialog.Close();
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (hasNoListener && okRunnable != null)
                    {
                        okRunnable();
                    }
                }), DispatcherPriority.ContextIdle);
            };
            msgYesNoDialog.Show();
        }
        else
        {
            // Nothing needs downloading, so the caller's action runs right away; a null okRunnable
            // is skipped.
            if (okRunnable != null)
            {
                okRunnable();
            }
        }
    }
    /// <summary>
    /// Cancel on the file download dialog runs okRunnable; No, raised when the download fails or is
    /// stopped, closes it and runs errorRunnable, so the module is not opened.
    /// </summary>
    private static void startDownloadFileRefreshDialog(Action okRunnable, Action errorRunnable, MyDownloadSite curSite,
        string module_code)
    {
        // Built to stop all downloads on the first error and to show IO exceptions.
        MyDownloadFileRefreshDialog refreshDialogObject = new MyDownloadFileRefreshDialog(curSite,
                /*stopAllWhenError*/ true, /*displayIOException*/ true);
        ICustomContentDialog refreshDialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(refreshDialogObject);
        refreshDialogObject.Dialog = refreshDialog;
        refreshDialog.Cancel += () =>
        {
            refreshDialog.Close();
            if (okRunnable != null)
            {
                okRunnable();
            }
        };
        refreshDialog.No += () =>
        {
            refreshDialog.Close();
            if (errorRunnable != null)
            {
                errorRunnable();
            }
        };
        refreshDialog.Show();
        // DoJob is called right after Show here, not posted as in startUpdateFromXMLProcess.
        refreshDialogObject.DoJob();
    }

}}

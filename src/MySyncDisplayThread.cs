/*
 * Decides when the learning data should be synchronised and drives each run, then turns the sync
 * engine's progress callbacks into toasts. checkSync throttles itself and counts pending rows to
 * decide whether to start a run. It then either starts one silently or shows the ask dialog.
 * startSync, startSync2 and start form a chain: email check, download check, module database
 * updates, then one MySync run. That run calls back into displayMessage on this instance. The
 * static currentThread field lets only one run be active, and NEED_RECALCULATE_LEARNCATEGORY
 * carries the need to rebuild categories from a sync callback to the next run or to afterSync.
 */
using System;
using System.Windows;

namespace TormeNia.Main
{
    public class MySyncDisplayThread : MyStopInterface
    {
        /// <summary>
        /// Holds the instance whose start() is running; while it is non-null, any further start()
        /// only shows a toast and returns.
        /// </summary>
        public static MySyncDisplayThread currentThread = null;
        private bool isSilent;

        /// <summary>
        /// Milliseconds value of the last check that actually launched a sync or the ask dialog;
        /// checks that launch nothing leave it unchanged.
        /// </summary>
        private static long lastSyncCheckTime = 0;

        /// <summary>
        /// When true, checkSync never shows the ask dialog in non-automatic mode; automatic mode
        /// ignores it.
        /// </summary>
        public static bool wasCancelledSyncAsk = false;

        public MySyncDisplayThread(bool isSilent) :base()
        {
            this.isSilent = isSilent;
        }

        /// <summary>
        /// Can be called repeatedly, since it returns early within 300000 ms (five minutes) of the
        /// last check that launched something. For example, with the last launch at 1000000 and now
        /// at 1200000 the difference is 200000, so nothing happens. Errors are reported to the
        /// user, not thrown.
        /// </summary>
        public static void checkSync()
        {
            try
            {
                long now = MySystem.currentTimeMillis();
                if ((now - lastSyncCheckTime) < 300000)
                {
                    return;
                }
                Date lastSyncDate = null;

                string lastSyncDateStr = AppUtil.sysDataDb.getProperty("LAST_SYNC_DATETIME");
                if (!MyUtilBase.isEmpty(lastSyncDateStr))
                {
                    lastSyncDate = MyUtilBase.getInstallDateTime(lastSyncDateStr);
                }

                int needSyncCount = 0;
                // Once a previous sync exists, only learnword rows count: first the ones with a
                // known_datetime, and if there are none, all pending learnword rows, with fewer
                // than 5 treated as none. For example, 3 pending unknown words give 0, so only the
                // 180 minute rule below can start a sync.
                if (!MyUtilBase.isEmpty(lastSyncDateStr))
                {
                    needSyncCount = getSyncUploadCount(true, true);
                    if (needSyncCount == 0)
                    {
                        // megnézi, hogy már, hány szó kész lett
                        needSyncCount = getSyncUploadCount(true, false);
                        if (needSyncCount < 5)
                        {
                            needSyncCount = 0;
                        }
                    }
                }
                else
                {
                    // Before any sync has happened, pending rows in every sync table count, but
                    // learnword rows only if they have a known_datetime.
                    needSyncCount = getSyncUploadCount(false, true);
                }

                bool needSync = false;
                if (needSyncCount > 0)
                {
                    needSync = true;
                }

                // A sync is also due when the last one was 180 minutes or more ago, even with
                // nothing pending.
                if (lastSyncDate != null && MyUtilBase.getDateDiffInMinute(lastSyncDate, MyUtilBase.getTodayNow()) >= 180)
                {
                    needSync = true;
                }

                string syncAuto = AppUtil.sysDataDb.getProperty("SYNC_AUTO", "OFF");
                bool isAutoSync = false;
                if ("ON".Equals(syncAuto))
                {
                    isAutoSync = true;
                }

                // Automatic mode starts a silent sync directly; otherwise the dialog is shown only
                // if the user has not cancelled it this session and SYNC_AUTO_ASK is YES.
                if (isAutoSync)
                {
                    if (needSync)
                    {
                        lastSyncCheckTime = now;
                        MySyncDisplayThread.startSync(true);
                    }
                }
                else
                {
                    if (!wasCancelledSyncAsk)
                    {
                        string syncAutoAsk = AppUtil.sysDataDb.getProperty("SYNC_AUTO_ASK", "YES");
                        if ("YES".Equals(syncAutoAsk))
                        {
                            if (needSync)
                            {
                                lastSyncCheckTime = now;
                                Main.MySyncStartDialog dlg = new Main.MySyncStartDialog(true);
                                dlg.show();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), ex);
            }
        }

        /// <summary>
        /// Entry point for a sync run. Without a stored USEREMAIL it shows an error and the login
        /// dialog, whose callback calls startSync again with the same isSilent once the login
        /// completes. Otherwise it hands startSync2 to runWithDownloadCheck; the cancel action does
        /// nothing.
        /// </summary>
        public static void startSync(bool isSilent)
        {
            try
            {
                if (MyUtilBase.isEmpty(AppUtil.sysDataDb.getProperty("USEREMAIL")))
                {
                    MyUtil.msgError("**", LanguageResources.Resources.You_must_fill_in_the_email_field_);
                    Main.MyRegCodeLoginDialog dlg = new Main.MyRegCodeLoginDialog(
                        delegate()
                        {
                            try
                            {
                                MySyncDisplayThread.startSync(isSilent);
                            }
                            catch (Exception ex)
                            {
                                MyUtil.msgError(ex);
                            }
                        }
                        );
                    dlg.show();
                    return;
                }

                Action actionDownloadExec = null, actionDownloadIfCancel = null;
                actionDownloadExec = delegate()
                {
                    try
                    {
                        MySyncDisplayThread.startSync2(isSilent);
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                };
                actionDownloadIfCancel = delegate()
                {
                };
                AppUIUtil.runWithDownloadCheck(actionDownloadExec, actionDownloadIfCancel, "MIN", false);
            }
            catch (Exception ex)
            {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), ex);
            }
        }

        /// <summary>
        /// Stops with an error when MyDbUtil.wlV is empty. If any module database needs updating,
        /// it runs the updates in a progress dialog and then calls startSync again, so the whole
        /// chain repeats until no update is reported. Only then does a new instance run start().
        /// </summary>
        public static void startSync2(bool isSilent)
        {
            try
            {
                if (MyDbUtil.wlV.size() == 0)
                {
                    MyUtilBase.msgError(MyUtil.fordit("Synchronization_failed"));
                    return;
                }

                string need_recalc = AppUtil.sysDataDb.getProperty("NEED_RECALCULATE_LEARNCATEGORY", "N");
                // Clears a pending category recalculation before syncing; the flag is set by
                // displayMessage when category tables changed in an earlier run.
                if ("Y".Equals(need_recalc))
                {
                    // előfordult már, hogy felrajzolás proikor hibát dob kategória vagy learn word hiány miatt
                    // akkor kikényszeríjük, mert kellenek a kategóriák, és a kategória statisztikák
                    MyLearnUtil.recalculateAllCategories(null, true);
                    AppUtil.sysDataDb.setProperty("NEED_RECALCULATE_LEARNCATEGORY", "N");
                }

                bool isAnyToDownloadDb = false;
                // Stops at the first module that reports an update with the false argument; the
                // update pass below then calls every module with true.
                for (int i = 0; i < MyDbUtil.wlV.size(); i++)
                {
                    if (MyLearnUtil.checkAndUpdateCurrentDb(((MyWordLearningDbFile)MyDbUtil.wlV.get(i)).getModuleCode(), false))
                    {
                        isAnyToDownloadDb = true;
                        break;
                    }
                }
                if (isAnyToDownloadDb)
                {
                    Action runRunnable = delegate()
                    {
                        try
                        {
                            for (int i = 0; i < MyDbUtil.wlV.size(); i++)
                            {
                                MyLearnUtil.checkAndUpdateCurrentDb(((MyWordLearningDbFile)MyDbUtil.wlV.get(i)).getModuleCode(), true);
                            }
                            // The restart is posted so it runs after the update loop, not inside
                            // the progress dialog's work.
                            MyUtil.post(delegate()
                            {
                                try
                                {
                                    MySyncDisplayThread.startSync(isSilent);
                                }
                                catch (Exception ex)
                                {
                                    MyUtil.msgError(ex);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            MyUtil.msgError(ex);
                        }
                    };

                    MyUtil.post(delegate()
                    {
                        MyProgressDialog prDlg = new MyProgressDialog(runRunnable);
                        prDlg.showDialog();
                    });
                }
                else
                {
                    MySyncDisplayThread thread = new MySyncDisplayThread(isSilent);
                    thread.start();
                }
            }
            catch (Exception ex)
            {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), ex);
            }
        }

        /// <summary>
        /// Sets currentThread before the image upload and the sync, and clears it on every path:
        /// when the image upload fails, and after either catch block. MySync gets this instance so
        /// that displayMessage receives its progress. An InvalidOperationException gives a failure
        /// toast and, unless the run is silent, an error asking the user to check the connection.
        /// </summary>
        public void start()
        {
            try
            {
                if (currentThread != null)
                {
                    MyUtil.post(delegate()
                    {
                        MyUtil.myToast(LanguageResources.Resources.Synchronization);
                    });
                    return;
                }
                currentThread = this;

                if (!MySyncSpec.syncImageUpload())
                {
                    currentThread = null;
                    return;
                }

                MySync sync = new MySync(new MySyncTables().syncTableV, this);
                sync.sync();
            }
            catch (System.InvalidOperationException ex)
            {
                MyUtil.post(delegate()
                {
                    MyUtil.myToastInit();
                    MyUtil.myToast(MyUtil.fordit("Synchronization_failed"));
                });

                if (!this.isSilent)
                {
                    string instr = "";
                    MyUtilBase.msgError(LanguageResources.Resources.Please_check_your_internet_connection_and_try_it_again_ + instr);
                }
            }
            catch (Exception ex)
            {
                MyUtil.msgError(ex);
            }
            currentThread = null;
        }
       
        /// <summary>
        /// Always reports that no stop was requested.
        /// </summary>
        public bool isStoppedProcess()
        {
            return false;
        }

        public void stopTheProcess()
        {
        }

        /// <summary>
        /// Progress callback from MySync. Only messages whose first part is "Sync" are handled.
        /// CONNECT, UPLOAD, DOWNLOAD and DELETE become a two-line translated toast with message3
        /// appended after ": "; for example, UPLOAD with message3 "LW" shows the upload text
        /// followed by ": LW". END also runs afterSync(true). CHANGEDTABLE shows nothing, and
        /// IMPORTSTART, IMPORTEND and unknown codes are ignored.
        /// </summary>
        public void displayMessage(string message1, string message2, string message3, object obj)
        {
            try
            {
                if (!"Sync".Equals(message1))
                {
                    return;
                }

                string str = "";
                if ("CONNECT".Equals(message2))
                {
                    str = MyUtil.fordit("Synchronization");
                    str += "\n" + MyUtil.fordit("Connect");
                }
                else
                {
                    if ("UPLOAD".Equals(message2))
                    {
                        str = MyUtil.fordit("Synchronization");
                        str += "\n" + MyUtil.fordit("Upload");
                    }
                    else
                    {
                        if ("DOWNLOAD".Equals(message2))
                        {
                            str = MyUtil.fordit("Synchronization");
                            str += "\n" + MyUtil.fordit("Download");
                        }
                        else
                        {
                            // Here message3 is a table name, and str stays empty, so no toast is
                            // shown; the flag is cleared by startSync2 or afterSync.
                            if ("CHANGEDTABLE".Equals(message2))
                            {
                                // Ha hozzáadódik, módosul, vagy törlődik indexből szó, akkor felrajzoláskor teljesen 
                                // újra kell számítanani, ezért felippantjuk ezt a property-t
                                if (MyUtilBase.equalsIgnoreCase("learncategory", message3) || MyUtilBase.equalsIgnoreCase("learncategory_detail", message3))
                                {
                                    AppUtil.sysDataDb.setProperty("NEED_RECALCULATE_LEARNCATEGORY", "Y");
                                }
                            }
                            else
                            {
                                if ("DELETE".Equals(message2))
                                {
                                    str = MyUtil.fordit("Synchronization");
                                    str += "\n" + MyUtil.fordit("Delete");
                                }
                                else
                                {
                                    if ("IMPORTSTART".Equals(message2))
                                    {
                                        return;
                                    }
                                    else
                                    {
                                        if ("IMPORTEND".Equals(message2))
                                        {
                                            return;
                                        }
                                        else
                                        {
                                            if ("END".Equals(message2))
                                            {
                                                MyUtil.myToastInit();
                                                str = MyUtil.fordit("Synchronization_is_finished");

                                                afterSync(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (!MyUtilBase.isEmpty(str))
                {
                    string s1 = str;
                    if (!MyUtilBase.isEmpty(message3))
                    {
                        s1 += ": " + message3;
                    }
                    string final_str = s1;

                    MyUtil.post(delegate()
                    {
                        MyUtil.myToast(final_str);
                    });
                }

            }
            catch (Exception ex)
            {
                MyUtil.msgError(ex);
            }
        }

        /// <summary>
        /// Counts all pending learnword rows, whether known or not.
        /// </summary>
        public static int getSyncUploadCount()
        {
            return getSyncUploadCount(true, false);
        }

        /// <summary>
        /// Sums the pending row count over the sync tables. A row is pending when its mod_up_id is
        /// 0 or greater than the stored DEV_UP_ID. For example, with DEV_UP_ID 40, rows with
        /// mod_up_id 0 or 41 and above are counted. onlyLearnWord skips every table other than
        /// learnword. onlyKnownFromLearnWord further limits learnword to rows with a
        /// known_datetime.
        /// </summary>
        public static int getSyncUploadCount(bool onlyLearnWord, bool onlyKnownFromLearnWord)
        {
            MySyncTables syncTables = new MySyncTables();
            string sysDeviceDataUploadId = AppUtil.sysDataDb.getProperty("DEV_UP_ID", "0");
            MyVector tableV = syncTables.syncTableV;
            int n = 0;
            for (int i = 0; i < tableV.size(); i++)
            {
                MySyncTable syncTable = (MySyncTable)tableV.get(i);
                string sql = "SELECT count(*) ";
                sql += " FROM " + syncTable.table + " WHERE (mod_up_id = 0 or mod_up_id > " + sysDeviceDataUploadId + ")";

                // Table-specific filters such as the CUSTOM module limit on the category detail
                // table also apply to the count.
                if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                {
                    sql += " and "+syncTable.plusWhere;
                }

                if (onlyLearnWord && !MyUtilBase.equalsIgnoreCase("learnword", syncTable.table))
                {
                    continue;
                }
                if (onlyKnownFromLearnWord && MyUtilBase.equalsIgnoreCase("learnword", syncTable.table))
                {
                    sql += " and known_datetime IS NOT NULL";
                }

                MyVector paramV = new MyVector();
                paramV.addAgain(1);
                MyDataStore ds = syncTable.db.query(sql, paramV);
                long cnt = 0;
                // An empty or missing result and non-positive counts add nothing.
                if (ds != null && ds.getRowCount() > 0)
                {
                    cnt = ds.getIntegerValueAt(0, 0);
                }
                if (cnt > 0)
                {
                    n += (int)cnt;
                }
            }
            return n;
        }

        /// <summary>
        /// Rebuilds all categories if a sync callback flagged category changes, then clears the
        /// flag. When called from a sync run, it also posts a recalculation of category times to
        /// the UI queue, with its own error handling.
        /// </summary>
        public static void afterSync (bool fromSync)
        {
            try
            {
                string need_recalc = AppUtil.sysDataDb.getProperty("NEED_RECALCULATE_LEARNCATEGORY", "N");
                if ("Y".Equals(need_recalc))
                {
                    // előfordult már, hogy felrajzolás proikor hibát dob kategória vagy learn word hiány miatt
                    // akkor kikényszeríjük, mert kellenek a kategóriák, és a kategória statisztikák
                    MyLearnUtil.recalculateAllCategories(null, true);
                    AppUtil.sysDataDb.setProperty("NEED_RECALCULATE_LEARNCATEGORY", "N");
                    MyUtil.post(delegate()
                    {
                    });
                }
                else
                {
                    MyUtil.post(delegate()
                    {
                    });
                }
                if (fromSync)
                {
                    MyUtil.post(delegate()
                    {
                        try
                        {
                            MyLearnUtil.recalculateCategoriesTimes();
                        }
                        catch (Exception ex)
                        {
                            MyUtil.msgError(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), ex);
            }
        }

        /// <summary>
        /// Posted to the UI queue so it can be called from the sync run; the dialog gets both the
        /// incoming and the local per-table row counts.
        /// </summary>
        public static void showSyncAskForDelete(MyHashMap<string,int> import_tablecountMap, MyHashMap<string, int> localTablesCountMap)
        {
            MyUtil.post(delegate()
            {
                try
                {
                    Main.MySyncAskStartDialog dlg = new Main.MySyncAskStartDialog(import_tablecountMap, localTablesCountMap);
                    dlg.show();
                }
                catch (Exception ex)
                {
                    MyUtil.msgError(MyUtil.fordit("Synchronization"), ex);
                }
            });
        }

    }
}

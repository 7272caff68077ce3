/*
 * Builds the fixed list of synchronised tables, all in the system data database, with remote names
 * prefixed by the language-pair version: LW, LWX, LC, LCD and LST in that order. Word and category
 * tables get insert, delete or where filters that limit which rows take part. deleteLocalData
 * empties these tables, resets the upload id and can refresh the main screens. New instances are
 * created wherever the list is needed, so the version flags and filters are read again each time.
 */
using System;

namespace TormeNia.Main
{
    public class MySyncTables
    {

        public MyVector syncTableV = new MyVector();

        public MySyncTables()
        {
            addTables();
        }


        public void addTables()
        {

            MySysDataDbSQL ddb = AppUtil.sysDataDb;

            string prefix;
            // The flags are checked in order, so the first true one wins; with none set, ENHU_ is
            // used.
            if (AppConstants.isENRU_VERSION)
            {
                prefix = "ENRU_";
            }
            else if (AppConstants.isENDE_VERSION)
            {
                prefix = "ENDE_";
            }
            else if (AppConstants.isENSK_VERSION)
            {
                prefix = "ENSK_";
            }
            else if (AppConstants.isDEHU_VERSION)
            {
                prefix = "DEHU_";
            }
            else
            {
                // default
                prefix = "ENHU_";
            }
            MySyncTable syncTable = new MySyncTable(ddb, prefix + "LW", MySysDataDbSQL.getLearnWordTable());
            // module_code is not synchronised for learnword. Local inserts and deletes are limited
            // to rows containing the generated word code start string.
            syncTable.removeColumn("module_code");

            syncTable.localInsertMustContains = MyLearnUtil.getStartStringOfGeneratedWordCode();
            syncTable.localDeleteMustContains = MyLearnUtil.getStartStringOfGeneratedWordCode();


            syncTableV.add(syncTable);

            syncTable = new MySyncTable(ddb, prefix + "LWX", MySysDataDbSQL.getLearnWordExtTable());
            syncTableV.add(syncTable);

            syncTable = new MySyncTable(ddb, prefix + "LC", MySysDataDbSQL.getLearnCategoryTable());
            // csak a saját kategóriákhoz tartozó értékeket szinkronizálnak le, nem a globá+listásokat
            syncTable.localInsertMustContains = "CUSTOM";

            syncTableV.add(syncTable);

            syncTable = new MySyncTable(ddb, prefix + "LCD", MySysDataDbSQL.getLearnCategoryDetailTable());
            // Limits both the synchronised rows and the pending count from getSyncUploadCount to
            // CUSTOM category details.
            syncTable.plusWhere = "module_code='CUSTOM'";

            syncTableV.add(syncTable);

            syncTable = new MySyncTable(ddb, prefix + "LST", MySysDataDbSQL.getLearnStatTable());
            syncTableV.add(syncTable);

        }

        public static void renumberTableID(MySyncTable syncTable, long from_id, long to_id)
        {


        }

        /// <summary>
        /// Deletes every row of each sync table and of sync_deleted. Sets DEV_UP_ID back to 0, so
        /// afterwards getSyncUploadCount treats every row with a mod_up_id of 0 or above as
        /// pending.
        /// </summary>
        public void deleteLocalData(bool withRefrehPanels)
        {

            for (int i = 0; i < this.syncTableV.size(); i++)
            {
                MySyncTable syncTable = (MySyncTable)this.syncTableV.get(i);
                string sql = "DELETE FROM " + syncTable.table;
                syncTable.db.execSQL(sql);
                sql = "DELETE FROM sync_deleted";
                syncTable.db.execSQL(sql);
            }
            long sysDeviceDataUploadId = MyUtilBase.stringToLong (AppUtil.sysDataDb.getProperty ("DEV_UP_ID", "0"));
            if (sysDeviceDataUploadId > 0)
            {
                sysDeviceDataUploadId = 0;
                AppUtil.sysDataDb.setProperty("DEV_UP_ID", "" + sysDeviceDataUploadId);
            }

            // The refresh is posted to the UI queue: it marks the learn panel for refresh, returns
            // to the main page and reloads it.
            if (withRefrehPanels)
            {
                MyUtil.post(delegate()
                {
                    try
                    {
                        AppUIUtil.myLearnPlayPanel.mustRefresh = true;
                        MyPageSwitcher.BackToMainPage();
                        AppUtil.mainPageInstance.loadMainPanel();
                        AppUIUtil.myLearnPlayPanel.handleNeedRefresh();
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                });
            }
        }


    }

}

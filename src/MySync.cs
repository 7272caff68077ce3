/*
 * Synchronizes the local tables listed in syncTableV with a web server through a series of HTTP
 * GET requests, each answered with tagged text that importXML parses into the import_* fields and
 * errorV. sync() runs the stages in a fixed order: CONNECT, restore and full-upload handling, the
 * delete-confirmation check, server-reserved ids for new rows, stamping pending rows with
 * server_up_id, DELETE_UPLOAD of sync_deleted entries, batched UPLOAD of changed rows, and paged
 * DOWNLOAD applied into the local tables. importXML clears every import_* field on each call, so
 * sync() must call it and then isError after each request and before it reads those fields. Device
 * ids, the upload watermark and related flags are kept in AppUtil.sysDataDb properties, and most
 * local writes are made while holding MyCon.syncVar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using LanguageResources;

namespace TormeNia.Main
{
    public class MySync
    {
        /// <summary>
        /// Special stored dev_up_id value. With it, sync() empties sync_deleted, gives every
        /// mod_dev_id = 0 row the device id and skips the whole upload stage, so the run only
        /// downloads.
        /// </summary>
        public static long DEV_UP_ID_RESTORE_WITH_NO_UPLOAD_FULL_DOWNLOAD = -2;
        public static long DEV_UP_ID_RESTORE_WITH_DELETE_SYNC = -3;

        /// <summary>
        /// Base of every request URL. Each operation then appends the same index.php query prefix
        /// and its own operation parameter.
        /// </summary>
        public static string webUrlStr = "http://www.sync.example/";
        /// <summary>
        /// Rows whose mod_up_id equals this value (0) are the ones the stamping stage gives the
        /// current server_up_id, which moves them into the next upload.
        /// </summary>
        public static long MOD_UP_ID_NEEDTOSEND = 0;
        /// <summary>
        /// Rows with this mod_up_id are not matched by the stamping update, which only picks
        /// mod_up_id = 0. Their negative value also stays below the upload filter mod_up_id &gt;=
        /// dev_up_id + 1 for any dev_up_id of -2 or more.
        /// </summary>
        public static long MOD_UP_ID_DONOTSEND = -100;

        public static long MOD_UP_ID_TEMPRESERVED = -2;

        /// <summary>
        /// Ordered list of MySyncTable descriptors. The order sets the order of names sent on
        /// CONNECT and the order of uploads, and it decides which table counts as last when the
        /// upload batch is flushed.
        /// </summary>
        MyVector syncTableV; // MySyncTable (class)

        /// <summary>
        /// Loaded once in the constructor. An empty value stops sync() before any request is made.
        /// </summary>
        string email;
        /// <summary>
        /// Held in decrypted form and encrypted again with MyRegWeb only when the CONNECT URL is
        /// built.
        /// </summary>
        string password;

        /// <summary>
        /// Sent on CONNECT. It is replaced, and saved as EMAIL_RANDOM, whenever a response carries
        /// a non-empty email_random.
        /// </summary>
        string email_random;

        /// <summary>
        /// Device id. It stays 0 until the server assigns one, and sync() adopts any positive value
        /// the server returns.
        /// </summary>
        int dev_id;
        /// <summary>
        /// Copy of dev_id as it was at construction, never updated. A value of 0 marks a device
        /// that has not synced before, and that is what triggers the delete-confirmation dialog.
        /// </summary>
        int old_dev_id = 0;
        /// <summary>
        /// Upload watermark: rows with mod_up_id &gt;= dev_up_id + 1 are uploaded. At the end of a
        /// complete run it is set to server_up_id. The negative constants above mark restore modes.
        /// </summary>
        long dev_up_id;
        /// <summary>
        /// Upload session id from the CONNECT response. It is stamped into mod_up_id and sent,
        /// together with server_up_id_random, on every later request in the same run.
        /// </summary>
        long server_up_id;
        string server_up_id_random;

        /// <summary>
        /// One downloaded row decoded from an xml_data payload. columnV and sqlValueV are parallel:
        /// entry k is a column name and its value as SQL literal text, which the download stage
        /// pastes into SQL as it is.
        /// </summary>
        public class ImportRow
        {
            public bool isDeleted;
            /// <summary>
            /// Matched case-insensitively against MySyncTable.short_table_name. A row whose name
            /// matches no table aborts the download.
            /// </summary>
            public string short_table;
            /// <summary>
            /// Unique-column values joined with '|'. The value from the last row of a page is sent
            /// back as the paging cursor.
            /// </summary>
            public string table_unique_code;
            public MyVector columnV; // String
            public MyVector sqlValueV; // String
        }

        // import
        int import_dev_id;
        /// <summary>
        /// Every import_* field is reset by importXML at the start of each call, so it describes
        /// only the most recent response. A missing tag leaves 0, "" or false.
        /// </summary>
        long import_dev_up_id;
        string import_email_random;
        long import_server_up_id;
        string import_server_up_id_random;
        /// <summary>
        /// Set by the mere presence of a full_upload tag in the CONNECT response. It starts the
        /// re-stamp and recursive sync(true) path.
        /// </summary>
        bool import_full_upload;
        /// <summary>
        /// Set by a mustcontinue tag in a DOWNLOAD response. It keeps the download loop asking for
        /// another page.
        /// </summary>
        bool import_mustcontinue;
        MyVector importRowV; // MySync.ImportRow
        /// <summary>
        /// Bounds from the reserve tag's from and to attributes. sync() treats 0 as missing and
        /// stops.
        /// </summary>
        long import_reserve_from = 0;
        long import_reserve_to = 0;
        /// <summary>
        /// Server row count for each short table name, taken from tablecount tags. It is summed for
        /// the first-device check and handed to the delete dialog.
        /// </summary>
        MyHashMap<string, int> import_tablecountMap; // String/Integer
        /// <summary>
        /// Set by an ask_for_delete tag. A stored SYNC_ASK_FOR_DELETE of ASK also forces it to
        /// true.
        /// </summary>
        bool import_ask_for_delete = false;

        /// <summary>
        /// May be null. Every progress call checks for that first, and sync() also works without
        /// it.
        /// </summary>
        MyStopInterface stopInterface;

        /// <summary>
        /// importXML replaces this with a fresh vector, so isError and getErrors report only the
        /// last response parsed.
        /// </summary>
        MyVector errorV = new MyVector(1); // ures, ha minden OK volt

        /// <summary>
        /// Reads the stored account and device state. A missing email, or a password that cannot be
        /// decrypted, becomes ""; missing DEV_ID or DEV_UP_ID default to "0"; email_random keeps
        /// whatever getProperty returns.
        /// </summary>
        public MySync(MyVector syncTableV, MyStopInterface stopInterface)
        {
            this.syncTableV = syncTableV;
            this.stopInterface = stopInterface;

            string s;
            s = AppUtil.sysDataDb.getProperty("USEREMAIL");
            if (s == null)
                s = "";
            this.email = s;

            s = AppUtil.sysDataDb.getProperty("USERPW");
            // USERPW is stored encrypted and is decrypted here. A null result is turned into "" on
            // the next step.
            s = MyRegWeb.getDecryptedEmailPassword(s);
            if (s == null)
                s = "";
            this.password = s;

            email_random = AppUtil.sysDataDb.getProperty("EMAIL_RANDOM");

            string syncDevIdStr = AppUtil.sysDataDb.getProperty("DEV_ID", "0");
            this.dev_id = MyUtilBase.stringToInt(syncDevIdStr);
            // Snapshot taken before any server value can overwrite dev_id.
            this.old_dev_id = this.dev_id;

            string syncDevUpIdStr = AppUtil.sysDataDb.getProperty("DEV_UP_ID", "0");
            this.dev_up_id = MyUtilBase.stringToLong(syncDevUpIdStr);
        }

        /// <summary>
        /// Normal entry point, equal to sync(false). The true form is only used by sync() itself
        /// after the server asks for a full upload.
        /// </summary>
        public void sync()
        {
            sync(false);
        }

        /// <summary>
        /// Each network stage calls importXML and then isError, and on error it shows
        /// MyUtil.msgError and returns, so the stages already done stay done. DEV_UP_ID is moved to
        /// server_up_id only after every download page is applied, so rows stamped in a failed run
        /// still pass the next run's upload filter, provided their mod_up_id is above the stored
        /// DEV_UP_ID.
        /// </summary>
        public void sync(bool withFullUpload)
        {
            // With no email, the run ends at once and no request is made.
            if (MyUtilBase.isEmpty(email))
            {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), MyUtil.fordit("You_must_fill_in_the_email_field_"));
                return;
            }


            string xmlStr;
            string sqlStr;

            // HOSTNAME:
            string hostName1 = MyUtil.getHostName();
            string hostName2 = MyUtil.getHostName2();
            string computerName = MyUtil.getComputerName();

            if (stopInterface != null)
                stopInterface.displayMessage("Sync", "CONNECT",
                  MyUtil.fordit("Email") + ": " + this.email);

            // The CONNECT request carries the credentials, the current device ids, the table names
            // and details about the client. Text values are URL-encoded and the ids are appended
            // as plain numbers.
            StringBuilder sb2 = new StringBuilder(500);
            sb2.Append(webUrlStr);
            sb2.Append("index.php?option=com_mzscontent&tmpl=component&code=prgsync");
            sb2.Append("&operation=CONNECT");
            sb2.Append("&email=" + MyUtilBase.getURLEncoded(email));
            sb2.Append("&pw=" + MyUtilBase.getURLEncoded(MyRegWeb.getEncryptedEmailPassword(password)));
            sb2.Append("&email_random=" + MyUtilBase.getURLEncoded(email_random));

            // Short names are joined with '|' in syncTableV order; for example, tables a, b and c
            // give "a|b|c".
            string all_short_table_names = "";
            for (int k = 0; k < syncTableV.size(); k++)
            {
                MySyncTable syncTable = (MySyncTable)syncTableV.get(k);
                if (!"".Equals(all_short_table_names))
                {
                    all_short_table_names += "|";
                }
                all_short_table_names += syncTable.short_table_name;
            }
            sb2.Append("&all_short_table_names=" + MyUtilBase.getURLEncoded(all_short_table_names));

            sb2.Append("&dev_id=" + dev_id);
            sb2.Append("&dev_up_id=" + dev_up_id);
            sb2.Append("&host1=" + MyUtilBase.getURLEncoded(hostName1));
            sb2.Append("&host2=" + MyUtilBase.getURLEncoded(hostName2));

            // LANGUAGE
            sb2.Append("&language=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getCurLanguageCode()));
            sb2.Append("&hostlanguage=" + MyUtilBase.getURLEncoded(MyLanguageUtil.getLocaleLanguage()));
            sb2.Append("&platform=" + MyUtilBase.getURLEncoded(getPlatformStr()));
            sb2.Append("&programversion=" + MyUtilBase.getURLEncoded("4.5.0"));
            sb2.Append("&programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType())); 
            sb2.Append("&computer=" + MyUtilBase.getURLEncoded(computerName));

            // Only the recursive pass sends full_upload=Y. That pass then skips the full-upload
            // branch further down, so the recursion goes one level deep at most.
            if (withFullUpload)
            {
                sb2.Append("&full_upload=Y");
            }

            // Every later read of import_* values depends on this parse of the CONNECT response.
            xmlStr = MyUtilBase.getHttpUrlData(sb2.ToString());

            importXML(xmlStr);

            if (isError())
            {
                // A rejected password opens the login dialog, queued through MyUtil.post, instead
                // of showing the error text. sync() returns at once, and the dialog's callback is
                // empty, so the run is not restarted on its own.
                if (getErrors().IndexOf("Incorrect password") != -1)
                {
                    MyUtil.post(new System.Action(() =>
                    {
                        try
                        {
                            MyRegCodeLoginDialog d = new MyRegCodeLoginDialog(() => {
                            });
                            d.show();
                        }
                        catch (Exception e2)
                        {
                            MyUtil.msgError(MyUtil.fordit("Synchronization"), e2);
                        }
                    }));
                    return;
                }

                MyUtil.msgError(MyUtil.fordit("Synchronization"),
                    getErrors());
                return;
            }

            // Restore without upload. The server's dev_id is adopted first so that the rows
            // stamped below get the new device id. If dev_id is still 0, the update sets 0 to 0
            // and changes nothing.
            if (dev_up_id == DEV_UP_ID_RESTORE_WITH_NO_UPLOAD_FULL_DOWNLOAD)
            {
                if (import_dev_id != 0 && dev_id != import_dev_id)
                { // a dev_id-t atveszi a szerverrol.
                    dev_id = import_dev_id;
                }

                lock (MyCon.syncVar)
                {
                    for (int k = 0; k < syncTableV.size(); k++)
                    {
                        MySyncTable syncTable = (MySyncTable)syncTableV.get(k);

                        // Runs against each table's own database, so every database's pending
                        // local deletions are dropped and none are sent in the DELETE_UPLOAD
                        // stage.
                        sqlStr = "DELETE FROM sync_deleted";
                        syncTable.db.execSQL(sqlStr);

                        // Adding plusWhere with "and" limits the statement to the table's subset.
                        // The same pattern is used for every update in this method.
                        sqlStr = "UPDATE " + syncTable.table +
                            " SET mod_dev_id = " + dev_id +
                            " WHERE mod_dev_id = 0";
                        if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                        {
                            sqlStr += " and " + syncTable.plusWhere;
                        }
                        syncTable.db.execSQL(sqlStr);
                    }
                }
            }

            // The server asked for a full upload and this is not already the full-upload pass. A
            // positive dev_up_id is reset to 0 and saved, every row not owned by dev_id is claimed
            // by it, and sync(true) runs the whole sequence again. Negative restore markers are
            // left as they are.
            if (!withFullUpload && import_full_upload)
            {
                // restore es vele egyuttar sync
                if (dev_up_id > 0)
                {
                    dev_up_id = 0;
                    AppUtil.sysDataDb.setProperty("DEV_UP_ID", "" + dev_up_id);
                }

                lock (MyCon.syncVar)
                {
                    try
                    {
                        for (int k = 0; k < syncTableV.size(); k++)
                        {
                            MySyncTable syncTable = (MySyncTable)syncTableV.get(k);
                            sqlStr = "UPDATE " + syncTable.table +
                                " SET mod_dev_id = " + dev_id +
                                " WHERE mod_dev_id <> " + dev_id;
                            if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                            {
                                sqlStr += " and " + syncTable.plusWhere;
                            }
                            // If any table update throws, the error is shown and the recursive
                            // pass is not started. DEV_UP_ID may already have been reset to 0.
                            syncTable.db.execSQL(sqlStr);
                        }
                    }
                    catch (Exception e3)
                    {
                        MyUtil.msgError(MyUtil.fordit("Synchronization"), e3);
                        return;
                    }
                }

                // The inner run does all of the work and the outer call returns, so the later
                // stages run only once.
                sync(true);
                return;
            }

            // A successful CONNECT must still provide a positive device id and upload id. If
            // either tag is missing, its reset value 0 stops the run here.
            if (import_dev_id <= 0)
            {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), "ERROR: imported dev_id can not be 0");
                return;
            }

            if (import_server_up_id <= 0)
            {
                MyUtil.msgError(MyUtil.fordit("Synchronization"), "ERROR: imported server_up_id can not be 0");
                return;
            }

            // The check above makes import_dev_id positive here, so dev_id is replaced whenever it
            // differs from the server's value.
            if (import_dev_id != 0 && dev_id != import_dev_id)
            { // a dev_id-t atveszi a szerverrol.
                dev_id = import_dev_id;
            }

            // 0 means the response had no dev_up_id tag, and the local watermark is kept.
            if (import_dev_up_id != 0)
            { // a dev_up_id-t atveszi a szerverrol.
                dev_up_id = import_dev_up_id;
            }

            if (import_server_up_id != 0)
            {
                server_up_id = import_server_up_id;
            }

            // server_up_id_random is not saved as a property; it lives only for this run's
            // requests.
            if (!MyUtilBase.isEmpty(import_server_up_id_random))
            {
                server_up_id_random = import_server_up_id_random;
            }

            // The new email_random is saved at once, so it is kept even if a later stage fails.
            if (!MyUtilBase.isEmpty(import_email_random))
            {
                email_random = import_email_random;
                AppUtil.sysDataDb.setProperty("EMAIL_RANDOM", email_random);
            }

            // Only a stored value of ASK or "" enters the check. With ASK the dialog is always
            // shown. With "" the server's tablecount values are summed; for example, a first-time
            // device told 5 and 7 rows gets 12 and is stopped with the dialog. Storing ASK makes
            // every later run stop here as well, until the property holds some other value.
            string syncAskForDeleteStr = AppUtil.sysDataDb.getProperty("SYNC_ASK_FOR_DELETE", "");
            if (syncAskForDeleteStr.Equals("ASK")
                || syncAskForDeleteStr.Equals(""))
            {
                int importTablesCount = 0;
                if (syncAskForDeleteStr.Equals("ASK"))
                {
                    import_ask_for_delete = true;
                }
                else
                {
                    foreach (KeyValuePair<string, int> e in import_tablecountMap)
                    {
                        importTablesCount += new Integer((int)e.Value);
                    }
                }

                // Local row counts are read before the decision so the dialog can show both sides.
                MyHashMap<string, int> curTableCountMap = this.getLocalTablesCount();


                if (import_ask_for_delete
                   || (old_dev_id == 0 && importTablesCount > 0))
                {
                    AppUtil.sysDataDb.setProperty("SYNC_ASK_FOR_DELETE", "ASK");
                    // The run ends here, before any ids are reserved or rows uploaded. The dialog
                    // receives the server and local counts.
                    MySyncDisplayThread.showSyncAskForDelete(import_tablecountMap, curTableCountMap);

                    return;
                }
            }

            // Any run that gets this far clears the property. A value other than ASK therefore
            // lets exactly one run skip the check, and the next run performs it again with "".
            AppUtil.sysDataDb.setProperty("SYNC_ASK_FOR_DELETE", "");

            // reservalas

            for (int k = 0; k < syncTableV.size(); k++)
            {
                MySyncTable syncTable = (MySyncTable)syncTableV.get(k);
                // Tables flagged needNewID get new ids from a range the server reserves. The
                // renumbering needs exactly one unique column, and a table with more stops the
                // run.
                if (syncTable.needNewID)
                {
                    if (syncTable.uniqueColumnV.size() != 1)
                    {
                        MyUtil.msgError(MyUtil.fordit("Synchronization"), "Internal ERROR: " +
                            syncTable.table + " : too many UNIQUE fields!");
                        return;
                    }

                    string uniqueColumn = (string)syncTable.uniqueColumnV.get(0);

                    MyVector typeVector = new MyVector();
                    typeVector.addAgain(1);
                    // Selects the ids of locally created rows (mod_dev_id = 0) in ascending order,
                    // so row j of ds is the j-th smallest id.
                    sqlStr = "SELECT " + uniqueColumn + " FROM " + syncTable.table
                        + " WHERE mod_dev_id=0 " +
                        " ORDER by " + uniqueColumn;

                    MyDataStore ds = syncTable.db.query(sqlStr, typeVector);
                    int reserveCount = 0;
                    if (ds != null && ds.getRowCount() > 0)
                    {
                        reserveCount = ds.getRowCount();
                    }

                    // The server is asked for a range only when the table has new rows. The
                    // request sends their count and their highest id.
                    if (reserveCount > 0)
                    {
                        sqlStr =
                        "SELECT max(" + syncTable.uniqueColumnV.get(0) + ") " +
                            "FROM " + syncTable.table + " WHERE mod_dev_id=0";

                        MyDataStore ds1 = syncTable.db.query(sqlStr,
                            new MyVector().addAgain(1));
                        long tableMaxId = 0;
                        if (ds1 != null && ds1.getRowCount() > 0)
                        {
                            tableMaxId = (long)ds1.getLongValueAt(0, 0);
                        }

                        StringBuilder sb;
                        sb = new StringBuilder(500);
                        sb.Append(webUrlStr);
                        sb.Append("index.php?option=com_mzscontent&tmpl=component&code=prgsync");
                        sb.Append("&operation=PREPARE_UPLOAD_RESERVE");
                        sb.Append("&server_up_id=" + server_up_id);
                        sb.Append("&server_up_id_random=" + MyUtilBase.getURLEncoded(server_up_id_random));
                        sb.Append("&programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType())); 
                        sb.Append("&table_max_id=" + tableMaxId);
                        sb.Append("&reserve_count=" + reserveCount);
                        sb.Append("&short_table_name=" + MyUtilBase.getURLEncoded(syncTable.short_table_name));

                        xmlStr = MyUtilBase.getHttpUrlData(
                            sb.ToString());

                        importXML(xmlStr);

                        if (isError())
                        {
                            MyUtil.msgError(MyUtil.fordit("Synchronization"),
                                getErrors());
                            return;
                        }

                        if (import_reserve_from == 0)
                        {
                            MyUtil.msgError(MyUtil.fordit("Synchronization"),
                                "Internal ERROR: import_reserve_from == 0");
                            return;
                        }

                        if (import_reserve_to == 0)
                        {
                            MyUtil.msgError(MyUtil.fordit("Synchronization"),
                                "Internal ERROR: import_reserve_to == 0");
                            return;
                        }

                        // Row j gets import_reserve_from + j. For example, ids 3, 5 and 9 with
                        // from = 100 become 100, 101 and 102. Running from the top down avoids
                        // clashes when the range overlaps current ids: with ids 100 and 101 and
                        // from = 101, 101 is moved to 102 before 100 takes 101.
                        for (int j = ds.getRowCount() - 1; j >= 0; j--)
                        {
                            long curId = (long)ds.getLongValueAt(j, 0);
                            long newId = import_reserve_from + j;
                            if (curId != newId)
                            {
                                MySyncTables.renumberTableID(syncTable, curId, newId);
                            }
                        }

                        // Once renumbered, the rows are claimed by dev_id, so they are no longer
                        // counted as new and are not renumbered again. This update runs outside
                        // the MyCon.syncVar lock.
                        sqlStr = "UPDATE " + syncTable.table +
                            " SET mod_dev_id = " + dev_id +
                            " WHERE mod_dev_id = 0";
                        if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                        {
                            sqlStr += " and " + syncTable.plusWhere;
                        }
                        syncTable.db.execSQL(sqlStr);
                    }
                }
            }

            // Three updates per table. Pending rows (mod_up_id = 0) get server_up_id and dev_id.
            // Any row stamped higher is brought down to server_up_id, so a row at 57 becomes 42
            // when server_up_id is 42. Remaining mod_dev_id = 0 rows are claimed.
            lock (MyCon.syncVar)
            {
                try
                {
                    for (int k = 0; k < syncTableV.size(); k++)
                    {
                        MySyncTable syncTable = (MySyncTable)syncTableV.get(k);

                        sqlStr = "UPDATE " + syncTable.table +
                            " SET mod_up_id = " + server_up_id +
                            ", mod_dev_id = " + dev_id +
                            " WHERE mod_up_id = 0" +
                            " and mod_up_id <> " + MOD_UP_ID_DONOTSEND;
                        if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                        {
                            sqlStr += " and " + syncTable.plusWhere;
                        }

                        syncTable.db.execSQL(sqlStr);

                        // vigyazni kell a SET-nel hogy csak nagyobbat iratunk felul, igy amikor tobbszor SYNC-el akkor biztos hogy
                        // a helyes mod_up_id lesz beirva
                        sqlStr = "UPDATE " + syncTable.table +
                            " SET mod_up_id = " + server_up_id +
                            " WHERE mod_up_id > " + server_up_id;
                        if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                        {
                            sqlStr += " and " + syncTable.plusWhere;
                        }
                        syncTable.db.execSQL(sqlStr);

                        sqlStr = "UPDATE " + syncTable.table +
                            " SET mod_dev_id = " + dev_id +
                            " WHERE mod_dev_id = 0";
                        if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                        {
                            sqlStr += " and " + syncTable.plusWhere;
                        }
                        syncTable.db.execSQL(sqlStr);
                    }
                }
                catch (Exception e2)
                {
                    // An exception in any table shows the error and ends the run. Tables updated
                    // before it keep their new stamps.
                    MyUtil.msgError(MyUtil.fordit("Synchronization"), e2);
                    return;
                }
                finally
                {
                    // Runs even when an update threw, so the adopted DEV_ID and the imported
                    // DEV_UP_ID are saved either way. DEV_UP_ID is not server_up_id at this point.
                    AppUtil.sysDataDb.setProperty("DEV_ID", "" + dev_id);
                    AppUtil.sysDataDb.setProperty("DEV_UP_ID", "" + dev_up_id);
                }
            } // synchronized

            // DELETE restore
            for (int k = 0; k < syncTableV.size(); k++)
            {
                MySyncTable syncTable = (MySyncTable)syncTableV.get(k);
                // For tables that allow local deletion, the table's sync_deleted entries are sent
                // in DELETE_UPLOAD batches. Each batch's local entries are deleted only after the
                // server accepts it, so on an error the unsent and rejected ones remain for the
                // next run.
                if (syncTable.canDeleteInLocal)
                {
                    System.Text.StringBuilder xmlStr_for_large_deletes;
                    MyVector sqlDeleteV = new MyVector();

                    MyVector typeVector;
                    typeVector = new MyVector();
                    sqlStr = "SELECT table_unique_code FROM sync_deleted" +
                        " WHERE table_name=" + syncTable.db.quote(syncTable.table);
                    typeVector.addAgain(3);
                    MyDataStore ds4 = syncTable.db.query(sqlStr, typeVector);

                    xmlStr_for_large_deletes = new StringBuilder(500);

                    for (int j = 0; j < ds4.getRowCount(); j++)
                    {
                        string table_unique_code = ds4.getStringValueAt(j, 0);

                        if (stopInterface != null && j == 0)
                        {
                            stopInterface.displayMessage("Sync", "DELETE",
                              "" + ds4.getRowCount());
                        }

                        string table_unique_code2 = table_unique_code;

                        // A code containing an XML special character is wrapped in CDATA so the
                        // inner payload still parses.
                        if (table_unique_code2 != null && MyUtilBase.isContains(table_unique_code2, "<>&\n\r\"'"))
                        {
                            table_unique_code2 = "<![CDATA[" + table_unique_code2 + "]]>";
                        }

                        // Each entry is its own small base64-encoded snippet, and the snippets are
                        // joined with '|'. Before sending, the joined text is base64-encoded again
                        // and '+' is replaced with '.'.
                        StringBuilder xmlStr2 = new StringBuilder(500);
                        xmlStr2.Append("<short_table>" + syncTable.short_table_name + "</short_table>");
                        xmlStr2.Append("<unique>" + table_unique_code2 + "</unique>");

                        xmlStr2 = new StringBuilder(MyUtilBase.officialStringToBase64(xmlStr2.ToString()));

                        if (xmlStr_for_large_deletes.Length != 0)
                        {
                            xmlStr_for_large_deletes.Append("|");
                        }
                        xmlStr_for_large_deletes.Append(xmlStr2);
                        sqlStr = "DELETE FROM sync_deleted WHERE table_name=" +
                                              syncTable.db.quote(syncTable.table) +
                                              " and table_unique_code=" +
                                              syncTable.db.quote(table_unique_code);
                        sqlDeleteV.add(sqlStr);

                        // The batch is flushed once the joined text reaches 10000 characters. With
                        // 80-character entries, n entries take 81n - 1 characters, so the batch is
                        // sent after the 124th entry.
                        if (xmlStr_for_large_deletes.Length >= 10000)
                        {
                            xmlStr_for_large_deletes =
                              new StringBuilder(MyUtilBase.officialStringToBase64(xmlStr_for_large_deletes.ToString()));
                            xmlStr_for_large_deletes =
                              MyUtilBase.replaceAll(xmlStr_for_large_deletes, "+", ".");

                            StringBuilder sb;
                            sb = new StringBuilder(500);
                            sb.Append(webUrlStr);
                            sb.Append("index.php?option=com_mzscontent&tmpl=component&code=prgsync");
                            sb.Append("&operation=DELETE_UPLOAD");
                            sb.Append("&server_up_id=" + server_up_id);
                            sb.Append("&server_up_id_random=" + MyUtilBase.getURLEncoded(server_up_id_random));
                            sb.Append("&xml_data=" + MyUtilBase.getURLEncoded(xmlStr_for_large_deletes.ToString()));
                            sb.Append("&programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType())); 

                            xmlStr = MyUtilBase.getHttpUrlData(
                                sb.ToString(), "UTF-8", null, true);

                            importXML(xmlStr);

                            if (isError())
                            {
                                MyUtil.msgError(MyUtil.fordit("Synchronization"),
                                    getErrors());
                                
                                return;
                            }

                            // The local sync_deleted rows for the batch are removed only after the
                            // server accepted it.
                            lock (MyCon.syncVar)
                            {
                                for (int i1 = 0; i1 < sqlDeleteV.size(); i1++)
                                {
                                    sqlStr = (string)sqlDeleteV.get(i1);
                                    syncTable.db.execSQL(sqlStr);
                                }
                            }

                            // Clearing both collections starts the next batch empty, so no entry
                            // is sent or deleted twice.
                            sqlDeleteV.removeAllElements();
                            xmlStr_for_large_deletes.Length = 0;
                        }
                    }

                    // Sends the last batch of this table, which was below the size threshold.
                    if (xmlStr_for_large_deletes.Length > 0)
                    {
                        xmlStr_for_large_deletes =
                          new StringBuilder(MyUtilBase.officialStringToBase64(xmlStr_for_large_deletes.ToString()));
                        xmlStr_for_large_deletes =
                          MyUtilBase.replaceAll(xmlStr_for_large_deletes, "+", ".");

                        StringBuilder sb;
                        sb = new StringBuilder(500);
                        sb.Append(webUrlStr);
                        sb.Append("index.php?option=com_mzscontent&tmpl=component&code=prgsync");
                        sb.Append("&operation=DELETE_UPLOAD");
                        sb.Append("&server_up_id=" + server_up_id);
                        sb.Append("&server_up_id_random=" + MyUtilBase.getURLEncoded(server_up_id_random));
                        sb.Append("&xml_data=" + MyUtilBase.getURLEncoded(xmlStr_for_large_deletes.ToString()));
                        sb.Append("&programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType())); 

                        xmlStr = MyUtilBase.getHttpUrlData(
                           sb.ToString(), "UTF-8", null, true);

                        importXML(xmlStr);

                        if (isError())
                        {
                            MyUtil.msgError(MyUtil.fordit("Synchronization"),
                                getErrors());
                            return;
                        }

                        lock (MyCon.syncVar)
                        {
                            for (int i1 = 0; i1 < sqlDeleteV.size(); i1++)
                            {
                                sqlStr = (string)sqlDeleteV.get(i1);
                                syncTable.db.execSQL(sqlStr);
                            }
                        }

                        sqlDeleteV.removeAllElements();
                        xmlStr_for_large_deletes.Length = 0;
                    }
                }
            } // DELETE restore end


            // Skipped in restore-without-upload mode. Otherwise every table's rows with mod_up_id
            // >= dev_up_id + 1 are uploaded; for example, with dev_up_id 41 the rows stamped 42 or
            // higher are sent.
            if (dev_up_id != DEV_UP_ID_RESTORE_WITH_NO_UPLOAD_FULL_DOWNLOAD)
            {
                StringBuilder sbBig = new StringBuilder(5000);
                int totaluploadrowcount = 0;
                for (int k = 0; k < syncTableV.size(); k++)
                {
                    MySyncTable syncTable = (MySyncTable)syncTableV.get(k);

                    // Parallel to columnV, marking which columns are unique. Names are compared
                    // without regard to case.
                    MyVector isUniqueColumnV = new MyVector(); // Boolean
                    for (int k2 = 0; k2 < syncTable.columnV.size(); k2++)
                    {
                        string column2 = (string)syncTable.columnV.get(k2);
                        bool isSync2 = false;
                        for (int k3 = 0; k3 < syncTable.uniqueColumnV.size(); k3++)
                        {
                            string column3 = (string)syncTable.uniqueColumnV.get(k3);
                            if (MyExtensions.equalsIgnoreCase(column2, column3))
                            {
                                isSync2 = true;
                                break;
                            }
                        }
                        isUniqueColumnV.add(isSync2);
                    }

                    sqlStr = "SELECT ";
                    for (int k2 = 0; k2 < syncTable.columnV.size(); k2++)
                    {
                        if (k2 != 0)
                        {
                            sqlStr += ", ";
                        }
                        string column = (string)syncTable.columnV.get(k2);
                        sqlStr += column;
                    }
                    sqlStr += " FROM " + syncTable.table +
                        " WHERE mod_up_id >= " + (dev_up_id + 1);
                    if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                    {
                        sqlStr += " and " + syncTable.plusWhere;
                    }

                    MyDataStore ds4 = syncTable.db.query(sqlStr, syncTable.typeV);

                    int upload_columncount_with_mod_up_id = syncTable.columnV.size();
                    int uploadrowcount = 0;

                    for (int j = 0; j < ds4.getRowCount(); j++)
                    {
                        totaluploadrowcount++;
                        uploadrowcount++;

                        string table_unique_code = "";

                        StringBuilder xmlStr2 = new StringBuilder(500);

                        for (int k2 = 0; k2 < upload_columncount_with_mod_up_id; k2++)
                        {
                            string column = (string)syncTable.columnV.get(k2);

                            // Each value is turned into SQL literal text. Null becomes the word
                            // null, a string is quoted by db.quote, a byte[] becomes an x'hex'
                            // literal, and any other value is converted with string concatenation.
                            // A string holding an XML special character is wrapped in CDATA.
                            object value = ds4.getValueAt(j, k2); // az xml-be
                            string strValue = "" + value;

                            bool containsXMLchar = false;

                            if (value == null)
                            {
                                strValue = "null";
                            }
                            else if (value is string)
                            {
                                strValue = syncTable.db.quote(strValue);
                                if (value is string && MyUtilBase.isContains((string)value, "<>&\n\r\"'"))
                                {
                                    containsXMLchar = true;
                                }
                            }
                            else if (value is byte[])
                            {
                                strValue = "x'" + MyUtilBase.toHex((byte[])value) + "'";
                            }

                            xmlStr2.Append("<c n=\"" + column + "\">");
                            if (containsXMLchar)
                                xmlStr2.Append("<![CDATA[");
                            xmlStr2.Append(strValue);
                            if (containsXMLchar)
                                xmlStr2.Append("]]>");
                            xmlStr2.Append("</c>\n");

                            // Unique values are joined with '|' in columnV order, using the raw
                            // values and not the quoted ones. For example, "A7" and "en" give
                            // "A7|en", and a null value adds nothing.
                            if ((bool)isUniqueColumnV.get(k2))
                            {
                                if (!"".Equals(table_unique_code))
                                {
                                    table_unique_code += "|";
                                }

                                table_unique_code += value;
                            }
                        }

                        string table_unique_code2 = table_unique_code;
                        if (table_unique_code2 != null && MyUtilBase.isContains(table_unique_code2, "<>&\n\r\"'"))
                        {
                            table_unique_code2 = "<![CDATA[" + table_unique_code2 + "]]>";
                        }

                        // The short table name and unique code follow the column elements; this is
                        // the same envelope that importXML reads back from downloads.
                        xmlStr2.Append("<short_table>" + syncTable.short_table_name + "</short_table>\n");
                        xmlStr2.Append("<unique>" + table_unique_code2 + "</unique>");

                        xmlStr2 = new StringBuilder(MyUtilBase.officialStringToBase64(xmlStr2.ToString()));

                        if (sbBig.Length != 0)
                        {
                            sbBig.Append("|");
                        }

                        sbBig.Append(xmlStr2);

                        // The batch is sent when it reaches 40000 characters or at the last row of
                        // the last table. After the loop, text can only remain when the last table
                        // had no rows to send.
                        if (
                            sbBig.Length >= 40000 ||
         (k == syncTableV.size() - 1 // utolso tabla
             && j == ds4.getRowCount() - 1)) // a tabla utolso rekordja
                        {
                            sbBig = new StringBuilder(MyUtilBase.officialStringToBase64(sbBig.ToString()));
                            sbBig = MyUtilBase.replaceAll(sbBig, "+", ".");

                            // The progress figure is the count for the current table only, against
                            // that table's row total.
                            if (stopInterface != null)
                                stopInterface.displayMessage("Sync", "UPLOAD",
                                  "" + uploadrowcount + "/" + ds4.getRowCount());

                            StringBuilder sb;
                            sb = new StringBuilder(
                                sbBig.Length + 100);
                            sb.Append(webUrlStr);
                            sb.Append("index.php?option=com_mzscontent&tmpl=component&code=prgsync");
                            sb.Append("&operation=UPLOAD");
                            sb.Append("&server_up_id=" + server_up_id);
                            sb.Append("&server_up_id_random=" + MyUtilBase.getURLEncoded(server_up_id_random));
                            sb.Append("&xml_data=" + MyUtilBase.getURLEncoded(sbBig.ToString()));
                            sb.Append("&programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType())); 

                            xmlStr = MyUtilBase.getHttpUrlData(
                                sb.ToString(),
                                       "UTF-8", null, true);

                            importXML(xmlStr);

                            if (isError())
                            {
                                MyUtil.msgError(MyUtil.fordit("Synchronization"),
                                    getErrors());
                                return;
                            }

                            // Clearing the batch and the total count lets the next rows start a
                            // new request.
                            sbBig.Length = 0;

                            totaluploadrowcount = 0;
                        }
                    }
                }
                // Sends the rows left over from earlier tables when the last table had nothing to
                // upload.
                if (sbBig.Length > 0)
                {
                    sbBig = new StringBuilder(MyUtilBase.officialStringToBase64(sbBig.ToString()));
                    sbBig = MyUtilBase.replaceAll(sbBig, "+", ".");

                    if (stopInterface != null)
                        stopInterface.displayMessage("Sync", "UPLOAD",
                          "" + totaluploadrowcount);

                    StringBuilder sb;
                    sb = new StringBuilder(sbBig.Length + 100);
                    sb.Append(webUrlStr);
                    sb.Append("index.php?option=com_mzscontent&tmpl=component&code=prgsync");
                    sb.Append("&operation=UPLOAD");
                    sb.Append("&server_up_id=" + server_up_id);
                    sb.Append("&server_up_id_random=" + MyUtilBase.getURLEncoded(server_up_id_random));
                    sb.Append("&xml_data=" + MyUtilBase.getURLEncoded(sbBig.ToString()));
                    sb.Append("&programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType())); 

                    xmlStr = MyUtilBase.getHttpUrlData(
                        sb.ToString(),
                        "UTF-8", null, true);

                    importXML(xmlStr);

                    if (isError())
                    {
                        MyUtil.msgError(MyUtil.fordit("Synchronization"),
                            getErrors());
                        return;
                    }

                    sbBig.Length = 0;
                }
            }

            // Download is paged: the loop keeps asking while the previous response had
            // mustcontinue, and importedRowCount adds up across pages for the progress display.
            int importedRowCount = 0; // total (multiple pass)

            string last_short_table_name = "";
            string last_table_unique_code = "";
            // These live across all pages, so the unique flags for a key are computed once and
            // CHANGEDTABLE is reported once per table in each run.
            MyHashMap<string, MyVector> isUniqueColumnMap = new MyHashMap<string, MyVector>();
            MyHashSet<string> changedTableNameSet = new MyHashSet<string>();
            do
            {
                StringBuilder sb;
                sb = new StringBuilder(500);
                sb.Append(webUrlStr);
                sb.Append("index.php?option=com_mzscontent&tmpl=component&code=prgsync");
                sb.Append("&operation=DOWNLOAD");
                sb.Append("&server_up_id=" + server_up_id);
                sb.Append("&server_up_id_random=" + MyUtilBase.getURLEncoded(server_up_id_random));
                sb.Append("&programtype=" + MyUtilBase.getURLEncoded(AppUtil.getProgramType())); 

                // The cursor is the short table and unique code of the previous page's last row.
                // It is sent only when that code is non-empty, so the first request has no cursor.
                if (!"".Equals(last_table_unique_code))
                {
                    sb.Append("&last_short_table_name=" + MyUtilBase.getURLEncoded(last_short_table_name));
                    sb.Append("&last_table_unique_code=" + MyUtilBase.getURLEncoded(last_table_unique_code));
                }

                xmlStr = MyUtilBase.getHttpUrlData(
                    sb.ToString());

                importXML(xmlStr);

                if (isError())
                {
                    MyUtil.msgError(MyUtil.fordit("Synchronization"),
                        getErrors());
                    return;
                }

                importedRowCount += importRowV.size();
                
                // Each page is applied under the lock. Consecutive rows that share a database run
                // in one transaction; a change of database commits the previous one, and the
                // finally block commits the last one.
                lock (MyCon.syncVar)
                {
                    MyDbSQL lastDb = null;
                    try
                    {
                        for (int k = 0; k < importRowV.size(); k++)
                        {
                            if (stopInterface != null && k == 0)
                                stopInterface.displayMessage("Sync", "DOWNLOAD",
                                    "" + importedRowCount);

                            StringBuilder sb1 = new StringBuilder(50);
                            StringBuilder sb3 = new StringBuilder(100);
                            StringBuilder sb4 = new StringBuilder(100);
                            StringBuilder sb5 = new StringBuilder(10);

                            MySync.ImportRow impRow = (ImportRow)importRowV.get(k);

                            MySyncTable syncTable = null;

                            // Linear, case-insensitive search. An unknown short table aborts the
                            // run, and the finally block still commits the rows of the page
                            // applied before it.
                            for (int k2 = 0; k2 < syncTableV.size(); k2++)
                            {
                                MySyncTable syncTable2 = (MySyncTable)syncTableV.get(k2);
                                if (MyExtensions.equalsIgnoreCase(
                                    syncTable2.short_table_name,
                                    impRow.short_table))
                                {
                                    syncTable = syncTable2;
                                    break;
                                }
                            }

                            if (syncTable == null)
                            {
                                MyUtil.msgError(MyUtil.fordit("Synchronization"),
                                    "ERROR: missing short_table in imported row");
                                return;
                            }

                            // Unique-column flags are reused for every row whose key, the table
                            // name plus the string form of its column list, is already in the
                            // cache.
                            string cacheKey = syncTable.table + impRow.columnV.ToString();

                            if (!isUniqueColumnMap.containsKey(cacheKey))
                            { // ez itt gyorsitas
                                MyVector v2 = new MyVector();
                                int size = impRow.columnV.size();
                                for (int k2 = 0; k2 < size; k2++)
                                {
                                    string column2 = (string)impRow.columnV.get(k2);
                                    bool isSync2 = false;
                                    for (int k3 = 0; k3 < syncTable.uniqueColumnV.size(); k3++)
                                    {
                                        string column3 = (string)syncTable.uniqueColumnV.get(k3);
                                        if (MyExtensions.equalsIgnoreCase(column2, column3))
                                        {
                                            isSync2 = true;
                                            break;
                                        }
                                    }
                                    v2.add(isSync2);
                                }
                                isUniqueColumnMap.put(cacheKey, v2);
                            }

                            if (!changedTableNameSet.contains(syncTable.table))
                            { // ez itt lassulas lenne, ezt nem csinaljuk meg annyiszor
                                changedTableNameSet.add(syncTable.table);

                                if (stopInterface != null)
                                    stopInterface.displayMessage("Sync", "CHANGEDTABLE",
                                        syncTable.table, syncTable);
                            }

                            MyVector isUniqueColumnV = (MyVector)isUniqueColumnMap.get(cacheKey);

                            // Switching databases commits the transaction that is open and begins
                            // one on the new database.
                            if (lastDb != syncTable.db)
                            {
                                if (lastDb != null)
                                {
                                    lastDb.commitTransaction();
                                }
                                lastDb = syncTable.db;
                                lastDb.beginTransaction();
                            }


                            {
                                // Builds four SQL fragments from the row. sb1 is the SET list of
                                // non-unique columns. sb3 and sb4 are the INSERT column and value
                                // lists, built only when insert is allowed. sb5 is the WHERE
                                // clause from unique columns joined by "and". Example: id=7
                                // (unique) and name='x' give "name='x'", "id, name", "7, 'x'" and
                                // "id=7".
                                int size = impRow.columnV.size();
                                for (int k2 = 0; k2 < size; k2++)
                                {
                                    string column = (string)impRow.columnV.get(k2);
                                    string columnStrValue = (string)impRow.sqlValueV.get(k2);

                                    if (!Convert.ToBoolean(isUniqueColumnV.get(k2)))
                                    {
                                        if (sb1.Length != 0)
                                        {
                                            sb1.Append(", ");
                                        }
                                        sb1.Append(column + "=" + columnStrValue);
                                    }

                                    if (syncTable.canInsertIntoLocal)
                                    {
                                        if (k2 != 0)
                                        {
                                            sb3.Append(", ");
                                        }
                                        sb3.Append(column);
                                        if (k2 != 0)
                                        {
                                            sb4.Append(", ");
                                        }
                                        sb4.Append(columnStrValue);
                                    }

                                    if (Convert.ToBoolean(isUniqueColumnV.get(k2)))
                                    {
                                        if (sb5.Length != 0)
                                        {
                                            sb5.Append(" and ");
                                        }
                                        sb5.Append(column + "=" + columnStrValue);
                                    }
                                }
                            }

                            // The cursor is updated before the row is applied, so it moves past
                            // rows that are skipped as well.
                            last_short_table_name = impRow.short_table;
                            last_table_unique_code = impRow.table_unique_code;

                            // A deleted row is removed only when the table allows local deletion
                            // and, if localDeleteMustContains is set, that text appears in the
                            // WHERE fragment sb5. plusWhere limits the delete as well.
                            if (impRow.isDeleted)
                            {
                                if (syncTable.canDeleteInLocal)
                                {
                                    bool mustContainsOK = true;
                                    if (!MyUtilBase.isEmpty(syncTable.localDeleteMustContains))
                                    {
                                        if (sb5.ToString().IndexOf(syncTable.localDeleteMustContains) == -1)
                                        {
                                            mustContainsOK = false;
                                        }
                                    }

                                    if (mustContainsOK)
                                    {
                                        sqlStr = "DELETE FROM " + syncTable.table + " WHERE " + sb5;

                                        if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                                        {
                                            sqlStr += " and " + syncTable.plusWhere;
                                        }

                                        syncTable.db.execSQL(sqlStr);
                                    }
                                }
                            }
                            else
                            {
                                // The existence check uses only the unique-column WHERE without
                                // plusWhere. No match leads to an insert and any match leads to an
                                // update.
                                sqlStr = "SELECT count(*) FROM " + syncTable.table +
                                    " WHERE " + sb5;

                                MyDataStore dataStore = syncTable.db.query(sqlStr,
                                      new MyVector().addAgain(1));
                                int cnt = 0;
                                if (dataStore != null && dataStore.getRowCount() > 0)
                                {
                                    cnt = (int)dataStore.getIntegerValueAt(0, 0);
                                }

                                if (cnt == 0)
                                {
                                    // Inserts depend on canInsertIntoLocal and, when set, on
                                    // localInsertMustContains appearing in sb5. Updates of
                                    // existing rows depend on neither.
                                    if (syncTable.canInsertIntoLocal)
                                    {
                                        bool mustContainsOK = true;
                                        if (!MyUtilBase.isEmpty(syncTable.localInsertMustContains))
                                        {
                                            if (sb5.ToString().IndexOf(syncTable.localInsertMustContains) == -1)
                                            {
                                                mustContainsOK = false;
                                            }
                                        }

                                        if (mustContainsOK)
                                        {
                                            sqlStr = "INSERT INTO " + syncTable.table +
                                                " (" + sb3 + ") VALUES (" + sb4 + ")";
                                            syncTable.db.execSQL(sqlStr);
                                        }
                                    }
                                }
                                else
                                {
                                    sqlStr = "UPDATE " + syncTable.table +
                                            " SET " + sb1 +
                                            " WHERE " + sb5;

                                    if (!MyUtilBase.isEmpty(syncTable.plusWhere))
                                    {
                                        sqlStr += " and " + syncTable.plusWhere;
                                    }

                                    syncTable.db.execSQL(sqlStr);
                                }
                            }
                        } // for importRowV
                    }
                    finally
                    {
                        // Commits even when the loop left through an exception or an early return,
                        // so the rows applied up to that point are kept.
                        if (lastDb != null)
                        {
                            lastDb.commitTransaction();
                        }
                    }
                } // lock
            }
            while (import_mustcontinue);

            // Called after every download page is applied and before the watermark moves, with
            // this instance passed in.
            MySyncSpec.syncSpecEnd(this);

            // After a complete run the watermark becomes this session's id. With server_up_id 42,
            // the next upload selects mod_up_id >= 43, so rows stamped 42 in this run are not sent
            // again.
            dev_up_id = server_up_id;
            AppUtil.sysDataDb.setProperty("DEV_UP_ID", "" + dev_up_id);

            if (stopInterface != null)
                stopInterface.displayMessage("Sync", "END", "");

            // Records when the last complete run finished.
            Date lastSyncDateTime = MyUtilBase.getTodayNow();
            AppUtil.sysDataDb.setProperty("LAST_SYNC_DATETIME",
                MyUtilBase.getInstallDateTimeString(lastSyncDateTime));
        }


        /// <summary>
        /// Parses one server response into the import_* fields, importRowV and errorV, after first
        /// resetting all of them. Parsing continues even when a PHP error page is detected, so tags
        /// found after it are still read.
        /// </summary>
        public void importXML(string xmlStr)
        {
            this.errorV = new MyVector(1);

            import_dev_id = 0;
            import_dev_up_id = 0;
            import_email_random = "";
            import_server_up_id = 0;
            import_server_up_id_random = "";
            import_full_upload = false;
            import_mustcontinue = false;
            this.import_reserve_from = 0;
            this.import_reserve_to = 0;
            this.importRowV = new MyVector(); // MySync.ImportRow
            this.import_tablecountMap = new MyHashMap<string, int>();
            this.import_ask_for_delete = false;

            int i;

            // A response holding "Fatal error" or "Parse error" together with ".php" is treated as
            // a server failure. Its text is turned into plain text and stored after a hint about
            // the connection.
            if ((xmlStr.IndexOf("Fatal error") != -1
                && xmlStr.IndexOf(".php") != -1) || (xmlStr.IndexOf("Parse error") != -1
                 && xmlStr.IndexOf(".php") != -1))
            {
                string x = MyUtil.fordit("Please check your internet connection and try it again.") + "\n\n" +
                    MyUtilBase.htmlToPlain(xmlStr);
                if (!MyUtilBase.isEmpty(x))
                    errorV.add(x);
            }

            // One parser object is reused for every xml_data payload in the response.
            MyHTMLParser parser2; // for xml_data
            parser2 = new MyHTMLParser();
            parser2.isDecodeHtml = true;

            MyHTMLParser parser;
            parser = new MyHTMLParser();
            parser.isDecodeHtml = true;
            parser.parse(xmlStr.ToString());

            if (stopInterface != null)
                stopInterface.displayMessage("Sync", "IMPORTSTART", "");

            for (i = 0; i < parser.elemV.size(); i++)
            {
                MyHtmlElement element = parser.getElem(i);
                if (!element.isStartTag)
                {
                    continue;
                }

                // A value tag's text is taken from the element that follows it, and i is moved
                // past it so that element is not read again. The bounds check keeps a value tag at
                // the very end from reading past the list.
                if ("dev_id".Equals(element.tagName))
                {
                    if (i + 1 <= parser.elemV.size() - 1)
                    {
                        i++;
                        element = parser.getElem(i);
                        import_dev_id = MyUtilBase.stringToInt(element.text);
                    }
                }
                else if ("dev_up_id".Equals(element.tagName))
                {
                    if (i + 1 <= parser.elemV.size() - 1)
                    {
                        i++;
                        element = parser.getElem(i);
                        import_dev_up_id = MyUtilBase.stringToLong(element.text);
                    }
                }
                else if ("server_up_id".Equals(element.tagName))
                {
                    if (i + 1 <= parser.elemV.size() - 1)
                    {
                        i++;
                        element = parser.getElem(i);
                        import_server_up_id = MyUtilBase.stringToLong(element.text);
                    }
                }
                else if ("server_up_id_random".Equals(element.tagName))
                {
                    if (i + 1 <= parser.elemV.size() - 1)
                    {
                        i++;
                        element = parser.getElem(i);
                        import_server_up_id_random = element.text;
                    }
                }
                else if ("email_random".Equals(element.tagName))
                {
                    if (i + 1 <= parser.elemV.size() - 1)
                    {
                        i++;
                        element = parser.getElem(i);
                        import_email_random = element.text;
                    }
                }
                else if ("full_upload".Equals(element.tagName))
                {
                    import_full_upload = true;
                }
                else if ("mustcontinue".Equals(element.tagName))
                {
                    import_mustcontinue = true;
                }
                else if ("reserve".Equals(element.tagName))
                {
                    string att = element.getAttributeValue("from");
                    import_reserve_from = MyUtilBase.stringToLong(att);

                    att = element.getAttributeValue("to");
                    import_reserve_to = MyUtilBase.stringToLong(att);
                }
                else if ("xml_data".Equals(element.tagName))
                {
                    MySync.ImportRow impRow = new MySync.ImportRow();
                    impRow.columnV = new MyVector();
                    impRow.sqlValueV = new MyVector();

                    string att = element.getAttributeValue("del");
                    if (MyExtensions.equalsIgnoreCase("Y", att))
                    {
                        impRow.isDeleted = true;
                    }

                    if (i + 1 <= parser.elemV.size() - 1)
                    {
                        i++;
                        element = parser.getElem(i);
                        string xmlData = element.text;

                        xmlData = MyUtilBase.officialBase64ToString(xmlData);
                        parser2.parse(xmlData);
                        bool foundInrecord = false;
                        for (int j = 0; j < parser2.elemV.size(); j++)
                        {
                            element = parser2.getElem(j);
                            if (element.isStartTag)
                            {
                                if ("c".Equals(element.tagName))
                                {
                                    foundInrecord = true;
                                    string str = "";
                                    string column = element.getAttributeValue("n");
                                    if (j + 1 <= parser2.elemV.size() - 1)
                                    {
                                        j++;
                                        element = parser2.getElem(j);
                                        str = element.text;
                                    }

                                    impRow.columnV.add(column);
                                    impRow.sqlValueV.add(str);
                                }
                                else if ("short_table".Equals(element.tagName))
                                {
                                    foundInrecord = true;
                                    string str = "";
                                    if (j + 1 <= parser2.elemV.size() - 1)
                                    {
                                        j++;
                                        element = parser2.getElem(j);
                                        str = element.text;
                                    }

                                    impRow.short_table = str;
                                }
                                else if ("unique".Equals(element.tagName))
                                {
                                    foundInrecord = true;
                                    string str = "";
                                    if (j + 1 <= parser2.elemV.size() - 1)
                                    {
                                        j++;
                                        element = parser2.getElem(j);
                                        str = element.text;
                                    }

                                    impRow.table_unique_code = str;
                                }
                            }
                        }

                        // A payload with none of the expected tags records an error. The row is
                        // still added, and sync() stops on the error before it applies the page.
                        if (!foundInrecord)
                        {
                            errorV.add("xml_data parse error");
                        }
                    }
                    // A row is added even when no element follows the xml_data tag. Its
                    // short_table then stays null and the download stage rejects it.
                    this.importRowV.add(impRow);
                }
                else if ("tablecount".Equals(element.tagName))
                {
                    // Each tablecount tag adds or replaces the count for its short table.
                    string short_table = element.getAttributeValue("short_table");
                    string count = element.getAttributeValue("count");

                    this.import_tablecountMap.put(short_table,
                        MyUtilBase.stringToInt(count));
                }
                else if ("ask_for_delete".Equals(element.tagName))
                {
                    this.import_ask_for_delete = true;
                }
                else if ("error".Equals(element.tagName))
                {
                    // The message comes from the error attribute, and a tag with an empty value
                    // adds nothing.
                    string str = element.getAttributeValue("error");

                    if (!MyUtilBase.isEmpty(str))
                    {
                        errorV.add(str);
                    }
                }
            }

            if (stopInterface != null)
                stopInterface.displayMessage("Sync", "IMPORTEND", "");
        }

        /// <summary>
        /// True only when the last importXML recorded at least one message. Before any parse,
        /// errorV starts empty, so the result is false.
        /// </summary>
        public bool isError()
        {
            if (errorV != null && errorV.size() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins the recorded messages with newlines and returns "" when there are none.
        /// </summary>
        public string getErrors()
        {
            string str = "";
            if (errorV != null)
            {
                for (int i = 0; i < errorV.size(); i++)
                {
                    if (!"".Equals(str))
                        str += "\n";
                    str += errorV.get(i);
                }
            }
            return str;
        }

        /// <summary>
        /// Sent as the platform parameter on CONNECT.
        /// </summary>
        public static string getPlatformStr()
        {
            if (!AppUtil.isAndroid())
                return "PC";
            else
                return "ANDROID";
        }

        /// <summary>
        /// Counts all rows of each table without plusWhere and keys the result by short table name,
        /// so a repeated short name keeps the later table's count. An empty result or a null count
        /// is reported as 0.
        /// </summary>
        public MyHashMap<string, int> getLocalTablesCount()
        {
            MyHashMap<string, int> map = new MyHashMap<string, int>();
            for (int i = 0; i < syncTableV.size(); i++)
            {
                MySyncTable st = (MySyncTable)syncTableV.get(i);
                string str = "SELECT count(*) FROM " + st.table;
                MyVector typeVector = new MyVector().addAgain(1);
                MyDataStore ds = st.db.query(str, typeVector);
                int cnt;
                if (ds.getRowCount() == 0)
                {
                    cnt = 0;
                }
                else
                {
                    Integer cntI = ds.getIntegerValueAt(0, 0);
                    if (cntI == null)
                        cnt = 0;
                    else
                        cnt = (int)cntI;
                }

                map.put(st.short_table_name, cnt);
            }
            return map;
        }

    }
}

/*
 * Runs MySync between several devices of one account, each device being its own settings database.
 * Because the sync and the learn utilities work through the static AppUtil.sysDataDb, the helpers
 * swap the current device into it before each step. One device writes an own list with one known
 * word and syncs, then another device with the same email syncs and receives it. Deletes are
 * recorded in sync_deleted, cleared once sent and applied on the other device. The remaining tests
 * cover wiping the local sync data and the DEV_UP_ID marker that makes the server clear the
 * account and take a full upload.
 */
using System;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class SyncTests
    {
        private const string PASSWORD = "sync-pw";
        /// <summary>
        /// The module code under which own lists are read back from the learn tables.
        /// </summary>
        private static readonly string CUSTOM = MyLearnProperties.CUSTOM;

        /// <summary>
        /// A device: a settings database of its own, logged in to the account. syncAskForDelete
        /// other than "" / "ASK" stands for the answer MySyncAskStartDialog stores at a first sync.
        /// </summary>
        private static MySysDataDbSQL device(string email, string syncAskForDelete)
        {
            // Each call replaces AppUtil.sysDataDb with a new database, so an earlier device stays
            // reachable only through the reference that was returned.
            AppUtil.sysDataDb = AccountTests.createSettingsDb();
            AccountTests.saveLogin(email, PASSWORD, "Sync User");
            AppUtil.sysDataDb.setProperty("SYNC_ASK_FOR_DELETE", syncAskForDelete);
            return AppUtil.sysDataDb;
        }

        /// <summary>
        /// As MySyncDisplayThread.start runs it; its toasts are left to the running program, and so
        /// are the progress messages (null stop interface): CONNECT's calls MyUtil.fordit, which needs the main window.
        /// </summary>
        private static void sync(MySysDataDbSQL db)
        {
            AppUtil.sysDataDb = db;
            // The table list from MySyncTables decides which tables this sync carries.
            new MySync(new MySyncTables().syncTableV, null).sync();
        }

        /// <summary>An own list with one own word marked known, as the search panel writes them.</summary>
        private static string writeOwnList(MySysDataDbSQL db, string category_code)
        {
            AppUtil.sysDataDb = db;
            // The word code is built from the word's text and "Wort", so each list name gives its
            // own word.
            string word = MyLearnUtil.generateWordCode("word of " + category_code, "Wort");
            db.updateLearnCategoryName(CUSTOM, category_code, "List " + category_code, "");
            MyLearnUtil.saveCustomCategoryItem(category_code, 1, null, word, "word of " + category_code, "Wort", null, null, true);
            db.setLearnWordKnownAndChecked(word, true, null);
            return word;
        }

        private static int count(MySysDataDbSQL db, string table)
        {
            // Reads the single count from row 0, column 0; the table name is joined into the SQL
            // text, and only fixed names are passed here.
            return (int)db.query("SELECT count(*) FROM " + table, new MyVector().addAgain(1)).getIntegerValueAt(0, 0);
        }

        [Fact]
        public void rowsWrittenOnOneDeviceArriveOnAnotherAndDeletesFollow()
        {
            AccountTests.withOwnSettingsDbs(() =>
            {
                string email = AccountTests.newEmail();
                MySysDataDbSQL a = device(email, "");
                string word = writeOwnList(a, "SYNCLIST");
                sync(a);
                // A positive DEV_UP_ID after the first sync shows that the upload was recorded.
                Assert.True(long.Parse(a.getProperty("DEV_UP_ID")) > 0);

                MySysDataDbSQL b = device(email, "NOT_ASK");
                sync(b);
                Assert.Equal("List SYNCLIST", b.getLearnCategoryName(CUSTOM, "SYNCLIST"));
                Assert.Equal(1, b.getLearnCategoryDetailCount(CUSTOM, "SYNCLIST", word));
                Assert.True(b.isLearnWordExtExists(word));
                Assert.True(b.isLearnWordKnown(word));
                // The two databases of one account hold different DEV_IDs, so the server can tell
                // the devices apart.
                Assert.NotEqual(a.getProperty("DEV_ID"), b.getProperty("DEV_ID"));

                AppUtil.sysDataDb = a;
                // Deleting the list records three rows in sync_deleted; the next sync of a sends
                // them and empties the table, and the sync of b then removes the category, its
                // detail and the word.
                MyLearnUtil.deleteCategory("SYNCLIST", true);
                Assert.Equal(3, count(a, "sync_deleted"));
                sync(a);
                Assert.Equal(0, count(a, "sync_deleted"));
                sync(b);
                Assert.Null(b.getLearnCategoryName(CUSTOM, "SYNCLIST"));
                Assert.Equal(0, b.getLearnCategoryDetailCount(CUSTOM, "SYNCLIST", word));
                Assert.False(b.isLearnWordExists(word));
            });
        }

        [Fact]
        public void deleteLocalDataEmptiesTheSyncTables()
        {
            AccountTests.withOwnSettingsDbs(() =>
            {
                MySysDataDbSQL a = device(AccountTests.newEmail(), "");
                string word = writeOwnList(a, "LOCALLIST");
                sync(a);
                Assert.Equal(1, count(a, "learncategory"));
                // Deleting the one detail with the last argument true records a single
                // sync_deleted row.
                a.deleteLearnCategoryDetail(CUSTOM, "LOCALLIST", word, true);
                Assert.Equal(1, count(a, "sync_deleted"));

                // MySyncDeleteLocalDialog's captcha and the main page reload are left to the running program.
                MySyncTables tables = new MySyncTables();
                // deleteLocalData(false) leaves every table in syncTableV and sync_deleted empty
                // and sets DEV_UP_ID back to "0".
                tables.deleteLocalData(false);
                foreach (MySyncTable table in tables.syncTableV)
                {
                    Assert.Equal(0, count(a, table.table));
                }
                Assert.Equal(0, count(a, "sync_deleted"));
                Assert.Equal("0", a.getProperty("DEV_UP_ID"));
            });
        }

        [Fact]
        public void deleteServerMarkerMakesTheServerWipeTheAccountAndTakeAFullUpload()
        {
            AccountTests.withOwnSettingsDbs(() =>
            {
                string email = AccountTests.newEmail();
                MySysDataDbSQL a = device(email, "");
                writeOwnList(a, "KEEPLIST");
                sync(a);
                MySysDataDbSQL b = device(email, "NOT_ASK");
                writeOwnList(b, "GONELIST");
                sync(b);

                // What MySyncDeleteServerDialog's OK stores on device a.
                a.setProperty("DEV_UP_ID", "" + MySync.DEV_UP_ID_RESTORE_WITH_DELETE_SYNC);
                a.setProperty("SYNC_ASK_FOR_DELETE", "");
                sync(a);
                // After this sync DEV_UP_ID holds a positive id again.
                Assert.True(long.Parse(a.getProperty("DEV_UP_ID")) > 0);

                // A third device receives only KEEPLIST: the wipe removed the GONELIST that b
                // uploaded, and the full upload from a brought KEEPLIST back.
                MySysDataDbSQL c = device(email, "NOT_ASK");
                sync(c);
                Assert.Equal("List KEEPLIST", c.getLearnCategoryName(CUSTOM, "KEEPLIST"));
                Assert.Null(c.getLearnCategoryName(CUSTOM, "GONELIST"));
            });
        }
    }
}

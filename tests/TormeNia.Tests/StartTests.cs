/*
 * Runs the program's start-up pieces through TestProgram.start and checks what they leave in the
 * settings database. The checks cover properties surviving a reopen, the version migration and the
 * learn settings that a further AppUtil.initSysProperties drops or keeps, trial-day counting on
 * registration records, learn-table counts, and the stored interface language and resource lookup.
 * TestProgram.start returns early once its server is running, so the tests that call it share one
 * home, one AppUtil.sysDataDb and the other static state. Tests that change shared properties or
 * the UI culture put them back in finally blocks.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class StartTests
    {
        [Fact]
        public void settingsDatabaseIsCreatedAtFirstStartAndKeepsPropertiesAcrossReopen()
        {
            TestProgram.start();
            // The settings database path lies under the test home that TestProgram.start
            // recreates, so the writes below stay inside the test folder.
            Assert.StartsWith(TestProgram.home, MyDbUtil.getConfigSysDataDbPath());
            AppUtil.sysDataDb.setProperty("SYNC_AUTO", "ON");
            // A second MySysDataDbSQL opened on the same path reads the value the shared instance
            // wrote, which shows the property reached the database file.
            MySysDataDbSQL reopened = new MySysDataDbSQL(MyDbUtil.getConfigSysDataDbPath());
            Assert.Equal("ON", reopened.getProperty("SYNC_AUTO"));
        }

        [Fact]
        public void secondStartRunsTheVersionMigrationsOnTheExistingDatabase()
        {
            TestProgram.start();
            string installDate = AppUtil.sysDataDb.getProperty("INSTALL_DATETIME");
            // Records 6.0.0 as the last installed version, so the following initSysProperties
            // takes its migration path; afterwards both version properties read 4.5.0.
            AppUtil.sysDataDb.setProperty("INSTALL_LAST_VERSION", "6.0.0");
            // Both repeat-count keys are seeded so the test can see the migration remove the
            // CHECK_ key and leave the LEARN_ key.
            AppUtil.sysDataDb.setProperty("CHECK_REPEATENWORDCOUNT", "3");
            AppUtil.sysDataDb.setProperty("LEARN_REPEATENWORDCOUNT", "3");
            AppUtil.initSysProperties();
            Assert.Null(AppUtil.sysDataDb.getProperty("CHECK_REPEATENWORDCOUNT"));
            Assert.Equal("3", AppUtil.sysDataDb.getProperty("LEARN_REPEATENWORDCOUNT"));
            // The surviving key is removed again because later tests use the same database.
            AppUtil.sysDataDb.removeProperty("LEARN_REPEATENWORDCOUNT");
            Assert.Equal(installDate, AppUtil.sysDataDb.getProperty("INSTALL_DATETIME"));
            Assert.Equal("4.5.0", AppUtil.sysDataDb.getProperty("INSTALL_VERSION"));
            Assert.Equal("4.5.0", AppUtil.sysDataDb.getProperty("INSTALL_LAST_VERSION"));
            // Only the yyyy-MM-dd prefix is compared, so the time of day written into
            // INSTALL_LAST_DATETIME does not matter.
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"), AppUtil.sysDataDb.getProperty("INSTALL_LAST_DATETIME"));
        }

        [Fact]
        public void aLaterStartOfTheSameVersionKeepsLearnSettingsAndTheRegistrationRecordFile()
        {
            TestProgram.start();
            // What MyLearnPropertyPage saves for a check mode.
            AppUtil.sysDataDb.setProperty("LEARNEXAMPLE_REPEATENWORDCOUNT", "2");
            // A repeated initSysProperties must leave LEARNEXAMPLE_REPEATENWORDCOUNT at 2, unlike
            // the CHECK_ key that the migration drops.
            AppUtil.initSysProperties();
            Assert.Equal("2", AppUtil.sysDataDb.getProperty("LEARNEXAMPLE_REPEATENWORDCOUNT"));
            // TestProgram.start creates only the parent of this path, so the directory must not be
            // there after a start.
            Assert.False(System.IO.Directory.Exists(MyDbUtil.getInstallTemp2_Path()));
        }

        [Fact]
        public void decreaseRegDaysCountsDownTrialDaysAndEndsAnExpiredLicence()
        {
            // downloadModules also calls start and then fetches the word lists, so a word database
            // for A1 can be opened.
            TestProgram.downloadModules();
            string shareware = MyDbUtil.getWordDb("A1").getSharewareType();
            MyRegRecord record = MyRegUtil.myReg.getRecord(shareware, true);
            // With 5 days left and the last count made yesterday, one decreaseRegDays takes off
            // one day: 5 becomes 4.
            record.days = 5;
            record.lastDate = DateTime.Now.AddDays(-1);
            MyRegUtil.myReg.updateRecord(record);
            AppUtil.decreaseRegDays();
            Assert.Equal(4, MyRegUtil.myReg.getRecord(shareware).days);
            // A fresh MyReg loaded through myInit also reads 4, which shows the change was written
            // out and not only held in MyRegUtil.myReg.
            MyReg reread = new MyReg();
            reread.myInit();
            Assert.Equal(4, reread.getRecord(shareware).days);

            record = MyRegUtil.myReg.getRecord(shareware);
            record.lastDate = DateTime.Now.AddDays(-1);
            // An expiration date of yesterday makes the record unregistered before the call;
            // decreaseRegDays then clears the date and sets days to 0.
            record.expirationDate = DateTime.Today.AddDays(-1);
            Assert.False(MyRegUtil.myReg.isRegistered(record));
            MyRegUtil.myReg.updateRecord(record);
            AppUtil.decreaseRegDays();
            record = MyRegUtil.myReg.getRecord(shareware);
            Assert.Null(record.expirationDate);
            Assert.Equal(0, record.days);
            Assert.False(MyRegUtil.myReg.isRegistered(record));
        }

        [Fact]
        public void learnTablesGiveBackACategoryWithItsWordsAndMarks()
        {
            TestProgram.start();
            MySysDataDbSQL db = AppUtil.sysDataDb;
            try
            {
                // As MyLearnUtil.checkAndUpdateCurrentDb writes a module's rows.
                db.setLearnCategory("FMT", "FMTCAT", "", "", null, null, null, 0, "N", 1, null, null, null, 0, 0, 0, 0, 0, 0, 0, MyUtilBase.getTodayNow(), 0L, 0);
                // Each of the three words is linked to FMTCAT with a detail value of 1.
                foreach (string word in new[] { "FMTW1", "FMTW2", "FMTW3" })
                {
                    db.setLearnWord("FMT", word, 0, null, null, null, 0, null, 0, null, MyUtilBase.getTodayNow(), 0L, 0);
                    db.setLearnCategoryDetail("FMT", "FMTCAT", word, 1, null, 0L, 0);
                }
                // The learn and check pages mark words.
                db.setLearnWordKnownAndChecked("FMTW1", true, null);
                // FMTW1 is now known, FMTW2 is checked and FMTW3 is neither; FMTW1 is also counted
                // as displayed once.
                db.setLearnWordKnownAndChecked("FMTW2", null, true);
                db.addToLearnWordDisplayed("FMTW1", 1);

                // MyLearnUtil.recalculateCategories counts them so and stores the counts.
                int known = db.getLearnWordCount("FMT", "FMTCAT", null, null, true, true, true, false, true, true, -1, -1, true, true);
                // The three calls differ only in two flags. With one known word, one checked word
                // and three linked words, the first two calls count 1 each and the call with every
                // flag on counts 3.
                int @checked = db.getLearnWordCount("FMT", "FMTCAT", null, null, true, true, true, true, true, false, -1, -1, true, true);
                int words = db.getLearnWordCount("FMT", "FMTCAT", null, null, true, true, true, true, true, true, -1, -1, true, true);
                Assert.Equal(new[] { 1, 1, 3 }, new[] { known, @checked, words });
                // The counts are stored on the category row, which is where getLearnCategories
                // reads word_count 3 and known 1.
                db.updateLearnCategoryKnowChecked("FMT", "FMTCAT", known, @checked, 0, words);
                MyDataStore category = db.getLearnCategories("FMT", null);
                Assert.Equal(1, category.getRowCount());
                Assert.Equal(3, (int)category.getIntegerValueAt(0, "word_count"));
                Assert.Equal(1, (int)category.getIntegerValueAt(0, "known"));

                // FMTW1 and FMTW2 together give the known-or-checked count of 2.
                Assert.Equal(2, db.getLearnKnownOrCheckedWordCount("FMT", "FMTCAT", null));
                // This flag set returns two of the three words, with FMTW2 in the first row.
                MyDataStore toLearn = db.getLearnWords("FMT", "FMTCAT", null, null, true, true, false, true, true, true, -1, -1, true, true, false, -1);
                Assert.Equal(2, toLearn.getRowCount());
                Assert.Equal("FMTW2", toLearn.getStringValueAt(0, "word_code"));
                // displayed went from 0 to 1 through the addToLearnWordDisplayed call.
                Assert.Equal(1, (int)db.getLearnWords("FMTW1").getIntegerValueAt(0, "displayed"));
            }
            finally
            {
                // Removes the FMT details, the category and the words so that no FMT rows reach
                // later tests that share the database.
                db.deleteLearnCategoryDetail("FMT", null, null, false);
                db.deleteLearnCategory("FMT", null, false);
                db.deleteLearnWordsByWordParentModule("FMT");
            }
        }

        [Fact]
        public void interfaceLanguageStoredIsTheOneTheNextStartUses()
        {
            TestProgram.start();
            string saved = AppUtil.sysDataDb.getProperty("LANGUAGE");
            // The stored language and the thread's UI culture are saved because initCurLocale sets
            // the culture and later tests run on the same state.
            CultureInfo ui = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try
            {
                // What SlidingPanel.ChangeLanguage(1) stores; the chooser and the restart question are left to the running program.
                AppUtil.sysDataDb.setProperty("LANGUAGE", "en");
                // curLanguageCode is cleared so that initCurLocale starts without a current code
                // and takes the stored LANGUAGE.
                MyLanguageUtil.curLanguageCode = null;
                MyLanguageUtil.initCurLocale();
                Assert.Equal("en", MyLanguageUtil.getCurLanguageCode());
                Assert.Equal("en", System.Threading.Thread.CurrentThread.CurrentUICulture.Name);

                // A code the edition does not offer falls back to its default, and is stored.
                AppUtil.sysDataDb.setProperty("LANGUAGE", "fr");
                // fr is not offered, so initCurLocale writes the default language back into
                // LANGUAGE.
                MyLanguageUtil.initCurLocale();
                Assert.Equal(MyLanguageUtil.getDefLanguage(), AppUtil.sysDataDb.getProperty("LANGUAGE"));
            }
            finally
            {
                AppUtil.sysDataDb.setProperty("LANGUAGE", saved);
                MyLanguageUtil.curLanguageCode = null;
                System.Threading.Thread.CurrentThread.CurrentUICulture = ui;
            }
        }

        [Fact]
        public void forditFindsTheResourceOfAPhraseKeyAndOfAnIdentifierKeyInEnglishAndGerman()
        {
            // fordit only reads the resources; the window can't be created without WPF, and the
            // tests don't reference WPF, so its method is called through reflection.
            object main = FormatterServices.GetUninitializedObject(typeof(TormeNiaMain));
            // GetMethod finds fordit by name among public instance methods and invokes it on the
            // object, whose constructor never ran, with one key.
            Func<string, string> fordit = key => (string)typeof(TormeNiaMain).GetMethod("fordit").Invoke(main, new object[] { key });
            CultureInfo ui = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Under en the phrase key comes back unchanged and the underscore key comes back
                // as its English text; under de both come back in German.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                Assert.Equal("Download size", fordit("Download size"));
                Assert.Equal("Pay categories", fordit("Pay_categories"));
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("de");
                Assert.Equal("Downloadgröße", fordit("Download size"));
                Assert.Equal("Kostenpflichtige Kategorien", fordit("Pay_categories"));
            }
            finally
            {
                // Puts back the UI culture so that later tests read resources as before.
                System.Threading.Thread.CurrentThread.CurrentUICulture = ui;
            }
        }
    }
}

/*
 * Tests the learning side for module A1. It covers filling the learn tables from the word list,
 * category counts and their recalculation, the known and checked marks that move words between the
 * learn and check lists, and learn-time statistics. It also covers which content is free while
 * unregistered, settings stored as properties, and an own word list. openA1 brings the shared
 * database to a known start: A1 present, its eight words unmarked and the counts fresh. Tests
 * build on that start and set back the marks they change.
 */
using System.Collections.Generic;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    public class LearnTests
    {
        /// <summary>
        /// The eight word codes of A1; openA1 clears the marks on each of them.
        /// </summary>
        private static readonly string[] A1_WORDS = { "A1W001", "A1W002", "A1W003", "A1W004", "A1W005", "A1W006", "A1W007", "A1W008" };

        // What MainPage.loadCategoryPanel3 does beneath the category page, with every A1 word unmarked.
        private static MyWordLearningDbFile openA1()
        {
            TestProgram.start();
            // Download the modules only when the A1 word list is not already there.
            if (MyDbUtil.getWordDb("A1") == null)
            {
                TestProgram.downloadModules();
            }
            // With true, the learn tables are brought up to date with the word list; with false,
            // as in the first test, it only reports whether that is needed.
            MyLearnUtil.checkAndUpdateCurrentDb("A1", true);
            foreach (string word in A1_WORDS)
            {
                // Passing false for both clears the known and checked marks.
                AppUtil.sysDataDb.setLearnWordKnownAndChecked(word, false, false);
            }
            // Clearing marks can set the recalculation flag, so the counts are refreshed before
            // any test reads them.
            recalculateIfNeeded();
            return MyDbUtil.getWordDb("A1");
        }

        // What MainPage.loadCategoryPanel3 does with the recalculation flag before it fills the tiles.
        private static void recalculateIfNeeded()
        {
            // The flag is cleared only after recalculateAllCategories returns, so if recalculation
            // throws, the flag stays "Y" and the next call tries again.
            if (MyExtensions.equals("Y", AppUtil.sysDataDb.getProperty("NEED_RECALCULATE_LEARNCATEGORY", "N")))
            {
                MyLearnUtil.recalculateAllCategories(null, true);
                AppUtil.sysDataDb.setProperty("NEED_RECALCULATE_LEARNCATEGORY", "N");
            }
        }

        /// <summary>
        /// Sorted, so comparisons do not depend on the order the query returns rows in.
        /// </summary>
        private static List<string> words(MyDataStore ds)
        {
            List<string> codes = new List<string>();
            for (int i = 0; i < ds.getRowCount(); i++)
            {
                codes.Add(ds.getStringValueAt(i, "word_code"));
            }
            codes.Sort();
            return codes;
        }

        private static string[] categoryCodes(MyDataStore categories)
        {
            List<string> codes = new List<string>();
            for (int i = 0; i < categories.getRowCount(); i++)
            {
                codes.Add(categories.getStringValueAt(i, "category_code"));
            }
            codes.Sort();
            return codes.ToArray();
        }

        /// <summary>
        /// Reads one count column from the first row of the category query.
        /// </summary>
        private static int categoryCount(string module, string category, string column)
        {
            return (int)AppUtil.sysDataDb.getLearnCategories(module, category).getIntegerValueAt(0, column);
        }

        // The filters MyLearnPlayPanel.loadPlayPanel2 passes with the settings page's defaults.
        private static List<string> learnList(string category)
        {
            // learnList and checkList differ only in the three flags after the two nulls and two
            // trues. With them, unmarked words fall in the learn list, and words that are known
            // but not yet checked fall in the check list.
            return words(AppUtil.sysDataDb.getLearnWords("A1", category, null, null, true, true, false, true, true, true, -1, -1, true, true, true, -1));
        }

        private static List<string> checkList(string category)
        {
            return words(AppUtil.sysDataDb.getLearnWords("A1", category, null, null, true, true, true, false, false, true, -1, -1, true, true, true, -1));
        }

        [Fact]
        public void openingModuleFillsLearnTablesAndRepairsThemKeepingProgress()
        {
            openA1();
            // The 8 words give 11 category detail rows: ANIMALS holds 4 and FOOD 5, leaving 2 for
            // FREE, so some words sit in more than one category.
            Assert.Equal(8, AppUtil.sysDataDb.getLearnWordCountByWordParentModule("A1"));
            Assert.Equal(11, AppUtil.sysDataDb.getLearnCategoryDetailCount("A1", null, null));
            Assert.Equal("1.0", AppUtil.sysDataDb.getProperty("REFRESH_VERSION_A1"));
            // Right after the update there is nothing left to repair.
            Assert.False(MyLearnUtil.checkAndUpdateCurrentDb("A1", false));

            // A null leaves the checked mark untouched; deleting FOOD then gives the check
            // something to repair.
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W003", true, null);
            AppUtil.sysDataDb.deleteLearnCategory("A1", "FOOD", false);
            Assert.True(MyLearnUtil.checkAndUpdateCurrentDb("A1", false));
            MyLearnUtil.checkAndUpdateCurrentDb("A1", true);

            Assert.Equal(new[] { "ANIMALS", "FOOD", "FREE" }, categoryCodes(AppUtil.sysDataDb.getLearnCategories("A1", null)));
            // The repair restores FOOD with its 5 words and keeps the known mark, which ANIMALS
            // still counts.
            Assert.True(AppUtil.sysDataDb.isLearnWordKnown("A1W003"));
            Assert.Equal(1, categoryCount("A1", "ANIMALS", "known"));
            Assert.Equal(5, categoryCount("A1", "FOOD", "word_count"));
            // Clear the mark again so other tests start from unmarked words.
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W003", false, null);
        }

        [Fact]
        public void unregisteredModuleUnlocksOnlyItsFreeCategory()
        {
            MyWordLearningDbFile a1 = openA1();
            Assert.Equal("ENDEA1", a1.getSharewareType());
            bool registered = MyRegUtil.myReg.isRegistered(a1.getSharewareType());
            Assert.False(registered);
            // MainPage.loadCategoryPanel3's lock; the tiles and lock buttons are left to the running program.
            List<string> unlocked = new List<string>();
            foreach (string category in categoryCodes(AppUtil.sysDataDb.getLearnCategories("A1", null)))
            {
                // IS_FREE comes from the word list's own category table, looked up by the row of
                // the category code.
                string isFree = a1.englishCategoryDS.getStringValueAt(a1.getCategoryCodeRowID(category), "IS_FREE");
                if (MyExtensions.equals("Y", isFree) || registered)
                {
                    unlocked.Add(category);
                }
            }
            Assert.Equal(new[] { "FREE" }, unlocked);
        }

        [Fact]
        public void learningAndCheckingMarkWordsAndMoveThemBetweenTheModesLists()
        {
            openA1();
            // All four ANIMALS words are unmarked, so each is in the learn list and none is in the
            // check list.
            Assert.Equal(new[] { "A1W001", "A1W002", "A1W003", "A1W004" }, learnList("ANIMALS"));
            Assert.Empty(checkList("ANIMALS"));

            // MyLearnPlayPanel: DISPLAYED, then operation_KNOWN_WORD.
            AppUtil.sysDataDb.addToLearnWordDisplayed("A1W002", 1);
            // Marking A1W002 known moves it from the learn list to the check list.
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W002", true, null);
            Assert.Equal(new[] { "A1W001", "A1W003", "A1W004" }, learnList("ANIMALS"));
            Assert.Equal(new[] { "A1W002" }, checkList("ANIMALS"));
            MyDataStore row = AppUtil.sysDataDb.getLearnWords("A1W002");
            // The display count passed above is stored together with a timestamp.
            Assert.Equal(1, (int)row.getIntegerValueAt(0, "displayed"));
            Assert.NotNull(row.getStringValueAt(0, "displayed_datetime"));

            // operation_CHECKED_WORD twice, then operation_UNCHECKED_WORD.
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W002", true, null);
            // Two check operations count 2; a checked word leaves the check list.
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W002", null, true);
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W002", null, true);
            Assert.Equal(2, AppUtil.sysDataDb.getLearnWordCheckedCount("A1W002"));
            Assert.Empty(checkList("ANIMALS"));
            // After the refresh, ANIMALS counts the word once as known and once as checked, and
            // FOOD counts nothing.
            recalculateIfNeeded();
            Assert.Equal(1, categoryCount("A1", "ANIMALS", "known"));
            Assert.Equal(1, categoryCount("A1", "ANIMALS", "checked"));
            Assert.Equal(0, categoryCount("A1", "FOOD", "known"));

            // Clearing known and then checked resets the check count to 0 and returns the word to
            // the learn list, which holds 4 words again.
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W002", false, null);
            AppUtil.sysDataDb.setLearnWordKnownAndChecked("A1W002", null, false);
            Assert.Equal(0, AppUtil.sysDataDb.getLearnWordCheckedCount("A1W002"));
            Assert.Equal(4, learnList("ANIMALS").Count);
            recalculateIfNeeded();
            Assert.Equal(0, categoryCount("A1", "ANIMALS", "known"));
        }

        [Fact]
        public void learnTimeIsAddedToTheOpenSessionOfTheMode()
        {
            openA1();
            // Close any session left open by earlier tests, so a new one starts with the first
            // event.
            AppUtil.sysDataDb.updateLearnStatCloseAll();
            AppUtil.sysDataDb.updateLearnStat("LEARN_DISPLAYED", "A1", "FREE", "A1W001");
            // Sleep over a second so the learn session records at least one second.
            System.Threading.Thread.Sleep(1100);
            AppUtil.sysDataDb.updateLearnStat("LEARN_KNOWN", "A1", "FREE", "A1W001");
            MyDataStore before = AppUtil.sysDataDb.getLearnStatSum("A1", "FREE");
            // Column 1 of the sum row holds the learn seconds.
            int learnSec = (int)before.getIntegerValueAt(0, 1);
            Assert.True(learnSec >= 1);
            // A check event opens its own session; the learn session gets no more time.
            System.Threading.Thread.Sleep(1100);
            AppUtil.sysDataDb.updateLearnStat("CHECK_DISPLAYED", "A1", "FREE", "A1W001");
            // After a check event, a learn event adds no time to the learn session, so the sum
            // stays the same.
            AppUtil.sysDataDb.updateLearnStat("LEARN_KNOWN", "A1", "FREE", "A1W001");
            Assert.Equal(learnSec, (int)AppUtil.sysDataDb.getLearnStatSum("A1", "FREE").getIntegerValueAt(0, 1));
            // Close the sessions this test opened.
            AppUtil.sysDataDb.updateLearnStatCloseAll();
        }

        [Fact]
        public void wordsOutsideTheFreeCategoryLoseExamplesWhileUnregistered()
        {
            openA1();
            // As MyLearnPlayPanel.fillCurPlayList loads each word.
            MyWordData free = new MyWordData("A1W001", true);
            free.initFull();
            MyWordData paid = new MyWordData("A1W002", true);
            paid.initFull();
            Assert.Equal(1, free.hu_exampleV.size());
            Assert.Equal("cat", paid.us_word);
            Assert.Null(paid.hu_example);
            Assert.Equal(0, paid.hu_exampleV.size());
        }

        [Fact]
        public void modeSettingsAreSavedReadBackAndReset()
        {
            TestProgram.start();
            // The round trip of MyLearnPropertyPage.saveParameters/resetParameters/fillFromSavedParameters
            // and QuickInformationPage; the pages themselves are left to the running program.
            AppUtil.sysDataDb.setProperty("CHECK_ORDER", "ABC");
            AppUtil.sysDataDb.setProperty("QUESTION_STARTPLAY_CHECK", "NO");
            Assert.Equal("ABC", AppUtil.sysDataDb.getProperty("CHECK_ORDER", "RANDOM"));
            Assert.Equal("NO", AppUtil.sysDataDb.getProperty("QUESTION_STARTPLAY_CHECK", "YES"));
            // Once removed, getProperty falls back to the default passed in.
            AppUtil.sysDataDb.removeProperty("CHECK_ORDER");
            AppUtil.sysDataDb.removeProperty("QUESTION_STARTPLAY_CHECK");
            Assert.Equal("RANDOM", AppUtil.sysDataDb.getProperty("CHECK_ORDER", "RANDOM"));
            Assert.Equal("YES", AppUtil.sysDataDb.getProperty("QUESTION_STARTPLAY_CHECK", "YES"));
        }

        [Fact]
        public void ownWordListTakesFreeWordsOnlyAndIsLearntFromItsDetails()
        {
            openA1();
            string list = "CODE_LEARNTESTS";
            // SearchResultListItemClass.addToOwn's refusal while unregistered.
            Assert.False(MyLearnUtil.isWordAvailable("A1W002"));
            Assert.True(MyLearnUtil.isWordAvailable("A1W001"));

            // Create the list by naming it, then add the one free word to it.
            AppUtil.sysDataDb.updateLearnCategoryName(MyLearnProperties.CUSTOM, list, "Learn tests", "");
            AppUtil.sysDataDb.setLearnCategoryDetail(MyLearnProperties.CUSTOM, list, "A1W001", 0, null, 0L, 0);
            Assert.Equal("Learn tests", AppUtil.sysDataDb.getLearnCategoryName(MyLearnProperties.CUSTOM, list));
            Assert.Equal(new[] { "A1W001" }, words(AppUtil.sysDataDb.getLearnWords(MyLearnProperties.CUSTOM, list, null, null, true, true, false, true, true, true, -1, -1, true, true, true, -1)));
            // word_count is a stored count, so the custom lists are recalculated before it is
            // read.
            MyLearnUtil.recalculateAllCategories(MyLearnProperties.CUSTOM, true);
            Assert.Equal(1, categoryCount(MyLearnProperties.CUSTOM, list, "word_count"));

            // Removing the word from the list leaves the learn word itself in place.
            AppUtil.sysDataDb.deleteLearnCategoryDetail(MyLearnProperties.CUSTOM, list, "A1W001", true);
            Assert.Equal(0, AppUtil.sysDataDb.getLearnCategoryDetailCount(MyLearnProperties.CUSTOM, list, null));
            Assert.True(AppUtil.sysDataDb.isLearnWordExists("A1W001"));
            // Deleting the list removes its category row as well.
            MyLearnUtil.deleteCategory(list, true);
            Assert.Equal(0, AppUtil.sysDataDb.getLearnCategories(MyLearnProperties.CUSTOM, list).getRowCount());
        }
    }
}

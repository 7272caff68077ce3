using System.Collections.Generic;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    // MySearchPage's SearchThread is bound to the page; its index lookup (getWordIndexRowID, WORD,
    // WORD_ORIG, TYPE, WORDIDS) runs here through MySearchThread, and the result list is left to
    // the running program.
    public class SearchTests : MySearchThreadInterface
    {
        private MySearchDataStore results;
        private bool resultsInEnglish;

        public void initListView()
        {
        }

        public void initSearchResults(MySearchDataStore sourceDS, MyVector toSearchPartV, bool isSearchEnglishCurrently)
        {
            results = sourceDS;
            resultsInEnglish = isSearchEnglishCurrently;
        }

        // The search page's options: prefix match, accents ignored unless typed.
        private List<string> search(string text, bool english, bool inExamples)
        {
            TestProgram.start();
            if (MyDbUtil.getWordDb("A1") == null)
            {
                TestProgram.downloadModules();
            }
            MySearchThread thread = new MySearchThread();
            thread.myInit(text, english, false, false, inExamples, false, true, 0, this);
            thread.finishWithPost = false;
            thread.doSearch();
            return hits(results);
        }

        private static List<string> hits(MySearchDataStore ds)
        {
            List<string> found = new List<string>();
            for (int i = 0; i < ds.getRowCount(); i++)
            {
                MyWordLearningDbFile db = MyDbUtil.getWordDb(ds.getStringValueAt(i, MySearchDataStore.nMODULECODE));
                string word = db.englishWordDS.getStringValueAt((int)(Integer)ds.getValueAt(i, MySearchDataStore.nINDEX), "WORD_CODE");
                found.Add(true.Equals(ds.getValueAt(i, MySearchDataStore.nIS_EXAMPLE)) ? word + " example" : word);
            }
            return found;
        }

        [Fact]
        public void typedWordPrefixFindsItsWordInTheIndex()
        {
            Assert.Equal(new[] { "A1W002" }, search("Ca", true, false));
            Assert.Equal(new[] { "A1W008" }, search("biscuit", true, false));
            Assert.True(resultsInEnglish);
        }

        [Fact]
        public void exampleSentencesAreFoundWithOrWithoutTheAccent()
        {
            Assert.Equal(new[] { "A1W002 example" }, search("schlaft", false, true));
            Assert.Equal(new[] { "A1W002 example" }, search("schläft", false, true));
            Assert.Empty(search("schläft", false, false));
        }

        [Fact]
        public void severalWordsKeepOnlyTheWordsHitByAll()
        {
            search("der", false, false);
            Assert.Equal(5, results.getRowCount());
            // MySearchNow, as MySearchableTextParts searches a word list's text.
            MySearchNow now = new MySearchNow("der Hund", false, 100);
            Assert.Equal(new[] { "A1W001" }, hits(now.sourceDS));
        }

        [Fact]
        public void noHitIsRetriedInTheOtherLanguageThenWithoutTheEnding()
        {
            Assert.Equal(new[] { "A1W001" }, search("hund", true, false));
            Assert.False(resultsInEnglish);
            Assert.Equal(new[] { "A1W001" }, search("dogs", true, false));
            Assert.Empty(search("cas", true, false));
        }
    }
}

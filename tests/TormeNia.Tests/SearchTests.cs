/*
 * Runs the search page's SearchThread directly against the A1 word list. It turns each hit into
 * its word code, with " example" added when the hit is in an example sentence. The page is created
 * without its constructor, so only the fields the thread reads are set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TormeNia.Main;
using Xunit;

namespace TormeNia.Tests
{
    // The search page's own SearchThread, as MySearchPage.textChanged starts it. Publishing the
    // hits (MyUtil.post → initResults) is left to the running program, so run() ends in that WPF
    // call; the hits it gathered are in the page's resultList.
    public class SearchTests
    {
        private static List<string> search(string text, bool english, bool inExamples)
        {
            TestProgram.start();
            if (MyDbUtil.getWordDb("A1") == null)
            {
                TestProgram.downloadModules();
            }
            // GetUninitializedObject runs neither the constructor nor the field initializers, so
            // resultList and isSearchEnglish have to be set here.
            MySearchPage page = (MySearchPage)FormatterServices.GetUninitializedObject(typeof(MySearchPage));
            page.resultList = new List<MySearchPage.ResultListItem>();
            page.isSearchEnglish = english;
            MySearchPage.SearchThread thread = new MySearchPage.SearchThread();
            // textChanged searches the trimmed, lower-case text.
            thread.myInit(text.Trim().ToLower(), page, inExamples, false);
            // ThrowsAny accepts any exception type, so the test does not depend on which one the
            // final post raises.
            Assert.ThrowsAny<Exception>(() => thread.run());
            List<string> found = new List<string>();
            foreach (MySearchPage.ResultListItem item in page.resultList)
            {
                // Index is the hit's row in the englishWordDS of the module the hit came from.
                string word = MyDbUtil.getWordDb(item.ModuleCode).englishWordDS.getStringValueAt(item.Index, "WORD_CODE");
                found.Add(item.IsExample ? word + " example" : word);
            }
            return found;
        }

        [Fact]
        public void typedWordPrefixFindsItsWordInTheDirectionSearched()
        {
            Assert.Equal(new[] { "A1W002" }, search("Ca", true, false));
            Assert.Equal(new[] { "A1W008" }, search("biscuit", true, false));
            // With english false the German side is searched, so "hund" finds the dog word there
            // and nothing on the English side.
            Assert.Equal(new[] { "A1W001" }, search("hund", false, false));
            Assert.Empty(search("hund", true, false));
        }

        [Fact]
        public void exampleSentencesAreFoundWithOrWithoutTheAccentOnlyWhenAsked()
        {
            // With examples on, the text matches the same example with or without the umlaut; with
            // examples off it finds nothing.
            Assert.Equal(new[] { "A1W002 example" }, search("schlaft", false, true));
            Assert.Equal(new[] { "A1W002 example" }, search("schläft", false, true));
            Assert.Empty(search("schläft", false, false));
        }

        [Fact]
        public void severalWordsKeepOnlyTheWordsHitByAll()
        {
            // "der" alone hits five words; adding "Hund" keeps only the words hit by both.
            Assert.Equal(5, search("der", false, false).Count);
            Assert.Equal(new[] { "A1W001" }, search("der Hund", false, false));
        }
    }
}

/*
 * Runs one dictionary search synchronously on the caller's thread and keeps its result table. The
 * constructor sets finishWithPost to false before calling doSearch, so initSearchResults is called
 * directly before the constructor returns, filling sourceDS. If the search aborts, sourceDS stays
 * null.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TormeNia;
using TormeNia.Main;

using DataRow = System.Data.DataRow;
using DataRowState = System.Data.DataRowState;
using Graphics = System.Drawing.Graphics;

namespace TormeNia.Main {
    public class MySearchNow : MySearchThreadInterface {
        public MySearchDataStore sourceDS;
        public MyVector toSearchPartV;
        public MySearchThread searchThread;

        /// <summary>
        /// The defaults are whole words only, no whole-expression matching, and external
        /// dictionaries included.
        /// </summary>
        public MySearchNow(string toSearch, bool isSearchEnglish, int maxCount)
            : this(toSearch, isSearchEnglish, true, false, true, maxCount) {
        }

        public MySearchNow(string toSearch, bool isSearchEnglish,
            bool searchWholeWordsOnly, bool searchWholeExpressionOnly, bool searchInExternalDictionaries, int maxCount) {
            searchThread = new MySearchThread();
            // Example-sentence search and accent-free mode, together with its no-result fallbacks,
            // are passed as false.
            searchThread.myInit(toSearch, isSearchEnglish,
                    searchWholeWordsOnly, searchWholeExpressionOnly, false,
                    searchInExternalDictionaries,
                    false,
                    maxCount, this);
            // synchronously
            searchThread.finishWithPost = false;
            searchThread.doSearch();
        }

        public void initListView() {
        }

        public void initSearchResults(MySearchDataStore sourceDS, MyVector toSearchPartV, bool isSearchEnglishCurrently) {
            this.sourceDS = sourceDS;
            this.toSearchPartV = toSearchPartV;
        }

        /// <summary>
        /// Releases the result table and drops the references. sourceDS can be null when the search
        /// never reported results.
        /// </summary>
        public void myFinalize() {
            if (sourceDS != null)
                sourceDS.myFinalize();
            toSearchPartV = null;
            searchThread = null;
        }
    }
}

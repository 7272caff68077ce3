/*
 * Searches the loaded word dictionaries for the words of a query and hands a MySearchDataStore of
 * hits to a MySearchThreadInterface. It can run on a background thread or be called directly.
 * myInit must run before doSearch, because it fixes the options and the fallback flags. doSearch
 * tokenizes the query, walks each dictionary's word index for every token, intersects the row ids
 * across tokens, sorts and caps them, and appends them to one result table with exact-word hits
 * placed first per dictionary. When nothing is found it may rerun itself in the other language or
 * with an English affix removed, then delivers results directly or through MyUtil.post.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TormeNia;
using TormeNia.Main;

using DataRow = System.Data.DataRow;
using DataRowState = System.Data.DataRowState;
using Graphics = System.Drawing.Graphics;

namespace TormeNia.Main {
    public class MySearchThread : Thread {
        /// <summary>
        /// Set when a search ends and checked throughout doSearch. Setting it from outside makes a
        /// running search return early without delivering results.
        /// </summary>
        public bool isStopped;
        public string toSearch;
        public bool isSearchEnglish;
        /// <summary>
        /// The language chosen in myInit. It is restored before the affix retry, because the
        /// reverse-language retry flips isSearchEnglish.
        /// </summary>
        public bool isSearchEnglishOrig;
        public bool searchInExampleSentences;
        public bool searchInExternalDictionaries;
        public bool searchWholeWordsOnly;
        public bool searchWholeExpressionOnly;
        public bool searchWithoutAccents = true;
        public MySearchThreadInterface mySearchThreadInterface;
        public bool withReverseLanguageSearchWhenNoResult;
        public bool withSearchWithoutAffixWhenNoResult;
        /// <summary>
        /// When true, results and errors go through MyUtil.post. When false, the callbacks run
        /// directly inside doSearch.
        /// </summary>
        public bool finishWithPost = true;

        /// <summary>
        /// Default result limit, kept when myInit receives zero or a negative maxCount.
        /// </summary>
        public int maxCount = 300;

        public void myInit(string toSearch, bool isSearchEnglish,
            bool searchWholeWordsOnly, bool searchWholeExpressionOnly, bool searchInExampleSentences,
            bool searchInExternalDictionaries,
            bool searchWithoutAccents,
            int maxCount, MySearchThreadInterface mySearchThreadInterface) {
            this.toSearch = toSearch;
            this.isSearchEnglish = isSearchEnglish;
            this.searchInExampleSentences = searchInExampleSentences;
            this.searchInExternalDictionaries = searchInExternalDictionaries;
            this.searchWholeWordsOnly = searchWholeWordsOnly;
            this.searchWholeExpressionOnly = searchWholeExpressionOnly;
            this.searchWithoutAccents = searchWithoutAccents;
            this.mySearchThreadInterface = mySearchThreadInterface;
            if (maxCount > 0)
                this.maxCount = maxCount;
            this.isSearchEnglishOrig = isSearchEnglish;
            // Whole-expression matching also needs exact index words, so it forces whole-word mode
            // for the index scan.
            if (this.searchWholeExpressionOnly)
                this.searchWholeWordsOnly = true;
            // Only accent-free searches get the no-result fallbacks. Each flag is cleared as its
            // fallback is tried, so each runs at most once.
            if (this.searchWithoutAccents) {
                this.withReverseLanguageSearchWhenNoResult = true;
                this.withSearchWithoutAffixWhenNoResult = true;
            }
            this.isStopped = false;
            setPriority(Thread.MIN_PRIORITY);
        }

        /// <summary>
        /// Thread entry point. doSearch can also be called directly for a synchronous search, as
        /// MySearchNow does.
        /// </summary>
        public override void run() {
            this.doSearch();
        }

        public void doSearch() {
            // The whole search holds MyCon.syncVar. The recursive retries and the direct callback
            // lock it again, which works because a C# lock is reentrant for the same thread.
            lock (MyCon.syncVar) {
                try {
                    string toSearchTrimmed = this.toSearch.ToLower().Trim();
                    // The query is lowercased, trimmed and split on all delimiters, then given a
                    // parallel accent-free copy. The two vectors stay index-aligned for the rest
                    // of the method.
                    MyVector toSearchPartV = MyUtilBase.tokenize(toSearchTrimmed, MySearchSubPanel.initSearchDelimsStr);
                    MyVector toSearchPartV2 = new MyVector();
                    for (int i = 0; i < toSearchPartV.Count; i++) {
                        toSearchPartV2.Add(MyWordLearningDbFile.withoutAccents((string)toSearchPartV[i]));
                    }

                    // One-character tokens are dropped from both vectors, walking backwards so
                    // removal skips nothing. For "a red car" the tokens left are "red" and "car".
                    // If none remain, no dictionary yields rows.
                    for (int i = toSearchPartV.Count - 1; i >= 0; i--) {
                        if (((string)toSearchPartV[i]).Length <= 1) {
                            toSearchPartV.RemoveAt(i);
                            toSearchPartV2.RemoveAt(i);
                        }
                    }

                    MySearchDataStore sourceDS = new MySearchDataStore();

                    MyVector wordDBs;
                    if (!this.searchInExternalDictionaries)
                        wordDBs = MyDbUtil.getDbs(true, false);
                    else
                        wordDBs = MyDbUtil.getDbs();
                    // In this build variant the TOUR and ECON dictionaries take part only when
                    // registered.
                    if (AppConstants.isENHU_VERSION()) {
                        if (!MyRegUtil.myReg.isRegistered("TOUR"))
                            wordDBs.removeObject(MyDbUtil.getDb("TOUR"));
                        if (!MyRegUtil.myReg.isRegistered("ECON"))
                            wordDBs.removeObject(MyDbUtil.getDb("ECON"));
                    }
                    // Every dictionary's hits go into the same sourceDS, in dictionary order,
                    // until maxCount rows exist.
                    for (int dbIndex = 0; dbIndex < wordDBs.Count; dbIndex++) {
                        if (this.isStopped)
                            return;

                        MyWordLearningDbFile mydb = (MyWordLearningDbFile)wordDBs[dbIndex];
                        if (mydb != null) {
                            // A dictionary without a word index stops the whole search. An error
                            // message is shown, the list view is reset, and no results are
                            // delivered.
                            if (mydb.englishWordIndexDS == null) {
                                Action r2 = () =>
                                {
                                    try {
                                        MyUtilBase.msgError(MyUtil.fordit("Keresés csak az újabb verziójú modulokkal működik! Szükséges ezért frissíteni a letöltött fájlokat!"));
                                        this.mySearchThreadInterface.initListView();
                                    } catch (Exception e) {
                                        MyUtil.msgError(e);
                                    }
                                };
                                if (this.finishWithPost)
                                    MyUtil.post(r2);
                                else
                                    r2();
                                return;
                            }
                            // LENGTHS may be absent (-1), and that is checked before it is used.
                            int i_WORD = mydb.englishWordIndexDS.getColumnNumber("WORD");
                            int i_WORD_ORIG = mydb.englishWordIndexDS.getColumnNumber("WORD_ORIG");
                            int i_TYPE = mydb.englishWordIndexDS.getColumnNumber("TYPE");
                            int i_WORDIDS = mydb.englishWordIndexDS.getColumnNumber("WORDIDS");
                            int i_LENGTHS = mydb.englishWordIndexDS.getColumnNumber("LENGTHS");
                            // Across tokens these maps hold a running intersection. The first
                            // token's map is kept, and each later token removes every row id it
                            // does not also contain. Old holds main hits, and Old2 holds
                            // example-sentence hits.
                            MyHashMap<object, object> rowID_lengthHM_Old = null;
                            MyHashMap<object, object> rowID_lengthHM_Old2 = null;
                            // Collects row ids reached through an index word exactly equal to a
                            // token. It is not intersected, so an exact hit for any token counts.
                            MyHashSet<object> exactRowIDHS = new MyHashSet<object>();
                            for (int i = 0; i < toSearchPartV.Count; i++) {
                                if (this.isStopped)
                                    return;

                                string toS = (string)toSearchPartV[i];
                                string toS2 = (string)toSearchPartV2[i];
                                // withoutAccent ends true only in accent-free mode and when the
                                // token has no accents. Otherwise each index row's original form
                                // must also start with the typed token.
                                bool withoutAccent = this.searchWithoutAccents;
                                if (this.searchWithoutAccents)
                                    withoutAccent = toS.Equals(toS2);

                                MyHashMap<object, object> rowID_lengthHM = new MyHashMap<object, object>(this.maxCount);
                                MyHashMap<object, object> rowID_lengthHM2 = new MyHashMap<object, object>();

                                bool ok = true;
                                if (this.searchWholeWordsOnly || this.searchWholeExpressionOnly)
                                    ok = false;
                                // startIndex is the first index row to scan for the accent-free
                                // token, or -1 when there is none.
                                int startIndex = mydb.getWordIndexRowID(toS2, ok);
                                if (startIndex != -1) {
                                    int len = mydb.englishWordIndexDS.getRowCount();
                                    // The scan relies on the index being ordered so that all words
                                    // with this prefix are contiguous. It stops at the first word
                                    // that no longer starts with the token, or, in whole-word
                                    // modes, at the first word that differs from it.
                                    for (int j = startIndex; j < len; j++) {
                                        if (isStopped)
                                            return;

                                        string word = mydb.englishWordIndexDS.getStringValueAt(j, i_WORD);
                                        if ((this.searchWholeWordsOnly || this.searchWholeExpressionOnly) && !word.Equals(toS2))
                                            break;

                                        if (!word.StartsWith(toS2))
                                            break;

                                        // Because the word starts with the token, equal length
                                        // means the index word is exactly the token.
                                        bool onlyOneWord = word.Length == toS2.Length;

                                        // TYPE decides which map receives the row ids. Types 1 and
                                        // 2 (English) or type 3 (otherwise) go to the main
                                        // results. Types 4 and 5 or type 6 go to example-sentence
                                        // results, and only when searchInExampleSentences is set.
                                        int type = (int)mydb.englishWordIndexDS.getIntegerValueAt(j, i_TYPE);
                                        bool isHHMMSort = false;
                                        bool isHHMMSort2 = false;
                                        if (isSearchEnglish) {
                                            if (type == 1 || type == 2)
                                                isHHMMSort = true;
                                            if (this.searchInExampleSentences && (type == 4 || type == 5))
                                                isHHMMSort2 = true;
                                        }
                                        else {
                                            if (type == 3)
                                                isHHMMSort = true;
                                            if (this.searchInExampleSentences && type == 6)
                                                isHHMMSort2 = true;
                                        }
                                        // When the original form is checked, a row whose WORD_ORIG
                                        // does not start with the typed token adds nothing, even
                                        // though its accent-free WORD matched.
                                        if (!withoutAccent && !mydb.englishWordIndexDS.getStringValueAt(j, i_WORD_ORIG).StartsWith(toS)) {
                                            isHHMMSort = false;
                                            isHHMMSort2 = false;
                                        }
                                        if (isHHMMSort || isHHMMSort2) {
                                            object value = mydb.englishWordIndexDS.getValueAt(j, i_WORDIDS);
                                            short[] intArray = null;
                                            int[] intArray2 = null;
                                            int intArrayLen;
                                            // WORDIDS holds either a short[] or an int[] of row
                                            // ids, and both are read through the same loop.
                                            if (value is short[]) {
                                                intArray = (short[])value;
                                                intArrayLen = intArray.Length;
                                            }
                                            else {
                                                intArray2 = (int[])value;
                                                intArrayLen = intArray2.Length;
                                            }
                                            short[] intArrayLengths = null;
                                            // When LENGTHS is present and has as many entries as
                                            // the ids, it gives each id's length value. Otherwise
                                            // every id gets 100.
                                            if (i_LENGTHS != -1) {
                                                intArrayLengths = (short[])mydb.englishWordIndexDS.getValueAt(j, i_LENGTHS);
                                                if (intArrayLengths != null && intArrayLengths.Length != intArrayLen)
                                                    intArrayLengths = null;
                                            }
                                            for (int i2 = 0; i2 < intArrayLen; i2++) {
                                                if (isStopped)
                                                    return;

                                                int valueID;
                                                if (intArray != null)
                                                    valueID = intArray[i2];
                                                else
                                                    valueID = intArray2[i2];
                                                int len3 = 100;
                                                if (intArrayLengths != null) {
                                                    len3 = intArrayLengths[i2];
                                                }
                                                if (isHHMMSort) {
                                                    rowID_lengthHM.put(valueID, len3);
                                                    if (onlyOneWord)
                                                        exactRowIDHS.Add(valueID);
                                                }
                                                if (isHHMMSort2) {
                                                    rowID_lengthHM2.put(valueID, len3);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Intersection step: if the first token gives ids {5, 7, 9} and
                                // the second gives {7, 9, 11}, {7, 9} is left. The keys are copied
                                // with ToList so removal does not disturb the enumeration.
                                if (rowID_lengthHM_Old == null)
                                    rowID_lengthHM_Old = rowID_lengthHM;
                                else {
                                    foreach (var key in rowID_lengthHM_Old.Keys.ToList()) {
                                        if (!rowID_lengthHM.containsKey(key))
                                            MyExtensions.remove(rowID_lengthHM_Old, key);
                                    }
                                }
                                if (rowID_lengthHM_Old2 == null)
                                    rowID_lengthHM_Old2 = rowID_lengthHM2;
                                else {
                                    foreach (var key in rowID_lengthHM_Old2.Keys.ToList()) {
                                        if (!rowID_lengthHM2.containsKey(key))
                                            MyExtensions.remove(rowID_lengthHM_Old2, key);
                                    }
                                }
                            }
                            // specially: # 12345 12345 jeloles
                            if (this.toSearch.Length == 6 && this.toSearch.StartsWith("#") && rowID_lengthHM_Old != null) {
                                string temp = this.toSearch.Substring(1);
                                if (MyUtilBase.stringToInt(temp) > 0) {
                                    int rowID = mydb.getWordCodeRowID(temp);
                                    if (rowID != -1) {
                                        rowID_lengthHM_Old.put(rowID, 0);
                                    }
                                }
                            }

                            // With no tokens there are no maps, and empty ones keep the code below
                            // uniform.
                            if (rowID_lengthHM_Old == null)
                                rowID_lengthHM_Old = new MyHashMap<object, object>();
                            if (rowID_lengthHM_Old2 == null)
                                rowID_lengthHM_Old2 = new MyHashMap<object, object>();
                            // Each entry of rowIDV is a vector whose element 0 is the row id, as
                            // it is read below.
                            MyVector rowIDV = rowID_lengthHM_Old.entriesToMyVector2D();
                            // A list of over 1000 entries is shortened from its tail before
                            // sorting. Which ids survive that cut follows the map's enumeration
                            // order, not the sort.
                            if (this.maxCount > 0 && rowIDV.Count > 1000) {
                                for (int j = rowIDV.Count - 1; j > this.maxCount; j--)
                                    rowIDV.RemoveAt(j);
                            }
                            // The sort keys are columns 1 then 0 of each entry. The sort runs
                            // before the cut to maxCount, so the kept ids come first in that
                            // order.
                            MyVector collats = new MyVector().addAgain(1).addAgain(0);
                            MyUtilBase.sortVectorTwoDimension(rowIDV, collats);
                            if (this.maxCount > 0) {
                                for (int j = rowIDV.Count - 1; j > this.maxCount; j--)
                                    rowIDV.RemoveAt(j);
                            }
                            if (this.isStopped)
                                return;
                            // Whole-expression mode loads each candidate word and keeps it only if
                            // its br_word or us_word (English search) or its hu_word equals the
                            // full trimmed query. So "red car" drops entries that merely contain
                            // both words.
                            if (this.searchWholeExpressionOnly) {
                                for (int i = rowIDV.Count - 1; i >= 0; i--) {
                                    int rowID = (int)((MyVector)rowIDV[i])[0];
                                    MyWordData cache = new MyWordData((string)null, mydb, rowID, false);
                                    cache.initTextWord();
                                    bool ok = false;
                                    if (isSearchEnglish) {
                                        if (cache.br_word != null &&
                                            cache.br_word.ToLower().Equals(toSearchTrimmed))
                                            ok = true;
                                        else if (cache.us_word != null &&
                                            cache.us_word.ToLower().Equals(toSearchTrimmed))
                                            ok = true;
                                    }
                                    else {
                                        if (cache.hu_word != null &&
                                            cache.hu_word.ToLower().Equals(toSearchTrimmed))
                                            ok = true;
                                    }
                                    if (!ok)
                                        rowIDV.RemoveAt(i);
                                }
                            }

                            // origR marks where this dictionary's rows begin. Exact-word hits are
                            // inserted there and origR advances, so they come before the
                            // dictionary's other hits but after earlier dictionaries' rows. With 3
                            // rows already present, the first exact hit lands at 3 and the next at
                            // 4.
                            int origR = sourceDS.getRowCount();
                            string str_modulecode = mydb.getModuleCode();
                            MyExtensions.ensureCapacity(sourceDS.rowDatas, sourceDS.rowDatas.Count + rowIDV.Count);
                            for (int i = 0; i < rowIDV.Count; i++) {
                                if (sourceDS.getRowCount() >= this.maxCount)
                                    break;
                                int rowID = (int)((MyVector)rowIDV[i])[0];
                                // WORD_CODE stays null, so rows are identified by module code and
                                // row id.
                                MyVector row = MySearchDataStore.makeRow(str_modulecode, (Integer)rowID, null, (Boolean)false);
                                if (exactRowIDHS.Contains(rowID)) {
                                    sourceDS.insertRow(row, origR);
                                    origR++;
                                }
                                else
                                    sourceDS.addRow(row);
                            }
                            // Example-sentence hits follow unsorted and flagged true, in the map's
                            // order, and only while room under maxCount remains.
                            foreach (var e in rowID_lengthHM_Old2) {
                                if (sourceDS.getRowCount() >= this.maxCount)
                                    break;
                                object rowID = e.Key;
                                sourceDS.addRow(str_modulecode, new Integer(rowID), null, (Boolean)true);
                            }
                        }
                    }
                    if (this.isStopped)
                        return;

                    // Fallbacks when nothing is found: first a full rerun in the other language,
                    // and if that also finds nothing, the nested call strips one affix. Clearing
                    // each flag before recursing stops endless retries. The return skips
                    // delivering this empty result, since the nested call delivers its own.
                    if (sourceDS.getRowCount() == 0) {
                        if (this.withReverseLanguageSearchWhenNoResult) {
                            this.withReverseLanguageSearchWhenNoResult = false;
                            this.isSearchEnglish = !this.isSearchEnglish;
                            this.doSearch();
                            return;
                        }
                        if (this.withSearchWithoutAffixWhenNoResult) {
                            this.withSearchWithoutAffixWhenNoResult = false;
                            // Only in the EN build, and the original language is restored first.
                            if (AppConstants.isEN()) {
                                this.isSearchEnglish = this.isSearchEnglishOrig;
                                MyVector affixV = new MyVector();
                                affixV.Add("less");
                                affixV.Add("ness");
                                affixV.Add("es");
                                affixV.Add("s");
                                affixV.Add("ing");
                                affixV.Add("ed");
                                affixV.Add("d");
                                affixV.Add("fully");
                                affixV.Add("ful");
                                affixV.Add("ly");
                                affixV.Add("y");
                                affixV.Add("est");
                                affixV.Add("er");
                                affixV.Add("al");
                                affixV.Add("ance");
                                affixV.Add("able");
                                affixV.Add("ation");
                                affixV.Add("tion");
                                // Affixes are tried in list order, and the first one that ends the
                                // query is used if at least three characters remain. "kindness"
                                // becomes "kind", while "bus" keeps its "s" because only two
                                // characters would remain.
                                for (int i = 0; i < affixV.Count; i++) {
                                    string affix = (string)affixV[i];
                                    if (this.toSearch.EndsWith(affix)) {
                                        if (this.toSearch.Length > affix.Length + 2) {
                                            this.toSearch = this.toSearch.Substring(0, this.toSearch.Length - affix.Length);
                                            this.doSearch();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    MySearchDataStore final_sourceDS = sourceDS;
                    MyVector final_toSearchPartV = toSearchPartV;
                    // The delivery takes syncVar itself because a posted action runs outside this
                    // locked block. Run directly, it re-enters the lock it already holds.
                    Action r = () =>
                    {
                        lock (MyCon.syncVar) {
                            try {
                                this.mySearchThreadInterface.initSearchResults(final_sourceDS, final_toSearchPartV, this.isSearchEnglish);
                            } catch (Exception ex) {
                                MyUtil.msgError(ex);
                            }
                        }
                    };
                    if (this.finishWithPost)
                        MyUtil.post(r);
                    else
                        r();
                } catch (Exception ex) {
                    MyUtil.msgError(ex);
                } finally {
                    // Marks the search finished in every outcome, including early returns and
                    // errors.
                    this.isStopped = true;
                }
            }
        }
    }
}

/*
 * Splits a typed search string into pieces that each find something in the dictionaries, and
 * builds candidate readings of the string as such pieces joined by "+". getSearchableParts
 * collects, for each token longer than two characters, every tried substring that a synchronous
 * MySearchNow search finds. analyze then calls analyze2 to segment the lowercased string along
 * those pieces from many starting points. It keeps the readings that break up the longest token
 * and leave the least text uncovered.
 */
using System;
using System.Drawing;
using System.Linq;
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
    public class MySearchableTextParts {
        public bool isSearchEnglish;
        public string toSearch;
        public string toSearch2;

        public MyVector searchableV = new MyVector();
        public MyVector displayableV = new MyVector();

        /// <summary>
        /// The constructor runs the searches at once, and each candidate substring costs one full
        /// dictionary search.
        /// </summary>
        public MySearchableTextParts(bool isSearchEnglish, string toSearch) {
            this.isSearchEnglish = isSearchEnglish;
            this.toSearch = toSearch;
            this.toSearch2 = toSearch.ToLower();
            this.searchableV = getSearchableParts(isSearchEnglish, toSearch);
            analyze();
        }

        private void analyze() {
            displayableV = new MyVector();
            // Each start i takes the first i characters as a fixed prefix, with spaces shown as "+
            // +", and lets analyze2 segment the rest. The last two characters are never used as a
            // start.
            for (int i = 0; i < this.toSearch2.Length - 2; i++) {
                string temp = this.toSearch2.Substring(0, i);
                temp = MyUtilBase.replaceAll(temp, " ", "+ +");
                analyze2(temp, i);
            }
            //longest search:
            string longestStr = "";
            MyVector tokensV = MyUtilBase.tokenize(toSearch, MySearchSubPanel.initSearchDelimsStr, true);
            for (int i = 0; i < tokensV.Count; i++) {
                string token = (string)tokensV[i];
                if (longestStr.Length < token.Length) {
                    longestStr = token;
                }
            }
            // Readings that still contain the longest query token whole are dropped, so only
            // readings that break it up remain.
            for (int i = displayableV.Count - 1; i >= 0; i--) {
                if (((string)displayableV[i]).IndexOf(longestStr) != -1) {
                    displayableV.RemoveAt(i);
                }
            }
            //remove too much searched words:
            MyVector otherLengthV = new MyVector();
            // otherLength is the total length of the "+"- or space-separated pieces that are not
            // searchable parts, that is, the text no dictionary piece covers.
            for (int i = 0; i < displayableV.Count; i++) {
                string str = (string)displayableV[i];
                int otherLength = 0;
                MyVector tokenV = MyUtilBase.tokenize(str, "+ ");
                for (int j = 0; j < tokenV.Count; j++) {
                    string token = (string)tokenV[j];
                    if (!this.searchableV.Contains(token))
                        otherLength += token.Length;
                }
                otherLengthV.Add(otherLength);
            }
            // The two vectors are sorted together. When there are more than four readings, the
            // otherLength at position 4 becomes the cutoff, capped below the query length, and
            // every reading above it is removed.
            MyUtilBase.sort2VectorsOneDimension(otherLengthV, this.displayableV);
            int maxOtherLength = this.toSearch.Length - 1;
            if (displayableV.Count > 4)
                maxOtherLength = (int)otherLengthV[4];
            if (maxOtherLength >= this.toSearch.Length)
                maxOtherLength = this.toSearch.Length - 1;
            for (int i = displayableV.Count - 1; i >= 0; i--) {
                if ((int)otherLengthV[i] > maxOtherLength) {
                    displayableV.RemoveAt(i);
                    otherLengthV.RemoveAt(i);
                }
            }
        }

        private void analyze2(string temp, int start) {
            // Index 0 and parts of two characters are skipped. Each other part found at or after
            // start is appended, with any gap text before it, and the rest is segmented
            // recursively. For example, "redcar" with parts "red" and "car" yields "red+car".
            for (int i = 1; i < this.searchableV.Count; i++) {
                string str2 = (string)this.searchableV[i];
                if (str2.Length > 2) {
                    //search it from start in this.toSearch2:
                    int index = this.toSearch2.IndexOf(str2, start);
                    if (index != -1) {
                        string temp2 = temp;
                        string temp3 = this.toSearch2.Substring(start, index - start);
                        if (!MyUtilBase.isEmpty(temp3)) {
                            temp3 = MyUtilBase.replaceAll(temp3, " ", "+ +");
                            if (!MyUtilBase.isEmpty(temp2) && !temp2.EndsWith("+") && !temp3.StartsWith("+"))
                                temp2 += "+";
                            temp2 += temp3;
                        }
                        if (!MyUtilBase.isEmpty(str2)) {
                            if (!MyUtilBase.isEmpty(temp2) && !temp2.EndsWith("+") && !str2.StartsWith("+"))
                                temp2 += "+";
                            temp2 += str2;
                        }
                        // start moves past a part of more than two characters, so the recursion
                        // ends.
                        analyze2(temp2, index + str2.Length);
                    }
                }
            }

            // Whatever follows start is appended as one piece, and the reading is added once.
            string temp4 = temp;
            string temp5 = this.toSearch2.Substring(start);
            if (!MyUtilBase.isEmpty(temp5)) {
                temp5 = MyUtilBase.replaceAll(temp5, " ", "+ +");
                if (!MyUtilBase.isEmpty(temp4) && !temp4.EndsWith("+") && !temp5.StartsWith("+"))
                    temp4 += "+";
                temp4 += temp5;
            }

            this.displayableV.addUnique(temp4);
        }

        public static MyVector getSearchableParts(bool isSearchEnglish, string toSearch) {
            MyVector searchableV = new MyVector();
            MyVector tokenV = MyUtilBase.tokenize(toSearch, MySearchSubPanel.initSearchDelimsStr, true);
            for (int i = 0; i < tokenV.Count; i++) {
                string token = (string)tokenV[i];
                if (token.Length > 2) {
                    MyVector subV = MySearchableTextParts.getSearchableParts2(isSearchEnglish, token);
                    searchableV.addAllUnique(subV);
                }
            }
            // put the less chars at the and of searchableV:
            MyVector sv = new MyVector();
            // Two-character parts are moved behind the longer ones, and i-- rechecks the element
            // that shifted into place.
            for (int i = 0; i < searchableV.Count; i++) {
                string str = (string)searchableV[i];
                if (str.Length <= 2) {
                    searchableV.RemoveAt(i);
                    i--;
                    sv.Add(str);
                }
            }
            searchableV.addAllUnique(sv);
            return searchableV;
        }

        private static MyVector getSearchableParts2(bool isSearchEnglish, string toSearch) {
            MyVector searchableV = new MyVector();
            searchableV.Add(toSearch.ToLower());
            // Tries substrings of at least two characters starting at positions 0 through 10.
            // After a hit, substrings beginning right after it are tried too. For a six-character
            // token, starts 0 to 3 give 14 first-level candidates.
            for (int i = 0; i <= System.Math.Min(10, toSearch.Length - 1); i++) {
                if (i + 2 < toSearch.Length) {
                    for (int j = i + 2; j <= toSearch.Length; j++) {
                        string str = toSearch.Substring(i, j - i).ToLower();
                        // A substring counts if a search limited to 100 rows returns any row.
                        // sourceDS is null when that search aborted.
                        MySearchNow searchNow = new MySearchNow(str, isSearchEnglish, 100);
                        if (searchNow.sourceDS != null && searchNow.sourceDS.getRowCount() > 0
                            ) {
                            searchableV.addUnique(str);
                            if (j + 2 < toSearch.Length) {
                                for (int k = j + 2; k <= toSearch.Length; k++) {
                                    string str2 = toSearch.Substring(j, k - j).ToLower();
                                    if (!searchableV.Contains(str2)) {
                                        searchNow = new MySearchNow(str2, isSearchEnglish, 100);
                                        if (searchNow.sourceDS != null && searchNow.sourceDS.getRowCount() > 0
                                            )
                                            searchableV.addUnique(str2);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return searchableV;
        }

        /// <summary>
        /// Removes every span from blockStart to the next blockEnd, repeating until none is left.
        /// For example, "a(b)c(d)e" with "(" and ")" gives "ace". A start marker with no later end
        /// leaves the rest of the string unchanged.
        /// </summary>
        public static string getWithoutBlock(string str, string blockStart, string blockEnd) {
            int start = str.IndexOf(blockStart);
            if (start != -1) {
                int end = str.IndexOf(blockEnd, start + 1);
                if (end != -1) {
                    str = str.Substring(0, start) + str.Substring(end + blockEnd.Length);
                    return getWithoutBlock(str, blockStart, blockEnd);
                }
            }
            return str;
        }
    }
}

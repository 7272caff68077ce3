/*
 * Searches dictionary modules as the user types. A background thread splits the query into tokens,
 * finds index rows whose accent-free word starts with each token, and keeps only the entry ids
 * found for every token. Hits from each module go into resultList, headword hits before
 * example-sentence hits, and the thread then posts back to the UI thread, which rebuilds the
 * result list box through initResults. textChanged raises the Stop flag of any earlier search
 * before starting a new one, and the static syncVar lock keeps resultList from being cleared while
 * a search is filling it. loadModuleWordList fills the same list from a saved word list instead,
 * and the page also acts as the MyPlayMp3 callback, handing queued audio operations over one at a
 * time.
 */
using LanguageResources;
using System.Speech.Synthesis;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Threading;
using System.Windows.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Technewlogic.WpfDialogManagement;
using MahApps.Metro.Controls;

namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MySearchPage.xaml
    /// </summary>
    public partial class MySearchPage : UserControl, MyPlayMp3Interface
    {
        /// <summary>
        /// Set in loadMainPanel from the localized search title and shown in the menubar.
        /// </summary>
        public string CurTitle { get; set; }

        /// <summary>
        /// Created in the constructor with this page as its callback, so playNextPlus and the other
        /// interface methods below are driven by it.
        /// </summary>
        public MyPlayMp3 myPlayMp3;
        /// <summary>
        /// The most recently started search; textChanged sets its Stop flag and drops the reference
        /// before starting another.
        /// </summary>
        SearchThread searchThread;
        public MyDataStore sourceDS;

        /// <summary>
        /// Backs the category combo box (its DataContext is this page); filled by fillComboBox with
        /// custom categories plus a trailing "*NEW*" entry.
        /// </summary>
        public ObservableCollection<MyCodeString> CodeString { get; set; }
        /// <summary>
        /// Code/Text pair for one combo box entry: SelectedValuePath is Code and DisplayMemberPath
        /// is Text, and Code is either a category code or the "*NEW*" marker.
        /// </summary>
        public class MyCodeString
        {
            public string Code { get; set; }
            public string Text { get; set; }

            public MyCodeString(string _code, string _text)
            {
                Code = _code;
                Text = _text;
            }
        }
        /// <summary>
        /// Lock object shared by every page instance because it is static. It is held for the whole
        /// body of SearchThread.run and whenever textChanged clears resultList or starts a thread.
        /// </summary>
        public static String syncVar = "syncVar";

        /// <summary>
        /// Toggles the sliding menu panel when its background is clicked.
        /// </summary>
        private void MenuBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MySlidingPanel.showHidePanel(MenuBackground);
        }

        /// <summary>
        /// Characters that only separate words; this string plus initSearchableDelimsStr makes up
        /// initSearchDelimsStr.
        /// </summary>
        public const string initNonSearchableDelimsStr = " ,.;/\\+%=|$#&@*\r\n\t\u00A0";
        public const string initSearchableDelimsStr = "-–\u00AD:?!'\"„”“…()[]<>{}»«¿`‘’‚‛′″‹›—;·";
        /// <summary>
        /// Concatenation of the two strings above; only this combined set is used here to split the
        /// query into tokens.
        /// </summary>
        public const string initSearchDelimsStr = " ,.;/\\+%=|$#&@*\r\n\t\u00A0-–\u00AD:?!'\"„”“…()[]<>{}»«¿`‘’‚‛′″‹›—;·";

        /// <summary>
        /// Token vector of the last finished English-direction search, set just before initResults
        /// runs and cleared once the list box has its new items.
        /// </summary>
        public MyVector toSearch_usV;
        /// <summary>
        /// Same as toSearch_usV but for the other search direction (isSearchEnglish false).
        /// </summary>
        public MyVector toSearch_huV;

        /// <summary>
        /// One background search. textChanged creates a new instance for every query change, and
        /// only the Stop flag links it back to the UI.
        /// </summary>
        public class SearchThread
        {
            /// <summary>
            /// Polled throughout run; once set, the search returns without touching resultList any
            /// further or posting results.
            /// </summary>
            public bool Stop { get; set; }
            /// <summary>
            /// Starts as the whole query, but run overwrites it with each token in turn while
            /// scanning.
            /// </summary>
            public string ToSearch { get; private set; }
            MySearchPage SearchPage { get; set; }
            bool SearchInExampleSentences { get; set; }
            bool SearchInExternalDictionaries { get; set; }

            /// <summary>
            /// Must be called before run starts, because run reads every property set here.
            /// toSearch is expected to be trimmed and lower-cased already, as textChanged does.
            /// </summary>
            public void myInit(string toSearch, MySearchPage searchPage, bool searchInExampleSentences, bool searchInExternalDictionaries)
            {
                Stop = false;
                ToSearch = toSearch;
                SearchPage = searchPage;
                SearchInExampleSentences = searchInExampleSentences;
                SearchInExternalDictionaries = searchInExternalDictionaries;
            }

            /// <summary>
            /// Prefix search over each dictionary's word index. Each token keeps the entry ids
            /// whose indexed word starts with the accent-free token, and those sets are intersected
            /// across tokens. Per module, headword hits are appended to resultList before example
            /// hits, and finally the UI is updated on the UI thread.
            /// </summary>
            public void run()
            {
                // Debounce: each keystroke starts a new thread and stops the previous one, so only
                // a query left unchanged for 400 ms gets past the check below and reaches the
                // lock.
                System.Threading.Thread.Sleep(400);
                if (Stop)
                    return;
                // Held for the whole scan, so textChanged's resultList.Clear waits until this
                // search returns; Stop is raised before that lock is taken, so a running scan
                // bails out quickly.
                lock (MySearchPage.syncVar)
                {
                    try
                    {
                        // Query split on every delimiter; for example "well-known man" gives the
                        // tokens "well", "known" and "man". Accents are removed from each token
                        // for matching against the WORD column, while the raw token is kept for
                        // the WORD_ORIG check.
                        MyVector toSearchV = MyUtilBase.tokenize(ToSearch, MySearchPage.initSearchDelimsStr);
                        MyVector toSearch_normV = new MyVector();
                        for (int i = 0; i < toSearchV.Count; i++)
                            toSearch_normV.Add(MyWordLearningDbFile.withoutAccents((String)toSearchV[i]));
                        MyVector dictV;
                        // The unchecked external-dictionaries box limits the search to the set
                        // returned by getDbs(true, false); otherwise every database from getDbs()
                        // is searched.
                        if (!SearchInExternalDictionaries)
                            dictV = MyDbUtil.getDbs(true, false);
                        else
                            dictV = MyDbUtil.getDbs();
                        for (int i = 0; i < dictV.Count; i++)
                        {
                            if (Stop)
                                return;
                            MyWordLearningDbFile wldf = (MyWordLearningDbFile)dictV[i];
                            if (wldf != null)
                            {
                                // A module without a word index aborts the whole search: an error
                                // message is posted and the current (possibly partial) resultList
                                // is shown.
                                if (wldf.englishWordIndexDS == null)
                                {
                                    MyUtil.post(() =>
                                    {
                                        try
                                        {
                                            MyUtilBase.msgError(MyUtil.fordit("Keresés csak az újabb verziójú modulokkal működik! Szükséges ezért frissíteni a letöltött fájlokat!"));
                                            SearchPage.initResults(true);
                                        }
                                        catch (Exception ex)
                                        {
                                            MyUtil.msgError(ex);
                                        }
                                    });
                                    return;
                                }
                                int col_word = wldf.englishWordIndexDS.getColumnNumber("WORD");
                                int col_word_orig = wldf.englishWordIndexDS.getColumnNumber("WORD_ORIG");
                                int col_type = wldf.englishWordIndexDS.getColumnNumber("TYPE");
                                int col_ids = wldf.englishWordIndexDS.getColumnNumber("WORDIDS");
                                MyVector final_resultIdV = null;
                                MyVector final_resultIdV_ex = null;
                                // Each token is scanned separately; its ids are merged into
                                // final_resultIdV / final_resultIdV_ex by intersection further
                                // down.
                                for (int j = 0; j < toSearchV.Count; j++)
                                {
                                    if (Stop)
                                        return;
                                    ToSearch = (string)toSearchV[j];
                                    string wordToSearchStr = (string)toSearch_normV[j];
                                    MyVector resultIdV = new MyVector();
                                    MyVector resultIdV_ex = new MyVector();
                                    // First index row for the normalized token, or -1 when none.
                                    // The loop below scans forward from it and stops at the first
                                    // WORD that no longer starts with the token, so it relies on
                                    // the index being sorted by WORD.
                                    int firstRowId = wldf.getWordIndexRowID(wordToSearchStr, true);
                                    if (firstRowId != -1)
                                    {
                                        for (int k = firstRowId; k < wldf.englishWordIndexDS.getRowCount(); k++)
                                        {
                                            if (Stop)
                                                return;
                                            String word = wldf.englishWordIndexDS.getStringValueAt(k, col_word);
                                            if (!word.StartsWith(wordToSearchStr))
                                                break;
                                            int word_type = (int)wldf.englishWordIndexDS.getIntegerValueAt(k, col_type);
                                            bool typeOk = false;
                                            bool typeOk_ex = false;
                                            // Index row types decide which list a row feeds. In
                                            // the English direction, types 1 and 2 are headword
                                            // hits and 4 and 5 are example hits; in the other
                                            // direction, 3 is a headword hit and 6 an example hit.
                                            // Example hits are collected only when the
                                            // example-sentences box is checked.
                                            if (SearchPage.isSearchEnglish)
                                            {
                                                if ((word_type == 1) || (word_type == 2))
                                                    typeOk = true;
                                                if (SearchInExampleSentences && ((word_type == 4) || (word_type == 5)))
                                                    typeOk_ex = true;
                                            }
                                            else
                                            {
                                                if (word_type == 3)
                                                    typeOk = true;
                                                if (SearchInExampleSentences && (word_type == 6))
                                                    typeOk_ex = true;
                                            }
                                            // If word type is not ok for showing, but word_orig when needed!
                                            if (!ToSearch.Equals(wordToSearchStr) && !wldf.englishWordIndexDS.getStringValueAt(k, col_word_orig).StartsWith(ToSearch))
                                            {
                                                // Only when the token itself carries accents (raw
                                                // differs from normalized) must WORD_ORIG also start
                                                // with it. For example, "café" normalizes to "cafe",
                                                // so a row with WORD "cafeteria" and WORD_ORIG
                                                // "cafeteria" is rejected, while an accent-free
                                                // query skips this check.
                                                typeOk = false;
                                                typeOk_ex = false;
                                            }
                                            if (typeOk || typeOk_ex)
                                            {
                                                // For speed!
                                                object obj = wldf.englishWordIndexDS.getValueAt(k, col_ids);
                                                short[] idsShort = null;
                                                int[] idsInt = null;
                                                int len;
                                                // WORDIDS holds either a short[] or an int[]; both
                                                // are read into an int id so the loops below treat
                                                // them alike.
                                                if (obj is short[])
                                                {
                                                    idsShort = (short[])obj;
                                                    len = idsShort.Count();
                                                }
                                                else
                                                {
                                                    idsInt = (int[])obj;
                                                    len = idsInt.Count();
                                                }
                                                for (int h = 0; h < len; h++)
                                                {
                                                    int id;
                                                    if (idsShort != null)
                                                        id = idsShort[h];
                                                    else
                                                        id = idsInt[h];
                                                    // A row can feed both lists, and the Contains checks
                                                    // keep each list free of duplicate ids.
                                                    if (typeOk)
                                                    {
                                                        if (!resultIdV.Contains(id))
                                                            resultIdV.Add(id);
                                                    }
                                                    if (typeOk_ex)
                                                    {
                                                        if (!resultIdV_ex.Contains(id))
                                                            resultIdV_ex.Add(id);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Intersection with earlier tokens. The first token's list is
                                    // taken as the result, and later tokens remove every id they
                                    // did not find. For example, [5, 7, 9] followed by [7, 9, 11]
                                    // leaves [7, 9], and a token with no hits empties the result.
                                    // The j1-- after RemoveAt makes the loop re-check the element
                                    // that moved into that slot.
                                    if (final_resultIdV == null)
                                        final_resultIdV = resultIdV;
                                    else
                                    {
                                        for (int j1 = 0; j1 < final_resultIdV.Count; j1++)
                                        {
                                            int rowid = (int)final_resultIdV[j1];
                                            if (!resultIdV.Contains(rowid))
                                            {
                                                final_resultIdV.RemoveAt(j1);
                                                j1--;
                                            }
                                        }
                                    }
                                    if (final_resultIdV_ex == null)
                                        final_resultIdV_ex = resultIdV_ex;
                                    else
                                    {
                                        for (int j1 = 0; j1 < final_resultIdV_ex.Count; j1++)
                                        {
                                            int rowid = (int)final_resultIdV_ex[j1];
                                            if (!resultIdV_ex.Contains(rowid))
                                            {
                                                final_resultIdV_ex.RemoveAt(j1);
                                                j1--;
                                            }
                                        }
                                    }
                                }
                                // A query made only of delimiters yields no tokens, leaving both
                                // results null; they become empty so the loops below add nothing.
                                if (final_resultIdV == null)
                                    final_resultIdV = new MyVector();
                                if (final_resultIdV_ex == null)
                                    final_resultIdV_ex = new MyVector();
                                if (Stop)
                                    return;
                                // Search hits carry the index row id in Index and no WordCode,
                                // unlike items from loadModuleWordList, which carry a WordCode and
                                // an Index of -1.
                                for (int h = 0; h < final_resultIdV.Count; h++)
                                {
                                    int rowid = (int)final_resultIdV[h];
                                    ResultListItem item = new ResultListItem();
                                    item.ModuleCode = wldf.getModuleCode();
                                    item.Index = rowid;
                                    item.WordCode = null;
                                    item.IsExample = false;
                                    SearchPage.resultList.Add(item);
                                }
                                // Example hits follow the headword hits of the same module and are
                                // marked IsExample.
                                for (int h = 0; h < final_resultIdV_ex.Count; h++)
                                {
                                    int rowid = (int)final_resultIdV_ex[h];
                                    ResultListItem item = new ResultListItem();
                                    item.ModuleCode = wldf.getModuleCode();
                                    item.Index = rowid;
                                    item.WordCode = null;
                                    item.IsExample = true;
                                    SearchPage.resultList.Add(item);
                                }
                            }
                        }
                        if (Stop)
                            return;
                        // Copied into a local so the posted lambda stores this search's tokens
                        // into the direction-specific field on the UI thread.
                        MyVector final_toSearchV = toSearchV;
                        MyUtil.post(() =>
                        {
                            try
                            {
                                if (SearchPage.resultList.Count > 0)
                                    SearchPage.searchCategoryLinearLayout.Visibility = Visibility.Visible;
                                else
                                    SearchPage.searchCategoryLinearLayout.Visibility = Visibility.Collapsed;
                                // Stored before initResults builds the item views; initResults
                                // clears both fields again once the list box has its new
                                // ItemsSource.
                                if (SearchPage.isSearchEnglish)
                                    SearchPage.toSearch_usV = final_toSearchV;
                                else
                                    SearchPage.toSearch_huV = final_toSearchV;
                                SearchPage.initResults(true);
                            }
                            catch (Exception ex)
                            {
                                MyUtil.msgError(ex);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Search direction, toggled by the flag button; it picks which index row types count as
        /// hits in SearchThread.run.
        /// </summary>
        public bool isSearchEnglish = true;
        /// <summary>
        /// Current hits. A search thread fills it under syncVar, textChanged and loadModuleWordList
        /// clear and refill it, and initResults turns each entry into a list item.
        /// </summary>
        public List<ResultListItem> resultList = new List<ResultListItem>();

        List<MyVector> searchResultList = new List<MyVector>();

        /// <summary>
        /// One result row. A search hit sets ModuleCode and Index (an index row id); a saved-list
        /// entry sets ModuleCode and WordCode with Index -1. IsExample marks example-sentence hits.
        /// </summary>
        public class ResultListItem
        {
            public string ModuleCode { get; set; }
            public int Index { get; set; }
            public string WordCode { get; set; }
            public bool IsExample { get; set; }
        }

        /// <summary>
        /// Builds the page. loadMainPanel hooks the text and category handlers, and the handlers
        /// that re-run the search are attached after the initial checkbox states are set.
        /// </summary>
        public MySearchPage()
        {
            InitializeComponent();
            MyMenubar.ParentControl = this;
            MyMenubar.SearchBtn.Visibility = Visibility.Collapsed;
            // Moves the menubar back button into grid column 11, next to the hidden search button.
            Grid.SetColumn(MyMenubar.BackBtn, 11);
            // Lets the combo box bind to the CodeString collection.
            searchCategoryMyComboBox.DataContext = this;
            CodeString = new ObservableCollection<MyCodeString>();
            loadMainPanel();
            // Registers this page as the MyPlayMp3 callback target.
            myPlayMp3 = new MyPlayMp3(this, ".test3.mp3", ".test4.mp3");
            searchResultPanel.Children.Clear();
            searchResultListView.Visibility = Visibility.Collapsed;
            if (AppConstants.isDEHU_VERSION)
                enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
            else
                enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_us.png"));
            // Flips the search direction, shows the flag of the new direction for the current app
            // variant, and re-runs the search for the current text.
            enhuSearchImageButton.Click += (s, e) =>
            {
                isSearchEnglish = !isSearchEnglish;
                if (isSearchEnglish)
                {
                    if (AppConstants.isDEHU_VERSION)
                        enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                    else
                        enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_us.png"));
                }
                else
                {
                    if (AppConstants.isENRU_VERSION)
                        enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_ru.png"));
                    else if (AppConstants.isENDE_VERSION)
                        enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                    else if (AppConstants.isENSK_VERSION)
                        enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_sk.png"));
                    else if (AppConstants.isDEHU_VERSION)
                        enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                    else
                        enhuSearchImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                }
                textChanged();
            };

            // Re-search is queued at ApplicationIdle priority instead of running inside the
            // Checked event, so it starts after the dispatcher has handled higher-priority work;
            // any exception is reported instead of escaping.
            searchInExampleSentencesCheckBox.Checked += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(delegate ()
                {
                    try
                    {
                        textChanged();
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                }));
            };
            searchInExampleSentencesCheckBox.Unchecked += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(delegate ()
                {
                    try
                    {
                        textChanged();
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                }));
            };

            // Starts checked unless MyDbUtil.dictV is empty. Because this is set before the
            // Checked/Unchecked handlers are attached, the initial value does not start a search.
            searchInExternalDictionariesCheckBox.IsChecked = true;
            if (MyDbUtil.dictV.Count == 0)
                searchInExternalDictionariesCheckBox.IsChecked = false;
            searchInExternalDictionariesCheckBox.Checked += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(delegate ()
                {
                    try
                    {
                        textChanged();
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                }));
            };
            searchInExternalDictionariesCheckBox.Unchecked += (s, e) =>
            {
                this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(delegate ()
                {
                    try
                    {
                        textChanged();
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                }));
            };
            searchEditText.Focus();
        }

        /// <summary>
        /// Sets the title, hides the count and category row until there are results, and wires the
        /// search box and category combo box. fillComboBox runs before SelectionChanged is hooked,
        /// so its initial selection does not reach the handler.
        /// </summary>
        private void loadMainPanel()
        {
            CurTitle = LanguageResources.Resources.Search;
            MyMenubar.Title.Content = CurTitle;
            AppUtil.bibleDiscovery.clearFlagKeepScreenOn();

            searchCountTextView.Visibility = Visibility.Collapsed;
            searchCategoryLinearLayout.Visibility = Visibility.Collapsed;

            // Every edit goes through textChanged, which restarts the debounced background search.
            searchEditText.TextChanged += (s, e) =>
            {
                try
                {
                    textChanged();
                }
                catch (Exception ex)
                {
                    MyUtil.msgError(ex);
                }
            };
            fillComboBox();
            // Changing the category re-initializes every item already shown with the newly
            // selected entry, without searching again.
            searchCategoryMyComboBox.SelectionChanged += (s, e) =>
            {
                try
                {
                    foreach (SearchResultListItemClass resultItem in MySearchListbox.Items)
                    {
                        resultItem.initView((MyCodeString)this.searchCategoryMyComboBox.SelectedItem);

                    }
                }
                catch (Exception ex)
                {
                    MyUtil.msgError(ex);
                }
            };
        }

        /// <summary>
        /// Restarts the search for the current text. The text is trimmed and lower-cased, any
        /// running search is stopped, and an empty query returns at once, leaving the shown results
        /// as they are. A one-character query clears the results, and two or more characters start
        /// a new SearchThread.
        /// </summary>
        private void textChanged()
        {
            string searchStrRaw = searchEditText.Text;
            String toSearch = searchStrRaw.Trim();
            toSearch = toSearch.ToLower();
            // Raised before taking syncVar, so a running search sees Stop, returns, and releases
            // the lock the Clear below waits for.
            if (searchThread != null)
            {
                searchThread.Stop = true;
                searchThread = null;
            }
            if (MyUtilBase.isEmpty(toSearch))
                return;

            lock (syncVar)
                resultList.Clear();
            searchResultListView.InvalidateArrange();
            // Queries shorter than two characters, such as "a", show no hits and hide the counter
            // instead of scanning the index.
            if (toSearch.Length < 2)
            {
                initResults(false);
                searchCountTextView.Visibility = Visibility.Collapsed;
                return;
            }

            // Placeholder count until the search thread posts its result through initResults.
            searchCountTextView.Content = LanguageResources.Resources.Hit_s_ + ": ?";

            // Thread creation happens under the same lock the search holds, so a new search cannot
            // start while an older one still owns resultList.
            lock (syncVar)
            {
                searchThread = new SearchThread();
                searchThread.myInit(toSearch, this, (bool)searchInExampleSentencesCheckBox.IsChecked, (bool)searchInExternalDictionariesCheckBox.IsChecked);
                System.Threading.Thread thread = new System.Threading.Thread(searchThread.run);
                thread.Start();
            }
        }

        /// <summary>
        /// Rebuilds the category list from the custom learn categories and appends the "*NEW*"
        /// entry last. SelectedIndex 0 picks the first custom category, or "*NEW*" when there are
        /// none.
        /// </summary>
        public void fillComboBox()
        {
            CodeString.Clear();
            MyDataStore categoryDS = AppUtil.sysDataDb.getLearnCategories("CUSTOM", null);
            for (int i = 0; i < categoryDS.getRowCount(); i++)
            {
                string category_code = categoryDS.getStringValueAt(i, "category_code");
                string name = categoryDS.getStringValueAt(i, "name");
                CodeString.Add(new MyCodeString(category_code, name));
            }
            CodeString.Add(new MyCodeString("*NEW*", "(" + LanguageResources.Resources.New_word_list_category + ")"));
            searchCategoryMyComboBox.SelectedValuePath = "Code";
            searchCategoryMyComboBox.DisplayMemberPath = "Text";
            searchCategoryMyComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows a saved word list instead of search results. Word codes come from getLearnWords
        /// for the given module, category and display filters, and each becomes a ResultListItem
        /// with a WordCode and an Index of -1.
        /// </summary>
        public void loadModuleWordList(string module_code, string category_code, bool displayKnown, bool displayUnknown, bool displayChecked, bool displayUnchecked)
        {
            resultList.Clear();
            MyVector wordCodeV = new MyVector();
            MyDataStore allCategoryDS = AppUtil.sysDataDb.getLearnWords(module_code, category_code, null, null, true, true, displayKnown, displayUnknown, displayChecked, displayUnchecked, -1, -1, true, true, false, -1);
            int WORD_CODE = allCategoryDS.getColumnNumber("word_code");
            for (int i = 0; i < allCategoryDS.getRowCount(); i++)
            {
                String word_code = allCategoryDS.getStringValueAt(i, WORD_CODE);
                wordCodeV.Add(word_code);
            }
            for (int i = 0; i < wordCodeV.Count; i++)
            {
                string word_code = (string)wordCodeV[i];
                string module_cd = module_code;
                // For the "CUSTOM" module, each word's own module code is looked up so the item
                // points at the dictionary it came from.
                if ("CUSTOM".Equals(module_code))
                    module_cd = MyLearnUtil.getDbFileWordModuleCode(word_code, true, true);
                ResultListItem item = new ResultListItem();
                item.ModuleCode = module_cd;
                item.Index = -1;
                item.WordCode = word_code;
                item.IsExample = false;
                resultList.Add(item);
            }
            if (resultList.Count > 0)
                searchCategoryLinearLayout.Visibility = Visibility.Visible;
            else
                searchCategoryLinearLayout.Visibility = Visibility.Collapsed;
            initResults(true);
        }

        /// <summary>
        /// Updates the hit counter and list box visibility from resultList, then builds one
        /// SearchResultListItemClass per entry, using the category selected at call time.
        /// </summary>
        public void initResults(bool showProgress)
        {
            searchCountTextView.Visibility = Visibility.Visible;
            searchCountTextView.Content = LanguageResources.Resources.Hit_s_ + ": " + resultList.Count;
            if (resultList.Count > 0)
                MySearchListbox.Visibility = Visibility.Visible;
            else
                MySearchListbox.Visibility = Visibility.Collapsed;
            ObservableCollection<SearchResultListItemClass> itemList = new ObservableCollection<SearchResultListItemClass>();
            MyCodeString code = (MyCodeString)searchCategoryMyComboBox.SelectedItem;
            var fillItemListAction = new Action(() =>
            {
                foreach (ResultListItem item in resultList)
                {
                    SearchResultListItemClass result = new SearchResultListItemClass();
                    result.initView(item.ModuleCode, item.IsExample, item.Index, item.WordCode, this, code);
                    itemList.Add(result);
                }
            });
            var makeListBoxItemVisibleAction = new Action(() =>
            {
                // Posted so the ItemsSource change runs on the UI thread; the token vectors are
                // cleared only after the new items are assigned.
                MyUtil.post(() =>
                {
                    MySearchListbox.ItemsSource = itemList;
                    toSearch_usV = null;
                    toSearch_huV = null;
                });
            });
            // With showProgress, both actions are handed to a MyProgressDialog titled "please
            // wait". Otherwise only the item views are built, and ItemsSource is left as it is.
            if (showProgress)
            {
                MyProgressDialog dlg = new MyProgressDialog(false, fillItemListAction, makeListBoxItemVisibleAction, null);
                dlg.Title.Content = LanguageResources.Resources.Please_wait;
                dlg.showDialog();
            }
            else
            {
                fillItemListAction();
            }
        }

        /// <summary>
        /// Plays the audio of one word. The word's data is loaded in full, and one of four sources
        /// is picked by is_example and isEnglish; nothing plays if loading fails or the chosen
        /// source is null. Each branch clears the stop and pause flags, replaces the queue, and
        /// starts it with playNext.
        /// </summary>
        public void playWord(string module_code, string word_code, bool isEnglish, bool is_example)
        {
            MyWordData wd = new MyWordData(word_code, true);
            if (!wd.initFull())
                return;
            // A headword in the English direction has a single clip; the other cases queue every
            // element of their vector in order.
            if (!is_example)
            {
                if (isEnglish)
                {
                    if (wd.us_word_mp3 != null)
                    {
                        myPlayMp3.isStoppedPlaying = false;
                        myPlayMp3.isPausedPlaying = false;
                        myPlayMp3.playOperationV.removeAllElements();
                        myPlayMp3.playOperationV.Add(wd.us_word_mp3);
                        myPlayMp3.playNext();
                    }
                }
                else
                {
                    if (wd.hu_word_mp3V != null)
                    {
                        myPlayMp3.isStoppedPlaying = false;
                        myPlayMp3.isPausedPlaying = false;
                        myPlayMp3.playOperationV.removeAllElements();
                        for (int i = 0; i < wd.hu_word_mp3V.Count; i++)
                            myPlayMp3.playOperationV.Add(wd.hu_word_mp3V[i]);
                        myPlayMp3.playNext();
                    }
                }
            }
            else
            {
                if (isEnglish)
                {
                    if (wd.us_example_mp3V != null)
                    {
                        myPlayMp3.isStoppedPlaying = false;
                        myPlayMp3.isPausedPlaying = false;
                        myPlayMp3.playOperationV.removeAllElements();
                        for (int i = 0; i < wd.us_example_mp3V.Count; i++)
                            myPlayMp3.playOperationV.Add(wd.us_example_mp3V[i]);
                        myPlayMp3.playNext();
                    }
                }
                else
                {
                    if (wd.hu_example_mp3V != null)
                    {
                        myPlayMp3.isStoppedPlaying = false;
                        myPlayMp3.isPausedPlaying = false;
                        myPlayMp3.playOperationV.removeAllElements();
                        for (int i = 0; i < wd.hu_example_mp3V.Count; i++)
                            myPlayMp3.playOperationV.Add(wd.hu_example_mp3V[i]);
                        myPlayMp3.playNext();
                    }
                }
            }
        }

        /// <summary>
        /// Callback from MyPlayMp3 that takes the next queued operation off the front and acts on
        /// it. Playback simply ends when the queue is empty or isStoppedPlaying is set.
        /// </summary>
        public void playNextPlus(MyPlayMp3 myPlayMp3)
        {
            if (myPlayMp3.isStoppedPlaying)
                return;
            if (myPlayMp3.playOperationV.Count > 0)
            {
                Object op = myPlayMp3.playOperationV[0];
                myPlayMp3.playOperationV.removeElementAt(0);
                // Byte arrays are MP3 data played directly; other strings and other object types
                // just move on to the next operation.
                if (op is byte[])
                {
                    byte[] op_b = (byte[])op;
                    myPlayMp3.playMp3Bytes(op_b);
                }
                else if (op is string)
                {
                    string op_s = (string)op;
                    if (op_s.StartsWith("WAIT"))
                    {
                        // Skips "WAIT" and the one character after it and subtracts 500 ms; for
                        // example "WAIT:1500" parses "1500" and waits 1000 ms before the next
                        // operation.
                        int time = MyUtilBase.stringToInt(op_s.Substring("WAIT".Length + 1)) - 500;
                        myPlayMp3.waitAndPlayNextThread = myPlayMp3.getWaitAndPlayNextThread(time);
                        myPlayMp3.waitAndPlayNextThread.Start();
                    }
                    else if (op_s.StartsWith("US_SPEAK"))
                    {
                        myPlayMp3.playNext();
                    }
                    else if (op_s.StartsWith("HU_SPEAK"))
                    {
                        myPlayMp3.playNext();
                    }
                    else if (op_s.equals("STOP"))
                    {
                    }
                }
                else
                    myPlayMp3.playNext();
            }
        }

        /// <summary>
        /// Pause, stop and start return at once; the page keeps no playback state beyond what
        /// MyPlayMp3 holds.
        /// </summary>
        public void pausePlayPlus()
        {
            return;
        }

        public void stopPlayPlus()
        {
            return;
        }

        public void startPlayPlus()
        {
            return;
        }

        /// <summary>
        /// Passes text-to-speech straight to MyPlayMp3 with its third argument set to true.
        /// </summary>
        public void speakTTS(String langCode, string text)
        {
            myPlayMp3.speakTTS(langCode, text, true);
        }
    }
}

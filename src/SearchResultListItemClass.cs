/*
 * Backs one row of a search result list with bindable values: language flags, a module badge, the
 * word or example texts, two read buttons, and add and remove buttons for a custom word list.
 * initView records the row's module, word code, index, page and category, clears IsInitialized and
 * raises a notice for every property. The first getter read then runs initViewComplete once, which
 * loads the word from the module database and sets texts and visibilities from availability,
 * category membership and known state. Four RelayCommands built in the constructor route clicks to
 * the read and add/remove handlers; add and remove both end in addOrRemoveCustomCategory, which
 * reruns initView so the row refreshes.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace TormeNia.Main
{
    /// <summary>
    /// Implements INotifyPropertyChanged so WPF bindings read the values again after a notice; most
    /// getters start with initViewComplete, so whichever getter is read first triggers the load.
    /// </summary>
    public class SearchResultListItemClass : INotifyPropertyChanged
    {
        #region Variables
        /// <summary>
        /// Backing fields for the known and added badges, written by initViewComplete through their
        /// properties so a change raises a notice.
        /// </summary>
        private Visibility searchKnownImageViewVisible;
        private Visibility searchAddedImageViewVisible;

        /// <summary>
        /// Filled by initViewComplete either with the word pair, the example pair, or the Error
        /// resource when the search fails.
        /// </summary>
        private string _EnSearchWordTextViewText;
        private string _HuSearchWordTextViewText;

        /// <summary>
        /// Button labels chosen by initViewComplete per language build, with one label set for
        /// words and another for example sentences.
        /// </summary>
        private string _ReadEnglishButtonContent;
        private string _ReadHungarianButtonContent;

        private string _dictionaryTextViewText;
        private Visibility _dictionaryTextViewVisibility;

        public BitmapImage addToOwnButtonImage;
        /// <summary>
        /// Backing field of AddToOwnButtonIsEnabled; writing it directly skips both the enabled
        /// notice and the icon notice.
        /// </summary>
        public bool addToOwnButtonIsEnabled;

        /// <summary>
        /// initViewComplete sets these two to opposite states from the membership count, or both to
        /// Collapsed for modules outside the built-in set.
        /// </summary>
        private Visibility addToOwnButtonVisible;
        private Visibility removeFromOwnButtonVisible;

        /// <summary>
        /// Search vectors taken from the page in initView and passed to word.initSearch when the
        /// row loads.
        /// </summary>
        private MyVector toSearch_usV;
        private MyVector toSearch_huV;

        /// <summary>
        /// Command backing fields, filled once in the constructor.
        /// </summary>
        private ICommand m_ReadEnglishButtonCommand;
        private ICommand m_ReadHungarianButtonCommand;
        private ICommand m_AddToOwnButtonCommand;
        private ICommand m_RemoveFromOwnButtonCommand;
        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every call here passes an explicit name, so CallerMemberName never supplies it; initView
        /// passes an empty name, which WPF treats as all properties changed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscriber, no event is raised and nothing else happens.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        #region Properties

        /// <summary>
        /// Visible for the six built-in module codes and for modules whose database reports
        /// isSharewareModuleExt; Collapsed otherwise, the same case in which
        /// SearchModuleImageViewSource returns null. It has no setter, so it refreshes only through
        /// initView's all-properties notice.
        /// </summary>
        public Visibility SearchModuleImageViewVisible
        {
            get
            {
                // Loads the row if this is the first getter the binding reads; the module code
                // itself was already set by initView.
                initViewComplete();
                // The database is looked up before the checks but used only in the shareware
                // branch, which is guarded against a null result for an unknown code.
                MyWordLearningDbFile word_db = MyDbUtil.getWordDb(CurrentModuleCode);
                if (MyExtensions.equals("A1", CurrentModuleCode))
                {   
                    return Visibility.Visible;
                }
                else if (MyExtensions.equals("A2", CurrentModuleCode))
                {
                    return Visibility.Visible;
                }
                else if (MyExtensions.equals("B1", CurrentModuleCode))
                {
                    return Visibility.Visible;
                }
                else if (MyExtensions.equals("B2", CurrentModuleCode))
                {
                    return Visibility.Visible;
                }
                else if (MyExtensions.equals("TOUR", CurrentModuleCode))
                {
                    return Visibility.Visible;
                }
                else if (MyExtensions.equals("ECON", CurrentModuleCode))
                {
                    return Visibility.Visible;
                }
                else if (word_db != null && word_db.isSharewareModuleExt())
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Set by initViewComplete from isLearnWordKnown for the current word code.
        /// </summary>
        public Visibility SearchKnownImageViewVisible
        {
            get
            {
                initViewComplete();
                return searchKnownImageViewVisible;
            }

            set
            {
                // The equality guard keeps a repeated value from raising a notice.
                if (value != searchKnownImageViewVisible)
                {
                    searchKnownImageViewVisible = value;
                    NotifyPropertyChanged("SearchKnownImageViewVisible");
                }
            }
        }
        /// <summary>
        /// Follows the same custom-category count that decides the remove button, so it is Visible
        /// exactly when that count is above zero.
        /// </summary>
        public Visibility SearchAddedImageViewVisible
        {
            get
            {
                initViewComplete();
                return searchAddedImageViewVisible;
            }

            set
            {
                if (value != searchAddedImageViewVisible)
                {
                    searchAddedImageViewVisible = value;
                    NotifyPropertyChanged("SearchAddedImageViewVisible");
                }
            }
        }

        /// <summary>
        /// These properties load lazily on read but raise no change notice on set. Bindings see
        /// new values when initView's notice makes them read again.
        /// </summary>
        public string EnSearchWordTextViewText { get { initViewComplete(); return _EnSearchWordTextViewText; } set => _EnSearchWordTextViewText = value; }
        public string HuSearchWordTextViewText { get { initViewComplete(); return _HuSearchWordTextViewText; } set => _HuSearchWordTextViewText = value; }
        /// <summary>
        /// Plain auto-properties with no lazy load or notice; initView sets them before its
        /// all-properties notice, so bindings still pick them up.
        /// </summary>
        public string AddToOwnButtonContent { get; set; }
        public string RemoveFromOwnButtonContent { get; set; }

        public string ReadEnglishButtonContent { get { initViewComplete(); return _ReadEnglishButtonContent; } set => _ReadEnglishButtonContent = value; }
        public string ReadHungarianButtonContent { get { initViewComplete(); return _ReadHungarianButtonContent; } set => _ReadHungarianButtonContent = value; }


        public string dictionaryTextViewText { get { initViewComplete(); return _dictionaryTextViewText; } set => _dictionaryTextViewText = value; }
        public Visibility dictionaryTextViewVisibility { get { initViewComplete(); return _dictionaryTextViewVisibility; } set => _dictionaryTextViewVisibility = value; }

        /// <summary>
        /// Flag of the first language: German in the DEHU build, US in every other build. Each read
        /// creates a new BitmapImage.
        /// </summary>
        public BitmapImage EnSearchWordImageViewSource
        {
            get
            {
                initViewComplete();
                if (AppConstants.isDEHU_VERSION)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_us.png"));
                }
            }
        }
        /// <summary>
        /// Flag of the second language per build; the DEHU build and the default both show the
        /// Hungarian flag.
        /// </summary>
        public BitmapImage HuSearchWordImageViewSource
        {
            get
            {
                initViewComplete();
                if (AppConstants.isENRU_VERSION)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_ru.png"));
                }
                else if (AppConstants.isENDE_VERSION)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_sk.png"));
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                }
            }
        }

        /// <summary>
        /// Computed on each read from AddToOwnButtonIsEnabled: the colour icon when enabled, the
        /// gray icon when not.
        /// </summary>
        public BitmapImage AddToOwnButtonImage
        {
            get
            {
                initViewComplete();
                if (AddToOwnButtonIsEnabled)
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_search_add_small.png"));
                }
                else
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_search_add_gray_small.png"));
                }
            }
            // The setter ignores the value and only raises the notice, so an assignment makes
            // bindings fetch the recomputed icon.
            set
            {
                NotifyPropertyChanged("AddToOwnButtonImage");
            }
        }
        public bool AddToOwnButtonIsEnabled
        {
            get
            {
                initViewComplete();
                return addToOwnButtonIsEnabled;
            }

            set
            {
                if (value != addToOwnButtonIsEnabled)
                {
                    addToOwnButtonIsEnabled = value;

                    // Assigning null only fires the icon notice, because the icon depends on the
                    // flag changed just above.
                    AddToOwnButtonImage = null;
                    NotifyPropertyChanged("AddToOwnButtonIsEnabled");
                }
            }
        }
        /// <summary>
        /// Module badge picture, chosen by the same cases as SearchModuleImageViewVisible; null
        /// when no badge applies.
        /// </summary>
        public BitmapImage SearchModuleImageViewSource
        {
            get
            {
                initViewComplete();
                MyWordLearningDbFile word_db = MyDbUtil.getWordDb(CurrentModuleCode);
                if (MyExtensions.equals("A1", CurrentModuleCode))
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_a1_small.png"));
                }
                else if (MyExtensions.equals("A2", CurrentModuleCode))
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_a2_small.png"));
                }
                else if (MyExtensions.equals("B1", CurrentModuleCode))
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_b1_small.png"));
                }
                else if (MyExtensions.equals("B2", CurrentModuleCode))
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_b2_small.png"));
                }
                else if (MyExtensions.equals("TOUR", CurrentModuleCode))
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_tour_small.png"));
                }
                else if (MyExtensions.equals("ECON", CurrentModuleCode))
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_econ_small.png"));
                }
                else if (word_db != null && word_db.isSharewareModuleExt())
                {
                    return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_custom_small.png"));
                }
                else
                {
                    return null;
                }
            }
        }

        public Visibility AddToOwnButtonVisible
        {
            get
            {
                initViewComplete();
                return addToOwnButtonVisible;
            }

            set
            {
                if (value != addToOwnButtonVisible)
                {
                    addToOwnButtonVisible = value;
                    NotifyPropertyChanged("AddToOwnButtonVisible");
                }
            }
        }
        public Visibility RemoveFromOwnButtonVisible
        {
            get
            {
                initViewComplete();
                return removeFromOwnButtonVisible;
            }

            set
            {
                if (value != removeFromOwnButtonVisible)
                {
                    removeFromOwnButtonVisible = value;
                    NotifyPropertyChanged("RemoveFromOwnButtonVisible");
                }
            }
        }

        /// <summary>
        /// False after each initView and true from the moment initViewComplete starts; the public
        /// setter lets callers force the next read to reload.
        /// </summary>
        public bool IsInitialized { get; set; } = false;
        /// <summary>
        /// May be empty when passed in; initViewComplete then fills it from the loaded word before
        /// any lookup keyed on it.
        /// </summary>
        public string CurrentWordCode { get; set; }
        public bool CurrentIsExample { get; set; }
        public MySearchPage CurrentMySearchPage { get; set; }
        private String CurrentModuleCode { get; set; }
        /// <summary>
        /// Row index into the module's word table; -1 means unknown and is replaced by the loaded
        /// word's rowID.
        /// </summary>
        private int CurrentIndex { get; set; }
        /// <summary>
        /// Selected category of the page; when null, the membership count uses an empty category
        /// code and both add and remove do nothing.
        /// </summary>
        private MySearchPage.MyCodeString CurrentCode { get; set; }

        public ICommand ReadEnglishButtonCommand
        {
            get
            {
                return m_ReadEnglishButtonCommand;
            }
            set
            {
                m_ReadEnglishButtonCommand = value;
            }
        }
        public ICommand ReadHungarianButtonCommand
        {
            get
            {
                return m_ReadHungarianButtonCommand;
            }
            set
            {
                m_ReadHungarianButtonCommand = value;
            }
        }
        public ICommand AddToOwnButtonCommand
        {
            get
            {
                return m_AddToOwnButtonCommand;
            }
            set
            {
                m_AddToOwnButtonCommand = value;
            }
        }
        public ICommand RemoveFromOwnButtonCommand
        {
            get
            {
                return m_RemoveFromOwnButtonCommand;
            }
            set
            {
                m_RemoveFromOwnButtonCommand = value;
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Binds each command to its handler; RelayCommand passes the command parameter to the
        /// handler as obj.
        /// </summary>
        public SearchResultListItemClass()
        {
            ReadEnglishButtonCommand = new RelayCommand(readEnglish);
            ReadHungarianButtonCommand = new RelayCommand(readHungarian);
            AddToOwnButtonCommand = new RelayCommand(addToOwn);
            RemoveFromOwnButtonCommand = new RelayCommand(removeFromOwn);
        }

        /// <summary>
        /// Changes only the category and keeps the other stored values. An earlier call of the full
        /// overload is needed, since that overload reads the search vectors from the page passed
        /// here.
        /// </summary>
        public void initView(MySearchPage.MyCodeString code)
        {
            initView(CurrentModuleCode, CurrentIsExample, CurrentIndex, CurrentWordCode, CurrentMySearchPage, code);
        }
        /// <summary>
        /// Only records state, clears IsInitialized and tells the bindings to read every property
        /// again. The database work is deferred to initViewComplete, which runs on the first bound
        /// getter read.
        /// </summary>
        public void initView(string ModuleCode, bool IsExample, int Index, string WordCode, MySearchPage MySearchPage, MySearchPage.MyCodeString code)
        {
            // Cleared first so the next getter read reloads with the new values rather than
            // keeping the old row's data.
            IsInitialized = false;
            CurrentModuleCode = ModuleCode;
            CurrentWordCode = WordCode;
            CurrentIsExample = IsExample;
            CurrentMySearchPage = MySearchPage;
            CurrentIndex = Index;
            CurrentCode = code;
            toSearch_usV = MySearchPage.toSearch_usV;
            toSearch_huV = MySearchPage.toSearch_huV;

            // Both labels come from resources with no per-build choice, unlike the read button
            // labels.
            AddToOwnButtonContent = LanguageResources.Resources.Add_to_your_own_word_list;
            RemoveFromOwnButtonContent = LanguageResources.Resources.Remove_to_your_own_word_list;
            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Runs its body at most once per initView. It loads the word, picks labels, fills a
        /// missing code or index, sets availability, fills texts, counts membership, adjusts
        /// buttons by module, and sets the known and added badges.
        /// </summary>
        public void initViewComplete()
        {
            if (IsInitialized)
            {
                return;  
            }
            // Set before any work, so the getters reached through the setters below return at once
            // instead of loading again.
            IsInitialized = true;
            MyWordLearningDbFile word_db = MyDbUtil.getWordDb(CurrentModuleCode);
            // The word is built from the code, module database and row index; the later steps read
            // its code, rowID, texts and playTextDb.
            MyWordData word = new MyWordData(CurrentWordCode, word_db, CurrentIndex, false);

            if (!CurrentIsExample)
            {
                if (AppConstants.isENRU_VERSION)
                {
                    ReadEnglishButtonContent = LanguageResources.Resources.Read_English_word_enru;
                    ReadHungarianButtonContent = LanguageResources.Resources.Read_Hungarian_word_enru;
                }
                else if (AppConstants.isENDE_VERSION)
                {
                    ReadEnglishButtonContent = LanguageResources.Resources.Read_English_word_ende;
                    ReadHungarianButtonContent = LanguageResources.Resources.Read_Hungarian_word_ende;
                }
                else if(AppConstants.isENSK_VERSION)
                {
                    ReadEnglishButtonContent = LanguageResources.Resources.Read_English_word_ensk;
                    ReadHungarianButtonContent = LanguageResources.Resources.Read_Hungarian_word_ensk;
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    ReadEnglishButtonContent = LanguageResources.Resources.Read_English_word_dehu;
                    ReadHungarianButtonContent = LanguageResources.Resources.Read_Hungarian_word_dehu;
                }
                else
                {
                    ReadEnglishButtonContent = LanguageResources.Resources.Read_English_word_enhu;
                    ReadHungarianButtonContent = LanguageResources.Resources.Read_Hungarian_word_enhu;
                }
            }
            else
            {
                if (AppConstants.isENRU_VERSION)
                {
                    String read_eng = LanguageResources.Resources.Read_English_example_sentences__enru;
                    // Colons are removed from the example-sentence labels; the word labels are
                    // used unchanged.
                    read_eng = MyUtilBase.replaceAll(read_eng, ":", "");
                    ReadEnglishButtonContent = read_eng;
                }
                else if (AppConstants.isENDE_VERSION)
                {
                    String read_eng = LanguageResources.Resources.Read_English_example_sentences__ende;
                    read_eng = MyUtilBase.replaceAll(read_eng, ":", "");
                    ReadEnglishButtonContent = read_eng;
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    String read_eng = LanguageResources.Resources.Read_English_example_sentences__ensk;
                    read_eng = MyUtilBase.replaceAll(read_eng, ":", "");
                    ReadEnglishButtonContent = read_eng;
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    String read_eng = LanguageResources.Resources.Read_English_example_sentences__dehu;
                    read_eng = MyUtilBase.replaceAll(read_eng, ":", "");
                    ReadEnglishButtonContent = read_eng;
                }
                else
                {
                    String read_eng = LanguageResources.Resources.Read_English_example_sentences__enhu;
                    read_eng = MyUtilBase.replaceAll(read_eng, ":", "");
                    ReadEnglishButtonContent = read_eng;
                }

                if (AppConstants.isENRU_VERSION)
                {
                    String read_hun = LanguageResources.Resources.Read_Hungarian_example_sentences__enru;
                    read_hun = MyUtilBase.replaceAll(read_hun, ":", "");
                    ReadHungarianButtonContent = read_hun;
                }
                else if (AppConstants.isENDE_VERSION)
                {
                    String read_hun = LanguageResources.Resources.Read_Hungarian_example_sentences__ende;
                    read_hun = MyUtilBase.replaceAll(read_hun, ":", "");
                    ReadHungarianButtonContent = read_hun;
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    String read_hun = LanguageResources.Resources.Read_Hungarian_example_sentences__ensk;
                    read_hun = MyUtilBase.replaceAll(read_hun, ":", "");
                    ReadHungarianButtonContent = read_hun;
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    String read_hun = LanguageResources.Resources.Read_Hungarian_example_sentences__dehu;
                    read_hun = MyUtilBase.replaceAll(read_hun, ":", "");
                    ReadHungarianButtonContent = read_hun;
                }
                else
                {
                    String read_hun = LanguageResources.Resources.Read_Hungarian_example_sentences__enhu;
                    read_hun = MyUtilBase.replaceAll(read_hun, ":", "");
                    ReadHungarianButtonContent = read_hun;
                }
            }
    
            // An empty code is filled from the loaded word before the availability and category
            // lookups below, which key on CurrentWordCode; a missing row (-1) is filled for the
            // read buttons.
            if (MyUtilBase.isEmpty(CurrentWordCode))
            {
                CurrentWordCode = word.word_code;
            }
            if (CurrentIndex == -1)
            {
                CurrentIndex = word.rowID;
            }
            // An unavailable word keeps the add button visible but disabled, which also switches
            // its icon to gray.
            if (!MyLearnUtil.isWordAvailable(CurrentWordCode))
            {
                AddToOwnButtonIsEnabled = false;
            }
            else
            {
                AddToOwnButtonIsEnabled = true;
            }
            if (!CurrentIsExample)
            {
                // The same initSearch call serves both cases; only the fields read afterwards
                // differ, and a false result puts Error into both texts.
                if (word.initSearch(toSearch_usV, toSearch_huV))
                {
                    HuSearchWordTextViewText = word.hu_word;
                    EnSearchWordTextViewText = word.us_word;
                }
                else
                {
                    HuSearchWordTextViewText = LanguageResources.Resources.Error;
                    EnSearchWordTextViewText = LanguageResources.Resources.Error;
                }
            }
            else
            {
                if (word.initSearch(toSearch_usV, toSearch_huV))
                {
                    HuSearchWordTextViewText = word.hu_example;
                    EnSearchWordTextViewText = word.us_example;
                }
                else
                {
                    HuSearchWordTextViewText = LanguageResources.Resources.Error;
                    EnSearchWordTextViewText = LanguageResources.Resources.Error;
                }
            }
            // For example, a count of 1 hides Add, shows Remove and shows the added badge, while a
            // count of 0 does the opposite.
            var category_code = "";
            if (CurrentCode != null) category_code = CurrentCode.Code;
            var count = AppUtil.sysDataDb.getLearnCategoryDetailCount("CUSTOM", category_code, CurrentWordCode);
            if (count > 0)
            {
                AddToOwnButtonVisible = Visibility.Collapsed;
                RemoveFromOwnButtonVisible = Visibility.Visible;
            }
            else
            {
                AddToOwnButtonVisible = Visibility.Visible;
                RemoveFromOwnButtonVisible = Visibility.Collapsed;
            }

            // Built-in modules keep the add and remove choice and hide the dictionary label. Other
            // modules hide both buttons whatever the count, and show the external dictionary name
            // only when the word has a playTextDb.
            if (MyDbUtil.isA1A2B1B2TOURECON(CurrentModuleCode))
            {
                dictionaryTextViewText = "";
                dictionaryTextViewVisibility = Visibility.Collapsed;
            }
            else
            {
                AddToOwnButtonVisible = Visibility.Collapsed;
                RemoveFromOwnButtonVisible = Visibility.Collapsed;

                if (word.playTextDb != null)
                {
                    // The fixed label is passed through MyUtil.fordit, then the module name from
                    // playTextDb is appended.
                    dictionaryTextViewText = MyUtil.fordit("External dictionary")+
                    ": " + word.playTextDb.getModuleName();
                    dictionaryTextViewVisibility = Visibility.Visible;
                }
                else
                {
                    dictionaryTextViewVisibility = Visibility.Collapsed;
                }
            }
            // The known badge uses CurrentWordCode after the empty-code fill above, so it also
            // works for rows opened with an empty code.
            if (AppUtil.sysDataDb.isLearnWordKnown(CurrentWordCode))
            {
                SearchKnownImageViewVisible = Visibility.Visible;
            }
            else
            {
                SearchKnownImageViewVisible = Visibility.Collapsed;
            }
            // Reuses the count from above rather than querying again, so the badge and the buttons
            // always agree.
            if (count > 0)
            {
                SearchAddedImageViewVisible = Visibility.Visible;
            }
            else
            {
                SearchAddedImageViewVisible = Visibility.Collapsed;
            }
        }
        #endregion

        #region RelayCommand
        /// <summary>
        /// A1 to B2 modules play through the page's playWord with the English flag set; every other
        /// module, TOUR and ECON included, speaks the stored text through TTS. Nothing happens when
        /// the word code is empty.
        /// </summary>
        public void readEnglish(Object obj)
        {
            if (MyDbUtil.isA1A2B1B2(CurrentModuleCode))
            {
                CurrentMySearchPage.playWord("", CurrentWordCode, true, CurrentIsExample);
            }
            else
            {
                // The database is looked up again on each click, and the column is read at
                // CurrentIndex, which initViewComplete replaced when it was -1.
                MyWordLearningDbFile word_db = MyDbUtil.getWordDb(CurrentModuleCode);
                String enText = "";
                if (!MyUtilBase.isEmpty(CurrentWordCode))
                {                    
                    if (AppConstants.isDEHU_VERSION)
                    {
                        // The DEHU build reads the German column and later speaks it with the DE
                        // code.
                        enText = word_db.englishWordDS.getStringValueAt(CurrentIndex, "DE_WORD");                        
                    }
                    else
                    {
                        // The British spelling is preferred and the US column is the fallback when
                        // it is empty; the spoken language code is US in both cases.
                        enText = word_db.englishWordDS.getStringValueAt(CurrentIndex, "BR_WORD");
                        if (MyUtilBase.isEmpty(enText))
                        {
                            enText = word_db.englishWordDS.getStringValueAt(CurrentIndex, "US_WORD");
                        }
                    }
                    String language_code = "US";
                    if (AppConstants.isDEHU_VERSION)
                    {
                        language_code = "DE";
                    }
                    CurrentMySearchPage.speakTTS(language_code, enText);                    
                }
            }
        }
        public void readHungarian(Object obj)
        {
            // Same split as readEnglish: playWord for A1 to B2, TTS of the native word for every other
            // module.
            if (MyDbUtil.isA1A2B1B2(CurrentModuleCode))
            {
                CurrentMySearchPage.playWord("", CurrentWordCode, false, CurrentIsExample);
            }
            else
            {
                // Looked up per click like readEnglish, and read at the same CurrentIndex row.
                MyWordLearningDbFile word_db = MyDbUtil.getWordDb(CurrentModuleCode);
                String huText = "";
                if (!MyUtilBase.isEmpty(CurrentWordCode))
                {
                    // Column chosen by build: Russian, German or Slovak for those builds,
                    // Hungarian otherwise, the DEHU build included.
                    huText = word_db.englishWordDS.getStringValueAt(CurrentIndex, AppConstants.isENRU_VERSION ? "RU_WORD" : AppConstants.isENDE_VERSION ? "DE_WORD" : AppConstants.isENSK_VERSION ? "SK_WORD" : "HU_WORD");
                    // Column and spoken language both follow the build's native language.
                    String language_code = MyExtensions.toUpperCase(MyLanguageUtil.getDefLanguage());
                    CurrentMySearchPage.speakTTS(language_code, huText); 
                }
            }
        }
        /// <summary>
        /// An unavailable word only gets a per-build error message. Otherwise the current category
        /// is toggled; a null CurrentCode does nothing.
        /// </summary>
        public void addToOwn(Object obj){
            if (!MyLearnUtil.isWordAvailable(CurrentWordCode))
            {
                String message;
                if (AppConstants.isENRU_VERSION)
                {
                    message = LanguageResources.Resources.This_word_belongs_to_the_not_free_part_of_the_category__Only_the_words_belonging_to_a_free_category_or_to_a_purchased_module_can_be_add_to_own_word_list___eg__search_the_English_word__OK__enru;
                }
                else if (AppConstants.isENDE_VERSION)
                {
                    message = LanguageResources.Resources.This_word_belongs_to_the_not_free_part_of_the_category__Only_the_words_belonging_to_a_free_category_or_to_a_purchased_module_can_be_add_to_own_word_list___eg__search_the_English_word__OK__ende;
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    message = LanguageResources.Resources.This_word_belongs_to_the_not_free_part_of_the_category__Only_the_words_belonging_to_a_free_category_or_to_a_purchased_module_can_be_add_to_own_word_list___eg__search_the_English_word__OK__ensk;
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    message = LanguageResources.Resources.This_word_belongs_to_the_not_free_part_of_the_category__Only_the_words_belonging_to_a_free_category_or_to_a_purchased_module_can_be_add_to_own_word_list___eg__search_the_English_word__OK__dehu;
                }
                else
                {
                    message = LanguageResources.Resources.This_word_belongs_to_the_not_free_part_of_the_category__Only_the_words_belonging_to_a_free_category_or_to_a_purchased_module_can_be_add_to_own_word_list___eg__search_the_English_word__OK__enhu;
                }
                MyUtil.msgError(LanguageResources.Resources.Add_to_your_own_word_list, message);
            }
            else if (CurrentCode != null)
            {
                addOrRemoveCustomCategory(CurrentCode.Code, CurrentCode.Text, CurrentWordCode);
            }
        }
        /// <summary>
        /// Calls the same toggle as addToOwn but without the availability check. The toggle decides
        /// add or remove from the stored count, not from which button was pressed.
        /// </summary>
        public void removeFromOwn(Object obj){
            if (CurrentCode == null) return;
            addOrRemoveCustomCategory(CurrentCode.Code, CurrentCode.Text, CurrentWordCode);
        }
        /// <summary>
        /// Sentinel category codes choose the case: *NEW* opens the new-category dialog, *SELECT*
        /// opens the chooser, and any other code toggles the word in that custom category.
        /// </summary>
        public void addOrRemoveCustomCategory(String category_code, String category_name, string word_code)
        {
            if (MyExtensions.equals("*NEW*", category_code))
            {
                // The worker is handed to the dialog; its DoWork casts the argument to
                // BackgroundWorkerArgument, and any exception, including a failed cast, is shown
                // with msgError.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, a) =>
                {
                    try
                    {
                        BackgroundWorkerArgument arg = (BackgroundWorkerArgument)a.Argument;
                        String new_category_code = arg.CategoryCode;
                        String name = arg.Name;
                        // The refill, selection, toggle and refresh run inside the callback passed
                        // to MyUtil.post, with their own catch so a failure there is also shown
                        // with msgError.
                        MyUtil.post(
                        () =>
                        {
                            try
                            {                                                                                
                                CurrentMySearchPage.fillComboBox();
                                CurrentMySearchPage.searchCategoryMyComboBox.SelectedValue = new_category_code;
                                // The new code is neither sentinel, so this call takes the toggle
                                // branch for the new category.
                                addOrRemoveCustomCategory(new_category_code, name, word_code);
                                // Refreshes with CurrentCode, which this method never changes, so
                                // the row still reports membership for the page's stored category.
                                initView(CurrentModuleCode, CurrentIsExample, CurrentIndex, CurrentWordCode, CurrentMySearchPage, CurrentCode);
                            }
                            catch (Exception e)
                            {
                                MyUtil.msgError(e);
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        MyUtil.msgError(e);
                    }
                };
                var dialog = new MySearchNewCategoryDialog(worker, null);
                dialog.showDialog();
            }
            else if (MyExtensions.equals("*SELECT*", category_code))
            {
                categoryChooser(word_code);
            }
            else
            {
                // Toggle rule: a count above zero deletes the entry, and zero inserts one with
                // zero and null extra values; either way a toast names the category.
                var count = AppUtil.sysDataDb.getLearnCategoryDetailCount("CUSTOM", category_code, word_code);
                if (count > 0)
                {
                    AppUtil.sysDataDb.deleteLearnCategoryDetail("CUSTOM", category_code, word_code, true);
                    MyUtil.myToast(LanguageResources.Resources.The_word_HAS_BEEN_REMOVED_from_this_word_list_category_ + "\n" + LanguageResources.Resources.Category + ":" + category_name);
                }
                else
                {
                    AppUtil.sysDataDb.setLearnCategoryDetail("CUSTOM", category_code, word_code, 0, null, 0L, 0);
                    MyUtil.myToast(LanguageResources.Resources.The_word_has_been_added_to_this_word_list_category_ + "\n" + LanguageResources.Resources.Category + ":" + category_name);
                }
                // Flags the play panel to refresh, then reruns initView so this row's buttons and
                // badges show the new membership.
                AppUIUtil.myLearnPlayPanel.mustRefresh = true;
                initView(CurrentModuleCode, CurrentIsExample, CurrentIndex, CurrentWordCode, CurrentMySearchPage, CurrentCode);
            }
        }


        /// <summary>
        /// Builds parallel vectors of CUSTOM category codes and names, so index i of each describes
        /// the same category. The last pair is the *NEW* sentinel, which addOrRemoveCustomCategory
        /// treats as a request to create a category.
        /// </summary>
        public void categoryChooser(String word_code)
        {
            var approvedBoxesV = new MyVector();
            var approvedNamesV = new MyVector();

            var ds = AppUtil.sysDataDb.getLearnCategories("CUSTOM", null);
            for (int index = 0; index < ds.getRowCount(); index++)
            {
                var category_code = ds.getStringValueAt(index, "category_code");
                var category_name = ds.getStringValueAt(index, "name");

                approvedBoxesV.Add(category_code);
                approvedNamesV.Add(category_name);
            }
            approvedBoxesV.Add("*NEW*");
            approvedNamesV.Add("(" + LanguageResources.Resources.New_word_list_category + ")");

            var approvedBoxesC = MyUtilBase.vectorToStringArray(approvedNamesV);
            MyAlertDialog dialog = new MyAlertDialog();
            dialog.Title.Content = LanguageResources.Resources.Please_select_a_category;
        }


        /// <summary>
        /// Carries the new category's code and name into the *NEW* branch's DoWork, which reads
        /// both.
        /// </summary>
        public class BackgroundWorkerArgument
        {
            public string CategoryCode { get; set; }
            public string Name { get; set; }
        }
        #endregion
    }
}

/*
 * Drives a word-learning playback screen. It loads a sorted list of word codes for one category,
 * and for each word it builds a queue in myPlayMp3.playOperationV that mixes raw audio byte arrays
 * with string commands such as CLEAR, EN_DISPLAY:, WAIT:, US_SPEAK: and CHECK_WAIT_CHOOSE.
 * playNextPlus consumes that queue one item at a time, showing text blocks, playing audio,
 * starting waits or pausing for the user. When the queue is empty, it moves through
 * fillCurPlayList to the next word or into a five-word repeat pass. The button handlers edit the
 * same queue and the learning database, and the flag buttons play one-off clips on a second
 * player, myPlayMp3Example. loadPlayPanel2 must run before playback, because it sets the sizes,
 * button tags and click handlers that reloadPlayPanel2 leaves alone.
 */
using LanguageResources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TormeNia.Main
{
    /// <summary>
    /// MyLearnPlayPanel.xaml interakcios logika
    /// </summary>
    public partial class MyLearnPlayPanel : UserControl, MyPlayMp3Interface
    {
        /// <summary>
        /// Selects the sequence built for each word; the code tests for LEARN, LEARNQUICK, CHECK
        /// and CHECKEXAMPLE. LEARN and LEARNQUICK also choose the known and next button tags in
        /// loadPlayPanel2.
        /// </summary>
        public string learnMode = "LEARN";
        /// <summary>
        /// When true, the first-language word is the prompt and the second-language answer follows.
        /// When false, both the queue order and the order of the blocks in the container are
        /// reversed.
        /// </summary>
        public bool enhuWordMode = true;
        /// <summary>
        /// The same choice for example sentences. It decides the container order and, in example
        /// checks, which side is the prompt and which side stays hidden behind a ? until the answer
        /// is shown.
        /// </summary>
        public bool enhuExampleMode = true;
        /// <summary>
        /// These word filters and the two example filters below are passed unchanged to
        /// getLearnWords and decide which words enter the play list.
        /// </summary>
        public bool displayKnown;
        public bool displayUnknown = true;
        public bool displayChecked = true;
        public bool displayUnchecked = true;
        /// <summary>
        /// displayCheckedExample also leaves out meanings whose example already has a checked count
        /// above zero when example checks are queued.
        /// </summary>
        public bool displayCheckedExample = true;
        public bool displayUncheckedExample = true;
        /// <summary>
        /// ABC, RANDOM or TIME; it chooses how each word's sort key is built before the list is
        /// sorted.
        /// </summary>
        public string orderType = "";
        /// <summary>
        /// Turns on the repeat pass: after five words have been collected, those words are played
        /// again before the list goes on.
        /// </summary>
        public bool withRepeat5 = true;
        /// <summary>
        /// Upper bounds of the repetition loops in fillCurPlayList. The word loop runs max(1, en,
        /// hu) rounds, so with 4 and 2 it runs four rounds and the second-language voice is queued
        /// only in rounds 1 and 2.
        /// </summary>
        public int repeatEnWordCount = 4;
        public int repeatHuWordCount = 4;
        public int repeatEnExampleCount = 4;
        public int repeatHuExampleCount = 4;
        /// <summary>
        /// XS, S, M, L or XL scales a base font size of 25; any other value keeps the ratio at 1.0.
        /// </summary>
        public string textSize = "M";
        /// <summary>
        /// The same letters scale the image box; 0 collapses the image panel entirely.
        /// </summary>
        public string imageSize = "M";
        /// <summary>
        /// When true, a missing recording is replaced by a *_SPEAK text-to-speech command. When
        /// false, nothing is queued in its place.
        /// </summary>
        public bool examplePlayOrSpeak = true;

        /// <summary>
        /// In CHECK and CHECKEXAMPLE modes, switches to per-meaning example checking. It also
        /// leaves the word-level example lines out of CHECK word sequences.
        /// </summary>
        public bool isExampleCheck = false;

        /// <summary>
        /// Indices of played words waiting for the repeat pass. Outside the pass, words skipped
        /// with NEXT or toggled with the known button are taken out; during the pass, each entry is
        /// removed as it is replayed.
        /// </summary>
        private MyVector repeatPlayItemIndexV = new MyVector();
        private bool isInRepeatMode = false;
        private bool lastIsInRepeatMode = false;

        /// <summary>
        /// Index into playItemWordCodeV of the word last advanced to. It is -1 before the first
        /// word, so the first pre-increment in playNextPlus yields 0.
        /// </summary>
        private int curPlayItemIndex = -1;
        public string curModuleCode;
        private string curCategoryCode;
        private string curCategoryName;
        private int lastCategoryScrollPosition = 0;
        /// <summary>
        /// Word codes in play order, filled and sorted when a panel load runs with withInit.
        /// </summary>
        private MyVector playItemWordCodeV = new MyVector();
        /// <summary>
        /// Code of the word whose sequence is queued. It is empty right after a reset, and while it
        /// is empty the known and check handlers do nothing.
        /// </summary>
        private string curWordCode;
        public string curTitle = "";
        /// <summary>
        /// Set to 2 by the load methods; playNextPlus returns at once while it holds any other
        /// value.
        /// </summary>
        public int curPanel;
        /// <summary>
        /// Main player whose playOperationV holds the per-word sequence; the panel passes itself to
        /// its constructor.
        /// </summary>
        public MyPlayMp3 myPlayMp3;
        /// <summary>
        /// Second player used by the flag buttons for one-off clips, kept apart from the main
        /// queue.
        /// </summary>
        public MyPlayMp3 myPlayMp3Example;
        /// <summary>
        /// Data of the current word, loaded by fillCurPlayList. The queue builders, the badges and
        /// the image reader all take recordings, texts and images from it.
        /// </summary>
        private MyWordData myWordData;

        /// <summary>
        /// Holds empty, WORD or EXAMPLE:&lt;meaningIndex&gt;, set by STATUS: commands.
        /// EXAMPLE_IMAGE_STATUS, fillImage() and the example check handlers parse the index after
        /// EXAMPLE:, so the example form must be set before they run.
        /// </summary>
        private string processStatus = "";

        /// <summary>
        /// These tags decide what the known and next buttons do. They are set from learnMode on
        /// load and replaced later by knownImageButton: and nextImageButton: commands in the queue.
        /// </summary>
        private string knownImageButtonTag = "";
        private string nextImageButtonTag = "";

        /// <summary>
        /// Module code whose title shows the localized Own label instead of the code.
        /// </summary>
        public const string CUSTOM = "CUSTOM";


        /// <summary>
        /// Toggles the sliding menu panel. If the menu bar had paused playback, clicking the
        /// background clears that flag and resumes the main player from its pause.
        /// </summary>
        private void MenuBackground_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MySlidingPanel.showHidePanel(MenuBackground);
            if (MyMenubar.IsPausedPlaying)
            {
                MyMenubar.IsPausedPlaying = false;
                if (myPlayMp3 != null && myPlayMp3.isPausedPlaying)
                {
                    myPlayMp3.startPausedPlay();
                }
            }
        }

        /// <summary>
        /// Requests a reload of the previous page; handleNeedRefresh acts on it and clears it in
        /// every case.
        /// </summary>
        public bool mustRefresh = false;

        /// <summary>
        /// Parameterless constructor: it sets no module code and leaves the menu bar as declared in
        /// XAML.
        /// </summary>
        public MyLearnPlayPanel()
        {
            this.InitializeComponent();
            initLearnLayouts();
        }

        /// <summary>
        /// Hooks the menu bar to this panel, shows its search button and moves the back button to
        /// grid column 9. It also stores the module code used for queries, the title and
        /// statistics.
        /// </summary>
        public MyLearnPlayPanel(string curModuleCode)
        {
            InitializeComponent();
            MyMenubar.ParentControl = this;
            MyMenubar.SearchBtn.Visibility = Visibility.Visible;
            Grid.SetColumn(MyMenubar.BackBtn, 9);
            this.curModuleCode = curModuleCode;
            initLearnLayouts();
        }

        /// <summary>
        /// Hides the four text blocks, so nothing shows until the first *_DISPLAY command, and
        /// clears the menu bar pause flag.
        /// </summary>
        private void initLearnLayouts()
        {
            this.enWordLinearLayout.Visibility = Visibility.Hidden;
            this.huWordLinearLayout.Visibility = Visibility.Hidden;
            this.enExampleLinearLayout.Visibility = Visibility.Hidden;
            this.huExampleLinearLayout.Visibility = Visibility.Hidden;
            MyMenubar.IsPausedPlaying = false;
        }

        /// <summary>
        /// Restart path used by rePlay. With withInit it resets the play index, both queues and the
        /// repeat state, rebuilds and sorts the list and starts the main player. Without withInit
        /// it refreshes only the title, the layout order and the category fields. Sizes, button
        /// tags, flag images and click handlers stay as loadPlayPanel2 set them, and the work runs
        /// on the calling thread.
        /// </summary>
        public void reloadPlayPanel2(string category_code, string category_name, bool withInit)
        {
            // Registers this panel as the active one in AppUIUtil.
            AppUIUtil.myLearnPlayPanel = this;

            // Players are created once and kept across reloads; the main player and the example
            // player get different string arguments.
            if (this.myPlayMp3 == null)
            {
                this.myPlayMp3 = new MyPlayMp3(this, ".test.mp3", ".test2.mp3");

            }

            if (this.myPlayMp3Example == null)
            {
                this.myPlayMp3Example = new MyPlayMp3(this, ".testexample.mp3", ".test2example.mp3");
            }

            if (withInit)
            {
                // Set to -1 so the next advance in playNextPlus lands on index 0.
                this.curPlayItemIndex = -1;
                this.curWordCode = "";

                // Fresh queues drop anything left over from the previous word.
                this.myPlayMp3.playOperationV = new MyVector();
                this.myPlayMp3Example.playOperationV = new MyVector();
                this.playItemWordCodeV = new MyVector();

                this.isInRepeatMode = false;
                this.lastIsInRepeatMode = false;
                repeatPlayItemIndexV = new MyVector();

                MyVector playItemSortKeyV;
                // Prefix string built by getInstallDateString from the current time. A word whose
                // displayed_datetime starts with it gets a special key below.
                string installDateString = MyUtilBase.getInstallDateString((Date)DateTime.Now);

                // Seeded with the current millisecond (0 to 999), so the RANDOM order changes
                // between loads.
                Random random = new Random(DateTime.Now.Millisecond);
                // Queries the category's words with the display filters; each row's word_code and
                // displayed_datetime columns are read below.
                MyDataStore dataStore = AppUtil.sysDataDb.getLearnWords(curModuleCode, category_code, null, null, true, true, displayKnown, displayUnknown, displayChecked, displayUnchecked, -1, -1, displayCheckedExample, displayUncheckedExample, true, -1);
                playItemSortKeyV = new MyVector(playItemWordCodeV.Count);
                int word_code_num = dataStore.getColumnNumber("word_code");
                int displayed_datetime_num = dataStore.getColumnNumber("displayed_datetime");
                for (int rIndex = 0; rIndex < dataStore.getRowCount(); ++rIndex)
                {
                    string curWordCode = dataStore.getStringValueAt(rIndex, word_code_num);
                    playItemWordCodeV.Add(curWordCode);

                    string curDisplayedDate = dataStore.getStringValueAt(rIndex, displayed_datetime_num);
                    bool thisDateIsTheSameAsInstallDate = false;
                    // An empty date never matches, so only rows that have a displayed time
                    // starting with the prefix are flagged.
                    if (!MyUtilBase.isEmpty(curDisplayedDate) && curDisplayedDate.StartsWith(installDateString))
                    {
                        thisDateIsTheSameAsInstallDate = true;
                    }

                    if ("ABC".Equals(orderType))
                    {
                        string sortValue = curWordCode;
                        if (thisDateIsTheSameAsInstallDate == true)
                        {
                            sortValue = curDisplayedDate + curWordCode;
                            if (MyUtilBase.isEmpty(curDisplayedDate))
                            {
                                sortValue = curWordCode;
                            }
                            sortValue = "\uFFFF" + sortValue;
                        }
                        playItemSortKeyV.Add(sortValue);
                    }
                    else
                    if ("RANDOM".Equals(orderType))
                    {
                        string str10 = MyUtilBase.strZero((int)(random.NextDouble() * 10000.0), 6);
                        if (thisDateIsTheSameAsInstallDate == true)
                        {
                            str10 = curDisplayedDate + curWordCode;
                            if (MyUtilBase.isEmpty(curDisplayedDate))
                            {
                                str10 = curWordCode;
                            }
                            str10 = "\uFFFF" + str10;
                        }
                        playItemSortKeyV.Add(str10);
                    }
                    else
                    if ("TIME".Equals(orderType))
                    {
                        string sortValue = "\uFFFF" + curDisplayedDate + curWordCode;
                        if (MyUtilBase.isEmpty(curDisplayedDate))
                        {
                            sortValue = curWordCode;
                        }
                        playItemSortKeyV.Add(sortValue);
                    }

                }
                // No matching word: an info box is shown with a worker whose DoWork posts a return
                // to the previous page. The method then stops before the title or playback are
                // touched.
                if (this.playItemWordCodeV.Count == 0)
                {
                    System.ComponentModel.BackgroundWorker when_ok = new System.ComponentModel.BackgroundWorker();
                    when_ok.DoWork += (s, e) =>
                    {
                        MyUtil.post(() =>
                        {
                            MyPageSwitcher.BackToPrevousPage();
                        });
                    };
                    MyUtil.msgInfo(LanguageResources.Resources.No__more__suitable_words_in_this_category_for_the_selected_terms_, when_ok);
                    return;
                }
                // Sort the list
                MyVector sortTempTwoDimVector = MyUtilBase.convert2vectorsTo2dimVector(playItemSortKeyV, playItemWordCodeV);
                // Pairs each key with its word code, sorts the pairs by column 0 (the key) and
                // splits them back, so playItemWordCodeV ends up in key order.
                MyUtilBase.sortVectorTwoDimension(sortTempTwoDimVector, 0);
                MyUtilBase.convert2dimVectorTo2vectors(sortTempTwoDimVector, playItemSortKeyV, playItemWordCodeV);

            }

            // Marks the play panel as active; playNextPlus checks for this value 2.
            this.curPanel = 2;
            this.curTitle = this.curModuleCode + " / " + category_name;
            // For the CUSTOM module the title uses Resources.Own in place of the module code,
            // followed by " / " and the category name.
            if (CUSTOM.Equals(curModuleCode))
            {
                this.curTitle = LanguageResources.Resources.Own + " / " + category_name;
            }
            this.MyMenubar.Title.Content = this.curTitle;
            // The container is rebuilt only when one of the pairs is reversed. This puts the
            // second language's block first, after the image panel.
            if (!this.enhuWordMode || !this.enhuExampleMode)
            {
                this.containerLinearLayout.Children.Clear();
                this.containerLinearLayout.Children.Add(this.imageLinearLayout);
                MyVector containerLayoutsVector = new MyVector();
                if (this.enhuWordMode)
                {
                    containerLayoutsVector.Add(this.enWordLinearLayout);
                    containerLayoutsVector.Add(this.huWordLinearLayout);
                }
                else
                {
                    containerLayoutsVector.Add(this.huWordLinearLayout);
                    containerLayoutsVector.Add(this.enWordLinearLayout);
                }
                if (this.enhuExampleMode)
                {
                    containerLayoutsVector.Add(this.enExampleLinearLayout);
                    containerLayoutsVector.Add(this.huExampleLinearLayout);
                }
                else
                {
                    containerLayoutsVector.Add(this.huExampleLinearLayout);
                    containerLayoutsVector.Add(this.enExampleLinearLayout);
                }
                for (int vi = 0; vi < containerLayoutsVector.Count; ++vi)
                {
                    Border curLayout = (Border)containerLayoutsVector[vi];
                    this.containerLinearLayout.Children.Add(curLayout);
                }
            }
            // Known badges start hidden; fillCurPlayList shows them for the current word.
            this.enWordKnownImageView.Visibility = Visibility.Hidden;
            this.huWordKnownImageView.Visibility = Visibility.Hidden;
            this.enExampleKnownImageView.Visibility = Visibility.Hidden;
            this.huExampleKnownImageView.Visibility = Visibility.Hidden;
            this.playCategoryTextView.Content = category_name;
            this.curCategoryCode = category_code;
            this.curCategoryName = category_name;
            // Clears the stop and pause flags and starts the chain. With the fresh empty queue,
            // playNextPlus advances to the first word.
            if (withInit)
            {
                myPlayMp3.isStoppedPlaying = false;
                myPlayMp3.isPausedPlaying = false;
                this.myPlayMp3.playNext();
            }
        }

        /// <summary>
        /// First load of the panel. It does the same list building, sorting and layout ordering as
        /// reloadPlayPanel2, and also sets button tags, font and image sizes, flag images and click
        /// handlers. Everything runs inside Dispatcher.Invoke, so the body executes on the UI
        /// thread and the caller waits for it. The early return for an empty list ends only the
        /// dispatched body, which also skips the handler setup.
        /// </summary>
        public void loadPlayPanel2(string category_code, string category_name, bool withInit)
        {
            AppUIUtil.myLearnPlayPanel = this;

            Dispatcher.Invoke(new Action(() =>
            {

                if (this.myPlayMp3 == null)
                {
                    this.myPlayMp3 = new MyPlayMp3(this, ".test.mp3", ".test2.mp3");

                }

                if (this.myPlayMp3Example == null)
                {
                    this.myPlayMp3Example = new MyPlayMp3(this, ".testexample.mp3", ".test2example.mp3");
                }

                if (withInit)
                {
                    // The same reset as in reloadPlayPanel2: index -1, empty queues and a cleared
                    // repeat state.
                    this.curPlayItemIndex = -1;
                    this.curWordCode = "";

                    this.myPlayMp3.playOperationV = new MyVector();
                    this.myPlayMp3Example.playOperationV = new MyVector();
                    this.playItemWordCodeV = new MyVector();

                    this.isInRepeatMode = false;
                    this.lastIsInRepeatMode = false;
                    repeatPlayItemIndexV = new MyVector();

                    MyVector playItemSortKeyV;
                    string installDateString = MyUtilBase.getInstallDateString((Date)DateTime.Now);

                    Random random = new Random(DateTime.Now.Millisecond);
                    // Uses the same query and key rules as reloadPlayPanel2; a change to the
                    // filters or sort keys has to be made in both methods.
                    MyDataStore dataStore = AppUtil.sysDataDb.getLearnWords(curModuleCode, category_code, null, null, true, true, displayKnown, displayUnknown, displayChecked, displayUnchecked, -1, -1, displayCheckedExample, displayUncheckedExample, true, -1);
                    playItemSortKeyV = new MyVector(playItemWordCodeV.Count);
                    int word_code_num = dataStore.getColumnNumber("word_code");
                    int displayed_datetime_num = dataStore.getColumnNumber("displayed_datetime");
                    for (int rIndex = 0; rIndex < dataStore.getRowCount(); ++rIndex)
                    {
                        string curWordCode = dataStore.getStringValueAt(rIndex, word_code_num);
                        playItemWordCodeV.Add(curWordCode);

                        string curDisplayedDate = dataStore.getStringValueAt(rIndex, displayed_datetime_num);
                        bool thisDateIsTheSameAsInstallDate = false;
                        if (!MyUtilBase.isEmpty(curDisplayedDate) && curDisplayedDate.StartsWith(installDateString))
                        {
                            thisDateIsTheSameAsInstallDate = true;
                        }

                        if ("ABC".Equals(orderType))
                        {
                            string sortValue = curWordCode;
                            if (thisDateIsTheSameAsInstallDate == true)
                            {
                                sortValue = curDisplayedDate + curWordCode;
                                if (MyUtilBase.isEmpty(curDisplayedDate))
                                {
                                    sortValue = curWordCode;
                                }
                                sortValue = "\uFFFF" + sortValue;
                            }
                            playItemSortKeyV.Add(sortValue);
                        }
                        else
                        if ("RANDOM".Equals(orderType))
                        {
                            string str10 = MyUtilBase.strZero((int)(random.NextDouble() * 10000.0), 6);
                            if (thisDateIsTheSameAsInstallDate == true)
                            {
                                str10 = curDisplayedDate + curWordCode;
                                if (MyUtilBase.isEmpty(curDisplayedDate))
                                {
                                    str10 = curWordCode;
                                }
                                str10 = "\uFFFF" + str10;
                            }
                            playItemSortKeyV.Add(str10);
                        }
                        else
                        if ("TIME".Equals(orderType))
                        {
                            string sortValue = "\uFFFF" + curDisplayedDate + curWordCode;
                            if (MyUtilBase.isEmpty(curDisplayedDate))
                            {
                                sortValue = curWordCode;
                            }
                            playItemSortKeyV.Add(sortValue);
                        }

                    }
                    // Empty list: the dispatched body returns after the message, so this call
                    // attaches no click handlers.
                    if (this.playItemWordCodeV.Count == 0)
                    {
                        System.ComponentModel.BackgroundWorker when_ok = new System.ComponentModel.BackgroundWorker();
                        when_ok.DoWork += (s, e) =>
                        {
                            MyUtil.post(() =>
                            {
                                MyPageSwitcher.BackToPrevousPage();
                            });
                        };
                        MyUtil.msgInfo(LanguageResources.Resources.No__more__suitable_words_in_this_category_for_the_selected_terms_, when_ok);
                        return;
                    }
                    // Sort the list
                    MyVector sortTempTwoDimVector = MyUtilBase.convert2vectorsTo2dimVector(playItemSortKeyV, playItemWordCodeV);
                    // Sorts the paired vector by the key column, then writes both vectors back in
                    // that order.
                    MyUtilBase.sortVectorTwoDimension(sortTempTwoDimVector, 0);
                    MyUtilBase.convert2dimVectorTo2vectors(sortTempTwoDimVector, playItemSortKeyV, playItemWordCodeV);

                }

                this.curPanel = 2;
                this.curTitle = this.curModuleCode + " / " + category_name;
                if (CUSTOM.Equals(curModuleCode))
                {
                    this.curTitle = LanguageResources.Resources.Own + " / " + category_name;
                }
                this.MyMenubar.Title.Content = this.curTitle;
                // The container is rebuilt only when a pair is reversed; with both modes true, the
                // XAML order of the children is kept.
                if (!this.enhuWordMode || !this.enhuExampleMode)
                {
                    this.containerLinearLayout.Children.Clear();
                    this.containerLinearLayout.Children.Add(this.imageLinearLayout);
                    MyVector containerLayoutsVector = new MyVector();
                    if (this.enhuWordMode)
                    {
                        containerLayoutsVector.Add(this.enWordLinearLayout);
                        containerLayoutsVector.Add(this.huWordLinearLayout);
                    }
                    else
                    {
                        containerLayoutsVector.Add(this.huWordLinearLayout);
                        containerLayoutsVector.Add(this.enWordLinearLayout);
                    }
                    if (this.enhuExampleMode)
                    {
                        containerLayoutsVector.Add(this.enExampleLinearLayout);
                        containerLayoutsVector.Add(this.huExampleLinearLayout);
                    }
                    else
                    {
                        containerLayoutsVector.Add(this.huExampleLinearLayout);
                        containerLayoutsVector.Add(this.enExampleLinearLayout);
                    }
                    for (int vi = 0; vi < containerLayoutsVector.Count; ++vi)
                    {
                        // Each block is cast to Border, so the four layouts must stay Border
                        // elements.
                        Border curLayout = (Border)containerLayoutsVector[vi];
                        this.containerLinearLayout.Children.Add(curLayout);
                    }
                }
                this.enWordKnownImageView.Visibility = Visibility.Hidden;
                this.huWordKnownImageView.Visibility = Visibility.Hidden;
                this.enExampleKnownImageView.Visibility = Visibility.Hidden;
                this.huExampleKnownImageView.Visibility = Visibility.Hidden;

                // set tags
                if ("LEARN".Equals(learnMode) || "LEARNQUICK".Equals(learnMode))
                {
                    // In LEARN modes the known button toggles the known flag and the next button
                    // skips the word. In any other mode the two buttons answer a check as checked
                    // or unchecked.
                    knownImageButtonTag = "KNOWN_WORD";
                }
                else
                {
                    knownImageButtonTag = "CHECKED_WORD";
                }

                if ("LEARN".Equals(learnMode) || "LEARNQUICK".Equals(learnMode))
                {
                    nextImageButtonTag = "NEXT";
                }
                else
                {
                    nextImageButtonTag = "UNCHECKED_WORD";
                }

                // Font size is 25 times the ratio, cut to an int: XS 17, S 25, M 32, L 40, XL 47.
                float textBlockNewTextSize = 25.0F;
                float textBlockRatio = 1.0F;
                if ("XS".Equals(this.textSize))
                {
                    textBlockRatio = 0.7F;
                }
                else if ("S".Equals(this.textSize))
                {
                    textBlockRatio = 1.0F;
                }
                else if ("M".Equals(this.textSize))
                {
                    textBlockRatio = 1.3F;
                }
                else if ("L".Equals(this.textSize))
                {
                    textBlockRatio = 1.6F;
                }
                else if ("XL".Equals(this.textSize))
                {
                    textBlockRatio = 1.9F;
                }
                textBlockNewTextSize = textBlockNewTextSize * textBlockRatio;
                this.enWordTextView.FontSize = (int)textBlockNewTextSize;
                this.huWordTextView.FontSize = (int)textBlockNewTextSize;
                this.enExampleTextView.FontSize = (int)textBlockNewTextSize;
                this.huExampleTextView.FontSize = (int)textBlockNewTextSize;


                // The image panel is shown by default; fillImage collapses it again when the
                // current meaning has no image.
                this.imageLinearLayout.Visibility = Visibility.Visible;
                if ("0".Equals(this.imageSize))
                {
                    this.imageLinearLayout.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Side length is the base times 1.2, cut to an int: XS 48, S 84, M 120, L 168,
                    // XL 240. An unknown letter keeps base 100, giving 120.
                    float imageViewNewSize = 100.0F;
                    if ("XS".Equals(this.imageSize))
                    {
                        imageViewNewSize = 40.0F;
                    }
                    else if ("S".Equals(this.imageSize))
                    {
                        imageViewNewSize = 70.0F;
                    }
                    else if ("M".Equals(this.imageSize))
                    {
                        imageViewNewSize = 100.0F;
                    }
                    else if ("L".Equals(this.imageSize))
                    {
                        imageViewNewSize = 140.0F;
                    }
                    else if ("XL".Equals(this.imageSize))
                    {
                        imageViewNewSize = 200.0F;
                    }
                    imageViewNewSize = imageViewNewSize * 1.2F;
                    this.imageView.Width = (int)imageViewNewSize;
                    this.imageView.Height = (int)imageViewNewSize;
                }

                // The start button toggles the main player. While it is playing, the button pauses
                // it and shows the play icon. When it is paused, the button resumes it. Otherwise
                // the button clears the flags and continues the queue.
                this.startImageButton.Click += (s, e) =>
                {
                    MyUtil.println("Leallitas keres");
                    if (myPlayMp3.isPlaying())
                    {
                        MyUtil.println("Lejatszas folyamatban ag");
                        pausePlayPlus();
                        this.myPlayMp3.pausePlay();
                    }
                    else
                    {
                        MyUtil.println("Lejatszas NINCS folyamatban ag");
                        if (myPlayMp3.isPausedPlaying)
                        {
                            MyUtil.println("Lejatszas PAUSE allapotban");
                            startPlayPlus();

                            myPlayMp3.startPausedPlay();
                        }
                        else
                        {
                            MyUtil.println("Lejatszas else ag");
                            myPlayMp3.isStoppedPlaying = false;
                            myPlayMp3.isPausedPlaying = false;
                            startPlayPlus();
                            this.myPlayMp3.playNext();
                        }
                    }
                };

                // The known button dispatches on knownImageButtonTag; a tag outside the five
                // handled values throws, with the current learnMode in the message.
                this.knownImageButton.Click += (s, e) =>
                {
                    if ("CHECKED_WORD".Equals(knownImageButtonTag))
                    {
                        operation_CHECKED_WORD();
                    }
                    else if ("UNCHECKED_WORD".Equals(knownImageButtonTag))
                    {
                        operation_UNCHECKED_WORD();
                    }
                    else if ("CHECKED_EXAMPLE".Equals(knownImageButtonTag))
                    {
                        operation_CHECKED_EXAMPLE();
                    }
                    else if ("UNCHECKED_EXAMPLE".Equals(knownImageButtonTag))
                    {
                        operation_UNCHECKED_EXAMPLE();
                    }
                    else if ("KNOWN_WORD".Equals(knownImageButtonTag))
                    {
                        operation_KNOWN_WORD();
                    }
                    else
                    {
                        throw new Exception("Unknown learn mode: " + learnMode);
                    }
                };

                // The next button dispatches on nextImageButtonTag in the same way, with NEXT in
                // place of KNOWN_WORD.
                this.nextImageButton.Click += (s, e) =>
                {
                    if ("CHECKED_WORD".Equals(nextImageButtonTag))
                    {
                        operation_CHECKED_WORD();
                    }
                    else if ("UNCHECKED_WORD".Equals(nextImageButtonTag))
                    {
                        operation_UNCHECKED_WORD();
                    }
                    else if ("CHECKED_EXAMPLE".Equals(nextImageButtonTag))
                    {
                        operation_CHECKED_EXAMPLE();
                    }
                    else if ("UNCHECKED_EXAMPLE".Equals(nextImageButtonTag))
                    {
                        operation_UNCHECKED_EXAMPLE();
                    }
                    else if ("NEXT".Equals(nextImageButtonTag))
                    {
                        operation_NEXT();
                    }
                    else
                    {
                        throw new Exception("Unknown learn mode: " + learnMode);
                    }
                };

                // Sets the flag images only. The first-language flag changes only when
                // isDEHU_VERSION is set.
                if (AppConstants.isDEHU_VERSION)
                {
                    this.enWordImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                }
                else
                {
                    this.enWordImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_us.png"));
                }
                // Each flag button plays its side once on the example player.
                this.enWordImageView.Click += (s, e) => { operation_PLAY_EN_WORD(); };

                // The second-language flag follows the first matching flag in the order ENRU,
                // ENDE, ENSK, DEHU. The DEHU branch and the fallback load the same image.
                if (AppConstants.isENRU_VERSION)
                {
                    this.huWordImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_ru.png"));
                }
                else if (AppConstants.isENDE_VERSION)
                {
                    this.huWordImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    this.huWordImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_sk.png"));
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    this.huWordImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                }
                else
                {
                    this.huWordImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                }
                this.huWordImageView.Click += (s, e) => { operation_PLAY_HU_WORD(); };

                if (AppConstants.isDEHU_VERSION)
                {
                    this.enExampleImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                }
                else
                {
                    this.enExampleImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_us.png"));
                }
                this.enExampleImageView.Click += (s, e) => { operation_PLAY_EN_EXAMPLE(); };

                if (AppConstants.isENRU_VERSION)
                {
                    this.huExampleImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_ru.png"));
                }
                else if (AppConstants.isENDE_VERSION)
                {
                    this.huExampleImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_de.png"));
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    this.huExampleImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_sk.png"));
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    this.huExampleImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                }
                else
                {
                    this.huExampleImageViewImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/flag_hu.png"));
                }
                this.huExampleImageView.Click += (s, e) => { operation_PLAY_HU_EXAMPLE(); };

                // The category fields are kept for rePlay, which reloads with them.
                this.playCategoryTextView.Content = category_name;
                this.curCategoryCode = category_code;
                this.curCategoryName = category_name;
                if (withInit)
                {
                    myPlayMp3.isStoppedPlaying = false;
                    myPlayMp3.isPausedPlaying = false;
                    this.myPlayMp3.playNext();
                }

            }));


        }

        /// <summary>
        /// Interprets the queue of the given player. With items queued, it removes the first one
        /// and acts on it; most commands end by calling playNext on the same player so the chain
        /// goes on. Byte arrays go to playMp3Bytes, WAIT starts a wait thread, and speech,
        /// CHECK_WAIT_* and STOP do not call playNext here. With an empty queue, it picks the next
        /// word from the repeat list or by advancing curPlayItemIndex, fills the queue and
        /// continues; past the last word it restarts through rePlay.
        /// </summary>
        public void playNextPlus(MyPlayMp3 myPlayMp3)
        {
            // A stopped player is ignored; the handlers clear the stop flag before they call
            // playNext.
            if (myPlayMp3.isStoppedPlaying)
            {
                return;
            }

            // Nothing happens unless the play panel is active, that is, while curPanel is 2.
            if (this.curPanel != 2)
            {
                return;
            }

            if (myPlayMp3.playOperationV.Count > 0)
            {
                object item = myPlayMp3.playOperationV[0];
                MyUtil.println("Kovetkezo muvelet: " + item);
                // The item is removed before it is run, so a handler that calls playNext sees the
                // following item.
                myPlayMp3.playOperationV.RemoveAt(0);


                // In LEARN modes the known button is hidden during the repeat pass and shown
                // otherwise; the change is posted to the UI thread.
                if ("LEARN".Equals(learnMode) || "LEARNQUICK".Equals(learnMode))
                {
                    if (isInRepeatMode)
                    {
                        MyUtil.post(() =>
                        {
                            knownImageButton.Visibility = Visibility.Hidden;
                        });
                    }
                    else
                    {
                        MyUtil.post(() =>
                        {
                            knownImageButton.Visibility = Visibility.Visible;
                        });
                    }
                }

                // Recordings are queued as byte arrays and handed to playMp3Bytes.
                if (item is byte[])
                {
                    byte[] curMp3bytes = (byte[])item;
                    myPlayMp3.playMp3Bytes(curMp3bytes);
                }
                else
                if (item is string)
                {
                    string command = (string)item;
                    // CLEAR collapses all four text blocks before a new word or example, then
                    // clears the player flags and continues.
                    if ("CLEAR".Equals(command))
                    {
                        MyUtil.post(() =>
                        {
                            this.enWordLinearLayout.Visibility = Visibility.Collapsed;
                            this.huWordLinearLayout.Visibility = Visibility.Collapsed;
                            this.enExampleLinearLayout.Visibility = Visibility.Collapsed;
                            this.huExampleLinearLayout.Visibility = Visibility.Collapsed;
                        });
                        myPlayMp3.isStoppedPlaying = false;
                        myPlayMp3.isPausedPlaying = false;
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("EN_DISPLAY"))
                    {
                        // Skips the command name and the colon: EN_DISPLAY:house gives house, and
                        // EN_DISPLAY:? shows ? until the answer line replaces it.
                        string str = command.Substring("EN_DISPLAY".Length + 1);
                        this.orderLayouts(enWordLinearLayout, this.enWordTextView, str);
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("HU_DISPLAY"))
                    {
                        MyUtil.println("!!!HU_DISPLAY!!!");
                        string str = command.Substring("HU_DISPLAY".Length + 1);
                        this.orderLayouts(huWordLinearLayout, this.huWordTextView, str);
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("WAIT:"))
                    {
                        // The wait thread gets 500 ms less than the number after WAIT:; for
                        // example, WAIT:2000 waits 1500 ms and WAIT:500 waits 0.
                        int waitms = MyUtilBase.stringToInt(command.Substring("WAIT".Length + 1)) - 500;
                        myPlayMp3.waitAndPlayNextThread = myPlayMp3.getWaitAndPlayNextThread(waitms);
                        myPlayMp3.waitAndPlayNextThread.Start();
                    }
                    else
                    if (command.StartsWith("EN_EXAMPLE_DISPLAY"))
                    {
                        MyUtil.println("!!!EN_EXAMPLE_DISPLAY!!!");
                        string str = command.Substring("EN_EXAMPLE_DISPLAY".Length + 1);
                        this.orderLayouts(enExampleLinearLayout, this.enExampleTextView, str);
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("EXAMPLE_IMAGE_STATUS"))
                    {
                        // Reads the meaning index from processStatus, which the STATUS:EXAMPLE:<i>
                        // item queued just before has set; EXAMPLE:2 gives 2. The badge and image
                        // update for that meaning is posted to the UI thread.
                        string str = processStatus.Substring("EXAMPLE:".Length);
                        int meaningIndex = MyUtilBase.stringToInt(str);
                        MyUtil.post(() =>
                        {
                            this.updateExampleKnownImageView(meaningIndex);
                        });
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("HU_EXAMPLE_DISPLAY"))
                    {
                        MyUtil.println("!!!HU_EXAMPLE_DISPLAY!!!");
                        // Cuts at the length of EN_EXAMPLE_DISPLAY plus one. That is also the
                        // length of HU_EXAMPLE_DISPLAY plus one, so the text after the colon is
                        // taken.
                        string str = command.Substring("EN_EXAMPLE_DISPLAY".Length + 1);
                        this.orderLayouts(huExampleLinearLayout, this.huExampleTextView, str);
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("US_SPEAK"))
                    {
                        string str = command.Substring("US_SPEAK".Length + 1);
                        string lang;
                        // First-language speech. With isDEHU_VERSION the language is DE and a
                        // leading one-letter article is expanded: r Tisch is spoken as der Tisch,
                        // e becomes die and s becomes das. Otherwise the language is US.
                        if (AppConstants.isDEHU_VERSION)
                        {
                            lang = "DE";
                            if (str.StartsWith("r "))
                            {
                                str = "der " + str.Substring(2);
                            }
                            if (str.StartsWith("e "))
                            {
                                str = "die " + str.Substring(2);
                            }
                            if (str.StartsWith("s "))
                            {
                                str = "das " + str.Substring(2);
                            }
                        }
                        else
                        {
                            lang = "US";
                        }
                        // When speakTTS returns false, the chain goes on at once; when it returns
                        // true, continuing is left to the speech call.
                        if (!myPlayMp3.speakTTS(lang, str, false))
                        {
                            myPlayMp3.playNext();
                        }
                    }
                    else
                    if (command.StartsWith("BR_SPEAK"))
                    {
                        string str = command.Substring("BR_SPEAK".Length + 1);
                        // BR speech gets no article handling.
                        string lang = "BR";
                        if (!myPlayMp3.speakTTS(lang, str, false))
                        {
                            myPlayMp3.playNext();
                        }
                    }
                    else
                    if (command.StartsWith("HU_SPEAK"))
                    {
                        string str = command.Substring("HU_SPEAK".Length + 1);
                        // The second language is the default language in upper case. Only DE
                        // expands the one-letter articles; the RU and HU branches leave the text
                        // as it is.
                        string lang = MyLanguageUtil.getDefLanguage().ToUpper();
                        if (lang.Equals("RU"))
                        {
                        }
                        else if (lang.Equals("DE"))
                        {
                            if (str.StartsWith("r "))
                            {
                                str = "der " + str.Substring(2);
                            }
                            if (str.StartsWith("e "))
                            {
                                str = "die " + str.Substring(2);
                            }
                            if (str.StartsWith("s "))
                            {
                                str = "das " + str.Substring(2);
                            }
                        }
                        else if (lang.Equals("HU"))
                        {

                        }
                        if (!myPlayMp3.speakTTS(lang, str, false))
                        {
                            myPlayMp3.playNext();
                        }
                    }
                    else
                    if (command.Equals("CHECK_WAIT_THINKING"))
                    {
                        // Pauses the main player while the user thinks and shows only the start
                        // button. It does not call playNext, so the queue waits until the user
                        // continues.
                        myPlayMp3.pausePlay();
                        MyUtil.post(() =>
                        {
                            this.startImageButton.Visibility = Visibility.Visible;
                            this.knownImageButton.Visibility = Visibility.Hidden;
                            this.nextImageButton.Visibility = Visibility.Hidden;
                        });
                    }
                    else
                    if (command.Equals("CHECK_WAIT_CHOOSE"))
                    {
                        // Pauses again after the answer and shows only the known and next buttons;
                        // their current tags decide what the choice records.
                        myPlayMp3.pausePlay();
                        MyUtil.post(() =>
                        {
                            this.startImageButton.Visibility = Visibility.Hidden;
                            this.knownImageButton.Visibility = Visibility.Visible;
                            this.nextImageButton.Visibility = Visibility.Visible;
                        });
                    }
                    else
                    if (Equals(command, "DISPLAYED"))
                    {
                        // Counts the display in the database, continues the chain, then records a
                        // LEARN_DISPLAYED or CHECK_DISPLAYED statistic for the current word.
                        AppUtil.sysDataDb.addToLearnWordDisplayed(curWordCode, 1);
                        myPlayMp3.playNext();
                        if ("LEARN".Equals(learnMode) || "LEARNQUICK".Equals(learnMode))
                        {
                            AppUtil.sysDataDb.updateLearnStat("LEARN_DISPLAYED", curModuleCode, curCategoryCode, curWordCode);
                        }
                        else
                        {
                            AppUtil.sysDataDb.updateLearnStat("CHECK_DISPLAYED", curModuleCode, curCategoryCode, curWordCode);
                        }
                    }
                    else
                    if (Equals(command, "STOP"))
                    {
                    }
                    else
                    if (command.StartsWith("startImageButton:"))
                    {
                        // startImageButton: items only continue the chain.
                        string str = command.Substring("startImageButton:".Length);
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("knownImageButton:"))
                    {
                        string str = command.Substring("knownImageButton:".Length);
                        // Queue commands change the button tags partway through a sequence, so the
                        // word check and later example checks reuse the same two buttons.
                        this.knownImageButtonTag = str;
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("nextImageButton:"))
                    {
                        string str = command.Substring("nextImageButton:".Length);
                        this.nextImageButtonTag = str;
                        myPlayMp3.playNext();
                    }
                    else
                    if (command.StartsWith("STATUS:"))
                    {
                        string str = command.Substring("STATUS:".Length);
                        // Stores WORD or EXAMPLE:<i> for the image, badge and example-check
                        // handlers, then continues.
                        processStatus = str;
                        myPlayMp3.playNext();
                    }
                }
                else
                {
                    // Items of any other type are skipped.
                    myPlayMp3.playNext();
                }
                // The queue is handled; the word-advance code below runs only when the queue was
                // empty.
                return;
            }
            int size = playItemWordCodeV.Count;

            // Each played index is collected. Once five are collected, the repeat pass takes them
            // in collection order, removing each as it is queued, and the pass ends when the list
            // is empty. Example: words 0 to 4 play; the next empty queue enters the pass and
            // replays 0, 1, 2, 3 and 4; the call after that leaves the pass and advances to word
            // 5.
            if (withRepeat5)
            {
                if (isInRepeatMode)
                {
                    // Ha elfogytak az ismetlendok, KILEPES
                    if (repeatPlayItemIndexV.Count == 0)
                    {
                        isInRepeatMode = false;
                    }
                }
                if (!isInRepeatMode)
                {
                    // Ha elertuk a 5 szot, BELEPES
                    if (repeatPlayItemIndexV.Count >= 5)
                    {
                        isInRepeatMode = true;
                    }
                }
                if (withRepeat5 && isInRepeatMode)
                {
                    // Takes the oldest collected index; removeObject then drops it by value.
                    int i = (int)repeatPlayItemIndexV[0];

                    this.fillCurPlayList(i);
                    AppUtil.bibleDiscovery.addFlagKeepScreenOn();
                    repeatPlayItemIndexV.removeObject(i);
                    myPlayMp3.playNext();
                }
                else
                {
                    // Normal advance. An index past the end restarts the category through rePlay,
                    // which reloads and re-sorts the list.
                    ++curPlayItemIndex;
                    if (curPlayItemIndex != -1 && curPlayItemIndex <= size - 1)
                    {
                        this.fillCurPlayList(curPlayItemIndex);
                        repeatPlayItemIndexV.addUnique(curPlayItemIndex);
                        AppUtil.bibleDiscovery.addFlagKeepScreenOn();
                        myPlayMp3.playNext();
                    }
                    else
                    {
                        this.rePlay();
                    }
                }
            }
            else
            {
                ++curPlayItemIndex;
                if (curPlayItemIndex != -1 && curPlayItemIndex <= size - 1)
                {
                    this.fillCurPlayList(curPlayItemIndex);
                    repeatPlayItemIndexV.addUnique(curPlayItemIndex);
                    AppUtil.bibleDiscovery.addFlagKeepScreenOn();
                    myPlayMp3.playNext();
                }
                else
                {
                    this.rePlay();
                }
            }

            // The progress bar refresh is posted to the UI thread after each advance.
            MyUtil.post(() =>
            {
                fillCurProgressBar();
            });

        }





        /// <summary>
        /// Posted to the UI thread. It reorders containerLinearLayout so that the visible children
        /// and the block being shown come first, in their current order, followed by the hidden or
        /// collapsed ones. It then makes the block visible and renders str into its TextBlock
        /// through MyDocument.fromHtml. Example: with [image, enWord visible, huWord, enExample,
        /// huExample collapsed] and huExample current, the order becomes image, enWord, huExample,
        /// huWord, enExample, so blocks stack in the order they were revealed.
        /// </summary>
        private void orderLayouts(UIElement currentLayout, TextBlock textBlock, string str)
        {
            MyUtil.post(() =>
            {
                List<UIElement> visibleLayoutV = new List<UIElement>();
                List<UIElement> goneLayoutV = new List<UIElement>();
                for (int i = 0; i < this.containerLinearLayout.Children.Count; ++i)
                {
                    if (containerLinearLayout.Children[i].Visibility == Visibility.Visible || containerLinearLayout.Children[i] == currentLayout)
                    {
                        visibleLayoutV.Add(containerLinearLayout.Children[i]);
                        continue;
                    }
                    goneLayoutV.Add(containerLinearLayout.Children[i]);
                }
                foreach (UIElement g in goneLayoutV)
                {
                    visibleLayoutV.Add(g);
                }
                // Children are removed and re-added because a WPF element can have only one
                // parent; clearing first keeps each one attached once.
                containerLinearLayout.Children.Clear();
                foreach (UIElement o in visibleLayoutV)
                {
                    containerLinearLayout.Children.Add(o);
                }
                currentLayout.Visibility = Visibility.Visible;

                MyDocument.fromHtml(str, textBlock);

            });
        }

        /// <summary>
        /// Shows the play icon, since playback is paused, and calls clearFlagKeepScreenOn;
        /// stopPlayPlus does the same.
        /// </summary>
        public void pausePlayPlus()
        {
            if (this.startImageButtonImage != null)
            {
                this.startImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_play.png"));
            }
            AppUtil.bibleDiscovery.clearFlagKeepScreenOn();
        }

        public void stopPlayPlus()
        {
            if (this.startImageButtonImage != null)
            {
                this.startImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_play.png"));
            }
            AppUtil.bibleDiscovery.clearFlagKeepScreenOn();
        }

        /// <summary>
        /// Shows the pause icon while playing and calls addFlagKeepScreenOn.
        /// </summary>
        public void startPlayPlus()
        {
            if (this.startImageButtonImage != null)
            {
                this.startImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_pause.png"));
            }
            AppUtil.bibleDiscovery.addFlagKeepScreenOn();
        }

        /// <summary>
        /// Called when the list runs out: it shows a restart toast and reloads the same category
        /// with withInit. That resets the index, repeat state and queues and starts again from the
        /// first word.
        /// </summary>
        public void rePlay()
        {
            MyUtil.myToast(LanguageResources.Resources.Restart + " ....");
            reloadPlayPanel2(curCategoryCode, curCategoryName, true);
        }

        /// <summary>
        /// During the repeat pass the bar counts replayed words out of 5; three indices left gives
        /// 2 of 5. Otherwise it shows curPlayItemIndex + 1 out of the list size; index 9 of 40
        /// words gives 10 of 40.
        /// </summary>
        public void fillCurProgressBar()
        {
            if (isInRepeatMode)
            {
                int repeatMax = 5;
                int repeatCur = 5 - repeatPlayItemIndexV.Count;

                if (lastIsInRepeatMode != isInRepeatMode)
                {
                    lastIsInRepeatMode = isInRepeatMode;
                }
                this.progressBar.Maximum = repeatMax;
                this.progressBar.Value = repeatCur;
            }
            else
            {
                int sizeMax = playItemWordCodeV.Count;
                int sizeCur = curPlayItemIndex + 1;

                if (lastIsInRepeatMode != isInRepeatMode)
                {
                    lastIsInRepeatMode = isInRepeatMode;
                }

                this.progressBar.Maximum = sizeMax;
                this.progressBar.Value = sizeCur;
            }
        }

        /// <summary>
        /// Scans from the front past display, status and other commands to the first audio item,
        /// US_SPEAK, HU_SPEAK or WAIT, and reports whether that item is a WAIT. Operations put at
        /// the front use this to avoid placing a wait right before another wait. An empty queue
        /// gives false; if no such item is found, the last item scanned decides.
        /// </summary>
        public bool isFirstImportantOperationWait()
        {
            if (myPlayMp3.playOperationV.Count == 0)
            {
                return false;
            }
            object lastImportantOperation = null;
            for (int i = 0; i < myPlayMp3.playOperationV.Count; ++i)
            {
                lastImportantOperation = myPlayMp3.playOperationV[i];
                if (lastImportantOperation is byte[])
                {
                    break;
                }
                else if (lastImportantOperation is string)
                {
                    string command = (string)lastImportantOperation;
                    if (command.StartsWith("US_SPEAK") || command.StartsWith("HU_SPEAK") || command.StartsWith("WAIT"))
                    {
                        break;
                    }
                }
            }
            if (lastImportantOperation is string && ((string)lastImportantOperation).StartsWith("WAIT"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same test from the back of the queue; fillCurPlayList and addReplaceOperationV call
        /// it before appending a wait. Example: a queue ending in WAIT:2000, DISPLAYED,
        /// HU_DISPLAY:? gives true, so the next wait is skipped and the pauses do not pile up.
        /// BR_SPEAK items are scanned past like display commands.
        /// </summary>
        public bool isLastImportantOperationWait()
        {
            if (myPlayMp3.playOperationV.Count == 0)
            {
                return false;
            }
            object lastImportantOperation = null;
            for (int i = myPlayMp3.playOperationV.Count - 1; i >= 0; --i)
            {
                lastImportantOperation = myPlayMp3.playOperationV[i];
                if (lastImportantOperation is byte[])
                {
                    break;
                }
                else if (lastImportantOperation is string)
                {
                    string command = (string)lastImportantOperation;
                    if (command.StartsWith("US_SPEAK") || command.StartsWith("HU_SPEAK") || command.StartsWith("WAIT"))
                    {
                        break;
                    }
                }
            }
            if (lastImportantOperation is string && ((string)lastImportantOperation).StartsWith("WAIT"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the meaning index in processStatus, which must be in the EXAMPLE:&lt;i&gt; form.
        /// </summary>
        public void fillImage()
        {
            string str = processStatus.Substring("EXAMPLE:".Length);
            int meaningIndex = MyUtilBase.stringToInt(str);
            fillImage(meaningIndex);
        }

        /// <summary>
        /// Collapses the image panel when images are off (size 0), the index is negative or the
        /// meaning has no image. Otherwise it converts the stored bytes to a bitmap and shows it.
        /// </summary>
        public void fillImage(int meaningIndex)
        {
            if ("0".Equals(this.imageSize) || meaningIndex < 0 || !myWordData.hasImage(meaningIndex))
            {
                this.imageLinearLayout.Visibility = Visibility.Collapsed;
            }
            else
            {
                BitmapSource bitmapImage = SpecUtil.convertByteArrayToBitmapSource((byte[])myWordData.getImage(meaningIndex));
                this.imageView.Source = bitmapImage;
                this.imageLinearLayout.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Loads the word at index and appends its whole sequence to the main queue, then posts the
        /// counter, known icon and badge updates. LEARN and LEARNQUICK queue a timed word
        /// presentation followed by example rounds for each meaning. CHECK queues a prompt, a
        /// CHECK_WAIT_THINKING pause, the answer and a CHECK_WAIT_CHOOSE pause. CHECK and
        /// CHECKEXAMPLE add, when isExampleCheck is set and examples exist, one prompt and answer
        /// for each meaning's example.
        /// </summary>
        public void fillCurPlayList(int index)
        {
            string curWordCode = (string)playItemWordCodeV[index];
            myWordData = new MyWordData(curWordCode, true);

            if (!myWordData.initFull())
            {
                // A failed load switches to a new MainPage and returns before curWordCode or the
                // queue are touched.
                MyPageSwitcher.Switch(new MainPage());
                return;
            }

            // Stored only after a successful load, so the handlers work on the word whose data is
            // in myWordData.
            this.curWordCode = curWordCode;
            this.processStatus = "";

            if ("LEARN".Equals(learnMode)
                    || "LEARNQUICK".Equals(learnMode))
            {
                // First language first: CLEAR and STATUS:WORD, then max(1, en, hu) rounds. Round 1
                // shows the word and plays its first-language voice, plus the second recording if
                // there is one. It then marks DISPLAYED, shows ? for the answer (not in
                // LEARNQUICK), waits, shows the answer with its voices and shows both example
                // lines. Later rounds only repeat the voices each count allows, with waits between
                // them.
                if (enhuWordMode)
                {
                    myPlayMp3.playOperationV.Add("CLEAR");
                    myPlayMp3.playOperationV.Add("STATUS:WORD");
                    // At least one round, so the word is shown even when both counts are 0. Round
                    // 1 always displays; the voices follow the counts.
                    int enhuRepeatCiklusCount = Math.Max(1, Math.Max(repeatEnWordCount, repeatHuWordCount));
                    for (int repeatI = 1; repeatI <= enhuRepeatCiklusCount; ++repeatI)
                    {

                        if (repeatI == 1 || repeatI <= repeatEnWordCount)
                        {
                            if (repeatI == 1)
                            {
                                myPlayMp3.playOperationV.Add("EN_DISPLAY:" + myWordData.us_word);
                            }
                            if (repeatI <= repeatEnWordCount)
                            {
                                if (repeatI != 1)
                                {
                                    // From round 2 on, each repeated first-language voice gets a
                                    // wait in front of it.
                                    addReplaceOperationV(true, "ADD_OPERATION_LEARNMODE_DEPENDENT_WAIT");
                                }
                                if (repeatI <= repeatEnWordCount)
                                {
                                    addReplaceOperationV(true, "ADD_OPERATION_US_WORD_VOICE");
                                    if (repeatI == 1)
                                    {
                                        // The second recording is queued in round 1 only, after a
                                        // 500 ms gap.
                                        if (myWordData.br_word_mp3 != null)
                                        {
                                            myPlayMp3.playOperationV.Add("WAIT:500");
                                            addReplaceOperationV(true, "ADD_OPERATION_BR_WORD_VOICE");
                                        }
                                    }
                                }
                            }
                        }

                        if (repeatI == 1)
                        {
                            myPlayMp3.playOperationV.Add("DISPLAYED");
                        }

                        if (repeatI == 1 || repeatI <= repeatHuWordCount)
                        {
                            // The ? placeholder makes the answer block visible before the answer
                            // arrives. LEARNQUICK skips it, and only LEARN adds the extra
                            // WAIT:2000 below.
                            if (!"LEARNQUICK".Equals(learnMode) && repeatI == 1)
                            {
                                myPlayMp3.playOperationV.Add("HU_DISPLAY:?");
                            }

                            if (repeatI <= repeatHuWordCount)
                            {
                                addReplaceOperationV(true, "ADD_OPERATION_LEARNMODE_DEPENDENT_WAIT");
                                // LEARN appends a second WAIT:2000 right after the mode-dependent
                                // wait, which lengthens the pause before the answer.
                                if ("LEARN".Equals(learnMode) && repeatI == 1)
                                {
                                    myPlayMp3.playOperationV.add("WAIT:2000");
                                }
                            }
                            if (repeatI == 1)
                            {
                                myPlayMp3.playOperationV.Add("HU_DISPLAY:" + myWordData.hu_word);
                            }
                            if (repeatI <= repeatHuWordCount)
                            {
                                addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_HU_WORD_VOICES");
                            }
                        }

                        if (repeatI == 1)
                        {
                            if (!MyUtilBase.isEmpty(myWordData.us_example))
                            {
                                myPlayMp3.playOperationV.Add("EN_EXAMPLE_DISPLAY:" + myWordData.us_example);
                            }
                            if (!MyUtilBase.isEmpty(myWordData.hu_example))
                            {
                                myPlayMp3.playOperationV.Add("HU_EXAMPLE_DISPLAY:" + myWordData.hu_example);
                            }
                        }
                    }

                    // Then one block per meaning: STATUS:EXAMPLE:<i> and EXAMPLE_IMAGE_STATUS
                    // switch the badge and image to that meaning. They are followed by max(en
                    // example, hu example) rounds; when both counts are 0 the block has no rounds.
                    for (int meaningIndex = 0; meaningIndex < myWordData.hu_wordV.Count; ++meaningIndex)
                    {
                        myPlayMp3.playOperationV.Add("STATUS:EXAMPLE:" + meaningIndex);
                        myPlayMp3.playOperationV.Add("EXAMPLE_IMAGE_STATUS");
                        int enhuExampleRepeatCiklusCount = Math.Max(repeatEnExampleCount, repeatHuExampleCount);
                        for (int repeatI = 1; repeatI <= enhuExampleRepeatCiklusCount; ++repeatI)
                        {
                            // When the word has any example, a round plays this meaning's example
                            // voices within their counts, between 2000 ms waits. A word without
                            // examples gets only a 1500 ms wait per round.
                            if (myWordData.us_exampleV.Count > 0 || myWordData.hu_exampleV.Count > 0)
                            {
                                // For words with more than one meaning, round 1 first replays the
                                // first-language word and then this meaning's second-language
                                // voice; the inner loop runs once, for wordI equal to
                                // meaningIndex.
                                if (repeatI == 1 && myWordData.hu_wordV.Count > 1)
                                {
                                    addReplaceOperationV(true, "ADD_OPERATION_LEARNMODE_DEPENDENT_WAIT");
                                    addReplaceOperationV(true, "ADD_OPERATION_US_WORD_VOICE");
                                    if (meaningIndex <= myWordData.hu_wordV.Count - 1)
                                    {
                                        addReplaceOperationV(true, "ADD_OPERATION_LEARNMODE_DEPENDENT_WAIT");
                                        if ("LEARN".Equals(learnMode) && repeatI == 1)
                                        {
                                            myPlayMp3.playOperationV.add("WAIT:2000");
                                        }
                                        for (int wordI = meaningIndex; wordI < meaningIndex + 1; wordI++)
                                        {
                                            if (!isLastImportantOperationWait())
                                            {
                                                if ("LEARNQUICK".Equals(learnMode))
                                                {
                                                    myPlayMp3.playOperationV.Add("WAIT:1000");
                                                }
                                                else
                                                {
                                                    myPlayMp3.playOperationV.Add("WAIT:1500");
                                                }
                                            }
                                            addReplaceOperationV(true, "ADD_OPERATION_HU_WORD_VOICE_NUMBER:" + wordI);
                                        }
                                    }
                                }

                                // Each wait is added only if the queue does not already end in a
                                // wait.
                                if (!isLastImportantOperationWait())
                                {
                                    myPlayMp3.playOperationV.Add("WAIT:2000");
                                }

                                if (repeatI <= repeatEnExampleCount && (meaningIndex <= myWordData.us_exampleV.Count - 1))
                                {
                                    addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_US_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                                }
                                if (repeatI <= repeatHuExampleCount && (meaningIndex <= myWordData.hu_exampleV.Count - 1))
                                {
                                    addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_HU_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                                }
                                if (!isLastImportantOperationWait())
                                {
                                    myPlayMp3.playOperationV.Add("WAIT:2000");
                                }
                            }
                            else
                            {
                                if (!isLastImportantOperationWait())
                                {
                                    myPlayMp3.playOperationV.Add("WAIT:1500");
                                }
                            }
                        }
                    }
                    // Closing wait before the next word.
                    if (!isLastImportantOperationWait())
                    {
                        myPlayMp3.playOperationV.Add("WAIT:1500");
                    }
                }
                else
                {
                    // Reversed order: the second-language word and voices come first, then ? for
                    // the first language, then the first-language answer with its recordings. The
                    // example lines show the second-language one first, and example rounds play
                    // the second-language example before the first-language one.
                    myPlayMp3.playOperationV.Add("CLEAR");
                    myPlayMp3.playOperationV.Add("STATUS:WORD");

                    int enhuRepeatCiklusCount = Math.Max(1, Math.Max(repeatEnWordCount, repeatHuWordCount));
                    for (int repeatI = 1; repeatI <= enhuRepeatCiklusCount; ++repeatI)
                    {
                        if (repeatI == 1 || repeatI <= repeatHuWordCount)
                        {
                            if (repeatI == 1)
                            {
                                myPlayMp3.playOperationV.Add("HU_DISPLAY:" + myWordData.hu_word);
                            }
                            if (repeatI <= repeatHuWordCount)
                            {
                                if (repeatI != 1)
                                {
                                    addReplaceOperationV(true, "ADD_OPERATION_LEARNMODE_DEPENDENT_WAIT");
                                }
                                addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_HU_WORD_VOICES");
                            }
                        }

                        if (repeatI == 1)
                        {
                            myPlayMp3.playOperationV.Add("DISPLAYED");
                        }


                        if (repeatI == 1 || repeatI <= repeatEnWordCount)
                        {
                            if (!"LEARNQUICK".Equals(learnMode) && repeatI == 1)
                            {
                                myPlayMp3.playOperationV.Add("EN_DISPLAY:?");
                            }
                            if (repeatI <= repeatEnWordCount)
                            {
                                addReplaceOperationV(true, "ADD_OPERATION_LEARNMODE_DEPENDENT_WAIT");
                                if ("LEARN".Equals(learnMode) && repeatI == 1)
                                {
                                    myPlayMp3.playOperationV.add("WAIT:2000");
                                }
                            }

                            if (repeatI == 1)
                            {
                                myPlayMp3.playOperationV.Add("EN_DISPLAY:" + myWordData.us_word);
                            }
                            addReplaceOperationV(true, "ADD_OPERATION_US_WORD_VOICE");
                            if (repeatI == 1)
                            {
                                if (myWordData.br_word_mp3 != null)
                                {
                                    myPlayMp3.playOperationV.Add("WAIT:500");
                                    addReplaceOperationV(true, "ADD_OPERATION_BR_WORD_VOICE");
                                }
                            }
                        }

                        if (repeatI == 1)
                        {
                            if (!MyUtilBase.isEmpty(myWordData.hu_example))
                            {
                                myPlayMp3.playOperationV.Add("HU_EXAMPLE_DISPLAY:" + myWordData.hu_example);
                            }

                            if (!MyUtilBase.isEmpty(myWordData.us_example))
                            {
                                myPlayMp3.playOperationV.Add("EN_EXAMPLE_DISPLAY:" + myWordData.us_example);
                            }
                        }
                    }

                    for (int meaningIndex = 0; meaningIndex < myWordData.hu_wordV.Count; ++meaningIndex)
                    {
                        myPlayMp3.playOperationV.Add("STATUS:EXAMPLE:" + meaningIndex);
                        myPlayMp3.playOperationV.Add("EXAMPLE_IMAGE_STATUS");
                        int enhuExampleRepeatCiklusCount = Math.Max(repeatEnExampleCount, repeatHuExampleCount);
                        for (int repeatI = 1; repeatI <= enhuExampleRepeatCiklusCount; ++repeatI)
                        {
                            if (myWordData.us_exampleV.Count > 0 || myWordData.hu_exampleV.Count > 0)
                            {
                                if (!isLastImportantOperationWait())
                                {
                                    myPlayMp3.playOperationV.Add("WAIT:2000");
                                }

                                if (repeatI <= repeatHuExampleCount && (meaningIndex <= myWordData.hu_exampleV.Count - 1))
                                {
                                    addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_HU_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                                }
                                if (repeatI <= repeatEnExampleCount && (meaningIndex <= myWordData.us_exampleV.Count - 1))
                                {
                                    addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_US_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                                }
                                if (!isLastImportantOperationWait())
                                {
                                    myPlayMp3.playOperationV.Add("WAIT:2000");
                                }
                            }
                            else
                            {
                                if (!isLastImportantOperationWait())
                                {
                                    myPlayMp3.playOperationV.Add("WAIT:1500");
                                }
                            }
                        }
                    }
                    if (!isLastImportantOperationWait())
                    {
                        myPlayMp3.playOperationV.Add("WAIT:1500");
                    }
                }
            }
            // CHECK word sequence. Queue commands set the button tags to CHECKED_WORD and
            // UNCHECKED_WORD, the prompt voice plays twice, ? is shown, and CHECK_WAIT_THINKING
            // pauses until the start button is pressed. Then come the answer and its voices, the
            // example lines unless isExampleCheck is set, and a CHECK_WAIT_CHOOSE pause for the
            // known or next button.
            if ("CHECK".Equals(learnMode))
            {
                if (enhuWordMode)
                {
                    myPlayMp3.playOperationV.Add("CLEAR");
                    myPlayMp3.playOperationV.Add("STATUS:WORD");
                    myPlayMp3.playOperationV.Add("knownImageButton:CHECKED_WORD");
                    myPlayMp3.playOperationV.Add("nextImageButton:UNCHECKED_WORD");
                    addReplaceOperationV(true, "ADD_OPERATION_US_WORD_VOICE");
                    addReplaceOperationV(true, "ADD_OPERATION_US_WORD_VOICE");

                    if (myWordData.br_word_mp3 != null)
                    {
                        myPlayMp3.playOperationV.Add("WAIT:500");
                        addReplaceOperationV(true, "ADD_OPERATION_BR_WORD_VOICE");
                    }
                    myPlayMp3.playOperationV.Add("DISPLAYED");
                    myPlayMp3.playOperationV.Add("HU_DISPLAY:?");
                    myPlayMp3.playOperationV.Add("WAIT:500");
                    myPlayMp3.playOperationV.Add("CHECK_WAIT_THINKING");
                    myPlayMp3.playOperationV.Add("HU_DISPLAY:" + myWordData.hu_word);
                    addReplaceOperationV(true, "ADD_OPERATION_HU_WORD_VOICES");

                    if (!this.isExampleCheck)
                    {
                        if (!MyUtilBase.isEmpty(myWordData.us_example))
                        {
                            myPlayMp3.playOperationV.Add("EN_EXAMPLE_DISPLAY:" + myWordData.us_example);
                        }
                        if (!MyUtilBase.isEmpty(myWordData.hu_example))
                        {
                            myPlayMp3.playOperationV.Add("HU_EXAMPLE_DISPLAY:" + myWordData.hu_example);
                        }
                    }

                    myPlayMp3.playOperationV.Add("CHECK_WAIT_CHOOSE");
                    // The choice handlers continue into this wait, and the empty queue after it
                    // moves on to the next word.
                    myPlayMp3.playOperationV.Add("WAIT:2500");
                }
                else
                {
                    // Reverse check: the second language is the prompt, and the first language is
                    // revealed after the thinking pause.
                    myPlayMp3.playOperationV.Add("CLEAR");
                    myPlayMp3.playOperationV.Add("STATUS:WORD");
                    myPlayMp3.playOperationV.Add("knownImageButton:CHECKED_WORD");
                    myPlayMp3.playOperationV.Add("nextImageButton:UNCHECKED_WORD");
                    myPlayMp3.playOperationV.Add("HU_DISPLAY:" + myWordData.hu_word);
                    addReplaceOperationV(true, "ADD_OPERATION_HU_WORD_VOICES");
                    myPlayMp3.playOperationV.Add("DISPLAYED");
                    myPlayMp3.playOperationV.Add("EN_DISPLAY:?");
                    myPlayMp3.playOperationV.Add("WAIT:500");
                    myPlayMp3.playOperationV.Add("CHECK_WAIT_THINKING");
                    myPlayMp3.playOperationV.Add("EN_DISPLAY:" + myWordData.us_word);
                    addReplaceOperationV(true, "ADD_OPERATION_US_WORD_VOICE");

                    if (myWordData.br_word_mp3 != null)
                    {
                        myPlayMp3.playOperationV.Add("WAIT:500");
                        addReplaceOperationV(true, "ADD_OPERATION_BR_WORD_VOICE");
                    }
                    if (!this.isExampleCheck)
                    {
                        if (!MyUtilBase.isEmpty(myWordData.us_example))
                        {
                            myPlayMp3.playOperationV.Add("EN_EXAMPLE_DISPLAY:" + myWordData.us_example);
                        }
                        if (!MyUtilBase.isEmpty(myWordData.hu_example))
                        {
                            myPlayMp3.playOperationV.Add("HU_EXAMPLE_DISPLAY:" + myWordData.hu_example);
                        }
                    }
                    myPlayMp3.playOperationV.Add("CHECK_WAIT_CHOOSE");
                    myPlayMp3.playOperationV.Add("WAIT:2500");
                }
            }

            // Example check, when isExampleCheck is set and the word has examples: DISPLAYED once.
            // Then, for each meaning, a CLEAR, the example tags, its status and image, the prompt
            // example with its voice, ? for the other side, a thinking pause, the answer with its
            // voice and a choosing pause.
            if ("CHECK".Equals(learnMode)
                    || "CHECKEXAMPLE".Equals(learnMode))
            {
                if (this.isExampleCheck && myWordData.us_exampleV.size() > 0)
                {
                    myPlayMp3.playOperationV.Add("DISPLAYED");
                    for (int meaningIndex = 0; meaningIndex < myWordData.hu_wordV.Count; ++meaningIndex)
                    {

                        // With displayCheckedExample off, meanings whose example already has a
                        // checked count above zero are left out.
                        if (!this.displayCheckedExample && AppUtil.sysDataDb.getLearnExampleCheckedCount(myWordData.word_code, meaningIndex) > 0)
                        {
                            continue;
                        }

                        myPlayMp3.playOperationV.Add("CLEAR");
                        myPlayMp3.playOperationV.Add("knownImageButton:CHECKED_EXAMPLE");
                        myPlayMp3.playOperationV.Add("nextImageButton:UNCHECKED_EXAMPLE");
                        myPlayMp3.playOperationV.Add("STATUS:EXAMPLE:" + meaningIndex);
                        myPlayMp3.playOperationV.Add("EXAMPLE_IMAGE_STATUS");

                        // enhuExampleMode picks which example side is the prompt; a side with no
                        // entry for this meaning is neither shown nor played.
                        if (enhuExampleMode)
                        {
                            if (meaningIndex <= myWordData.us_exampleV.Count - 1)
                            {
                                myPlayMp3.playOperationV.Add("EN_EXAMPLE_DISPLAY:" + myWordData.us_exampleV[meaningIndex]);
                            }
                            if (meaningIndex <= myWordData.us_exampleV.Count - 1)
                            {
                                addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_US_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                            }
                            myPlayMp3.playOperationV.Add("HU_EXAMPLE_DISPLAY:?");
                            myPlayMp3.playOperationV.Add("WAIT:500");
                            myPlayMp3.playOperationV.Add("CHECK_WAIT_THINKING");
                            if (meaningIndex <= myWordData.hu_exampleV.Count - 1)
                            {
                                myPlayMp3.playOperationV.Add("HU_EXAMPLE_DISPLAY:" + myWordData.hu_exampleV[meaningIndex]);
                            }
                            if (meaningIndex <= myWordData.hu_exampleV.Count - 1)
                            {
                                addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_HU_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                            }
                        }
                        else
                        {
                            if (meaningIndex <= myWordData.hu_exampleV.Count - 1)
                            {
                                myPlayMp3.playOperationV.Add("HU_EXAMPLE_DISPLAY:" + myWordData.hu_exampleV[meaningIndex]);
                            }
                            if (meaningIndex <= myWordData.hu_exampleV.Count - 1)
                            {
                                addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_HU_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                            }
                            myPlayMp3.playOperationV.Add("EN_EXAMPLE_DISPLAY:?");
                            myPlayMp3.playOperationV.Add("WAIT:500");
                            myPlayMp3.playOperationV.Add("CHECK_WAIT_THINKING");
                            if (meaningIndex <= myWordData.us_exampleV.Count - 1)
                            {
                                myPlayMp3.playOperationV.Add("EN_EXAMPLE_DISPLAY:" + myWordData.us_exampleV[meaningIndex]);
                            }
                            if (meaningIndex <= myWordData.us_exampleV.Count - 1)
                            {
                                addReplaceOperationV(true, "ADD_OPERATION_WAIT_PLUS_US_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                            }
                        }
                        myPlayMp3.playOperationV.Add("CHECK_WAIT_CHOOSE");
                        myPlayMp3.playOperationV.Add("WAIT:1500");
                    }
                }
            }

            // Counter text. During the repeat pass it shows k of 5 while this word is still in the
            // list, so the first replay with five indices left gives Repeat: 5/1. Otherwise it
            // shows total/position, such as 40/1 for index 0.
            string str1;
            if (isInRepeatMode)
            {
                str1 = " (" + LanguageResources.Resources.Repeat + ": 5/" + (5 - repeatPlayItemIndexV.Count + 1) + ")";
            }
            else
            {
                str1 = ((int)playItemWordCodeV.Count) + "/" + (index + 1);
            }

            MyUtil.post(() =>
            {
                this.playCountTextView.Content = str1;
            });

            // The known state is read on this thread, and the icons are set in a posted action.
            // The known button shows known_big for an unknown word and unknown_big for a known
            // one. CHECK modes override both button icons.
            bool isKnown = AppUtil.sysDataDb.isLearnWordKnown(curWordCode);
            MyUtil.post(() =>
            {
                if (!isKnown)
                {
                    this.knownImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_big.png"));
                }
                else
                {
                    this.knownImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_unknown_big.png"));
                }
                updateWordKnownImageView();
                // The example badge and image start at meaning 0; EXAMPLE_IMAGE_STATUS switches
                // them as later meanings come up.
                updateExampleKnownImageView(0);
                if ("CHECK".Equals(learnMode) || "CHECKEXAMPLE".Equals(learnMode))
                {
                    this.knownImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_big.png"));
                    this.nextImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_unknown.png"));
                }
            });
        }

        /// <summary>
        /// Expands one ADD_OPERATION_* request into concrete queue items for the current
        /// myWordData. It appends them when toEnd is true, or puts them at the front in their order
        /// otherwise. Recordings are queued as byte arrays, and missing ones become *_SPEAK
        /// commands when examplePlayOrSpeak is true. The WAIT_PLUS forms add a leading wait only
        /// when recordings exist and the queue edge being written to does not already hold a wait;
        /// an unmatched string adds nothing.
        /// </summary>
        public void addReplaceOperationV(bool toEnd, string operation)
        {
            MyVector addOperatonV = new MyVector();
            // The mode-dependent wait is appended straight to the queue, not to the batch. It is
            // WAIT:2000 for LEARN and LEARNQUICK and WAIT:1000 otherwise, and it is added only
            // when that queue edge is not already a wait.
            if (operation.StartsWith("ADD_OPERATION_LEARNMODE_DEPENDENT_WAIT"))
            {
                if (toEnd && !isLastImportantOperationWait() || !toEnd && !isFirstImportantOperationWait())
                {
                    if ("LEARN".Equals(learnMode))
                    {
                        myPlayMp3.playOperationV.add("WAIT:2000");
                    }
                    else if ("LEARNQUICK".Equals(learnMode))
                    {
                        myPlayMp3.playOperationV.add("WAIT:2000");
                    }
                    else
                    {
                        myPlayMp3.playOperationV.add("WAIT:1000");
                    }
                }
            }
            else if (operation.StartsWith("ADD_OPERATION_US_WORD_VOICE"))
            {
                if (myWordData.us_word_mp3 != null)
                {
                    addOperatonV.add(myWordData.us_word_mp3);
                }
                else
                {
                    // Without a recording and with speech off, the batch is emptied and nothing is
                    // queued.
                    if (examplePlayOrSpeak)
                    {
                        addOperatonV.add("US_SPEAK:" + myWordData.us_word);
                    }
                    else
                    {
                        //Ne legyen semmi
                        addOperatonV.removeAllElements();
                    }
                }
            }
            else if (operation.StartsWith("ADD_OPERATION_BR_WORD_VOICE"))
            {
                if (myWordData.br_word_mp3 != null)
                {
                    addOperatonV.add(myWordData.br_word_mp3);
                }
                else
                {
                    if (examplePlayOrSpeak)
                    {
                        addOperatonV.add("BR_SPEAK:" + myWordData.br_word);
                    }
                    else
                    {
                        //Ne legyen semmi
                        addOperatonV.removeAllElements();
                    }
                }
            }
            else if (operation.StartsWith("ADD_OPERATION_HU_WORD_VOICE_NUMBER:"))
            {
                // Takes the index after the colon, so ADD_OPERATION_HU_WORD_VOICE_NUMBER:1 gives
                // meaning 1. A recording exists for i only if i is below hu_word_mp3V.size().
                int i = MyUtilBase.stringToInt(operation.Substring("ADD_OPERATION_HU_WORD_VOICE_NUMBER:".Length));
                if (myWordData.hu_word_mp3V.size() > 0 && i <= myWordData.hu_word_mp3V.size() - 1)
                {
                    addOperatonV.add(myWordData.hu_word_mp3V.getVectorElementAt(i));
                }
                else
                {
                    if (examplePlayOrSpeak)
                    {
                        addOperatonV.add("HU_SPEAK:" + (string)myWordData.hu_wordV.getVectorElementAt(i));
                    }
                    else
                    {
                        //Ne legyen semmi
                        addOperatonV.removeAllElements();
                    }
                }
            }
            else if (operation.Equals("ADD_OPERATION_HU_WORD_VOICES"))
            {
                // Queues all meanings' voices with WAIT:1000 between them; three meanings give
                // voice, wait, voice, wait, voice.
                for (int i = 0; i < myWordData.hu_wordV.size(); ++i)
                {
                    if (i > 0)
                    {
                        addOperatonV.add("WAIT:1000");
                    }
                    if (myWordData.hu_word_mp3V.size() > 0 && i <= myWordData.hu_word_mp3V.size() - 1)
                    {
                        addOperatonV.add(myWordData.hu_word_mp3V.getVectorElementAt(i));
                    }
                    else
                    {
                        // Emptying here drops what earlier meanings added to the batch; later
                        // meanings can still add theirs.
                        if (examplePlayOrSpeak)
                        {
                            addOperatonV.add("HU_SPEAK:" + (string)myWordData.hu_wordV.getVectorElementAt(i));
                        }
                        else
                        {
                            //Ne legyen semmi
                            addOperatonV.removeAllElements();
                        }
                    }
                }
            }
            else if (operation.Equals("ADD_OPERATION_WAIT_PLUS_HU_WORD_VOICES"))
            {
                // Like ADD_OPERATION_HU_WORD_VOICES, but the leading WAIT:1000 and the gaps are
                // used only when the word has at least one second-language recording. Words with
                // only spoken voices get their HU_SPEAK items back to back.
                if (myWordData.hu_word_mp3V.size() > 0)
                {
                    if (toEnd && !isLastImportantOperationWait() || !toEnd && !isFirstImportantOperationWait())
                    {
                        addOperatonV.add("WAIT:1000");
                    }
                }
                for (int i = 0; i < myWordData.hu_wordV.size(); ++i)
                {
                    if (myWordData.hu_word_mp3V.size() > 0 && i > 0)
                    {
                        addOperatonV.add("WAIT:1000");
                    }
                    if (myWordData.hu_word_mp3V.size() > 0 && i <= myWordData.hu_word_mp3V.size() - 1)
                    {
                        addOperatonV.add(myWordData.hu_word_mp3V.getVectorElementAt(i));
                    }
                    else
                    {
                        if (examplePlayOrSpeak)
                        {
                            addOperatonV.add("HU_SPEAK:" + (string)myWordData.hu_wordV.getVectorElementAt(i));
                        }
                        else
                        {
                            //Ne legyen semmi
                            addOperatonV.removeAllElements();
                        }
                    }
                }
            }
            else if (operation.StartsWith("ADD_OPERATION_WAIT_PLUS_US_EXAMPLE_VOICE_NUMBER:"))
            {
                // The leading wait is 1000 ms in LEARNQUICK and 1500 ms otherwise. It is added
                // only when the word has example recordings and the queue edge is not already a
                // wait.
                if (myWordData.us_example_mp3V.size() > 0)
                {
                    if (toEnd && !isLastImportantOperationWait() || !toEnd && !isFirstImportantOperationWait())
                    {
                        if ("LEARNQUICK".Equals(learnMode))
                        {
                            addOperatonV.add("WAIT:1000");
                        }
                        else
                        {
                            addOperatonV.add("WAIT:1500");
                        }
                    }
                }
                // Meaning index after the colon; the recording at that index is used when it
                // exists, and otherwise the example text is spoken.
                int i = MyUtilBase.stringToInt(operation.Substring("ADD_OPERATION_WAIT_PLUS_US_EXAMPLE_VOICE_NUMBER:".Length));
                if (myWordData.us_example_mp3V.size() > 0 && i <= myWordData.us_example_mp3V.size() - 1)
                {
                    addOperatonV.add(myWordData.us_example_mp3V.getVectorElementAt(i));
                }
                else
                {
                    if (examplePlayOrSpeak)
                    {
                        addOperatonV.add("US_SPEAK:" + (string)myWordData.us_exampleV.getVectorElementAt(i));
                    }
                    else
                    {
                        //Ne legyen semmi
                        addOperatonV.removeAllElements();
                    }
                }
            }
            else if (operation.StartsWith("ADD_OPERATION_WAIT_PLUS_HU_EXAMPLE_VOICE_NUMBER:"))
            {
                if (myWordData.hu_example_mp3V.size() > 0)
                {
                    if (toEnd && !isLastImportantOperationWait() || !toEnd && !isFirstImportantOperationWait())
                    {
                        if ("LEARNQUICK".Equals(learnMode))
                        {
                            addOperatonV.add("WAIT:1000");
                        }
                        else
                        {
                            addOperatonV.add("WAIT:1500");
                        }
                    }
                }
                int i = MyUtilBase.stringToInt(operation.Substring("ADD_OPERATION_WAIT_PLUS_HU_EXAMPLE_VOICE_NUMBER:".Length));
                if (myWordData.hu_example_mp3V.size() > 0 && i <= myWordData.hu_example_mp3V.size() - 1)
                {
                    addOperatonV.add(myWordData.hu_example_mp3V.getVectorElementAt(i));
                }
                else
                {
                    if (examplePlayOrSpeak)
                    {
                        addOperatonV.add("HU_SPEAK:" + (string)myWordData.hu_exampleV.getVectorElementAt(i));
                    }
                    else
                    {
                        //Ne legyen semmi
                        addOperatonV.removeAllElements();
                    }
                }
            }

            // toEnd appends the batch; otherwise addOperationVToStart inserts it so that it runs
            // next.
            if (toEnd)
            {
                myPlayMp3.playOperationV.AddRange(addOperatonV.ToArray());
            }
            else
            {
                addOperationVToStart(addOperatonV);
            }
        }

        /// <summary>
        /// Inserts the items from last to first at index 0, so the batch keeps its order ahead of
        /// the queue: [a, b] in front of [x] gives [a, b, x]. A null batch is ignored.
        /// </summary>
        public void addOperationVToStart(MyVector opV)
        {
            if (opV != null)
            {
                for (int i = opV.Count - 1; i >= 0; --i)
                {
                    object o = opV[i];
                    myPlayMp3.playOperationV.insertElementAt(o, 0);
                }
            }
        }

        /// <summary>
        /// Prepares a player for a one-off clip. It drops leftover items up to and including an
        /// earlier STOP marker, pauses the player, clears its stop flag, then puts opV followed by
        /// a new STOP at the front. STOP has no action in playNextPlus and calls no playNext, so
        /// the clip plays and the chain halts there. Example: [x, STOP, y] becomes [y], then [clip,
        /// STOP, y].
        /// </summary>
        public void addOperationVToStartWithStop(MyVector opV, MyPlayMp3 myPlayMp3)
        {

            for (int i = 0; i < myPlayMp3.playOperationV.Count; i++)
            {
                object o = myPlayMp3.playOperationV[i];
                // Each STOP found removes the items from the front up to and including that STOP.
                if ("STOP".Equals(o))
                {
                    for (int j = 0; j <= i; j++)
                    {
                        myPlayMp3.playOperationV.RemoveAt(0);
                    }
                }
            }
            myPlayMp3.pausePlay();
            myPlayMp3.isStoppedPlaying = false;

            // The marker goes in first, so the clips inserted below end up ahead of it.
            myPlayMp3.playOperationV.insertElementAt("STOP", 0);
            if (opV != null)
            {
                for (int i = opV.Count - 1; i >= 0; --i)
                {
                    object o = opV[i];
                    myPlayMp3.playOperationV.insertElementAt(o, 0);
                }
            }
        }




        /// <summary>
        /// Badge for a known word, from its checked count: 1 to 4 pick the numbered icon, 5 or more
        /// the _5 icon and anything else the plain icon. An unknown word hides both badges.
        /// </summary>
        public void updateWordKnownImageView()
        {
            bool known = AppUtil.sysDataDb.isLearnWordKnown(myWordData.word_code);
            int checkedAllInt = AppUtil.sysDataDb.getLearnWordCheckedCount(myWordData.word_code);
            if (!known)
            {
                this.enWordKnownImageView.Visibility = Visibility.Hidden;
                this.huWordKnownImageView.Visibility = Visibility.Hidden;
            }
            else
            {
                if (checkedAllInt == 1)
                {
                    this.enWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_1.png"));
                    this.huWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_1.png"));
                }
                else if (checkedAllInt == 2)
                {
                    this.enWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_2.png"));
                    this.huWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_2.png"));
                }
                else if (checkedAllInt == 3)
                {
                    this.enWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_3.png"));
                    this.huWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_3.png"));
                }
                else if (checkedAllInt == 4)
                {
                    this.enWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_4.png"));
                    this.huWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_4.png"));
                }
                else if (checkedAllInt >= 5)
                {
                    this.enWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_5.png"));
                    this.huWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_5.png"));
                }
                else
                {
                    this.enWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known.png"));
                    this.huWordKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known.png"));
                }

                this.enWordKnownImageView.Visibility = Visibility.Visible;
                this.huWordKnownImageView.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Example badge from the checked count of one meaning: 0 hides both badges, and 1 to 5 or
        /// more pick numbered icons. The image is then switched to the same meaning. playNextPlus
        /// and fillCurPlayList post this call to the UI thread.
        /// </summary>
        public void updateExampleKnownImageView(int meaningIndex)
        {
            int checkedAllInt = AppUtil.sysDataDb.getLearnExampleCheckedCount(myWordData.word_code, meaningIndex);
            this.enExampleKnownImageView.Visibility = Visibility.Visible;
            this.huExampleKnownImageView.Visibility = Visibility.Visible;
            if (checkedAllInt == 0)
            {
                this.enExampleKnownImageView.Visibility = Visibility.Hidden;
                this.huExampleKnownImageView.Visibility = Visibility.Hidden;
            }
            else if (checkedAllInt == 1)
            {
                this.enExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_1.png"));
                this.huExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_1.png"));
            }
            else if (checkedAllInt == 2)
            {
                this.enExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_2.png"));
                this.huExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_2.png"));
            }           
            else if (checkedAllInt == 3)
            {
                this.enExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_3.png"));
                this.huExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_3.png"));
            }
            else if (checkedAllInt == 4)
            {
                this.enExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_4.png"));
                this.huExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_4.png"));
            }
            else if (checkedAllInt >= 5)
            {
                this.enExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_5.png"));
                this.huExampleKnownImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_5.png"));
            }
            fillImage(meaningIndex);
        }

        /// <summary>
        /// When mustRefresh is set, reloads the main page or the category panel, depending on the
        /// current page; the flag is cleared either way.
        /// </summary>
        public void handleNeedRefresh()
        {
            if (mustRefresh)
            {
                if ((int)MyPageSwitcher.GetCurrentPage() == MyPageSwitcher.MAIN_PAGE)
                {
                    MyPageSwitcher.BackToMainPageWithReload();
                }
                else if (MyPageSwitcher.GetCurrentPage() == MyPageSwitcher.UserPages.CATEGORY_PAGE)
                {
                    MyDownloadSite.getDownloadSiteForModuleCode(curModuleCode);
                    AppUtil.mainPageInstance.loadCategoryPanel2(curModuleCode);
                }
            }
            mustRefresh = false;
        }

        /// <summary>
        /// Skips the word. It stops the main player, drops the word from the repeat list unless the
        /// pass is running, shows the start button with the pause icon and empties the queue. With
        /// nothing left for this word, the next playNextPlus call advances. Errors from playNext
        /// are shown in an error box.
        /// </summary>
        public void operation_NEXT()
        {
            myPlayMp3.stopPlay();
            if (!isInRepeatMode)
            {
                repeatPlayItemIndexV.removeObject(curPlayItemIndex);
            }
            this.startImageButton.Visibility = Visibility.Visible;
            startPlayPlus();
            this.myPlayMp3.playOperationV.removeAllElements();
            try
            {
                myPlayMp3.isStoppedPlaying = false;
                myPlayMp3.isPausedPlaying = false;
                this.myPlayMp3.playNext();
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }

        /// <summary>
        /// Toggles the known flag of the current word. A known word becomes unknown and its checked
        /// flag is cleared too; an unknown word becomes known. The icon, badge and statistic follow
        /// the new state, and outside the repeat pass the word leaves the repeat list. Any running
        /// wait is cut to 0 ms.
        /// </summary>
        public void operation_KNOWN_WORD()
        {
            if (!MyUtilBase.isEmpty(curWordCode))
            {
                if (!isInRepeatMode)
                {
                    repeatPlayItemIndexV.removeObject(curPlayItemIndex);
                }

                if (AppUtil.sysDataDb.isLearnWordKnown(curWordCode))
                {
                    AppUtil.sysDataDb.setLearnWordKnownAndChecked(curWordCode, false, null);
                    AppUtil.sysDataDb.setLearnWordKnownAndChecked(curWordCode, null, false);
                    this.knownImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_known_big.png"));
                    updateWordKnownImageView();
                    AppUtil.sysDataDb.updateLearnStat("LEARN_UNKNOWN", curModuleCode, curCategoryCode, curWordCode);
                }
                else
                {
                    AppUtil.sysDataDb.setLearnWordKnownAndChecked(curWordCode, true, null);
                    this.knownImageButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/icon_control_unknown_big.png"));
                    updateWordKnownImageView();
                    AppUtil.sysDataDb.updateLearnStat("LEARN_KNOWN", curModuleCode, curCategoryCode, curWordCode);
                }
                if (myPlayMp3.waitAndPlayNextThread != null)
                {
                    myPlayMp3.waitAndPlayNextThread.waitMillis = 0;
                }

                // In LEARN only, the first WAIT among the first three queued items is removed,
                // which shortens the pause. Example: [HU_DISPLAY:?, WAIT:2000, WAIT:2000] loses
                // the item at index 1.
                if ("LEARN".Equals(learnMode))
                {
                    for (int i = 0; i <= 2; ++i)
                    {
                        if (myPlayMp3.playOperationV.Count > i)
                        {
                            object o = myPlayMp3.playOperationV[i];
                            if (o is string)
                            {
                                if (((string)o).StartsWith("WAIT"))
                                {
                                    myPlayMp3.playOperationV.RemoveAt(i);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checked answer: marks the word known and checked, updates the badge and statistic, hides
        /// the choice buttons and continues the queue with any wait cut to 0 ms.
        /// </summary>
        public void operation_CHECKED_WORD()
        {
            if (!MyUtilBase.isEmpty(curWordCode))
            {
                AppUtil.sysDataDb.setLearnWordKnownAndChecked(curWordCode, true, null);
                AppUtil.sysDataDb.setLearnWordKnownAndChecked(curWordCode, null, true);
                updateWordKnownImageView();
                AppUtil.sysDataDb.updateLearnStat("CHECK_CHECKED", curModuleCode, curCategoryCode, curWordCode);
                knownImageButton.Visibility = Visibility.Hidden;
                nextImageButton.Visibility = Visibility.Hidden;
                myPlayMp3.isStoppedPlaying = false;
                myPlayMp3.isPausedPlaying = false;
                if (myPlayMp3.waitAndPlayNextThread != null)
                {
                    myPlayMp3.waitAndPlayNextThread.waitMillis = 0;
                }
                this.myPlayMp3.playNext();
            }
        }

        /// <summary>
        /// Unchecked answer: clears known and checked, hides the choice buttons and shows the start
        /// button. It then puts three rounds of the answer and prompt voices in front of the queue
        /// before continuing. Missing recordings are always spoken here, whatever
        /// examplePlayOrSpeak says.
        /// </summary>
        public void operation_UNCHECKED_WORD()
        {
            if (!MyUtilBase.isEmpty(curWordCode))
            {
                AppUtil.sysDataDb.setLearnWordKnownAndChecked(curWordCode, false, null);
                AppUtil.sysDataDb.setLearnWordKnownAndChecked(curWordCode, null, false);
                updateWordKnownImageView();
                AppUtil.sysDataDb.updateLearnStat("CHECK_UNCHECKED", curModuleCode, curCategoryCode, curWordCode);
                knownImageButton.Visibility = Visibility.Hidden;
                nextImageButton.Visibility = Visibility.Hidden;
                this.startImageButton.Visibility = Visibility.Visible;
                MyVector openationV = new MyVector();
                // Three rounds. In first-language-first mode each round plays the second-language
                // voices, then the first-language word; in reverse mode the order is swapped.
                // Example: one meaning with recordings and no second first-language recording
                // gives second-language voice, WAIT:500, first-language voice per round, so 9
                // items plus the closing WAIT:1000.
                for (int i = 1; i <= 3; ++i)
                {
                    if (enhuWordMode)
                    {
                        for (int ii = 0; ii < myWordData.hu_wordV.Count; ii++)
                        {
                            if (ii > 0)
                            {
                                openationV.Add("WAIT:1000");
                            }
                            if (myWordData.hu_word_mp3V.size() > 0 && ii <= myWordData.hu_word_mp3V.size() - 1)
                            {
                                openationV.add(myWordData.hu_word_mp3V.getVectorElementAt(ii));
                            }
                            else
                            {
                                openationV.add("HU_SPEAK:" + (string)myWordData.hu_wordV.getVectorElementAt(ii));
                            }
                        }
                        openationV.Add("WAIT:500");
                        if (myWordData.us_word_mp3 != null)
                        {
                            openationV.add(myWordData.us_word_mp3);
                        }
                        else
                        {
                            openationV.add("US_SPEAK:" + myWordData.us_word);
                        }
                        // The second recording is added to the front sequence in its first round only.
                        if (i == 1 && myWordData.br_word_mp3 != null)
                        {
                            openationV.Add("WAIT:500");
                            openationV.Add(myWordData.br_word_mp3);
                        }
                    }
                    else
                    {
                        if (myWordData.us_word_mp3 != null)
                        {
                            openationV.add(myWordData.us_word_mp3);
                        }
                        else
                        {
                            openationV.add("US_SPEAK:" + myWordData.us_word);
                        }
                        if (i == 1 && myWordData.br_word_mp3 != null)
                        {
                            openationV.Add("WAIT:500");
                            openationV.Add(myWordData.br_word_mp3);
                        }

                        openationV.Add("WAIT:500");
                        for (int ii = 0; ii < myWordData.hu_wordV.Count; ii++)
                        {
                            if (ii > 0)
                            {
                                openationV.Add("WAIT:1000");
                            }
                            if (myWordData.hu_word_mp3V.size() > 0 && ii <= myWordData.hu_word_mp3V.size() - 1)
                            {
                                openationV.add(myWordData.hu_word_mp3V.getVectorElementAt(ii));
                            }
                            else
                            {
                                openationV.add("HU_SPEAK:" + (string)myWordData.hu_wordV.getVectorElementAt(ii));
                            }
                        }
                    }
                }
                openationV.Add("WAIT:1000");
                // Inserted from last to first, so the rounds run in order before the rest of the
                // queue.
                for (int i = openationV.Count - 1; i >= 0; --i)
                {
                    myPlayMp3.playOperationV.insertElementAt(openationV[i], 0);
                }
                myPlayMp3.isStoppedPlaying = false;
                myPlayMp3.isPausedPlaying = false;
                startPlayPlus();
                this.myPlayMp3.playNext();
            }
        }

        /// <summary>
        /// Reads the meaning from processStatus (EXAMPLE:&lt;i&gt;) and stores it as checked,
        /// together with the number of first-language examples. It then updates the badge, image
        /// and statistic, hides the buttons and continues.
        /// </summary>
        public void operation_CHECKED_EXAMPLE()
        {
            if (!MyUtilBase.isEmpty(curWordCode))
            {
                int meaningIndex = MyUtilBase.stringToInt(processStatus.Substring("EXAMPLE:".Length));
                AppUtil.sysDataDb.setLearnExampleChecked(curWordCode, meaningIndex, myWordData.us_exampleV.Count, true);
                updateExampleKnownImageView(meaningIndex);
                AppUtil.sysDataDb.updateLearnStat("CHECK_EXAMPLE_CHECKED", curModuleCode, curCategoryCode, curWordCode);
                knownImageButton.Visibility = Visibility.Hidden;
                nextImageButton.Visibility = Visibility.Hidden;
                myPlayMp3.isStoppedPlaying = false;
                myPlayMp3.isPausedPlaying = false;
                this.myPlayMp3.playNext();
            }
        }

        /// <summary>
        /// Marks the example unchecked, then prepends the second-language example voice and, in
        /// front of it, the first-language one. The first-language example therefore plays first,
        /// and each voice may get a wait before it. Playback then resumes.
        /// </summary>
        public void operation_UNCHECKED_EXAMPLE()
        {
            if (!MyUtilBase.isEmpty(curWordCode))
            {
                int meaningIndex = MyUtilBase.stringToInt(processStatus.Substring("EXAMPLE:".Length));
                AppUtil.sysDataDb.setLearnExampleChecked(curWordCode, meaningIndex, myWordData.us_exampleV.Count, false);
                updateExampleKnownImageView(meaningIndex);
                AppUtil.sysDataDb.updateLearnStat("CHECK_EXAMPLE_UNCHECKED", curModuleCode, curCategoryCode, curWordCode);
                knownImageButton.Visibility = Visibility.Hidden;
                nextImageButton.Visibility = Visibility.Hidden;
                this.startImageButton.Visibility = Visibility.Visible;
                addReplaceOperationV(false, "ADD_OPERATION_WAIT_PLUS_HU_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                addReplaceOperationV(false, "ADD_OPERATION_WAIT_PLUS_US_EXAMPLE_VOICE_NUMBER:" + meaningIndex);
                myPlayMp3.isStoppedPlaying = false;
                myPlayMp3.isPausedPlaying = false;
                startPlayPlus();
                this.myPlayMp3.playNext();
            }
        }


        /// <summary>
        /// Flag button: pauses both players, then plays the second recording if there is one,
        /// followed by the first-language recording or its speech. The clips run on the example
        /// player ahead of a STOP marker.
        /// </summary>
        public void operation_PLAY_EN_WORD()
        {
            myPlayMp3.pausePlay();
            myPlayMp3Example.pausePlay();
            try
            {
                MyVector operationV = new MyVector();
                if (myWordData != null)
                {
                    if (myWordData.br_word_mp3 != null)
                    {
                        operationV.Add(myWordData.br_word_mp3);
                    }
                    if (myWordData.us_word_mp3 != null)
                    {
                        operationV.add(myWordData.us_word_mp3);
                    }
                    else
                    {
                        operationV.add("US_SPEAK:" + myWordData.us_word);
                    }
                }
                addOperationVToStartWithStop(operationV, myPlayMp3Example);

                myPlayMp3Example.playNext();
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }

        /// <summary>
        /// Plays all second-language meanings back to back on the example player, using recordings
        /// where they exist and speech otherwise.
        /// </summary>
        public void operation_PLAY_HU_WORD()
        {
            myPlayMp3.pausePlay();
            myPlayMp3Example.pausePlay();
            try
            {
                MyVector operationV = new MyVector();
                if (myWordData != null)
                {
                    if (myWordData.hu_word_mp3V != null)
                    {
                        for (int i = 0; i < myWordData.hu_wordV.Count; ++i)
                        {
                            if (myWordData.hu_word_mp3V.size() > 0 && i <= myWordData.hu_word_mp3V.size() - 1)
                            {
                                operationV.add(myWordData.hu_word_mp3V.getVectorElementAt(i));
                            }
                            else
                            {
                                operationV.add("HU_SPEAK:" + (string)myWordData.hu_wordV.getVectorElementAt(i));
                            }
                        }
                    }
                }
                addOperationVToStartWithStop(operationV, myPlayMp3Example);
                myPlayMp3Example.playNext();
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }

        /// <summary>
        /// Plays every first-language example in turn in the same way.
        /// </summary>
        public void operation_PLAY_EN_EXAMPLE()
        {
            myPlayMp3.pausePlay();
            myPlayMp3Example.pausePlay();
            try
            {
                MyVector operationV = new MyVector();
                if (myWordData != null)
                {
                    for (int i = 0; i < myWordData.us_exampleV.Count; ++i)
                    {
                        if (myWordData.us_example_mp3V.Count > 0 && i <= myWordData.us_example_mp3V.Count - 1)
                        {
                            operationV.Add(myWordData.us_example_mp3V[i]);
                        }
                        else
                        {
                            operationV.Add("US_SPEAK:" + (string)myWordData.us_exampleV[i]);
                        }
                    }
                }
                addOperationVToStartWithStop(operationV, myPlayMp3Example);
                myPlayMp3Example.playNext();
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }

        /// <summary>
        /// The same for the second-language examples.
        /// </summary>
        public void operation_PLAY_HU_EXAMPLE()
        {
            myPlayMp3.pausePlay();
            myPlayMp3Example.pausePlay();
            try
            {
                MyVector operationV = new MyVector();
                if (myWordData != null)
                {
                    for (int i = 0; i < myWordData.hu_exampleV.Count; ++i)
                    {
                        if (myWordData.hu_example_mp3V.Count > 0 && i <= myWordData.hu_example_mp3V.Count - 1)
                        {
                            operationV.Add(myWordData.hu_example_mp3V[i]);
                        }
                        else
                        {
                            operationV.Add("HU_SPEAK:" + (string)myWordData.hu_exampleV[i]);
                        }
                    }
                }
                addOperationVToStartWithStop(operationV, myPlayMp3Example);
                myPlayMp3Example.playNext();
            }
            catch (Exception e)
            {
                MyUtil.msgError(e);
            }
        }




    }

}

/*
 * A category row that starts one chain of modal dialogs for a single word category and can also
 * open that category's word list in the search panel. Both the row click and the start-learning
 * handler go to startLearning. A locked row opens the shareware dialog. Otherwise the start page
 * leads to a learn or check chooser, then an optional HTML help page, then the learn property
 * page. Every step reuses the module code, category code and category name that the full
 * constructor stores. Each next dialog is opened through Dispatcher.Invoke at ContextIdle
 * priority, so it is created only after the dialog that was just closed has been processed.
 */
using System;
using LanguageResources;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for CategoryListItem.xaml
    /// </summary>
    public partial class CategoryListItem : UserControl
    {
        /// <summary>
        /// This hides the Name inherited from FrameworkElement. Code that reaches this control
        /// through the CategoryListItem type reads the category name given to the constructor. Code
        /// that reaches it as a FrameworkElement still gets the element's own WPF name.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Category identifier. It is passed to every start, shareware and property page, and it is
        /// used to filter the search panel's word list.
        /// </summary>
        public string CategoryCode { get; private set; }
        /// <summary>
        /// Page whose CurrentVerticalOffset is set from CatPage's scroll position each time
        /// learning starts. It is also passed on to the shareware dialog.
        /// </summary>
        private MainPage MainPage { get; set; }
        /// <summary>
        /// Module code of the category. The value "CUSTOM" changes the chooser labels and makes the
        /// search panel select this category in its combo box.
        /// </summary>
        private String module_code;
        /// <summary>
        /// Display name of the category. It is shown after the module code or the Own label in the
        /// chooser dialogs, and it is passed to the start, shareware and property pages.
        /// </summary>
        private String category_name;
        /// <summary>
        /// Handed only to MyLearnSharewareDialog on the locked path. No other code in this class
        /// reads it.
        /// </summary>
        private bool startWithPurchaseOptions;
        /// <summary>
        /// Category page that contains this row. Only its ScrollViewer's vertical offset is read.
        /// </summary>
        private MyCategoryPage CatPage { get; set; }
        /// <summary>
        /// Chooses the path in startLearning: true opens the shareware dialog, and false opens the
        /// normal learning start page.
        /// </summary>
        private Boolean IsLock { get; set; }


        /// <summary>
        /// Builds only the XAML tree and leaves every field null or false. startLearning
        /// dereferences MainPage and CatPage, so a row made this way must not be clicked.
        /// </summary>
        public CategoryListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Full constructor that stores every value the dialog chain needs. Field assignments
        /// follow the parameter order. isLock fills IsLock, which fixes which branch startLearning
        /// takes for the lifetime of the row.
        /// </summary>
        public CategoryListItem(String Name, String CategoryCode, MainPage MainPage, String module_code, String category_name, Boolean startWithPurchaseOptions, Boolean isLock, MyCategoryPage CatPage)
        {
            InitializeComponent();
            this.Name = Name;
            this.CategoryCode = CategoryCode;
            this.MainPage = MainPage;
            this.module_code = module_code;
            this.category_name = category_name;
            this.startWithPurchaseOptions = startWithPurchaseOptions;
            this.IsLock = isLock;
            this.CatPage = CatPage;
        }

        /// <summary>
        /// Clicking anywhere on the row's border starts the same flow as the explicit
        /// start-learning handler.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startLearning();
        }

        /// <summary>
        /// Routed event handler for the start-learning command. It shares startLearning with the
        /// border click, so both entry points behave the same.
        /// </summary>
        private void StartWordLearning(object sender, RoutedEventArgs e)
        {
            startLearning();
        }
        /// <summary>
        /// Opens a chooser dialog with five filter buttons for showing this category's words in the
        /// search panel. Each button closes the chooser and then passes its index to
        /// SearchSelectedItem.
        /// </summary>
        private void ViewWordListInSearchPanel(object sender, RoutedEventArgs e)
        {
            MyGeneralChooserPanel chooserPanel = new MyGeneralChooserPanel();
            // The dialog is created before the buttons so that every click delegate can capture it
            // and close it.
            ICustomContentDialog LangChooserDialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(chooserPanel, DialogMode.None);
            // The panel gets a reference to its own dialog before Show, the same pattern this
            // class uses for every page it opens.
            chooserPanel.Dialog = LangChooserDialog;
            chooserPanel.TitleLbl.Text = LanguageResources.Resources.View_the_word_list_of_category_in_the_search_panel;
            // Existing buttons from the panel's XAML are removed, so only the five buttons built
            // below appear.
            chooserPanel.ButtonPanel.Children.Clear();

            // All words maps to index 0.
            Button nowBtn = new Button();
            nowBtn.Style = (Style)FindResource("LearnButton");
            nowBtn.Content = LanguageResources.Resources.All_words;
            // Closing first removes the chooser before the search panel is loaded.
            nowBtn.Click += delegate (object s1, RoutedEventArgs e1)
            {
                LangChooserDialog.Close();
                SearchSelectedItem(0);
            };
            // Despite its name, exitBtn carries the Known words label and maps to index 1.
            Button exitBtn = new Button();
            exitBtn.Style = (Style)FindResource("LearnButton");
            exitBtn.Content = LanguageResources.Resources.Known_words;
            exitBtn.Click += delegate (object s1, RoutedEventArgs e1)
            {
                LangChooserDialog.Close();
                SearchSelectedItem(1);
            };
            // Unknown words maps to index 2.
            Button nowBtn1 = new Button();
            nowBtn1.Style = (Style)FindResource("LearnButton");
            nowBtn1.Content = LanguageResources.Resources.Unknown_words;
            nowBtn1.Click += delegate (object s1, RoutedEventArgs e1)
            {
                LangChooserDialog.Close();
                SearchSelectedItem(2);
            };
            // Checked words maps to index 3.
            Button nowBtn2 = new Button();
            nowBtn2.Style = (Style)FindResource("LearnButton");
            nowBtn2.Content = LanguageResources.Resources.Checked_words;
            nowBtn2.Click += delegate (object s1, RoutedEventArgs e1)
            {
                LangChooserDialog.Close();
                SearchSelectedItem(3);
            };
            // Unchecked words maps to index 4.
            Button nowBtn3 = new Button();
            nowBtn3.Style = (Style)FindResource("LearnButton");
            nowBtn3.Content = LanguageResources.Resources.Unchecked_words;
            nowBtn3.Click += delegate (object s1, RoutedEventArgs e1)
            {
                LangChooserDialog.Close();
                SearchSelectedItem(4);
            };

            // Buttons appear in the order added: All, Known, Unknown, Checked, Unchecked. This
            // matches indices 0 to 4.
            chooserPanel.ButtonPanel.Children.Add(nowBtn);
            chooserPanel.ButtonPanel.Children.Add(exitBtn);
            chooserPanel.ButtonPanel.Children.Add(nowBtn1);
            chooserPanel.ButtonPanel.Children.Add(nowBtn2);
            chooserPanel.ButtonPanel.Children.Add(nowBtn3);

            // Nothing runs after Show. All further work happens in the button delegates.
            LangChooserDialog.Show();
        }
        /// <summary>
        /// Loads the search panel and fills it with this category's words, filtered by item. The
        /// work is handed to MyUtil.post rather than run inline. Any exception inside it is
        /// reported through MyUtil.msgError instead of propagating.
        /// </summary>
        private void SearchSelectedItem(int item)
        {
            MyUtil.post(new System.Action(delegate
            {
                try
                {
                    // The panel is loaded and its combo box filled first. Setting SelectedValue
                    // below can only match a category once the combo box holds its items.
                    AppUtil.bibleDiscovery.loadSearchPanel();
                    AppUIUtil.mySearchPanel.fillComboBox();

                    // Only custom categories are preselected in the category combo box. Other
                    // modules pass just their codes to loadModuleWordList.
                    if ("CUSTOM".equals(module_code))
                    {
                        AppUIUtil.mySearchPanel.searchCategoryMyComboBox.SelectedValue = CategoryCode;
                    }

                    // Index 0 passes all four flags as true. Each other index clears exactly one
                    // flag. Index 1 clears the second, 2 clears the first, 3 clears the fourth and
                    // 4 clears the third. Any index outside 0 to 4 loads and fills the panel but
                    // loads no word list.
                    if (item == 0)
                    {
                        AppUIUtil.mySearchPanel.loadModuleWordList(module_code, CategoryCode, true, true, true, true);

                    }
                    else if (item == 1)
                    {
                        AppUIUtil.mySearchPanel.loadModuleWordList(module_code, CategoryCode, true, false, true, true);
                    }
                    else if (item == 2)
                    {
                        AppUIUtil.mySearchPanel.loadModuleWordList(module_code, CategoryCode, false, true, true, true);
                    }
                    else if (item == 3)
                    {
                        AppUIUtil.mySearchPanel.loadModuleWordList(module_code, CategoryCode, true, true, true, false);
                    }
                    else if (item == 4)
                    {
                        AppUIUtil.mySearchPanel.loadModuleWordList(module_code, CategoryCode, true, true, false, true);

                    }
                }
                catch (Exception ext)
                {
                    MyUtil.msgError(ext);
                }
            }));
        }
        /// <summary>
        /// Entry point of the learning flow. It first stores CatPage's current scroll offset on
        /// MainPage, then opens either the shareware dialog or the start page, depending on IsLock.
        /// </summary>
        private void startLearning()
        {
            // This runs before any dialog opens, so the offset is saved even if the user cancels.
            MainPage.CurrentVerticalOffset = CatPage.ScrollViewer.VerticalOffset;

            if (IsLock)
            {
                // Looks up the module's word database by code. A null result skips the message and
                // goes straight to the shareware dialog.
                var db = MyDbUtil.getWordDb(module_code);
                if (db != null && db.isSharewareModuleExt())
                {
                    // The message is shown but does not stop the flow. The shareware dialog below
                    // opens whether or not this branch ran.
                    MyUtilBase.msgError(MyUtil.fordit("To_use_pay_categories_please_register_the_module_after_purchase_"));
                }
                // The locked path receives startWithPurchaseOptions and MainPage, which the
                // unlocked start page does not.
                MyLearnSharewareDialog startPage = new MyLearnSharewareDialog(module_code, CategoryCode, category_name, startWithPurchaseOptions, MainPage);
                ICustomContentDialog lockedDialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(startPage, DialogMode.None);
                startPage.Dialog = lockedDialog;
                lockedDialog.Show();
            }
            else
            {
                // The unlocked path gives the start page a back-reference to this row. Its Ok and
                // No handlers then continue into the learn or check choosers.
                MyLearnStartPage startPage = new MyLearnStartPage(module_code, CategoryCode, category_name);
                ICustomContentDialog Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(startPage, DialogMode.None);
                startPage.Dialog = Dialog;
                startPage.CategoryListItem = this;
                // Ok leads to the learning chooser. Invoke at ContextIdle runs the next dialog
                // only after higher-priority dispatcher work queued by Close has been processed.
                Dialog.Ok = delegate
                {
                    Dialog.Close();
                    this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { ShowLearnChooserDialog(); }));
                };
                // No leads to the check chooser. wordKnown and wordChecked are read from the start
                // page when No fires, not when the dialog was built.
                Dialog.No = delegate
                {
                    Dialog.Close();
                    this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { ShowCheckChooserDialog(startPage.wordKnown, startPage.wordChecked); }));
                };
                Dialog.Show();
            }
        }
        /// <summary>
        /// Shows the learning-mode chooser. Yes, No and Cancel select the modes "LEARNQUICK",
        /// "LEARN" and "LEARNEXAMPLE". Each is passed with "CHOOSELEARN" to showQuickInfoPage after
        /// the chooser closes.
        /// </summary>
        private void ShowLearnChooserDialog()
        {
            MyLearnChooserPage mod = new MyLearnChooserPage();
            // The label is "Own / " plus the category name for custom categories. Otherwise it is
            // the module code, " / " and the name, so module "ABC" and category "Animals" display
            // "ABC / Animals".
            if ("CUSTOM".equals(module_code))
            {
                mod.CategoryNameLbl.Content = LanguageResources.Resources.Own + " / " + category_name;
            }
            else
            {
                mod.CategoryNameLbl.Content = module_code + " / " + category_name;
            }
            ICustomContentDialog Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(mod, DialogMode.None);
            mod.Dialog = Dialog;
            // Each button handler closes the chooser before queuing the next page, so two dialogs
            // never open from one click.
            Dialog.Yes = delegate
            {
                Dialog.Close();
                this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { showQuickInfoPage("LEARNQUICK", "CHOOSELEARN"); }));
            };
            Dialog.No = delegate
            {
                Dialog.Close();
                this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { showQuickInfoPage("LEARN", "CHOOSELEARN"); }));
            };
            Dialog.Cancel = delegate
            {
                Dialog.Close();
                this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { showQuickInfoPage("LEARNEXAMPLE", "CHOOSELEARN"); }));
            };
            Dialog.Show();
        }
        /// <summary>
        /// Shows the check-mode chooser. Yes leads to mode "CHECK" after an optional warning, and
        /// No leads straight to "CHECKEXAMPLE". wordKnown and wordChecked are the counts taken from
        /// the start page.
        /// </summary>
        private void ShowCheckChooserDialog(int wordKnown, int wordChecked)
        {
            MyCheckChooserPage mod = new MyCheckChooserPage();
            if ("CUSTOM".equals(module_code))
            {
                mod.CategoryNameLbl.Content = LanguageResources.Resources.Own + " / " + category_name;
            }
            else
            {
                mod.CategoryNameLbl.Content = module_code + " / " + category_name;
            }
            ICustomContentDialog Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(mod, DialogMode.None);
            mod.Dialog = Dialog;
            // The check path builds a BackgroundWorker and decides whether to run it directly or
            // to hand it to a yes/no warning first.
            Dialog.Yes = delegate
            {
                Dialog.Close();
                this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate
                {
                    BackgroundWorker worker1 = new BackgroundWorker();
                    worker1.DoWork += new DoWorkEventHandler(
                    delegate (object s, DoWorkEventArgs e)
                    {
                        // DoWork runs on a worker thread. It does not open the info page itself
                        // but hands showQuickInfoPage to MyUtil.post.
                        MyUtil.post(new System.Action(delegate { showQuickInfoPage("CHECK", "CHOOSECHECK"); }));

                    });
                    // The warning is shown only when every known word is already checked. For
                    // example, 5 known and 5 checked gives 0 and shows the second message. 0 known
                    // and 0 checked gives 0 and shows the first. 7 known and 3 checked gives 4 and
                    // starts the worker at once.
                    if (wordKnown - wordChecked == 0)
                    {
                        if (wordKnown == 0)
                        {
                            // The worker is passed to MyUtil.msgYesNo together with the warning
                            // text, and null is passed as the last argument.
                            MyUtil.msgYesNo("", LanguageResources.Resources.There_is_no_learned_word_in_this_category_yet_that_can_be_checked___First_you_should_mark_some_words_as_learned_in_one_of_the_learning_modes__Are_you_sure_you_want_to_continue_, worker1, null);
                        }
                        else
                        {
                            MyUtil.msgYesNo("", LanguageResources.Resources.There_is_no_more_learned_word_in_this_category_that_can_be_checked___In__Other_settings__you_can_select_displaying_checked_words__Are_you_sure_you_want_to_continue_, worker1, null);

                        }
                    }
                    else
                    {
                        // When unchecked known words remain, no question is asked and the worker
                        // starts immediately.
                        worker1.RunWorkerAsync();
                    }
                }
                ));

            };
            // The sentence-check mode is opened without any count check.
            Dialog.No = delegate
            {
                Dialog.Close();
                this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { showQuickInfoPage("CHECKEXAMPLE", "CHOOSECHECK"); }));
            };
            Dialog.Show();
        }
        /// <summary>
        /// Builds the HTML help text for learnMode and reads a stored property for that mode.
        /// Depending on that value it either shows the help page or goes straight to the learn
        /// property panel. LearnOrCheck is not used here and is only forwarded to
        /// openLearnProperyPanel.
        /// </summary>
        private void showQuickInfoPage(String learnMode, String LearnOrCheck)
        {
            // Both values start empty and are set only when learnMode is one of the five known
            // modes.
            String key = "";
            String info = "";
            // Each default branch sets the text and a key of "QUESTION_STARTPLAY_" plus the mode.
            // For example, "CHECK" yields "QUESTION_STARTPLAY_CHECK".
            if ("LEARNQUICK".equals(learnMode))
            {
                info = "<html>";
                info += "<h3>'Gyors végighallgatás' üzemmód használati leírása</h3>";
                info += "<br>";
                info += "A 'gyors végighallgatás' üzemmódban azokat a szavakat, amelyeket már ismer (pl. iskolában megtanulta) <b>gyorsan ismertnek tudja jelölni</b>. Az ismertnek nem bejelölt szavakat később más tanulás üzemmóddal érdemes megtanulni. (pl. példamondatokkal tanulással)<br>";
                info += "<br>";
                info += "A többi tanulás üzemmódtól abban különbözik, hogy alapértelmezetten:<br>";
                info += "- csak egyszer ismétli a szavakat és a példamondatokat,<br>";
                info += "- és nincs újra ismétlés minden 5 ismeretlen szó után.<br>";
                info += "</html>";

                key = "QUESTION_STARTPLAY_" + learnMode;
            }
            else if ("LEARN".equals(learnMode))
            {
                info = "<html>";
                info += "<h3>'Ismétléssel tanulás' üzemmód használati leírása</h3>";
                info += "<br>";
                info += "Az 'ismétléssel tanulás' üzemmód előnye, hogy a program <b>mélyen belénk sulykolja a még nem ismert szavakat</b>. A megtanult szavakat be kell jelölni ismertnek, mert csak az ismert szavakat lehet később kikérdeztetni a programmal.<br>";
                info += "<br>";
                info += "A 'gyors végighallgatás' üzemmódtól abban különbözik, hogy alapértelmezetten:<br>";
                info += "- többször ismétli a szavakat és a példamondatokat,<br>";
                info += "- valamint újra ismételi az 5 utolsó ismeretlen szót (csoportonként), hogy még jobban elmélyüljön a jelentés.<br>";
                info += "</html>";

                key = "QUESTION_STARTPLAY_" + learnMode;
            }
            else if ("LEARNEXAMPLE".equals(learnMode))
            {
                info = "<html>";
                info += "<h3>'Példamondatokkal tanulás' üzemmód használati leírása</h3>";
                info += "<br>";
                info += "A 'példamondatokkal tanulás' üzemmód az angol nyelvű <b>példamondatok sokszori ismétlésén keresztül</b> igyekszik megtanítani a szavakat. Tapasztalat az, hogy hatékonyabb és könnyebb megtanulni egy egész mondatot, mint egyetlen szót. Így a szavakat rögtön használni is tudjuk, mert mondatba vannak foglalva. Könnyebb így megjegyezni a szavakat, mert hozzá vannak kapcsolva egy érzéshez, jellemző helyzethez, stb.<br>";
                info += "<br>";
                info += "Az 'ismétléssel tanulás' üzemmódtól abban különbözik, hogy alapértelmezetten:<br>";
                info += "- kevesebbszer ismétli a szavakat,<br>";
                info += "- de többször ismétli az angol példamondatokat.<br>";
                info += "</html>";

                key = "QUESTION_STARTPLAY_" + learnMode;
            }
            else if ("CHECK".equals(learnMode))
            {
                info = "<html>";
                info += "<h3>'Kikérdezés üzemmód' használati leírása</h3>";
                info += "<br>";
                info += "A tanulási üzemmódban <b>már ismertnek bejelölt szavakat kérdezi ki</b>. A szóhoz tartozó példamondatokat is kikérdezi, amely által még jobban rögzül a szó jelentése. Érdemes nem ugyanazon a napon kikérdezni a szavakat, mint amelyen megtanultuk.<br>";
                info += "<br>";
                info += "Alapértelmezetten véletlen sorrendben történik a kikérdezés a következő módon:<br>";
                info += "- Először a magyar szót jeleníti meg (direkt fordítva, mint a tanulás üzemmódokban).<br>";
                info += "- Utána megáll a program és vár, hogy kitaláljuk (kimondjuk) az angol jelentést.<br>";
                info += "- A tovább gombot megnyomva a program megjeleníti és kimondja az angol jelentést. Ezután eldönthetjük, hogy valóban tudtuk-e a szót: pipa gomb, ha tudtuk; kérdőjel gomb, ha nem. A kérdőjel gomb visszateszi a szót a megtanulandók közé.<br>";
                info += "- Ezután a szóhoz tartozó példamondat kikérdezése következik hasonló módon.<br>";
                info += "</html>";

                key = "QUESTION_STARTPLAY_" + learnMode;
            }
            else if ("CHECKEXAMPLE".equals(learnMode))
            {
                info = "<html>";
                info += "<h3>'Példamondatok kikérdezése' üzemmód használati leírása</h3>";
                info += "<br>";
                info += "Szavaktól függetlenül <b>csak a példamondatokat kikérdezi ki</b>. Fejleszti a fordítási készséget. Fejleszti az ismeretlen szavak jelentésének kikövetkeztetését a mondatkörnyezetből.<br>";
                info += "<br>";
                info += "Alapértelmezetten véletlen sorrendben történik a kikérdezés a következő módon:<br>";
                info += "- Először az angol példamondatot jeleníti meg.<br>";
                info += "- Utána megáll a program és vár, hogy kitaláljuk (kimondjuk) a magyar fordítását.<br>";
                info += "- A tovább gombot megnyomva a program megjeleníti és kimondja a magyar példamondatot, ezután eldönthetjük, hogy valóban jól fordítottuk-e le. Pipa gomb, ha tudtuk; kérdőjel gomb, ha nem.<br>";
                info += "</html>";

                key = "QUESTION_STARTPLAY_" + learnMode;
            }


            // The key is read after the default texts are built and before any language variant
            // replaces them. Every language shares the same key per mode.
            String doNotShow = AppUtil.sysDataDb.getProperty(key, "YES");

            // The version flags are tested in order ENRU, ENDE, ENSK, DEHU, and only the first
            // true flag replaces the text. If none is set, the default text from above stays in
            // info.
            if (AppConstants.isENRU_VERSION)
            {
                if ("LEARNQUICK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Описание применения режима 'Быстро прослушать'</h3>";
                    info += "<br>";
                    info += "В режиме 'Быстро прослушать' те слова, которые Вы уже знаете (например учили в школе) <b>можете наметить быстро знаемыми</b>. Те слова, которые Вы не наметили знаемыми, стоит позднее выучить в другом учебном режиме (например учёба с примерными предложениями).<br>";
                    info += "<br>";
                    info += "Отличается от других учебных режимах тем, что в основном положении:<br>";
                    info += "- только один раз повторяет слова и примерные предложения,<br>";
                    info += "- и нет заново повторения после каждых пяти незнакомых слов.<br>";
                    info += "</html>";
                }
                else if ("LEARN".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Описание применения режима 'Учить с повторением'</h3>";
                    info += "<br>";
                    info += "Польза применения режима 'Учить с повторением' в том, что программа <b>глубоко закладывает в память еще не знакомые нам слова</b>. Выученные слова надо наметить знакомыми, потому что только знакомые слова можно позднее опросить с помощью программы.<br>";
                    info += "<br>";
                    info += "Отличается от режима 'Быстро прослушать' в том, что в основном положении:<br>";
                    info += "- много раз повторяет слова и примерные предложения,<br>";
                    info += "- а также заново повторяет 5 последних незнакомых слов (по группам), для того, чтобы лучше  запомнилось значение.<br>";
                    info += "</html>";
                }
                else if ("LEARNEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Описание применения режима 'Учить с примерными предложениями'</h3>";
                    info += "<br>";
                    info += "Режим 'Учить с примерными предложениями' старается научить нам слова с <b>многочисленным повторением английских примерных предложений</b>. На опыте проверено, что эффективней и легче выучить целое предложение, чем одно слово. Таким образом слова сразу можем применять, потому что они уже находятся в предложении. Легче так запомнить слова, если они связываются с одним чувством, характерным местом и т.д.<br>";
                    info += "<br>";
                    info += "Режим 'Учить с повторением' отличается в том, что в основном положении:<br>";
                    info += "- не много раз повторяет слова,<br>";
                    info += "- но много раз повторяет английские примерные предложения.<br>";
                    info += "</html>";
                }
                else if ("CHECK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Описание применения режима 'Опрашивание'</h3>";
                    info += "<br>";
                    info += "Режим 'Опрашивание' <b>опрашивает намеченные знакомыми слова</b>. Опрашивает также принадлежащие к слову примерные предложения, из-за этого еще лучше фиксируется значение слова. Стоит в тот же день опросить слова, когда выучили их.<br>";
                    info += "<br>";
                    info += "В основном положении опрос выполняется в случайной очереди следующим образом:<br>";
                    info += "- Сначала показывает русское слово (специально наоборот, как в режимах учения).<br>";
                    info += "- После этого программа останавливается и ждёт того, чтобы мы угадали (сказали вслух) английское значение слова.<br>";
                    info += "- Нажимая кнопку 'Дальше' программа показывает и говорит английское значение слова. После этого мы можем определить, что действительно знаем ли слово: кнопка галочка , если знали; кнопка вопрос, если нет. Кнопка вопрос поставит слова обратно к еще обучаемым словам.<br>";
                    info += "- После этого следует опрос принадлежащих к слову предложений похожим методом.<br>";
                    info += "</html>";
                }
                else if ("CHECKEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Описание применения режима 'Опрашивание примерных предложений'</h3>";
                    info += "<br>";
                    info += "В независимости от слов <b>опрашивает только примерные предложения</b>. Развивает переводные навыки. Развивает определение значения незнакомых слов из состава предложения.<br>";
                    info += "<br>";
                    info += "В основном положении опрос выполняется в случайной очереди следующим образом:<br>";
                    info += "- Сначала показывает английское примерное предложение.<br>";
                    info += "- После этого программа останавливается и ждёт того, чтобы мы угадали (сказали вслух) русский перевод.<br>";
                    info += "- Нажимая кнопку 'Дальше' программа показывает и говорит русское примерное предложение, после этого мы можем определить, что действительно хорошо делали ли перевод. Кнопка галочка , если знали; кнопка вопрос, если нет.<br>";
                    info += "</html>";
                }
            }
            else if (AppConstants.isENDE_VERSION)
            {
                if ("LEARNQUICK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Modusbeschreibung „Schnell anhören”</h3>";
                    info += "<br>";
                    info += "Im Modus ’Schnell anhören’ können schon bekannte Wörter (z.B. bereits in der Schule gelernte) <b>schnell als ’bekannt’ gekennzeichnet werden</b>. Die als ’nicht bekannt’ gekennzeichneten Wörter sollten später besser in einer anderen Lernart gelernt werden. (z.B. beim Lernen mit Beispielsätzen)<br>";
                    info += "<br>";
                    info += "Der Unterschied zu den anderen Lernarten besteht darin, dass:<br>";
                    info += "- die Wörter und Beispielsätze nur einmal wiederholt werden,<br>";
                    info += "- nicht nach jedem fünften Wort wiederholt wird.<br>";
                    info += "</html>";
                }
                else if ("LEARN".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Modusbeschreibung „Lernen mit Wiederholung”</h3>";
                    info += "<br>";
                    info += "Der Vorteil des Modus „Lernen mit Wiederholung” besteht darin, dass vom Programm <b>die noch unbekannten Wörter eingedrillt werden</b>. Die gelernten Wörter müssen als ’bekannt’ gekennzeichnet werden, da später nur diese vom Programm abgefragt werden können.<br>";
                    info += "<br>";
                    info += "Der Unterschied zum Modus „Schnell anhören” besteht darin, dass:<br>";
                    info += "- die Wörter und Beispielsätze mehrmals wiederholt werden,<br>";
                    info += "- die letzten 5 unbekannten Wörter (als Gruppe) zur besseren Vertiefung nochmals wiederholt werden.<br>";
                }
                else if ("LEARNEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Modusbeschreibung „Lernen mit Beispielsätzen”</h3>";
                    info += "<br>";
                    info += "Der Modus „Lernen mit Beispielsätzen” bemüht sich durch mehrmaliges Wiederholen der englischen Beispielsätze die Wörter zu lehren. Erfahrungen zeigen, dass es wirksamer und leichter ist, einen ganzen Satz zu lernen als ein einziges Wort. So können die Wörter sofort benutzt werden, da sie in Sätzen formuliert sind. Man kann sie sich auch leichter merken, da sie mit einem Gefühl, einer bestimmten Situation, etc. verbunden sind.<br>";
                    info += "<br>";
                    info += "Der Unterschied zum Modus „Lernen mit Wiederholung” besteht darin, dass:<br>";
                    info += "- die Wörter weniger wiederholt werden,<br>";
                    info += "- die Beispielsätze jedoch öfter wiederholt werden.<br>";
                    info += "</html>";
                }
                else if ("CHECK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Modusbeschreibung „Abfragen”</h3>";
                    info += "<br>";
                    info += "Hier werden die im Lernmodus als schon ’bekannt’ gekennzeichneten Wörter abgefragt. Es werden auch die zum Wort gehörenden Beispielsätze abgefragt, wodurch sich die Bedeutung des Wortes noch besser einprägt. Es ist besser, die Wörter nicht am selben Tag abzufragen, an dem sie gelernt wurden.<br>";
                    info += "<br>";
                    info += "Das Abfragen in zufälliger Reihenfolge geschieht wie folgt:<br>";
                    info += "- Zuerst erscheint das deutsche Wort (genau umgekehrt wie im Lernmodus).<br>";
                    info += "- Dann stoppt das Programm und wartet, dass die englische Bedeutung gefunden (ausgesprochen) wird.<br>";
                    info += "- Beim Drücken der Taste ’weiter’ wird die englische Bedeutung gezeigt und ausgesprochen. Danach kann entschieden werden, ob man das Wort wusste: wenn ja: Taste ’abhaken’, wenn nein: Taste ’Fragezeichen’. Durch die Taste ’Fragezeichen’ gelangt das Wort wieder zurück in die Liste der zu lernenden Wörter.<br>";
                    info += "- Dann erfolgt in gleicher Weise das Abfragen des zum Wort gehörenden Beispielsatzes.<br>";
                    info += "</html>";
                }
                else if ("CHECKEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Modusbeschreibung „Abfragen der Beispielsätze”</h3>";
                    info += "<br>";
                    info += "Hier werden unabhängig von den Wörtern nur die Beispielsätze abgefragt. Es wird die Fähigkeit zum Übersetzen sowie das Schlussfolgern der Bedeutung unbekannter Wörter aus den Kontext entwickelt.<br>";
                    info += "<br>";
                    info += "Das Abfragen in zufälliger Reihenfolge geschieht wie folgt:<br>";
                    info += "- Zuerst erscheint der englische Beispielsatz.<br>";
                    info += "- Dann stoppt das Programm und wartet, dass die deutsche Übersetzung gefunden (ausgesprochen) wird.<br>";
                    info += "- Beim Drücken der Taste ’weiter’ erscheint der deutsche Beispielsatz und wird ausgesprochen. Danach kann entschieden werden, ob richtig übersetzt wurde: Taste ’abhaken’ = richtig, Taste ’Fragezeichen’ = falsch.<br>";
                    info += "</html>";
                }
            }
            else if (AppConstants.isENSK_VERSION)
            {
                if ("LEARNQUICK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Návod na používanie režimu „Rýchle vypočutie”</h3>";
                    info += "<br>";
                    info += "V režime „Rýchle vypočutie” si môžete vypočuť tie slová, ktoré už poznáte (napr. osvojili ste ich v škole) <b> môžete vyznačiť za rýchlo známe </b>. Nevyznačené slová za známe navrhujeme sa naučiť neskôr, v\u00A0inom režime (napr. učenie s vetami).<br>";
                    info += "<br>";
                    info += "Od režimu iné učenie sa líši v tom, že zásadne:<br>";
                    info += "- slová a vety zopakuje len raz,<br>";
                    info += "- nie je opakovanie po každých 5 neznámych slovách.<br>";
                    info += "</html>";
                }
                else if ("LEARN".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Návod na používanie režimu „Výučba s opakovaním”</h3>";
                    info += "<br>";
                    info += "Výhodou režimu „Výučba s opakovaním” je, že program <b>do nás dostane  pre nás ešte neznáme slová </b>. Osvojené slová si treba označiť za známe, lebo program nás preskúša len zo známych slov.<br>";
                    info += "<br>";
                    info += "Od režimu „rýchle vypočutie” sa líši v tom, že zásadne:<br>";
                    info += "- viackrát zopakuje slová a\u00A0vety,<br>";
                    info += "- znova zopakuje  5 posledných neznámych slov (skupinovo), aby sa význam ešte viac zafixoval.<br>";
                    info += "</html>";
                }
                else if ("LEARNEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Návod na používanie režimu „Výučba s vetami”</h3>";
                    info += "<br>";
                    info += "Režim „Výučba s vetami” nám pomáha naučiť sa slová <b> s\u00A0viacnásobným zopakovaním viet </b> v\u00A0slovenskom jazyku. Podľa skúseností je účinnejšie a ľahšie sa naučiť celú vetu ako jedno slovo. Takto slová vieme hneď aj použiť, pretože sa nachádzajú vo vete. Slová sa ľahšie zapamätajú, ak sú pripojené k určitému pocitu, charakteristickej situácii, pod.<br>";
                    info += "<br>";
                    info += "Od režimu „výučba s opakovaním” sa líši v tom, že zásadne:<br>";
                    info += "- slová zopakuje menej,<br>";
                    info += "- ale viackrát zopakuje slovenské vety.<br>";
                    info += "</html>";
                }
                else if ("CHECK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Návod na používanie režimu „Preskúšanie”</h3>";
                    info += "<br>";
                    info += "V režime výučby <b> preskúša slová už označené za známe </b>. Preskúša aj vety patriace k slovu, tým sa význam slova lepšie zafixuje. Navrhuje sa slová nepreskúšať v ten istý deň, v ktorý sa osvojili.<br>";
                    info += "<br>";
                    info += "Preskúšanie zásadne prebieha v náhodnom poradí, nasledovne:<br>";
                    info += "- Najprv sa objaví slovenské slovo (naschvál opačne ako v režime výučby)<br>";
                    info += "- Následne program zastane a čaká, aby sme uhádli (vyslovili) slovenský význam.<br>";
                    info += "- Stlačením tlačidla ďalej program znázorní a vysloví slovenský význam. Môžeme sa rozhodnúť,  či sme slovo skutočne vedeli: tlačidlo fajka, ak áno; tlačidlo otáznik, ak nie. Tlačidlo otáznik vráti slovo späť medzi tie, ktoré sa ešte neosvojili.<br>";
                    info += "- Potom prichádza k preskúšaniu viet patriacich k slovu, podobným spôsobom. <br>";
                    info += "</html>";
                }
                else if ("CHECKEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>Návod na používanie režimu „Preskúšanie viet”</h3>";
                    info += "<br>";
                    info += "Nezávisle od slov <b>  preskúša len z viet </b>. Rozvíja prekladateľskú kompetenciu. Podporuje zistenie významu neznámeho slova z kontextu.<br>";
                    info += "<br>";
                    info += "Preskúšanie zásadne prebieha v náhodnom poradí, nasledovne:<br>";
                    info += "- Najprv sa objaví slovenská veta.<br>";
                    info += "- Následne program zastane a čaká, aby sme uhádli (vyslovili) slovenský preklad.<br>";
                    info += "- Stlačením tlačidla ďalej program znázorní a vysloví slovenskú vetu. Môžeme sa rozhodnúť,  či sme naozaj dobre prekladali. Tlačidlo fajka, ak sme vedeli; tlačidlo otáznik, ak nie.<br>";
                    info += "</html>";
                }
            }
            else if (AppConstants.isDEHU_VERSION)
            {
                if ("LEARNQUICK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>'Gyors végighallgatás' üzemmód használati leírása</h3>";
                    info += "<br>";
                    info += "A 'gyors végighallgatás' üzemmódban azokat a szavakat, amelyeket már ismer (pl. iskolában megtanulta) <b>gyorsan ismertnek tudja jelölni</b>. Az ismertnek nem bejelölt szavakat később más tanulás üzemmóddal érdemes megtanulni. (pl. példamondatokkal tanulással)<br>";
                    info += "<br>";
                    info += "A többi tanulás üzemmódtól abban különbözik, hogy alapértelmezetten:<br>";
                    info += "- csak egyszer ismétli a szavakat és a példamondatokat,<br>";
                    info += "- és nincs újra ismétlés minden 5 ismeretlen szó után.<br>";
                    info += "</html>";
                }
                else if ("LEARN".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>'Ismétléssel tanulás' üzemmód használati leírása</h3>";
                    info += "<br>";
                    info += "Az 'ismétléssel tanulás' üzemmód előnye, hogy a program <b>mélyen belénk sulykolja a még nem ismert szavakat</b>. A megtanult szavakat be kell jelölni ismertnek, mert csak az ismert szavakat lehet később kikérdeztetni a programmal.<br>";
                    info += "<br>";
                    info += "A 'gyors végighallgatás' üzemmódtól abban különbözik, hogy alapértelmezetten:<br>";
                    info += "- többször ismétli a szavakat és a példamondatokat,<br>";
                    info += "- valamint újra ismételi az 5 utolsó ismeretlen szót (csoportonként), hogy még jobban elmélyüljön a jelentés.<br>";
                    info += "</html>";
                }
                else if ("LEARNEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>'Példamondatokkal tanulás' üzemmód használati leírása</h3>";
                    info += "<br>";
                    info += "A 'példamondatokkal tanulás' üzemmód a német nyelvű <b>példamondatok sokszori ismétlésén keresztül</b> igyekszik megtanítani a szavakat. Tapasztalat az, hogy hatékonyabb és könnyebb megtanulni egy egész mondatot, mint egyetlen szót. Így a szavakat rögtön használni is tudjuk, mert mondatba vannak foglalva. Könnyebb így megjegyezni a szavakat, mert hozzá vannak kapcsolva egy érzéshez, jellemző helyzethez, stb.<br>";
                    info += "<br>";
                    info += "Az 'ismétléssel tanulás' üzemmódtól abban különbözik, hogy alapértelmezetten:<br>";
                    info += "- kevesebbszer ismétli a szavakat,<br>";
                    info += "- de többször ismétli a német példamondatokat.<br>";
                    info += "</html>";
                }
                else if ("CHECK".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>'Kikérdezés üzemmód' használati leírása</h3>";
                    info += "<br>";
                    info += "A tanulási üzemmódban <b>már ismertnek bejelölt szavakat kérdezi ki</b>. A szóhoz tartozó példamondatokat is kikérdezi, amely által még jobban rögzül a szó jelentése. Érdemes nem ugyanazon a napon kikérdezni a szavakat, mint amelyen megtanultuk.<br>";
                    info += "<br>";
                    info += "Alapértelmezetten véletlen sorrendben történik a kikérdezés a következő módon:<br>";
                    info += "- Először a magyar szót jeleníti meg (direkt fordítva, mint a tanulás üzemmódokban).<br>";
                    info += "- Utána megáll a program és vár, hogy kitaláljuk (kimondjuk) a német jelentést.<br>";
                    info += "- A tovább gombot megnyomva a program megjeleníti és kimondja a német jelentést. Ezután eldönthetjük, hogy valóban tudtuk-e a szót: pipa gomb, ha tudtuk; kérdőjel gomb, ha nem. A kérdőjel gomb visszateszi a szót a megtanulandók közé.<br>";
                    info += "- Ezután a szóhoz tartozó példamondat kikérdezése következik hasonló módon.<br>";
                    info += "</html>";
                }
                else if ("CHECKEXAMPLE".equals(learnMode))
                {
                    info = "<html>";
                    info += "<h3>'Példamondatok kikérdezése' üzemmód használati leírása</h3>";
                    info += "<br>";
                    info += "Szavaktól függetlenül <b>csak a példamondatokat kikérdezi ki</b>. Fejleszti a fordítási készséget. Fejleszti az ismeretlen szavak jelentésének kikövetkeztetését a mondatkörnyezetből.<br>";
                    info += "<br>";
                    info += "Alapértelmezetten véletlen sorrendben történik a kikérdezés a következő módon:<br>";
                    info += "- Először a német példamondatot jeleníti meg.<br>";
                    info += "- Utána megáll a program és vár, hogy kitaláljuk (kimondjuk) a magyar fordítását.<br>";
                    info += "- A tovább gombot megnyomva a program megjeleníti és kimondja a magyar példamondatot, ezután eldönthetjük, hogy valóban jól fordítottuk-e le. Pipa gomb, ha tudtuk; kérdőjel gomb, ha nem.<br>";
                    info += "</html>";
                }
            }


            // Only the exact value "YES" shows the help page. Any other stored value skips
            // straight to the property panel.
            if (doNotShow.equals("YES"))
            {
                // The page receives the same key that was read above. Its check box starts checked
                // each time the page is shown.
                QuickInformationPage page = new QuickInformationPage(key);
                ICustomContentDialog Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(page, DialogMode.None);
                page.askCheckBox.IsChecked = true;
                // The assembled HTML is rendered into the page's info block before the dialog is
                // shown.
                MyDocument.fromHtml(info, page.InfoBlock);
                page.Dialog = Dialog;
                // After the help page's Ok, the property panel opens at ContextIdle, after the
                // close has been processed.
                Dialog.Ok = delegate
                {
                    Dialog.Close();
                    this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { openLearnProperyPanel(learnMode, LearnOrCheck); }));
                };
                Dialog.Show();
            }
            else
            {
                // Without the help page, the property panel is still queued at ContextIdle
                // priority, so timing matches the path with the help page.
                this.Dispatcher.Invoke(DispatcherPriority.ContextIdle, new System.Action(delegate { openLearnProperyPanel(learnMode, LearnOrCheck); }));
            }
        }

        /// <summary>
        /// Last step of the chain. It opens the property page for the chosen mode and category.
        /// Unlike the field order, category_name is passed before module_code, and CategoryCode
        /// comes last.
        /// </summary>
        private void openLearnProperyPanel(String LearnMode, String LearnOrCheck)
        {
            MyLearnPropertyPage mod = new MyLearnPropertyPage(category_name, module_code, LearnMode, LearnOrCheck, this.CategoryCode);
            ICustomContentDialog Dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(mod, DialogMode.None);
            mod.Dialog = Dialog;
            Dialog.Show();
        }
    }
}

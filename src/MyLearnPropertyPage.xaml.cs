/*
 * Builds and runs the settings dialog shown before a learning or checking session. The constructor
 * fills the combo boxes, sets labels for the build's language pair, hides or presets controls for
 * the mode string, and then loads the stored settings. Settings are kept as string properties
 * whose keys are the mode string plus a suffix, so each mode has its own set:
 * fillFromSavedParameters reads them with per-mode defaults, saveParameters writes them, and
 * resetParameters removes them. The Start handler copies the control states into the
 * MyLearnPlayPanel built in the constructor, switches to it, and loads it on a background thread.
 * It then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;


namespace TormeNia.Main
{
    public partial class MyLearnPropertyPage
    {
        /// <summary>
        /// Host of this page, assigned from outside after construction. The Close button and the
        /// Start handler both call Close on it, so it must be set before the user can click either
        /// one.
        /// </summary>
        public Technewlogic.WpfDialogManagement.Contracts.ICustomContentDialog Dialog { get; set; }

        /// <summary>
        /// Created once in the constructor for the module code. The Start handler fills its public
        /// fields from the controls and hands it to the page switcher. saveParameters also writes
        /// some of these fields, but Start reassigns each of them before switching.
        /// </summary>
        MyLearnPlayPanel learnPanel = null;

        private bool learnChoosed = false;

        /// <summary>
        /// Mode string, one of LEARN, LEARNEXAMPLE, LEARNQUICK, CHECK or CHECKEXAMPLE in the
        /// branches below. The Start handler and one default in fillFromSavedParameters read this
        /// field rather than a parameter. Any other value gets no title prefix and no per-mode
        /// presets.
        /// </summary>
        public string learnMode = "";

        /// <summary>
        /// Read by fillFromSavedParameters, where modules A1 and A2 get a different default example
        /// direction in the check modes.
        /// </summary>
        private string ModuleCode;

        /// <summary>
        /// CategoryName and CategoryCode are captured by the Start handler and passed on to the
        /// panel's loader. LearnMode drives every per-mode branch in the constructor and is the
        /// prefix of every stored setting key.
        /// </summary>
        public MyLearnPropertyPage(string CategoryName, string ModuleCode, string LearnMode, string LearnOrCheck, string CategoryCode)
        {
            InitializeComponent();

            learnMode = LearnMode;

            this.ModuleCode = ModuleCode;

            // For example, module code A1 and category name Animals give "A1 / Animals". A
            // recognised mode then prefixes a localized label, as in "<Learn label>: A1 /
            // Animals".
            string titleText = ModuleCode + " / " + CategoryName;

            // Closes the dialog without saving settings or starting a session.
            this.CloseBtn.Click += new RoutedEventHandler((s, a) =>
            {
                Dialog.Close();
            });

            // Built before the mode branches because the LEARNEXAMPLE branch below already writes
            // display flags onto it.
            this.learnPanel = new MyLearnPlayPanel(ModuleCode);

            // Picks the localized title prefix for the mode. An unknown mode leaves the plain
            // "module / category" text.
            if (LearnMode.equals("LEARN"))
            {
                titleText = LanguageResources.Resources.Learn + ": " + titleText;
            }
            else if (LearnMode.equals("LEARNEXAMPLE"))
            {
                titleText = LanguageResources.Resources.Learn_with_example_sentences + ": " + titleText;
            }
            else if (LearnMode.equals("LEARNQUICK"))
            {
                titleText = LanguageResources.Resources.Quick_listening + ": " + titleText;
            }
            else if (LearnMode.equals("CHECK"))
            {
                titleText = LanguageResources.Resources.Checking_words + ": " + titleText;
            }
            else if (LearnMode.equals("CHECKEXAMPLE"))
            {
                titleText = LanguageResources.Resources.Checking_example_sentences + ": " + titleText;
            }

            Title.Content = titleText;

            // Keys "0" to "10" are strings matched through SelectedValuePath _Key. Stored repeat
            // settings hold these same strings, and the Start handler turns them into counts with
            // stringToInt. The one list instance backs all four repeat combo boxes.
            List<ComboBoxPairs> pairs1 = new List<ComboBoxPairs>();
            pairs1.Add(new ComboBoxPairs("0", LanguageResources.Resources.No_repeat + " (0x)"));
            pairs1.Add(new ComboBoxPairs("1", LanguageResources.Resources.Repeat_a_few_times + " (1x)"));
            pairs1.Add(new ComboBoxPairs("2", LanguageResources.Resources.Repeat_a_few_times + " (2x)"));
            pairs1.Add(new ComboBoxPairs("3", LanguageResources.Resources.Normal_repeat_number + " (3x)"));
            pairs1.Add(new ComboBoxPairs("4", LanguageResources.Resources.Normal_repeat_number + " (4x)"));
            pairs1.Add(new ComboBoxPairs("5", LanguageResources.Resources.Repeat_many_times + " (5x)"));
            pairs1.Add(new ComboBoxPairs("6", LanguageResources.Resources.Repeat_many_times + " (6x)"));
            pairs1.Add(new ComboBoxPairs("7", LanguageResources.Resources.Repeat_many_times + " (7x)"));
            pairs1.Add(new ComboBoxPairs("8", LanguageResources.Resources.Repeat_many_times + " (8x)"));
            pairs1.Add(new ComboBoxPairs("9", LanguageResources.Resources.Repeat_many_times + " (9x)"));
            pairs1.Add(new ComboBoxPairs("10", LanguageResources.Resources.Repeat_many_times + " (10x)"));
            // SelectedIndex 0 only gives a starting selection. The mode presets and the stored
            // values below replace it through SelectedValue.
            repeatEnWordMyComboBox.ItemsSource = pairs1;
            repeatEnWordMyComboBox.SelectedValuePath = "_Key";
            repeatEnWordMyComboBox.DisplayMemberPath = "_Value";
            repeatEnWordMyComboBox.SelectedIndex = 0;

            repeatHuWordMyComboBox.ItemsSource = pairs1;
            repeatHuWordMyComboBox.SelectedValuePath = "_Key";
            repeatHuWordMyComboBox.DisplayMemberPath = "_Value";
            repeatHuWordMyComboBox.SelectedIndex = 0;

            repeatEnExampleMyComboBox.ItemsSource = pairs1;
            repeatEnExampleMyComboBox.SelectedValuePath = "_Key";
            repeatEnExampleMyComboBox.DisplayMemberPath = "_Value";
            repeatEnExampleMyComboBox.SelectedIndex = 0;

            repeatHuExampleMyComboBox.ItemsSource = pairs1;
            repeatHuExampleMyComboBox.SelectedValuePath = "_Key";
            repeatHuExampleMyComboBox.DisplayMemberPath = "_Value";
            repeatHuExampleMyComboBox.SelectedIndex = 0;

            // Image sizes have a "0" key for showing no images; the text size list below has no
            // such entry. Its keys XS to XL match the defaults M and S used in
            // fillFromSavedParameters.
            List<ComboBoxPairs> pairs2 = new List<ComboBoxPairs>();
            pairs2.Add(new ComboBoxPairs("0", MyUtil.fordit("Don't display images")));
            pairs2.Add(new ComboBoxPairs("XS", MyUtil.fordit("Image size") + ": " + MyUtil.fordit("Extra small size")));
            pairs2.Add(new ComboBoxPairs("S", MyUtil.fordit("Image size") + ": " + MyUtil.fordit("Small size")));
            pairs2.Add(new ComboBoxPairs("M", MyUtil.fordit("Image size") + ": " + MyUtil.fordit("Medium size")));
            pairs2.Add(new ComboBoxPairs("L", MyUtil.fordit("Image size") + ": " + MyUtil.fordit("Large size")));
            pairs2.Add(new ComboBoxPairs("XL", MyUtil.fordit("Image size") + ": " + MyUtil.fordit("Extra large size")));
            imageSizeMyComboBox.ItemsSource = pairs2;
            imageSizeMyComboBox.SelectedValuePath = "_Key";
            imageSizeMyComboBox.DisplayMemberPath = "_Value";
            imageSizeMyComboBox.SelectedIndex = 0;

            List<ComboBoxPairs> pairs3 = new List<ComboBoxPairs>();
            pairs3.Add(new ComboBoxPairs("XS", MyUtil.fordit("Text size") + ": " + MyUtil.fordit("Extra small size")));
            pairs3.Add(new ComboBoxPairs("S", MyUtil.fordit("Text size") + ": " + MyUtil.fordit("Small size")));
            pairs3.Add(new ComboBoxPairs("M", MyUtil.fordit("Text size") + ": " + MyUtil.fordit("Medium size")));
            pairs3.Add(new ComboBoxPairs("L", MyUtil.fordit("Text size") + ": " + MyUtil.fordit("Large size")));
            pairs3.Add(new ComboBoxPairs("XL", MyUtil.fordit("Text size") + ": " + MyUtil.fordit("Extra large size")));
            textSizeMyComboBox.ItemsSource = pairs3;
            textSizeMyComboBox.SelectedValuePath = "_Key";
            textSizeMyComboBox.DisplayMemberPath = "_Value";
            textSizeMyComboBox.SelectedIndex = 0;

            // The language-pair flags are tested in order and the first true one wins. Otherwise
            // the enhu labels are used. The controls keep their English/Hungarian names whatever
            // the pair, so only their displayed text changes here.
            if (AppConstants.isENRU_VERSION)
            {
                enhuWordModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_enru;
                huenWordModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English_enru;
                readHuWordTextView.Content = LanguageResources.Resources.Read_Hungarian_words__enru;
                repeatHuExampleTextView.Content = LanguageResources.Resources.Read_Hungarian_example_sentences__enru;
                repeatEnWordTextView.Content = LanguageResources.Resources.Read_English_words__enru;
                repeatEnExampleTextView.Content = LanguageResources.Resources.Read_English_example_sentences__enru;
                enhuExampleModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_enru;
                huenExampleModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English__difficult_level__enru;
            }
            else if (AppConstants.isENDE_VERSION)
            {
                enhuWordModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_ende;
                huenWordModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English_ende;
                readHuWordTextView.Content = LanguageResources.Resources.Read_Hungarian_words__ende;
                repeatHuExampleTextView.Content = LanguageResources.Resources.Read_Hungarian_example_sentences__ende;
                repeatEnWordTextView.Content = LanguageResources.Resources.Read_English_words__ende;
                repeatEnExampleTextView.Content = LanguageResources.Resources.Read_English_example_sentences__ende;
                enhuExampleModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_ende;
                huenExampleModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English__difficult_level__ende;
            }
            else if (AppConstants.isENSK_VERSION)
            {
                enhuWordModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_ensk;
                huenWordModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English_ensk;
                readHuWordTextView.Content = LanguageResources.Resources.Read_Hungarian_words__ensk;
                repeatHuExampleTextView.Content = LanguageResources.Resources.Read_Hungarian_example_sentences__ensk;
                repeatEnWordTextView.Content = LanguageResources.Resources.Read_English_words__ensk;
                repeatEnExampleTextView.Content = LanguageResources.Resources.Read_English_example_sentences__ensk;
                enhuExampleModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_ensk;
                huenExampleModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English__difficult_level__ensk;
            }
            else if (AppConstants.isDEHU_VERSION)
            {
                enhuWordModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_dehu;
                huenWordModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English_dehu;
                readHuWordTextView.Content = LanguageResources.Resources.Read_Hungarian_words__enhu;
                repeatHuExampleTextView.Content = LanguageResources.Resources.Read_Hungarian_example_sentences__dehu;
                repeatEnWordTextView.Content = LanguageResources.Resources.Read_English_words__dehu;
                repeatEnExampleTextView.Content = LanguageResources.Resources.Read_English_example_sentences__dehu;
                enhuExampleModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_dehu;
                huenExampleModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English__difficult_level__dehu;
            }
            else
            {
                enhuWordModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_enhu;
                huenWordModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English_enhu;
                readHuWordTextView.Content = LanguageResources.Resources.Read_Hungarian_words__enhu;
                repeatHuExampleTextView.Content = LanguageResources.Resources.Read_Hungarian_example_sentences__enhu;
                repeatEnWordTextView.Content = LanguageResources.Resources.Read_English_words__enhu;
                repeatEnExampleTextView.Content = LanguageResources.Resources.Read_English_example_sentences__enhu;
                enhuExampleModeRadioButton.Content = LanguageResources.Resources.First_English__then_Hungarian_enhu;
                huenExampleModeRadioButton.Content = LanguageResources.Resources.First_Hungarian__then_English__difficult_level__enhu;
            }


            // Check modes hide the repeat section and relabel the word mode row.
            // fillFromSavedParameters runs after these blocks and reassigns every combo selection,
            // check box and radio button set here. So the visibility changes and the label are
            // what last.
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                // Collapsing the container hides the repeat controls together; the combo boxes are
                // also collapsed one by one below.
                repeatLinearLayout.Visibility = Visibility.Collapsed;

                wordModeTextView.Content = LanguageResources.Resources.Mode_of_word_checking_;

                repeatEnWordMyComboBox.SelectedValue = "1";
                repeatEnWordMyComboBox.Visibility = Visibility.Collapsed;

                repeatHuWordMyComboBox.SelectedValue = "1";
                repeatHuWordMyComboBox.Visibility = Visibility.Collapsed;

                repeatEnExampleMyComboBox.SelectedValue = "0";
                repeatEnExampleMyComboBox.Visibility = Visibility.Collapsed;

                repeatHuExampleMyComboBox.SelectedValue = "0";
                repeatHuExampleMyComboBox.Visibility = Visibility.Collapsed;

                textSizeMyComboBox.SelectedValue = "S";

                displayUnknownCheckBox.IsChecked = false;
                displayUnknownCheckBox.IsChecked = false;
                displayKnownCheckBox.IsChecked = true;
                displayKnownCheckBox.IsChecked = false;
                displayCheckedCheckBox.IsChecked = false;
                displayCheckedExampleCheckBox.IsChecked = false;

                // In the check modes the Start handler forces withRepeat5 to false on the panel,
                // so this option is only hidden.
                withRepeat5CheckBox.Visibility = Visibility.Collapsed;

                enhuWordModeRadioButton.IsChecked = false;
                huenWordModeRadioButton.IsChecked = true;
                enhuExampleModeRadioButton.IsChecked = false;
                huenExampleModeRadioButton.IsChecked = true;
            }

            // CHECKEXAMPLE also hides the word direction row, the example-check row and the
            // "checked" filter. The Start handler sets isExampleCheck and displayChecked to true
            // for this mode whatever these boxes show.
            if (LearnMode.equals("CHECKEXAMPLE"))
            {
                enhuWordModeLinearLayout.Visibility = Visibility.Collapsed;

                isExampleCheckLinearLayout.Visibility = Visibility.Collapsed;
                isExampleCheckCheckBox.IsChecked = true;

                displayCheckedCheckBox.Visibility = Visibility.Collapsed;
                displayCheckedCheckBox.IsChecked = true;

                displayUnknownCheckBox.IsChecked = true;
                displayUnknownCheckBox.IsChecked = true;
                displayKnownCheckBox.IsChecked = true;
                displayKnownCheckBox.IsChecked = true;
            }

            // Learn modes hide every check-only control and the example direction row. The Start
            // handler then copies the word direction into the example direction.
            if (LearnMode.equals("LEARN") || LearnMode.equals("LEARNEXAMPLE") || LearnMode.equals("LEARNQUICK"))
            {
                displayCheckedCheckBox.IsChecked = false;
                displayCheckedCheckBox.Visibility = Visibility.Collapsed;

                displayCheckedExampleCheckBox.IsChecked = false;
                displayCheckedExampleCheckBox.Visibility = Visibility.Collapsed;

                isExampleCheckCheckBox.IsChecked = false;
                exampleModeLinearLayout.Visibility = Visibility.Collapsed;
                isExampleCheckLinearLayout.Visibility = Visibility.Collapsed;
            }

            // LEARNQUICK starts from zero repeats. If all four counts stay 0, the Start handler
            // raises both word counts to 1.
            if (LearnMode.equals("LEARNQUICK"))
            {
                repeatEnWordMyComboBox.SelectedValue = "0";
                repeatHuWordMyComboBox.SelectedValue = "0";
                repeatEnExampleMyComboBox.SelectedValue = "0";
                repeatHuExampleMyComboBox.SelectedValue = "0";
            }

            if (LearnMode.equals("LEARNEXAMPLE"))
            {
                repeatEnWordMyComboBox.SelectedValue = "5";
                repeatHuWordMyComboBox.SelectedValue = "5";
                repeatEnExampleMyComboBox.SelectedValue = "5";
                repeatHuExampleMyComboBox.SelectedValue = "1";

                // Copies the check box states as they are at this moment onto the panel. The Start
                // handler copies them again from the controls before switching.
                this.learnPanel.displayUnknown = displayUnknownCheckBox.IsChecked.Value;
                this.learnPanel.displayKnown = displayKnownCheckBox.IsChecked.Value;
            }

            // Must run after the preset blocks: it sets every value control from the stored
            // settings, or from per-mode defaults when nothing is stored.
            this.fillFromSavedParameters(LearnMode);

            // Writes the current control states under this mode's key prefix. The next dialog
            // opened for the same mode reads them back.
            SavePropertiesBtn.Click += new RoutedEventHandler((s, e) =>
            {
                saveParameters(LearnMode);
                MyUtil.myToast(LanguageResources.Resources.Settings_of_this_mode_have_been_saved);
            });

            // Removes this mode's stored keys, then refills the controls so they show the per-mode
            // defaults at once.
            ResetPropertiesBtn.Click += new RoutedEventHandler((s, e) =>
            {
                this.resetParameters(LearnMode);
                this.fillFromSavedParameters(LearnMode);
                MyUtil.myToast(LanguageResources.Resources.Settings_of_this_mode_have_been_restored_to_the_default_values);
            });

            // Copies every setting from the controls into the panel, applies the per-mode
            // overrides, switches to the panel and starts its loader. The dialog closes at the end
            // even if an exception was reported.
            StartButton.Click += new RoutedEventHandler((s, e) =>
            {
                try
                {
                    // Starts as true so that English-first is used when neither direction radio
                    // button is checked.
                    this.learnPanel.enhuWordMode = true;
                    if (enhuWordModeRadioButton.IsChecked.Value == true)
                    {
                        this.learnPanel.enhuWordMode = true;
                    }
                    else if (huenWordModeRadioButton.IsChecked.Value == true)
                    {
                        this.learnPanel.enhuWordMode = false;
                    }

                    this.learnPanel.isExampleCheck = isExampleCheckCheckBox.IsChecked.Value;

                    // The example direction follows the word direction unless the mode is CHECK or
                    // CHECKEXAMPLE. Only those modes show the example direction row, so only they
                    // read its radio buttons.
                    this.learnPanel.enhuExampleMode = this.learnPanel.enhuWordMode;
                    if (learnMode.equals("CHECK") || learnMode.equals("CHECKEXAMPLE"))
                    {
                        if (enhuExampleModeRadioButton.IsChecked.Value == true)
                        {
                            this.learnPanel.enhuExampleMode = true;
                        }
                        else if (huenExampleModeRadioButton.IsChecked.Value == true)
                        {
                            this.learnPanel.enhuExampleMode = false;
                        }
                    }

                    // SelectedValue holds the _Key string of the chosen pair, so "5" becomes a
                    // count of 5.
                    string s1 = (string)repeatEnWordMyComboBox.SelectedValue;
                    this.learnPanel.repeatEnWordCount = MyUtilBase.stringToInt(s1);

                    s1 = (string)repeatHuWordMyComboBox.SelectedValue;
                    this.learnPanel.repeatHuWordCount = MyUtilBase.stringToInt(s1);

                    s1 = (string)repeatEnExampleMyComboBox.SelectedValue;
                    this.learnPanel.repeatEnExampleCount = MyUtilBase.stringToInt(s1);

                    s1 = (string)repeatHuExampleMyComboBox.SelectedValue;
                    this.learnPanel.repeatHuExampleCount = MyUtilBase.stringToInt(s1);

                    // With all four counts at 0 a session would read nothing. So both word counts
                    // become 1: LEARNQUICK with every box at "0" plays each English and each
                    // Hungarian word once. In the check modes the English word count is then set
                    // back to 0 further down.
                    if (this.learnPanel.repeatEnWordCount == 0 && this.learnPanel.repeatHuWordCount == 0 && this.learnPanel.repeatEnExampleCount == 0 && this.learnPanel.repeatHuExampleCount == 0)
                    {
                        this.learnPanel.repeatEnWordCount = 1;
                        this.learnPanel.repeatHuWordCount = 1;
                    }

                    // Image and text size go to the panel as the key strings ("0", "XS" to "XL"),
                    // not as numbers.
                    s1 = (string)imageSizeMyComboBox.SelectedValue;
                    this.learnPanel.imageSize = s1;

                    s1 = (string)textSizeMyComboBox.SelectedValue;
                    this.learnPanel.textSize = s1;

                    this.learnPanel.displayUnknown = displayUnknownCheckBox.IsChecked.Value;
                    this.learnPanel.displayKnown = displayKnownCheckBox.IsChecked.Value;

                    // If none of the three order buttons is checked, orderType keeps whatever
                    // value the panel already had.
                    if (timeOrderRadioButton.IsChecked.Value == true)
                    {
                        this.learnPanel.orderType = "TIME";
                    }
                    else if (abcOrderRadioButton.IsChecked.Value == true)
                    {
                        this.learnPanel.orderType = "ABC";
                    }
                    else if (randomOrderRadioButton.IsChecked.Value == true)
                    {
                        this.learnPanel.orderType = "RANDOM";
                    }

                    this.learnPanel.withRepeat5 = withRepeat5CheckBox.IsChecked.Value;

                    this.learnPanel.learnMode = learnMode;
                    // The panel is told LEARN for LEARNEXAMPLE. This session differs from a plain
                    // LEARN session only in the repeat counts and other settings copied above.
                    if (learnMode.equals("LEARNEXAMPLE"))
                    {
                        this.learnPanel.learnMode = "LEARN";
                    }

                    // Check modes override the form: no withRepeat5, no English word reading, and
                    // unchecked words and examples are always shown. Only the "checked" filters
                    // come from the check boxes.
                    if (learnMode.equals("CHECK") || learnMode.equals("CHECKEXAMPLE"))
                    {
                        this.learnPanel.withRepeat5 = false;

                        this.learnPanel.repeatEnWordCount = 0;

                        this.learnPanel.displayUnchecked = true;
                        this.learnPanel.displayChecked = displayCheckedCheckBox.IsChecked.Value;
                        this.learnPanel.displayUncheckedExample = true;
                        this.learnPanel.displayCheckedExample = displayCheckedExampleCheckBox.IsChecked.Value;
                    }

                    // CHECKEXAMPLE always checks examples and shows checked items, matching the
                    // controls the constructor hid for this mode.
                    if (learnMode.equals("CHECKEXAMPLE"))
                    {
                        this.learnPanel.isExampleCheck = true;
                        this.learnPanel.displayUnchecked = true;
                        this.learnPanel.displayChecked = true;
                    }

                    // The panel is shown first and then filled by the loader thread, so the UI
                    // thread does not wait for loadPlayPanel2.
                    MyPageSwitcher.Switch(this.learnPanel);

                    try
                    {
                        // Runs on the UI thread before the loader thread starts. If it throws, the
                        // error is reported and no loader is started, but the panel stays switched
                        // in.
                        AppUtil.sysDataDb.updateLearnStatCloseAll();
                        System.Threading.Thread thread1 = new System.Threading.Thread(() =>
                        {
                            this.learnPanel.loadPlayPanel2(CategoryCode, CategoryName, true);
                        });
                        thread1.Start();
                    }
                    catch (Exception ex)
                    {
                        MyUtil.msgError(ex);
                    }
                }
                catch (Exception error)
                {
                    // Reports any failure while copying settings. A selected value that is not a
                    // string would fail the cast here.
                    MyUtil.msgError(error);
                }

                // Closes the dialog whether or not the start succeeded.
                Dialog.Close();
            });
        }

        /// <summary>
        /// Fillup the form by the saved parameters
        /// </summary>
        /// <param name="LearnMode"></param>
        public void fillFromSavedParameters(string LearnMode)
        {
            string s;
            // z0 is the default passed to getProperty for each key and is recomputed per setting
            // from the mode. A stored value always takes precedence over it.
            string z0 = "YES";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "NO";
            }

            // The key is the mode plus a suffix, e.g. "CHECK_ENHUMODE". Check modes default to
            // "NO", which checks the Hungarian-first button. Any stored value other than "YES"
            // also counts as no.
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_ENHUMODE", z0);
            enhuWordModeRadioButton.IsChecked = s.equals("YES");
            huenWordModeRadioButton.IsChecked = !s.equals("YES");

            z0 = "NO";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "YES";
            }

            // Check modes default example checking to on and learn modes to off. CHECKEXAMPLE is
            // forced on at start anyway.
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_ISEXAMPLECHECK", z0);
            isExampleCheckCheckBox.IsChecked = s.equals("YES");

            z0 = "YES";
            // Reads the learnMode field rather than the parameter. The constructor and the reset
            // handler both pass the value the constructor stored, so the result is the same. In
            // check modes the English-first default applies only to modules A1 and A2.
            if (learnMode.equals("CHECK") || learnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "NO";
                if (ModuleCode.equals("A1") || ModuleCode.equals("A2"))
                {
                    z0 = "YES";
                }
            }

            s = AppUtil.sysDataDb.getProperty(LearnMode + "_ENHUEXAMPLEMODE", z0);
            enhuExampleModeRadioButton.IsChecked = s.equals("YES");
            huenExampleModeRadioButton.IsChecked = !s.equals("YES");

            // Repeat defaults as LEARN / check modes / LEARNQUICK / LEARNEXAMPLE: English words
            // 4/1/1/3, Hungarian words 4/1/1/3, English examples 3/0/1/6, Hungarian examples
            // 3/0/1/1. Other modes use the LEARN column.
            z0 = "4";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "1";
            }
            else if (LearnMode.equals("LEARNQUICK"))
            {
                z0 = "1";
            }
            else if (LearnMode.equals("LEARNEXAMPLE"))
            {
                z0 = "3";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_REPEATENWORDCOUNT", z0);
            // The stored string is matched against the _Key values "0" to "10", so the saved
            // selection is restored by key, not by position.
            repeatEnWordMyComboBox.SelectedValue = s;

            z0 = "4";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "1";
            }
            else if (LearnMode.equals("LEARNQUICK"))
            {
                z0 = "1";
            }
            else if (LearnMode.equals("LEARNEXAMPLE"))
            {
                z0 = "3";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_REPEATHUWORDCOUNT", z0);
            repeatHuWordMyComboBox.SelectedValue = s;

            z0 = "3";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "0";
            }
            else if (LearnMode.equals("LEARNQUICK"))
            {
                z0 = "1";
            }
            else if (LearnMode.equals("LEARNEXAMPLE"))
            {
                z0 = "6";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_REPEATENEXAMPLECOUNT", z0);
            repeatEnExampleMyComboBox.SelectedValue = s;

            z0 = "3";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "0";
            }
            else if (LearnMode.equals("LEARNQUICK"))
            {
                z0 = "1";
            }
            else if (LearnMode.equals("LEARNEXAMPLE"))
            {
                z0 = "1";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_REPEATHUEXAMPLECOUNT", z0);
            repeatHuExampleMyComboBox.SelectedValue = s;

            // Medium images and small text are the defaults for every mode.
            z0 = "M";
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_IMAGESIZE", z0);
            imageSizeMyComboBox.SelectedValue = s;

            z0 = "S";
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_TEXTSIZE", z0);
            textSizeMyComboBox.SelectedValue = s;

            // Only CHECK, not CHECKEXAMPLE, defaults to hiding unknown items.
            z0 = "YES";
            if (LearnMode.equals("CHECK"))
            {
                z0 = "NO";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_DISPLAYUNKNOWN", z0);
            displayUnknownCheckBox.IsChecked = s.equals("YES");

            // Both check modes default to showing known items; learn modes default to hiding them.
            z0 = "NO";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "YES";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_DISPLAYKNOWN", z0);
            displayKnownCheckBox.IsChecked = s.equals("YES");

            z0 = "NO";
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_DISPLAYCHECKED", z0);
            displayCheckedCheckBox.IsChecked = s.equals("YES");

            // Only CHECK defaults to showing checked examples.
            z0 = "NO";
            if (LearnMode.equals("CHECK"))
            {
                z0 = "YES";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_DISPLAYCHECKEDEXAMPLE", z0);
            displayCheckedExampleCheckBox.IsChecked = s.equals("YES");

            // Check modes default to random order; the others default to time order.
            z0 = "TIME";
            if (LearnMode.equals("CHECK") || LearnMode.equals("CHECKEXAMPLE"))
            {
                z0 = "RANDOM";
            }
            // One stored string sets all three order buttons. A value other than TIME, ABC or
            // RANDOM leaves none checked, and the Start handler then keeps the panel's existing
            // order.
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_ORDER", z0);
            timeOrderRadioButton.IsChecked = s.equals("TIME");
            abcOrderRadioButton.IsChecked = s.equals("ABC");
            randomOrderRadioButton.IsChecked = s.equals("RANDOM");

            // The withRepeat5 option defaults to on except in LEARNQUICK.
            z0 = "YES";
            if (LearnMode.equals("LEARNQUICK"))
            {
                z0 = "NO";
            }
            s = AppUtil.sysDataDb.getProperty(LearnMode + "_WITHREPEAT5", z0);
            withRepeat5CheckBox.IsChecked = s.equals("YES");
        }

        /// <summary>
        /// Save the parameters
        /// </summary>
        /// <param name="LearnMode"></param>
        public void saveParameters(string LearnMode)
        {
            // Every value is stored as a string that fillFromSavedParameters compares against:
            // "YES"/"NO" for flags, the combo keys for sizes and counts, TIME/ABC/RANDOM for
            // order.
            string s;
            // If neither direction button is checked, English-first ("YES") is saved.
            s = "YES";
            this.learnPanel.enhuWordMode = true;
            if (this.enhuWordModeRadioButton.IsChecked.Value == true)
            {
                s = "YES";
            }
            else if (huenWordModeRadioButton.IsChecked.Value == true)
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_ENHUMODE", s);

            // Saved as "YES" only when the example-check box is ticked; otherwise "NO".
            s = "NO";
            this.learnPanel.isExampleCheck = true;
            if (isExampleCheckCheckBox.IsChecked.Value == true)
            {
                s = "YES";
            }
            else if (isExampleCheckCheckBox.IsChecked.Value == true)
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_ISEXAMPLECHECK", s);

            // "NO" is saved when neither example direction button is checked.
            s = "NO";
            this.learnPanel.enhuExampleMode = true;
            if (enhuExampleModeRadioButton.IsChecked.Value == true)
            {
                s = "YES";
            }
            else if (huenExampleModeRadioButton.IsChecked.Value == true)
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_ENHUEXAMPLEMODE", s);

            this.learnPanel.repeatEnWordCount = 4;
            // Saves the selected key string, e.g. "5", which fillFromSavedParameters later assigns
            // back to SelectedValue.
            s = (string)repeatEnWordMyComboBox.SelectedValue;
            AppUtil.sysDataDb.setProperty(LearnMode + "_REPEATENWORDCOUNT", s);

            this.learnPanel.repeatHuWordCount = 4;
            s = (string)repeatHuWordMyComboBox.SelectedValue;
            AppUtil.sysDataDb.setProperty(LearnMode + "_REPEATHUWORDCOUNT", s);

            this.learnPanel.repeatEnExampleCount = 4;
            s = (string)repeatEnExampleMyComboBox.SelectedValue;
            AppUtil.sysDataDb.setProperty(LearnMode + "_REPEATENEXAMPLECOUNT", s);

            this.learnPanel.repeatHuExampleCount = 4;
            s = (string)repeatHuExampleMyComboBox.SelectedValue;
            AppUtil.sysDataDb.setProperty(LearnMode + "_REPEATHUEXAMPLECOUNT", s);

            this.learnPanel.imageSize = "S";
            s = (string)imageSizeMyComboBox.SelectedValue;
            AppUtil.sysDataDb.setProperty(LearnMode + "_IMAGESIZE", s);

            this.learnPanel.textSize = "S";
            s = (string)textSizeMyComboBox.SelectedValue;
            AppUtil.sysDataDb.setProperty(LearnMode + "_TEXTSIZE", s);

            // Each check box is saved as "YES" or "NO", the same strings the fill method tests.
            if (displayUnknownCheckBox.IsChecked.Value == true)
            {
                s = "YES";
            }
            else
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_DISPLAYUNKNOWN", s);

            if (displayKnownCheckBox.IsChecked.Value == true)
            {
                s = "YES";
            }
            else
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_DISPLAYKNOWN", s);

            if (displayCheckedCheckBox.IsChecked.Value == true)
            {
                s = "YES";
            }
            else
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_DISPLAYCHECKED", s);

            if (displayCheckedExampleCheckBox.IsChecked.Value == true)
            {
                s = "YES";
            }
            else
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_DISPLAYCHECKEDEXAMPLE", s);

            // Time order is saved when none of the three order buttons is checked.
            s = "TIME";
            if (timeOrderRadioButton.IsChecked.Value == true)
            {
                s = "TIME";
            }
            else if (abcOrderRadioButton.IsChecked.Value == true)
            {
                s = "ABC";
            }
            else if (randomOrderRadioButton.IsChecked.Value == true)
            {
                s = "RANDOM";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_ORDER", s);

            if (withRepeat5CheckBox.IsChecked.Value == true)
            {
                s = "YES";
            }
            else
            {
                s = "NO";
            }
            AppUtil.sysDataDb.setProperty(LearnMode + "_WITHREPEAT5", s);
        }

        /// <summary>
        /// Reset the paramets to the
        /// the default values
        /// </summary>
        /// <param name="LearnMode"></param>
        public void resetParameters(string LearnMode)
        {
            // Removes every key fillFromSavedParameters reads, plus several keys this class
            // neither reads nor writes. Removing a key lets the next fill fall back to its
            // per-mode default. Keys saved for other modes are untouched because each key carries
            // the LearnMode prefix.
            AppUtil.sysDataDb.removeProperty(LearnMode + "_ENHUMODE");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_ENHUEXAMPLEMODE");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_ISEXAMPLECHECK");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_REPEATCOUNT");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_REPEATENWORDCOUNT");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_REPEATHUWORDCOUNT");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_REPEATENEXAMPLECOUNT");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_REPEATHUEXAMPLECOUNT");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_REPEATMINUTES");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_WITHSTEPTONEXTWORD");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_IMAGESIZE");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_TEXTSIZE");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_DISPLAYUNKNOWN");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_DISPLAYKNOWN");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_DISPLAYCHECKED");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_DISPLAYCHECKEDEXAMPLE");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_ORDER");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_WITHREPEAT5");
            AppUtil.sysDataDb.removeProperty(LearnMode + "_EXAMPLEPLAY");
        }
    }
}

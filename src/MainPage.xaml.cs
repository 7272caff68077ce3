/*
 * Builds the main list of learning modules and, for a chosen module code, the category page that
 * replaces it. loadMainPanel fills MainListPanel with MainPageListItem entries in a fixed order:
 * extra modules collected by extraModules, the ECON and TOUR items in the ENHU build, the A1, A2,
 * B1 and B2 levels, and the CUSTOM own-list entry last. Opening a module runs loadCategoryPanel,
 * then loadCategoryPanel2, then loadCategoryPanel3, with download checks between the steps and
 * loadMainPanel as the fallback when a check fails. The last step builds a MyCategoryPage on the
 * GUI thread, sorts categories into free and paid lists with lock state taken from the registry,
 * and switches to it. curModuleCode carries the open module between these calls, and syncChooser
 * is a separate entry point offering sync login, settings or start.
 */
using TormeNia.Main;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using Technewlogic.WpfDialogManagement.Contracts;
using static TormeNia.Main.MyBlogCheckThread;
using static TormeNia.Main.MyDataStore;
using static TormeNia.Main.MyDbUtil;
using static TormeNia.Main.MyDownloadSite;
using static TormeNia.Main.MyRegUtil;
using MessageBox = System.Windows.MessageBox;

namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : UserControl
    {

        /// <summary>
        /// Vertical scroll offset passed to MyCategoryPage.setScrollViewerPosition each time
        /// loadCategoryPanel3 shows a category page. This file only reads it and never changes it,
        /// so the new page opens at whatever offset was last stored here, or at the top while it is
        /// still 0.
        /// </summary>
        public double CurrentVerticalOffset { get; set; } = 0;


        private bool expanded = false;

        public static bool isRUSSIAN_VERSION;
        /// <summary>
        /// Wires the shared menubar to this page, shows its search button and moves its back button
        /// to grid column 9. The instance is then published through the static
        /// AppUtil.mainPageInstance, so that field holds the most recently built page.
        /// loadMainPanel runs last because it fills MainListPanel, which exists only after
        /// InitializeComponent.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
         
            // The menubar needs its parent set before any of its buttons are used.
            MyMenubar.ParentControl = this;
            
            MyMenubar.SearchBtn.Visibility = Visibility.Visible;
            Grid.SetColumn(MyMenubar.BackBtn, 9);
           

            // Static slot; a second MainPage would replace this reference.
            AppUtil.mainPageInstance = this;

            loadMainPanel();

        }

        /// <summary>
        /// Passes the clicked background element to MySlidingPanel.showHidePanel and does nothing
        /// else.
        /// </summary>
        private void MenuBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MySlidingPanel.showHidePanel(MenuBackground);
        }

        /// <summary>
        /// Module code of the user's own word lists. It has no word database of its own: its counts
        /// and categories come from AppUtil.sysDataDb, loadCategoryPanel2 skips the download check
        /// for it, and loadCategoryPanel3 marks all its categories free.
        /// </summary>
        public const string CUSTOM = "CUSTOM";

        /// <summary>
        /// Appends every module other than A1, A2, B1 and B2 to three parallel vectors, so index i
        /// of codeV, titleV and descV describes the same module. Loaded word databases in
        /// MyDbUtil.wlV are scanned first, then registered records in MyRegUtil.myReg. Because of
        /// the codeV.contains checks, the first source holding a code wins, so a loaded database
        /// takes precedence over a registry record with the same code. loadMainPanel passes empty
        /// vectors and turns each index into one list item.
        /// </summary>
        public void extraModules(MyVector codeV, MyVector titleV, MyVector descV)
        {
            for (int i = 0; i < MyDbUtil.wlV.size(); i++) {
                MyWordLearningDbFile ww = (MyWordLearningDbFile)MyDbUtil.wlV.get(i);
                String module_code = ww.getModuleCode();
                // Skips the four level codes, databases with no module code and codes already
                // collected.
                if (!isA1A2B1B2(module_code) && !MyUtilBase.isEmpty(module_code) && !codeV.contains(module_code)) {
                    String module_start_url = (String)ww.itemDS.getProperty("module_start_url");

                    // A loaded database without a module_start_url property is not listed at all.
                    if (!MyUtilBase.isEmpty(module_start_url))
                    {
                        // acquire start url also as download site info
                        // so main database does not need to be present

                        // check if module code url is present among predefined download sites!!!!!
                        MyDownloadSite siteData = MyDownloadSite.getDownloadSiteForModuleCode(module_code);
                        // When the code is neither a predefined download site nor found by
                        // getDownloadId in sysDataDb, a new site entry is built with -1 ids and
                        // the module's start url. It is appended to the shared static
                        // MyDownloadSite.siteV list.
                        if (siteData == null)
                        {
                            // not found
                            // check if download site row is stored in syscommon database:

                            String download_code = module_code;
                            // getDownloadId reports an unknown code as -1; only that case adds a
                            // site entry.
                            int download_id = AppUtil.sysDataDb.getDownloadId(download_code);

                            if (download_id == -1)
                            {
                                // not found
                                String internal_video_file_name = ""; // can be empty
                                MyDownloadSite sdata = new MyDownloadSite(-1, -1, download_code, module_start_url, internal_video_file_name);
                                MyDownloadSite.siteV.add(sdata);

                            }
                        }
                        // All three vectors grow together for each accepted module, which keeps
                        // them aligned. The description is read with "" as its default.
                        codeV.add(module_code);
                        titleV.add(ww.getModuleName());
                        descV.add(ww.itemDS.getProperty("module_description", ""));

                    }

                }
            }

            // Second source: registry records. A record counts only when myReg reports it as
            // registered and its string1Str is not empty.
            foreach (KeyValuePair<Object, Object> kvp in MyRegUtil.myReg.recordHashMap)
            {
                MyRegRecord rec = (MyRegRecord)kvp.Value;
                if (MyRegUtil.myReg.isRegistered(rec) && !MyUtilBase.isEmpty(rec.string1Str))
                {
                    // getParsedString1 turns string1Str into a key/value map, which is read for
                    // module_code, module_start_url, module_title and module_description.
                    MyHashMap<String, String> m1 = rec.getParsedString1();

                    String module_code = (string)m1.get("module_code");
                    // Unlike the database loop, a registry module is listed even without a start
                    // url. Codes already taken from the databases are skipped.
                    if (!MyUtilBase.isEmpty(module_code) && !codeV.contains(module_code))
                    {
                        // acquire start url also as download site info
                        // so main database does not need to be present


                        // check if module code url is present among predefined download sites!!!!!
                        MyDownloadSite siteData = MyDownloadSite.getDownloadSiteForModuleCode(module_code);
                        if (siteData == null)
                        {
                            // not found
                            // check if download site row is stored in syscommon database:

                            String download_code = module_code; 
                            int download_id = AppUtil.sysDataDb.getDownloadId(download_code);

                            // Same fallback as in the database loop, but the start url comes from
                            // the parsed registry map.
                            if (download_id == -1)
                            {
                                // not found
                                String module_start_url = (string)m1.get("module_start_url");
                                String internal_video_file_name = ""; // can be empty
                                MyDownloadSite sdata = new MyDownloadSite(-1, -1, download_code, module_start_url, internal_video_file_name);
                                MyDownloadSite.siteV.add(sdata);

                            }
                        }
                       

                        codeV.add(module_code);
                        titleV.add(m1.get("module_title"));
                        descV.add(m1.get("module_description"));

                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds MainListPanel from scratch. It is called from the constructor and as the error
        /// path of the download checks in loadCategoryPanel and loadCategoryPanel2. Each item's
        /// count label follows one rule: if some words are learnt and that number differs from the
        /// total, it reads "total / learnt", otherwise only the total, and the _word_s_ resource is
        /// appended. For example, 1300 words with 250 learnt gives "1300 / 250", while 0 or 1300
        /// learnt gives just "1300".
        /// </summary>
        public void loadMainPanel() {
            
            // Databases are opened only when the word database list is missing or empty, so later
            // calls reuse what is already open.
            if (MyDbUtil.wlV == null || MyDbUtil.wlV.size() == 0)
            {
                MyDbUtil.openDatabases();
            }

            // A failure in decreaseRegDays is reported through msgError and does not stop the list
            // from being built.
            try
            {
                AppUtil.decreaseRegDays();
            }
            catch (Exception ce )
            {
                MyUtil.msgError(ce);

            }

            // Clearing first keeps repeated calls from stacking duplicate items.
            MainListPanel.Children.Clear();

            #region extra modules
            {
                MyVector codeV = new MyVector();
                MyVector titleV = new MyVector();
                MyVector descV = new MyVector();
                extraModules(codeV, titleV, descV);


                for (int ci = 0; ci < codeV.size(); ci++)
                {
                    String module_code = (string)codeV.get(ci);
                    String title = (string)titleV.get(ci);
                    String desc = (string)descV.get(ci);

                    // The item is created with its module code, and every item on this list gets
                    // the same fixed height of 110.
                    MainPageListItem mpageItem = new MainPageListItem(module_code);
                    mpageItem.TitleTextView.Content = title;
                    mpageItem.SubtitleTextView.Text = desc;
                    
                    mpageItem.Height = 110;

                    // Both counts stay 0 when getWordDb finds no database for the code. The learnt
                    // count is read from the shared sysDataDb, not from the module's own database.
                    int word_count = 0;
                    int word_countLearnt = 0;
                    MyWordLearningDbFile wordDb = getWordDb(module_code);
                    if (wordDb != null)
                    {
                        word_count = wordDb.englishWordDS.getRowCount();
                        word_countLearnt = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount(module_code, null, null);
                    }

                    // modulepicture
                    BitmapSource moduleBitmapSource = null;
                    // Any failure while reading or converting the MODULE_IMAGE bytes is caught and
                    // ignored, leaving the bitmap null so the custom image below is used.
                    try
                    {
                        if (wordDb != null)
                            moduleBitmapSource = SpecUtil.convertByteArrayToBitmapSource((Byte[])(wordDb.itemDS.getProperty("MODULE_IMAGE")));
                    }
                    catch (Exception e)
                    {
                       
                    }
                    if (moduleBitmapSource != null)
                    {

                        mpageItem.LevelImageView.Source = moduleBitmapSource;
                    }
                    else
                    {
                        mpageItem.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_custom.png"));
                    }


                    String word_countTxt = "";
                    // Example: a module with 500 words and 120 learnt shows "500 / 120"; with 500
                    // learnt it shows only "500".
                    if (word_countLearnt > 0 && word_countLearnt != word_count)
                    {
                        word_countTxt = word_count + " / " + word_countLearnt;
                    }
                    else
                    {
                        word_countTxt = word_count + "";
                    }
                    word_countTxt = word_countTxt + LanguageResources.Resources._word_s_;
                    // A row count of 0, which includes the case where no database was found,
                    // replaces the whole label with MyUtil.fordit("Download").
                    if (word_count == 0)
                    word_countTxt = MyUtil.fordit("Download");

                    mpageItem.MainCountTextView.Content = word_countTxt;


                    MainListPanel.Children.Add(mpageItem);


                }
            }
            #endregion extra modules


            #region from database
            // These two items appear only when AppConstants.isENHU_VERSION() returns true. Their
            // titles and subtitles are fixed strings rather than LanguageResources entries.
            if (AppConstants.isENHU_VERSION())
            {
                MainPageListItem mi1 = new MainPageListItem("ECON");
                mi1.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_econ.png"));
                mi1.TitleTextView.Content = "Gazdasági";
                mi1.SubtitleTextView.Text = "Gazdasági, kereskedelmi, marketing típusú szakmai nyelvvizsgákra való készüléshez.";
                
                mi1.Height = 110;

                // 1300 is shown until getWordDb returns a database for the code; then the
                // database's row count replaces it. A zero count here is not turned into a
                // download label, unlike the extra modules.
                int word_count = 1300;
                int word_countLearnt = 0;
                string module_code = "ECON";
                MyWordLearningDbFile wordDb = getWordDb(module_code);
                if (wordDb != null)
                {
                    word_count = wordDb.englishWordDS.getRowCount();
                    word_countLearnt = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount(module_code, null, null);
                }
                string word_countTxt = "";
                if (word_countLearnt > 0 && word_countLearnt != word_count)
                {
                    word_countTxt = word_count + " / " + word_countLearnt;
                }
                else
                {
                    word_countTxt = word_count + "";
                }
                word_countTxt = word_countTxt + LanguageResources.Resources._word_s_;
                mi1.MainCountTextView.Content = word_countTxt;


                MainListPanel.Children.Add(mi1);


                // tourisitc ENHU
                MainPageListItem mi2 = new MainPageListItem("TOUR");
                mi2.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_tour.png"));
                mi2.TitleTextView.Content = "Turisztikai";
                mi2.SubtitleTextView.Text = "Turisztikai, vendéglátói, idegenforgalmi típusú szakmai nyelvvizsgákra való készüléshez.";
                
                mi2.Height = 110;

                module_code = "TOUR";


                // TOUR shows 1100 until its database supplies a row count.
                word_count = 1100;
                word_countLearnt = 0;
                wordDb = getWordDb(module_code);
                if (wordDb != null)
                {
                    word_count = wordDb.englishWordDS.getRowCount();
                    word_countLearnt = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount(module_code, null, null);
                }
                word_countTxt = "";
                if (word_countLearnt > 0 && word_countLearnt != word_count)
                {
                    word_countTxt = word_count + " / " + word_countLearnt;
                }
                else
                {
                    word_countTxt = word_count + "";
                }
                word_countTxt = word_countTxt + LanguageResources.Resources._word_s_;
                mi2.MainCountTextView.Content = word_countTxt;

                MainListPanel.Children.Add(mi2);

            }
            
            {
               


                // The level items are added in every build. A1 shows 1300, or 700 when
                // AppConstants.isDEHU_VERSION is set, until a database supplies its row count.
                MainPageListItem mi1 = new MainPageListItem("A1");
                mi1.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_a1.png"));
                mi1.TitleTextView.Content = LanguageResources.Resources.A1_starter_level;
                mi1.SubtitleTextView.Text = LanguageResources.Resources.For_restarters__children_too;
                
                mi1.Height = 110;

                int word_count = 1300;
                int word_countLearnt = 0;

                if (AppConstants.isDEHU_VERSION)
                {
                    word_count = 700;
                    
                }
                // Once a database is loaded, its row count overrides the per-build number chosen
                // above.
                MyWordLearningDbFile wordDb = getWordDb("A1");
                if (wordDb != null)
                {
                    word_count = wordDb.englishWordDS.getRowCount();
                    word_countLearnt = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount("A1", null, null);
                }
                string word_countTxt = "";
                if (word_countLearnt > 0 && word_countLearnt != word_count)
                {
                    word_countTxt = word_count + " / " + word_countLearnt;
                }
                else
                {
                    word_countTxt = word_count + "";
                }
                word_countTxt = word_countTxt + LanguageResources.Resources._word_s_;
                mi1.MainCountTextView.Content = word_countTxt;


                MainListPanel.Children.Add(mi1);


                MainPageListItem mi2 = new MainPageListItem("A2");
                mi2.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_a2.png"));
                mi2.TitleTextView.Content = LanguageResources.Resources.A2_elementary_level;
                mi2.SubtitleTextView.Text = LanguageResources.Resources.Foundation_after_starter_level;
                
                mi2.Height = 110;

                // A2 shows 1400, or 1300 in the DEHU build, until a database supplies its row
                // count.
                word_count = 1400;
                word_countLearnt = 0;
                if (AppConstants.isDEHU_VERSION)
                {
                    word_count = 1300;
                }
                wordDb = getWordDb("A2");
                if (wordDb != null)
                {
                    word_count = wordDb.englishWordDS.getRowCount();
                    word_countLearnt = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount("A2", null, null);
                }
                word_countTxt = "";
                if (word_countLearnt > 0 && word_countLearnt != word_count)
                {
                    word_countTxt = word_count + " / " + word_countLearnt;
                }
                else
                {
                    word_countTxt = word_count + "";
                }
                word_countTxt = word_countTxt + LanguageResources.Resources._word_s_;
                mi2.MainCountTextView.Content = word_countTxt;

                MainListPanel.Children.Add(mi2);


                MainPageListItem mi3 = new MainPageListItem("B1");
                mi3.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_b1.png"));
                mi3.TitleTextView.Content = LanguageResources.Resources.B1_secondary_level;
                
                mi3.Height = 110;

                // B1 shows 1800, or 1700 in the DEHU build.
                word_count = 1800;
                word_countLearnt = 0;
                if (AppConstants.isDEHU_VERSION)
                {
                    word_count = 1700;
                }
                wordDb = getWordDb("B1");
                if (wordDb != null)
                {
                    word_count = wordDb.englishWordDS.getRowCount();
                    word_countLearnt = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount("B1", null, null);
                }

                // The subtitle is picked from the build flags in the order ENRU, ENDE, ENSK, DEHU.
                // A build with none of these flags gets the enhu text.
                if (AppConstants.isENRU_VERSION)
                {
                    mi3.SubtitleTextView.Text = LanguageResources.Resources.For_B1_level_English_language_exam_enru;
                }else if (AppConstants.isENDE_VERSION)
                {
                    mi3.SubtitleTextView.Text = LanguageResources.Resources.For_B1_level_English_language_exam_ende;
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    mi3.SubtitleTextView.Text = LanguageResources.Resources.For_B1_level_English_language_exam_ensk;
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    mi3.SubtitleTextView.Text = LanguageResources.Resources.For_B1_level_English_language_exam_dehu;
                }
                else
                {
                    mi3.SubtitleTextView.Text = LanguageResources.Resources.For_B1_level_English_language_exam_enhu;
                }

                // In the ENRU build, the B1 label is approx_, a space, the total and _word_s_,
                // with no learnt progress, e.g. approx_ + " 1800" + _word_s_.
                if (AppConstants.isENRU_VERSION)
                {
                    mi3.MainCountTextView.Content = LanguageResources.Resources.approx_ + " " + word_count+ LanguageResources.Resources._word_s_;
                }
                else
                {

                    word_countTxt = "";
                    if (word_countLearnt > 0 && word_countLearnt != word_count)
                    {
                        word_countTxt = word_count + " / " + word_countLearnt;
                    }
                    else
                    {
                        word_countTxt = word_count + "";
                    }
                    word_countTxt = word_countTxt + LanguageResources.Resources._word_s_;
                    mi3.MainCountTextView.Content = word_countTxt;
                }



                MainListPanel.Children.Add(mi3);



                // B2 uses the same subtitle selection as B1.
                MainPageListItem mi4 = new MainPageListItem("B2");
                mi4.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_b2.png"));
                mi4.TitleTextView.Content = LanguageResources.Resources.B2_secondary_level;


                if (AppConstants.isENRU_VERSION)
                {
                    mi4.SubtitleTextView.Text = LanguageResources.Resources.For_B2_level_English_language_exam_enru;
                }else if (AppConstants.isENDE_VERSION)
                {
                    mi4.SubtitleTextView.Text = LanguageResources.Resources.For_B2_level_English_language_exam_ende;
                }
                else if (AppConstants.isENSK_VERSION)
                {
                    mi4.SubtitleTextView.Text = LanguageResources.Resources.For_B2_level_English_language_exam_ensk;
                }
                else if (AppConstants.isDEHU_VERSION)
                {
                    mi4.SubtitleTextView.Text = LanguageResources.Resources.For_B2_level_English_language_exam_dehu;
                }
                else
                {
                    mi4.SubtitleTextView.Text = LanguageResources.Resources.For_B2_level_English_language_exam_enhu;
                }

                mi4.Height = 110;

                // B2 shows 1000, or 1600 in the DEHU build. It has no ENRU special case for the
                // label.
                word_count = 1000;
                word_countLearnt = 0;
                if (AppConstants.isDEHU_VERSION)
                {
                    word_count = 1600;
                }
                wordDb = getWordDb("B2");
                if (wordDb != null)
                {
                    word_count = wordDb.englishWordDS.getRowCount();
                    word_countLearnt = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount("B2", null, null);
                }
                // Same total / learnt rule as the other items, written as one conditional
                // expression.
                mi4.MainCountTextView.Content = (word_countLearnt > 0 && word_countLearnt != word_count ? word_count + " / " + word_countLearnt : word_count + "") + LanguageResources.Resources._word_s_;


                MainListPanel.Children.Add(mi4);


            }


            // The own-list item is always added, and always last.
            MainPageListItem mi = new MainPageListItem(CUSTOM);
            mi.LevelImageView.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/image_custom.png"));
            mi.TitleTextView.Content = LanguageResources.Resources.Own_word_lists;
            mi.SubtitleTextView.Text = LanguageResources.Resources.Word_lists__categories__for_learning_by_search;
            
            mi.Height = 110;

            // Both numbers come only from sysDataDb. getLearnCategoryDetailCount for CUSTOM is
            // shown as the first figure and getLearnCategoryCount as the second, formatted with
            // the same rule as the modules.
            int word_count2 = 0;
            int word_countLearnt2 = 0;
            {
                // custom is in the syscommon
                word_count2 = AppUtil.sysDataDb.getLearnCategoryDetailCount(MainPage.CUSTOM, null, null);
                word_countLearnt2 = AppUtil.sysDataDb.getLearnCategoryCount(MainPage.CUSTOM);
            }
            string word_countTxt2 = "";
            if (word_countLearnt2 > 0 && word_countLearnt2 != word_count2)
            {
                word_countTxt2 = word_count2 + " / " + word_countLearnt2;
            }
            else
            {
                word_countTxt2 = word_count2 + "";
            }
            word_countTxt2 = word_countTxt2 + LanguageResources.Resources._word_s_;
            mi.MainCountTextView.Content = word_countTxt2;
            MainListPanel.Children.Add(mi);
#endregion from database


            // A checkSync failure is reported and does not undo the list that was just built.
            try
            {
                
                MySyncDisplayThread.checkSync();
            }
            catch (Exception ce)
            {
                MyUtil.msgError(ce);
            }

            // wasBlogCheck is static, so the delegate from GetMyBlogCheckThread is invoked only on
            // a call that finds the flag false. Setting the flag before invoking keeps later calls
            // from repeating the check.
            if (!MyBlogCheckThread.wasBlogCheck)
            {
                MyBlogCheckThread.wasBlogCheck = true;
                MyBlogCheckThread myBlogCheckThread = new MyBlogCheckThread();
                myBlogCheckThread.GetMyBlogCheckThread().Invoke();
            }
          
         

        }

        /// <summary>
        /// Code of the module whose category page loadCategoryPanel3 built last. The parameterless
        /// loadCategoryPanel reads it to rebuild that page. It stays null until the first category
        /// page is built.
        /// </summary>
        public string curModuleCode = null;
        
       


        
        /// <summary>
        /// Maps a category code to a packed image from Images/Category by exact string comparison,
        /// creating a new BitmapImage on each call. For example, "FAMILY" gives
        /// category_family.jpg. The empty code "" belongs to the All words item built in
        /// loadCategoryPanel3 and gets category_all. Any code not listed falls through to
        /// category_other.
        /// </summary>
        public BitmapImage getCategoryResId(String category_code)
        {
            if (category_code.equals("FAMILY"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_family.jpg"));
            }
            else if (category_code.equals("PEOPLE"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_people.jpg"));
            }
            else if (category_code.equals("JOBS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_jobs.jpg"));
            }
            else if (category_code.equals("GEOGRAPHY"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_geography.jpg"));
            }
            else if (category_code.equals("WEATHER"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_weather.jpg"));
            }
            else if (category_code.equals("SCHOOL"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_school.jpg"));
            }
            else if (category_code.equals("BOOKS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_books.jpg"));
            }
            else if (category_code.equals("TRANSPORTATION"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_transportation.jpg"));
            }
            else if (category_code.equals("HOUSE"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_house.jpg"));
            }
            else if (category_code.equals("MATH"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_math.jpg"));
            }
            else if (category_code.equals("OFFICE"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_office.jpg"));
            }
            else if (category_code.equals("CALENDAR"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_calendar.jpg"));
            }
            else if (category_code.equals("GRAMMAR"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_grammar.jpg"));
            }
            else if (category_code.equals("COUNTRIES"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_countries.jpg"));
            }
            else if (category_code.equals("IRREGULAR"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_irregular.jpg"));
            }
            else if (category_code.equals("CLOTHES"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_clothes.jpg"));
            }
            else if (category_code.equals("SPORTS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_sports.jpg"));
            }
            else if (category_code.equals("HOBBY"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_hobby.jpg"));
            }
            else if (category_code.equals("COMPUTERS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_computers.jpg"));
            }
            else if (category_code.equals("COLORS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_colors.jpg"));
            }
            else if (category_code.equals("BODY"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_body.jpg"));
            }
            else if (category_code.equals("SCIENCE"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_science.jpg"));
            }
            else if (category_code.equals("TRAVEL"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_travel.jpg"));
            }
            else if (category_code.equals("CITY"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_city.jpg"));
            }
            else if (category_code.equals("MUSIC"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_music.jpg"));
            }
            else if (category_code.equals("ANIMALS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_animals.jpg"));
            }
            else if (category_code.equals("EATING"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_eating.jpg"));
            }
            else if (category_code.equals("FEELINGS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_feelings.jpg"));
            }
            else if (category_code.equals("CELEBRATIONS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_celebrations.jpg"));
            }
            else if (category_code.equals("BUSINESS"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_business.jpg"));
            }
            else if (category_code.equals(""))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_all.jpg"));
            }
            else if (category_code.equals("AMERICAN"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_american.jpg"));
            }
            else if (category_code.equals("FREE"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_free.jpg"));
            }
            else if (category_code.equals("NOTCATEGORIZED"))
            {
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_notcategorized.jpg"));
            }
            else
                return new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/Category/category_other.jpg"));

        }

        /// <summary>
        /// Rebuilds the category page of the last opened module. Does nothing while curModuleCode
        /// is null or empty, such as before any module has been opened.
        /// </summary>
        public void loadCategoryPanel() {
            if (this.curModuleCode != null && !MyExtensions.equals(this.curModuleCode, "")) {
                this.loadCategoryPanel(this.curModuleCode);
            }
        }

     
        /// <summary>
        /// First step of opening a module. The code is stored in AppUIUtil.myLearnPlayPanel before
        /// anything else. The four level codes go straight to loadCategoryPanel2. Other modules
        /// first pass runWithDownloadCheck with "MIN": on success they continue to
        /// loadCategoryPanel2, and on error the main list is rebuilt.
        /// </summary>
        public void loadCategoryPanel(String module_code) {
            AppUIUtil.myLearnPlayPanel.curModuleCode = module_code;

            if (isA1A2B1B2(module_code))
            {
                this.loadCategoryPanel2(module_code);
                return;
            }



            // Exceptions raised inside either callback are shown with msgError instead of escaping
            // into the download check.
            Action downloadSuccessAction = () =>
            {
                try
                {
                    this.loadCategoryPanel2(module_code);
                }
                catch (Exception e) { MyUtil.msgError(e); }
            };
            Action downloadErrorAction = () => {
                try
                {
                    this.loadMainPanel();
                }
                catch (Exception e) { MyUtil.msgError(e); }
            };
            AppUIUtil.runWithDownloadCheck(downloadSuccessAction, downloadErrorAction, "MIN");


        }
        /// <summary>
        /// Second step. CUSTOM needs no files, so it goes directly to loadCategoryPanel3. Any other
        /// code is checked with runWithDownloadCheck for that module code, continuing on success
        /// and rebuilding the main list on error. A non-level module therefore passes two checks:
        /// "MIN" first, then its own code.
        /// </summary>
        public void loadCategoryPanel2(String module_code)
        {
            if (module_code.equals(MainPage.CUSTOM))
            {
                // no need to load detail, only loadCategoryPanel3
                this.loadCategoryPanel3(module_code);
                return;
            }

            Action downloadSuccessAction = () =>
            {
                try
                {
                    this.loadCategoryPanel3(module_code);
                }
                catch (Exception e) { MyUtil.msgError(e); }
            };
            Action downloadErrorAction = () => {
                try
                {
                    this.loadMainPanel();
                }
                catch (Exception e) { MyUtil.msgError(e); }
            };
            AppUIUtil.runWithDownloadCheck(downloadSuccessAction, downloadErrorAction, module_code);
            
            
        }
        /// <summary>
        /// Final step: builds and shows the category page. Categories come from
        /// sysDataDb.getLearnCategories and are enriched from the module's own category table. Each
        /// becomes a CategoryListItem in the free list or the paid list, locked unless it is free
        /// or covered by a registration. The page switch and the empty CUSTOM prompt are posted as
        /// separate actions after the page is filled.
        /// </summary>
        public void loadCategoryPanel3(String module_code)
        {
            // perform on the GUI thread!!
            MyUtil.post(new System.Action(() =>
            {
            
                MyWordLearningDbFile wordLearningDbFile = null;
                // Every module except CUSTOM needs a loaded word database. Without one, an error
                // naming the code is shown and no page is opened, so the current page stays on
                // screen.
                if (!module_code.equals(MainPage.CUSTOM))
                {
                    wordLearningDbFile = getWordDb(module_code);
                    if (wordLearningDbFile == null)
                    {

                    MyUtilBase.msgError(LanguageResources.Resources.No_files_are_downloaded_for_the_selected_module_ + " " + module_code);
                        return;
                    }
                }


                // A new page object is built on every call, so nothing from an earlier module
                // carries over.
                MyCategoryPage CatPage = new MyCategoryPage(module_code);

                // CategoryItem receives the paid categories and CategoryItemFree the free ones.
                CatPage.CategoryItem.CategotyItemList.Children.Clear();
                CatPage.CategoryItemFree.CategotyItemList.Children.Clear();



                // A stored "Y" makes all categories be recalculated before they are read. The flag
                // is reset to "N" afterwards so later calls skip the work.
                String needRecalculate = AppUtil.sysDataDb.getProperty("NEED_RECALCULATE_LEARNCATEGORY", "N");
                if (MyExtensions.equals("Y", needRecalculate))
                {
                    MyLearnUtil.recalculateAllCategories(null, true);
                    AppUtil.sysDataDb.setProperty("NEED_RECALCULATE_LEARNCATEGORY", "N");
                }

                String old_module_code = this.curModuleCode;
                // curModuleCode changes here, before the page is shown, and everything below reads
                // the module through it.
                this.curModuleCode = module_code;

                // The current module's data is updated first. For codes that isA1A2B1B2 rejects,
                // every loaded word database is updated as well.
                MyLearnUtil.checkAndUpdateCurrentDb(this.curModuleCode, true);

                if (!isA1A2B1B2(module_code))
                {
                    for (int wi = 0; wi < wlV.size(); wi++)
                    {
                        MyLearnUtil.checkAndUpdateCurrentDb(((MyWordLearningDbFile)MyDbUtil.wlV.get(wi)).getModuleCode(), true);
                    }
            }


                // Registration state that decides locking. For CUSTOM, wordLearningDbFile is null,
                // so everything here keeps its default and the per-category free flag alone
                // decides.
                bool isRegisteredCategories = false;
                bool isSharewarePurchased = false;
                DateTime? sdValid = null;
                DateTime? globalSdValid = null;
                MyVector registeredSharewarecodeV = new MyVector();
                MyVector registeredSharewareExpirationDateV = new MyVector();

                if (wordLearningDbFile != null)
                {
                    isSharewarePurchased = false;
                    // A module with several shareware codes collects each registered code and its
                    // expiration date into two parallel vectors. These are matched per category
                    // below.
                    if (wordLearningDbFile.isSharewareModuleExt())
                    {
                        MyVector sharewareCodeV = wordLearningDbFile.getSharewareTypeExtV();
                        for (int swi = 0; swi < sharewareCodeV.size(); swi++)
                        {
                            String curSharewareCode = (String)sharewareCodeV.get(swi);
                            bool cur_registered = MyRegUtil.myReg.isRegistered(curSharewareCode);
                            DateTime? cur_expirationDate = (DateTime?)MyRegUtil.myReg.getExpirationDate(curSharewareCode);
                            if (cur_registered)
                            {
                                registeredSharewarecodeV.add(curSharewareCode);
                                registeredSharewareExpirationDateV.add(cur_expirationDate);
                            }
                            if (cur_registered) isSharewarePurchased = true;
                            // The expiration date is taken whether or not the code is registered,
                            // and each later non-null date overwrites the earlier one.
                            if (cur_expirationDate != null) globalSdValid = cur_expirationDate;
                        }
                    }
                    else
                    {
                        // A module with a single shareware type sets isRegisteredCategories once.
                        // That value then applies to every paid category of the module.
                        isRegisteredCategories = MyRegUtil.myReg.isRegistered(wordLearningDbFile.getSharewareType());
                        sdValid = (DateTime?)MyRegUtil.myReg.getExpirationDate(wordLearningDbFile.getSharewareType());
                        if (isRegisteredCategories) isSharewarePurchased = true;
                        if (sdValid != null) globalSdValid = sdValid;
                    }
                }
                // Header text of the paid list: Pay_categories, or Purchased_categories when any
                // code is registered, both upper-cased. When an expiration date exists, " - ",
                // Available and the local date string are appended.
                String sdValidStr = MyUtil.fordit("Pay_categories").toUpperCase();
                if (isSharewarePurchased) sdValidStr = MyUtil.fordit("Purchased_categories").toUpperCase();
                if (globalSdValid != null) sdValidStr = sdValidStr + " - " + MyUtil.fordit("Available") + ": " + MyUtilBase.getLocalSystemDateString((Date)globalSdValid.Value);

                CatPage.CategoryItem.CategoryItemTitle.Content = sdValidStr;

                CatPage.CategoryItemFree.CategoryItemTitle.Content = LanguageResources.Resources.Free_categories.toUpperCase();


                String title;
                if (this.curModuleCode.equals(MainPage.CUSTOM))
                {
                    title = LanguageResources.Resources.Own;
                }


                // prevent lock if code does not get out of learnendactivity
                AppUtil.bibleDiscovery.clearFlagKeepScreenOn();






                // Column indexes of the module's category table, where -1 means not looked up or
                // missing. They are read only for real modules, because wordLearningDbFile is null
                // for CUSTOM. english_column_number holds the IS_FREE column. The second name and
                // description columns are NAME_DE and DESCRIPTION_DE in the DEHU build, and
                // NAME_EN and DESCRIPTION_EN otherwise.
                int category_name_column_number = -1;
                int rule_column_number = -1;
                int english_column_number = -1;
                int category_name_column_number2 = -1;
                int category_desc_column_number2 = -1;
                int count_column_number = -1;

                if (!this.curModuleCode.equals(MainPage.CUSTOM))
                {
                    category_name_column_number = wordLearningDbFile.englishCategoryDS.getColumnNumber("NAME");
                    rule_column_number = wordLearningDbFile.englishCategoryDS.getColumnNumber("DESCRIPTION");
                    if (AppConstants.isDEHU_VERSION)
                    {
                        category_name_column_number2 = wordLearningDbFile.englishCategoryDS.getColumnNumber("NAME_DE");
                        category_desc_column_number2 = wordLearningDbFile.englishCategoryDS.getColumnNumber("DESCRIPTION_DE");
                    }
                    else
                    {
                        category_name_column_number2 = wordLearningDbFile.englishCategoryDS.getColumnNumber("NAME_EN");
                        category_desc_column_number2 = wordLearningDbFile.englishCategoryDS.getColumnNumber("DESCRIPTION_EN");
                    }
                    english_column_number = wordLearningDbFile.englishCategoryDS.getColumnNumber("IS_FREE");
                    count_column_number = wordLearningDbFile.englishCategoryDS.getColumnNumber("COUNT");
                }



                bool isCustom = false;
                if (this.curModuleCode.equals(MainPage.CUSTOM))
                {
                    isCustom = true;
                }
                // Base category rows come from sysDataDb for this module, with isCustom true only
                // for CUSTOM. Their category_code, name, description and known columns give the
                // starting values of each item.
                MyDataStore categoryMDS = AppUtil.sysDataDb.getLearnCategories(this.curModuleCode, null, isCustom);
                int code_column_number2_sys = categoryMDS.getColumnNumber("category_code");
                int category_name_column_number2_sys = categoryMDS.getColumnNumber("name");
                int rule_column_number2_sys = categoryMDS.getColumnNumber("description");
                int known_column_number2_sys = categoryMDS.getColumnNumber("known");


                // sumCount totals the word counts of all items built. It is used afterwards only
                // to offer the search panel when CUSTOM has no words.
                int sumCount = 0;
                // Starting at -1 adds one extra first item, All words, ahead of the stored
                // categories.
                for (int i = -1; i < categoryMDS.getRowCount(); i++)
                {
                    String catCode;
                    String catName = "";
                    String catDesc = "";
                    String catIsFree = "N";
                    int catCount = 0;
                    int catKnownCount = 0;

                    if (i == -1)
                    {
                        // The All words item is left out for CUSTOM and for modules with several
                        // shareware codes. Its code is "", so getCategoryResId gives it
                        // category_all. It is never free, and it counts the module's whole word
                        // table and its total known words.
                        if (this.curModuleCode.equals(MainPage.CUSTOM) || (wordLearningDbFile != null && wordLearningDbFile.isSharewareModuleExt())) continue;
                            
                        
                        catCode = "";
                        catName = LanguageResources.Resources.All_words;
                        catDesc = LanguageResources.Resources.All_words_of_all_categories;
                        catIsFree = "N"; // always only purchased ...
                        catCount = wordLearningDbFile.englishWordDS.getRowCount();
                        sumCount += catCount;
                        catKnownCount = AppUtil.sysDataDb.getLearnKnownOrCheckedWordCount(this.curModuleCode, null, null);
                    }
                    else
                    {
                        // Stored values come first. For real modules, name, description, free flag
                        // and count are replaced below when the module's own table contains the
                        // code.
                        catCode = categoryMDS.getStringValueAt(i, code_column_number2_sys);
                        catName = categoryMDS.getStringValueAt(i, category_name_column_number2_sys);
                        catDesc = categoryMDS.getStringValueAt(i, rule_column_number2_sys);
                        // The known count always comes from sysDataDb, even when the other values
                        // are replaced below.
                        catKnownCount = (int)categoryMDS.getIntegerValueAt(i, known_column_number2_sys);



                        int catId;

                        // Own categories are always free, and each one's word count comes from
                        // sysDataDb for its category code.
                        if (MyExtensions.equals(MainPage.CUSTOM, this.curModuleCode))
                        {
                            catIsFree = "Y";
                            catCount = AppUtil.sysDataDb.getLearnCategoryDetailCount(this.curModuleCode, catCode, null);
                        }
                        else
                        {

                            // When getCategoryCodeRowID returns -1, the item keeps the stored name
                            // and description, stays not free ("N") and shows a count of 0.
                            catId = wordLearningDbFile.getCategoryCodeRowID(catCode);
                            if (catId != -1)
                            {
                                catName = wordLearningDbFile.englishCategoryDS.getStringValueAt(catId, category_name_column_number);
                                catDesc = wordLearningDbFile.englishCategoryDS.getStringValueAt(catId, rule_column_number);
                                string languageCode;
                                if (AppConstants.isDEHU_VERSION)
                                { 
                                    languageCode = "de";

                                }
                                else
                                {
                                    languageCode = "en";
                                }
                                // The second-language columns are used only when the current UI
                                // language code equals "de" in the DEHU build, or "en" otherwise,
                                // and both columns exist.
                                if (MyExtensions.equals(MyLanguageUtil.getCurLanguageCode(), languageCode) && category_name_column_number2 != -1 && category_desc_column_number2 != -1)
                                {
                                    catName = wordLearningDbFile.englishCategoryDS.getStringValueAt(catId, category_name_column_number2);
                                    catDesc = wordLearningDbFile.englishCategoryDS.getStringValueAt(catId, category_desc_column_number2);
                                }
                                // In modules with several shareware codes, this value is also
                                // compared against the registered shareware codes below.
                                catIsFree = wordLearningDbFile.englishCategoryDS.getStringValueAt(catId, english_column_number);
                                catCount = (int)wordLearningDbFile.englishCategoryDS.getIntegerValueAt(catId, count_column_number);

                            }
                        }
                        sumCount += catCount;
                        
                    }

                    // Per-item registration for multi-code modules. A category unlocks only when
                    // its IS_FREE value equals one of the registered codes, and then it uses that
                    // code's expiration date. Single-code modules keep the module-wide
                    // isRegisteredCategories set above.
                    if (wordLearningDbFile != null && wordLearningDbFile.isSharewareModuleExt())
                    {
                        // resets for every item

                        isRegisteredCategories = false;
                        sdValid = null;

                        int regNameInd = registeredSharewarecodeV.indexOf(catIsFree);
                        if (regNameInd != -1)
                        {
                            isRegisteredCategories = true;
                            sdValid = (DateTime?)registeredSharewareExpirationDateV.get(regNameInd);

                        }
                    }


                    // An item is locked when it is neither free ("Y") nor registered. The same
                    // condition decides below whether it shows Start or Lock.
                    bool bLock = (!MyExtensions.equals("Y", catIsFree)) && !isRegisteredCategories;

                    // The item is given this page, the module code, its category page and the lock
                    // flag. Title and subtitle are set directly afterwards.
                    CategoryListItem curCategoryItem = new CategoryListItem(catName, catCode, this, module_code, catName, false, bLock, CatPage);
                    curCategoryItem.TitleTextView.Content = catName;
                    curCategoryItem.SubtitleTextView.Text = catDesc;

                    // Same rule as the main list, but written "total /known" with no space after
                    // the slash, e.g. 120 words with 30 known gives "120 /30".
                    string word_countTxt = "";
                    if (catKnownCount > 0 && catKnownCount != catCount)
                    {
                        word_countTxt = catCount + " /" + catKnownCount;
                    }
                    else
                    {
                        word_countTxt = catCount + "";
                    }
                    word_countTxt = word_countTxt + LanguageResources.Resources._word_s_; 

                    curCategoryItem.MainCountTextView.Content = word_countTxt;

                    // A percentage is shown only when something is known. Equal counts give
                    // exactly "100%". Otherwise the ratio is rounded by adding 0.49 and
                    // truncating, then capped at 99, so an unequal count never reads 100%. For
                    // example, 30 of 120 gives 25.0 + 0.49 → 25%, and 999 of 1000 gives 99.9 +
                    // 0.49 = 100.39 → 100, which is capped to 99%.
                    if (catKnownCount > 0)
                    {
                        if (catKnownCount == catCount)
                        {
                            word_countTxt = "100%";
                        }
                        else {
                            int knownPercent = 0;
                            // With known words but a word count of 0, knownPercent takes catCount,
                            // so the label reads "0%".
                            if (catCount == 0)
                            {
                                knownPercent = catCount;
                            }
                            else
                            {
                                knownPercent = (int)(((double)catKnownCount / (double)catCount * 100) + 0.49);
                                
                                // 00000-es miatt...
                                if (knownPercent > 99) knownPercent = 99;
                            }

                                word_countTxt = knownPercent + "%";
                        }
                        
                        curCategoryItem.KnownTextView.Content = word_countTxt;

                    }
                    else {
                        // With nothing known, the percentage label is removed from layout rather
                        // than left blank.
                        curCategoryItem.KnownTextView.Visibility = Visibility.Collapsed;
                    }
                        


                    // The image is chosen by category code alone.
                    curCategoryItem.CategoryImageView.Source = getCategoryResId(catCode);
                    // Free items go to the free list with Start visible. Paid items go to the paid
                    // list and show Start when registered, Lock otherwise. In all three cases the
                    // visible button gets margin 120,70.
                    if (MyExtensions.equals("Y", catIsFree))
                    {
                        CatPage.CategoryItemFree.CategotyItemList.Children.Add(curCategoryItem);
                        // A separator follows every item; the trailing one is removed after the
                        // loop.
                        System.Windows.Controls.Separator sep = new System.Windows.Controls.Separator();
                        sep.Margin = new System.Windows.Thickness(5, 0, 5, 0);
                        CatPage.CategoryItemFree.CategotyItemList.Children.Add(sep);
                        curCategoryItem.StartBtn.Visibility = Visibility.Visible;
                        curCategoryItem.LockBtn.Visibility = Visibility.Hidden;
                        
                            curCategoryItem.StartBtn.Margin = new Thickness(120, 70, 0, 0);
                    }
                    else
                    {
                        CatPage.CategoryItem.CategotyItemList.Children.Add(curCategoryItem);
                        System.Windows.Controls.Separator sep = new System.Windows.Controls.Separator();
                        sep.Margin = new System.Windows.Thickness(5, 0, 5, 0);
                        CatPage.CategoryItem.CategotyItemList.Children.Add(sep);
                        if (isRegisteredCategories)
                        {
                            curCategoryItem.StartBtn.Visibility = Visibility.Visible;
                            curCategoryItem.LockBtn.Visibility = Visibility.Hidden;
                            curCategoryItem.StartBtn.Margin = new Thickness(120, 70, 0, 0);
                        }
                        else
                        {
                            curCategoryItem.StartBtn.Visibility = Visibility.Hidden;
                            curCategoryItem.LockBtn.Visibility = Visibility.Visible;
                            curCategoryItem.LockBtn.Margin = new Thickness(120, 70, 0, 0);
                        }
                    }

                }


                // After Clear, every item is added together with a separator, so the last child of
                // a non-empty list is always a separator. Removing it leaves separators only
                // between items.
                if (CatPage.CategoryItem.CategotyItemList.Children.Count > 0)
                    CatPage.CategoryItem.CategotyItemList.Children.RemoveAt(CatPage.CategoryItem.CategotyItemList.Children.Count - 1);


                if (CatPage.CategoryItemFree.CategotyItemList.Children.Count > 0)
                    CatPage.CategoryItemFree.CategotyItemList.Children.RemoveAt(CatPage.CategoryItemFree.CategotyItemList.Children.Count - 1);

                // CUSTOM shows only the free list, retitled Own_categories, and collapses the paid
                // list. Other modules make the paid list visible and leave the free list as
                // MyCategoryPage sets it.
                if (MyExtensions.equals(MainPage.CUSTOM, this.curModuleCode))
                {
                    CatPage.CategoryItemFree.CategoryItemTitle.Content = LanguageResources.Resources.Own_categories.toUpperCase();
                    CatPage.CategoryItemFree.Visibility = Visibility.Visible;
                    CatPage.CategoryItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    CatPage.CategoryItem.Visibility = Visibility.Visible;
                }

                if (MyExtensions.equals(MainPage.CUSTOM, this.curModuleCode))
                {
                    CatPage.CategoryNameLbl.Content = LanguageResources.Resources.Own_word_lists;
                }
                else
                {
                    // Falls back to the raw module code when no database is loaded, which is only
                    // possible here for CUSTOM's branch partner.
                    CatPage.CategoryNameLbl.Content = wordLearningDbFile ==null? this.curModuleCode: wordLearningDbFile.getModuleName();

                }

                // The page switch and scroll restore are posted as their own action, after every
                // item has been added to the page.
                MyUtil.post(new System.Action(() => {
                    MyPageSwitcher.Switch(CatPage);
                    CatPage.setScrollViewerPosition(CurrentVerticalOffset);                    
                }));

                // For CUSTOM with zero words in total, the user is asked whether to open the
                // search panel. The BackgroundWorker is handed to msgYesNo. Its DoWork only posts
                // loadSearchPanel back through MyUtil.post and reports errors with msgError.
                MyUtil.post(new System.Action(() => {
                    if (MyExtensions.equals(MainPage.CUSTOM, this.curModuleCode) && sumCount == 0)
                    {

                        System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
                        bw.DoWork += (object s, DoWorkEventArgs a) => {

                            try
                            {
                                MyUtil.post(new Action(() => {
                                    AppUtil.bibleDiscovery.loadSearchPanel();
                                }));



                            }
                            catch (Exception ce)
                            {
                                MyUtil.msgError(ce);
                            }
                        };
                        MyUtil.msgYesNo("", LanguageResources.Resources.You_can_make_your_own_word_lists_in_the_search_panel__Do_you_want_to_go_to_the_search_panel_, bw, null);
                    }
                }));


            }));
        }
       

        /// <summary>
        /// Opens a custom content dialog from TormeNiaMain.myDialogManager holding three
        /// LearnButton-styled buttons: login data, sync settings and start sync. Each handler
        /// closes the chooser first. It then runs its action through Dispatcher.Invoke at
        /// ContextIdle priority, which waits for higher-priority dispatcher work such as layout and
        /// rendering, so the close is handled before the next dialog appears.
        /// </summary>
        public void syncChooser()
        {

            MyVector columnNameV = new MyVector();
            columnNameV.Add(LanguageResources.Resources.Login_data);
            columnNameV.Add(LanguageResources.Resources.Settings);
            columnNameV.Add(LanguageResources.Resources.Start_synchronization);

            MyGeneralChooserPanel settingsGrid = new MyGeneralChooserPanel();
            ICustomContentDialog settingsDialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(settingsGrid, Technewlogic.WpfDialogManagement.DialogMode.None);
            // The panel keeps a reference to its own dialog.
            settingsGrid.Dialog = settingsDialog;

            settingsGrid.TitleLbl.Text = LanguageResources.Resources.Please_select_an_operation;
            // The panel's existing buttons are removed so only the three added below remain.
            settingsGrid.ButtonPanel.Children.Clear();
            {
                Button loginButton = new Button();
                // FindResource throws if the LearnButton style cannot be found from this page.
                loginButton.Style = (Style)(this.FindResource("LearnButton"));
                loginButton.Content = LanguageResources.Resources.Login_data;
                loginButton.Click += delegate (Object s1, RoutedEventArgs e1)
                {


                    settingsDialog.Close();
                    // Login returns to the main page first, then shows MyRegCodeLoginDialog. Its
                    // completion action posts a new MySyncStartDialog(false) and reports any
                    // failure with msgError.
                    this.Dispatcher.Invoke(new Action(() => {
                        MyPageSwitcher.BackToMainPage();
                        MyRegCodeLoginDialog dialog = new MyRegCodeLoginDialog(new Action(() => {
                            try
                            {                                
                                MyUtil.post(new Action(() => {
                                    MySyncStartDialog diag = new MySyncStartDialog(false);
                                    diag.show();
                                }));
                            }
                            catch (Exception ex)
                            {
                                MyUtil.msgError(ex);
                            }
                        }));
                        dialog.show();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                };

                settingsGrid.ButtonPanel.Children.Add(loginButton);
            }
            {
                Button settingsButton = new Button();
                settingsButton.Style = (Style)(this.FindResource("LearnButton"));
                settingsButton.Content = LanguageResources.Resources.Settings;
                settingsButton.Click += delegate (Object s1, RoutedEventArgs e1)
                {

                    settingsDialog.Close();
                    // Settings opens MySyncSettingsDialog once the chooser has closed.
                    this.Dispatcher.Invoke(new Action(() => {
                        MySyncSettingsDialog dialog = new MySyncSettingsDialog();
                        dialog.show();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);

                };

                settingsGrid.ButtonPanel.Children.Add(settingsButton);
            }
            {
                Button syncButton = new Button();
                syncButton.Style = (Style)(this.FindResource("LearnButton"));
                syncButton.Content = LanguageResources.Resources.Start_synchronization;
                syncButton.Click += delegate (Object s1, RoutedEventArgs e1)
                {


                    settingsDialog.Close();
                    // Start calls MySyncDisplayThread.startSync(false) once the chooser has
                    // closed.
                    this.Dispatcher.Invoke(new Action(() => {
                        MySyncDisplayThread.startSync(false);
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);

                };

                settingsGrid.ButtonPanel.Children.Add(syncButton);
            }

            // Show is called last, after every button and handler is in place.
            settingsDialog.Show();
        }

    }
}

/*
 * Keeps a static history of the pages shown (UserControlList) and drives navigation through the
 * PageSwitcher host. Switch pushes a page and shows it, and GetCurrentPage classifies the last
 * entry. The BackTo methods trim the history back to the main page instance, and BackToPrevousPage
 * pops one entry. Before leaving a learn-play panel they stop or pause its audio. The history,
 * AppUIUtil.mySearchPanel and AppUtil.mainPageInstance are shared by all these methods, and
 * PageSwitcher must be assigned before any of them run.
 */
using TormeNia.Main;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TormeNia.Main
{
    using LanguageResources;
    using Technewlogic.WpfDialogManagement;
    using System.Windows.Controls;
    using Technewlogic.WpfDialogManagement.DialogProviders;

    public static class MyPageSwitcher
    {
        public static TormeNiaMain PageSwitcher;

        #region pagelist

        /// <summary>
        /// Felhasznaloi feluletek
        /// </summary>
        public enum UserPages
        {
            MAIN_PAGE,
            CATEGORY_PAGE,
            LEARN_PLAY_PAGE,
            SEARCH_PAGE,
            OTHER
        };

        /// <summary>
        /// The value is 0 because MAIN_PAGE is the enum's first member.
        /// </summary>
        public const int MAIN_PAGE = (int)UserPages.MAIN_PAGE;

        /// <summary>
        /// A megjelenitett UserControl-ok listaja. (Minden megjelenes, UserControl navigalasa 1 elemmel no a listaban)
        /// </summary>
        private static List<UserControl> UserControlList = new List<UserControl>();

        /// <summary>
        /// Navigalas az alkalmazasban, egy meghatarozott UserControl-ra
        /// </summary>
        /// <param name="newPage">Navigalusi UserControl</param>
        public static void Switch(UserControl newPage)
        {
            if (newPage is MySearchPage)
            {
				// The search page is remembered so that BackToSearchPage can reuse this instance.
				AppUIUtil.mySearchPanel = (MySearchPage)newPage;
            }
            // The page is added before navigating, so GetCurrentPage already reports the new page.
            UserControlList.Add(newPage);
            PageSwitcher.Navigate(newPage);
        }

        /// <summary>
        /// Aktualis felhasznaloi felulet visszaadasa
        /// </summary>
        /// <returns>aktualis felulet</returns>
        public static UserPages GetCurrentPage()
        {
            // Last() throws InvalidOperationException on an empty history, so every BackTo method
            // needs at least one entry. Any type not matched below is reported as OTHER.
            UserControl currentUC = UserControlList.Last();
            if (currentUC is MyCategoryPage)
            {
                return UserPages.CATEGORY_PAGE;
            }
            if (currentUC is MyLearnPlayPanel)
            {
                return UserPages.LEARN_PLAY_PAGE;
            }
            if (currentUC is MySearchPage)
            {
                return UserPages.SEARCH_PAGE;
            }
            if (currentUC is MainPage)
            {
                return UserPages.MAIN_PAGE;
            }
            return UserPages.OTHER;
        }
        #endregion

        #region backTo

        /// <summary>
        /// Visszalepes az alkalmazasban, a fo feluletre, a fo felulet ujratoltesevel.
        /// </summary>
        public static void BackToMainPageWithReload()
        {
            // The reload runs first because BackToMainPage does nothing further when the main page
            // is already current. In that case the reload alone refreshes it.
            AppUtil.mainPageInstance.loadMainPanel();
            BackToMainPage();
        }

        /// <summary>
        /// Visszalepes az alkalmazasban, a fo feluletre.
        /// </summary>
        public static void BackToMainPage()
        {
            UserPages page = GetCurrentPage();
            
            // resetMP3Player casts to MyLearnPlayPanel, so it is only called when the current page
            // is learn-play.
            if(page == UserPages.LEARN_PLAY_PAGE)
            {
                // mp3 player reset
                resetMP3Player(UserControlList.Last());
            }

            // The history collapses to just the main page. A later BackToPrevousPage then sees one
            // entry and offers to exit.
            if (page != UserPages.MAIN_PAGE)
            {
                UserControlList.Clear();
                UserControlList.Add(AppUtil.mainPageInstance);

                PageSwitcher.Navigate(AppUtil.mainPageInstance);
            }
        }

        /// <summary>
        /// Visszalepes az alkalmazasban, a tanulas-kerdezz felulethez.
        /// </summary>
        public static void BackToLearnCheckPage()
        {
            UserPages page = GetCurrentPage();

            if (page == UserPages.LEARN_PLAY_PAGE)
            {
                // mp3 player reset
                resetMP3Player(UserControlList.Last());
            }


            // If the category page is already current, nothing happens. From the main page the
            // history is kept, and from any other page it is reset to the main page alone. The
            // category panel is then loaded through the main page instance instead of through
            // Switch.
            if (page != UserPages.CATEGORY_PAGE)
            {
                if (page == UserPages.MAIN_PAGE)
                {
                    //csak UserControlList torles nelkul
                }
                else
                {
                    UserControlList.Clear();
                    UserControlList.Add(AppUtil.mainPageInstance);
                }
                AppUtil.mainPageInstance.loadCategoryPanel();
            }
        }

        /// <summary>
        /// Visszalepes az alkalmazasban, a kereso felulethez.
        /// </summary>
        public static void BackToSearchPage()
        {
            UserPages page = GetCurrentPage();
            
            // The search page is created here if none has been shown yet.
            if(AppUIUtil.mySearchPanel == null)
            {
                AppUIUtil.mySearchPanel = new MySearchPage();
            }

            //Kereso oldal
            if (page == UserPages.LEARN_PLAY_PAGE)
            {
                // mp3 player pause
                pauseMP3Player(UserControlList.Last());

                // Coming from learn-play, the audio is only paused, and the panel stays in the
                // history under the search page. Going back therefore returns to that paused
                // panel.
                Switch(AppUIUtil.mySearchPanel);
            }
            else
            {
                if(page != UserPages.SEARCH_PAGE)
                {
                    if (page == UserPages.MAIN_PAGE)
                    {
                        //csak UserControlList torles nelkul
                    }
                    else
                    {
                        // For example, [Main, Category, Other] becomes [Main], and Switch then
                        // makes it [Main, Search].
                        UserControlList.Clear();
                        UserControlList.Add(AppUtil.mainPageInstance);
                    }
                    Switch(AppUIUtil.mySearchPanel);
                }
            }
        }
        #endregion

        #region backToPrevious

        /// <summary>
        /// Felhasznaloi felulet tortenet kezelese, korabbi oldalra lepes
        /// </summary>
        public static void BackToPrevousPage()
        {
            // With a single entry there is nothing to go back to, so the user is asked to exit.
            // Yes shuts the application down and No only closes the dialog.
            if (UserControlList.Count == 1)
            {
                var Dialog = TormeNiaMain.myDialogManager.CreateMessageDialog(Resources.Are_you_sure_that_you_want_to_exit_, Resources.Exit, DialogMode.YesNo);
                Dialog.YesText = Resources.Yes;
                Dialog.NoText = Resources.No;
                Dialog.Yes = () =>
                {
                    System.Windows.Application.Current.Shutdown();
                };
                Dialog.No = () =>
                {
                    Dialog.Close();
                };
                Dialog.Show();
            }
            else
            {
                UserControl currentUC = UserControlList.Last();
                if (currentUC is MyLearnPlayPanel)
                {
                    // The audio is stopped before the panel is dropped from the history.
                    resetMP3Player(currentUC);
                }

                UserControlList.RemoveAt(UserControlList.Count - 1);

                UserControl previousUC = UserControlList.Last();
                if (previousUC is MyCategoryPage)
                {
                    // The category entry is popped as well and rebuilt through the main page. For
                    // example, [Main, Category, LearnPlay] ends as [Main] before loadCategoryPanel
                    // runs, and PageSwitcher is not called here.
                    UserControlList.RemoveAt(UserControlList.Count - 1);

                    AppUtil.mainPageInstance.loadCategoryPanel();
                    return;
                }

                // The main page is reloaded before it is shown again.
                if(previousUC is MainPage)
                {
                    ((MainPage)previousUC).loadMainPanel();
                    PageSwitcher.Navigate(previousUC);
                }
                else
                {
                    PageSwitcher.Navigate(previousUC);
                }
            }
        }
        #endregion

        #region helpers

        /// <summary>
        /// If audio is playing, pausePlayPlus toggles the panel's play/pause state first. Then
        /// playback is stopped and the media player closed. A control that is not a
        /// MyLearnPlayPanel throws InvalidCastException.
        /// </summary>
        private static void resetMP3Player(UserControl uc)
        {
            if (((MyLearnPlayPanel)uc).myPlayMp3.isPlaying())
            {
                // state -->  play / pause
                ((MyLearnPlayPanel)uc).pausePlayPlus();
            }
            // mp3 player reset
            ((MyLearnPlayPanel)uc).myPlayMp3.stopPlay();
            ((MyLearnPlayPanel)uc).myPlayMp3.mediaPlayer.Close();
        }

        /// <summary>
        /// Unlike resetMP3Player, this leaves the media player open, and it acts only while audio
        /// is playing.
        /// </summary>
        private static void pauseMP3Player(UserControl uc)
        {
            if (((MyLearnPlayPanel)uc).myPlayMp3.isPlaying())
            {
                ((MyLearnPlayPanel)uc).pausePlayPlus();
                ((MyLearnPlayPanel)uc).myPlayMp3.pausePlay();
            }
        }
        #endregion

        #region Close

        /// <summary>
        /// Only exact type matches count, so subclasses of the given type are not found.
        /// </summary>
        private static bool IsUserControlInList(Type userControl)
		{
            foreach (var uc in UserControlList)
            {
                if (uc.GetType().Equals(userControl))
                {
                    return true;
                }
            }

			return false;
		}

        /// <summary>
        /// Pops entries until one whose exact type is toPage is last, then shows it. For example,
        /// [Main, Search, Other] with toPage MainPage ends as [Main]. If no entry matches, the
        /// history empties and nothing is shown, and the main panel is reloaded only when leaving
        /// the search page.
        /// </summary>
        private static void BackToPage(Type currentPage, Type toPage)
        {
            while(UserControlList.Count > 0)
            {
                var lastPage = UserControlList.Last();
                var lastPageType = lastPage.GetType();

                if (lastPageType.Equals(toPage))
                {
                    if(currentPage == typeof(MySearchPage))
                    {
                        if (lastPage is MainPage)
                        {
                            AppUtil.mainPageInstance.loadMainPanel();
                        }
                    }

                    PageSwitcher.Navigate(lastPage);

                    break;
                }
                else
                {
                    UserControlList.RemoveAt(UserControlList.Count - 1);
                }
            }      
        }

        
        #endregion
    }
}

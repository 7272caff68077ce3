/*
 * Top bar user control that sets its launcher icon and title from the first true AppConstants
 * language flag, falling back to the enhu assets, and routes its buttons: back goes to
 * MyPageSwitcher, search to AppUtil.bibleDiscovery, menu toggles the sliding panel of the hosting
 * page held in ParentControl. On the learn-play panel, opening the menu pauses running mp3
 * playback and closing it resumes only playback this bar paused, tracked by IsPausedPlaying.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TormeNia.Main {
    public partial class MenuBar : UserControl {
        
        /// <summary>
        /// Set by the hosting page; when null or of an unlisted type, the menu button does nothing.
        /// </summary>
        public UserControl ParentControl { get; set; }
        /// <summary>
        /// True only between this bar pausing playback on menu open and resuming it on close, so a
        /// pause made elsewhere is not undone.
        /// </summary>
        public bool IsPausedPlaying = false;

        public MenuBar() {
            this.InitializeComponent();

            // Flags are tested in this order and the first true one wins.
            if (AppConstants.isENRU_VERSION) {
                this.LauncherImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/ic_launcher_enru.png"));
                this.Title.Content = LanguageResources.Resources.app_name_enru;

            } else if (AppConstants.isENDE_VERSION) {
                this.LauncherImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/ic_launcher_ende.png"));
                this.Title.Content = LanguageResources.Resources.app_name_ende;

            } else if (AppConstants.isENSK_VERSION) {
                this.LauncherImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/ic_launcher_ensk.png"));
                this.Title.Content = LanguageResources.Resources.app_name_ensk;

            } else if (AppConstants.isDEHU_VERSION) {
                this.LauncherImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/ic_launcher_dehu.png"));
                this.Title.Content = LanguageResources.Resources.app_name_dehu;

            } else {
                this.LauncherImage.Source = new BitmapImage(new Uri("pack://application:,,,/TormeNia;component/Images/ic_launcher_enhu.png"));
                this.Title.Content = LanguageResources.Resources.app_name_enhu;
            }
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e) {
            MyPageSwitcher.BackToPrevousPage();
        }

        private void Button_Click_Search(object sender, RoutedEventArgs e) {
            AppUtil.bibleDiscovery.loadSearchPanel();
        }

        private void Button_Click_Menu(object sender, RoutedEventArgs e) {

            if (ParentControl is MainPage) {
                ((MainPage) ParentControl).MySlidingPanel.showHidePanel(((MainPage) ParentControl).MenuBackground);

            } else if (ParentControl is MyCategoryPage) {
                ((MyCategoryPage) ParentControl).MySlidingPanel.showHidePanel(((MyCategoryPage) ParentControl).MenuBackground);

            } else if (ParentControl is MyLearnPlayPanel) {
                // Read before toggling, so false means this click is opening the menu.
                bool isOpened = ((MyLearnPlayPanel) ParentControl).MySlidingPanel.expanded;
                ((MyLearnPlayPanel) ParentControl).MySlidingPanel.showHidePanel(((MyLearnPlayPanel) ParentControl).MenuBackground);

                // Opening: pause only if something is playing now, and record that the pause came
                // from here.
                if (!isOpened) {
                    if (((MyLearnPlayPanel) ParentControl).myPlayMp3 != null && ((MyLearnPlayPanel) ParentControl).myPlayMp3.isPlaying()) {
                        IsPausedPlaying = true;
                        ((MyLearnPlayPanel) ParentControl).myPlayMp3.pausePlay();
                    }

                } else if (IsPausedPlaying && ((MyLearnPlayPanel) ParentControl).myPlayMp3 != null && ((MyLearnPlayPanel) ParentControl).myPlayMp3.isPausedPlaying) {
                    // Cleared before resuming so a later close without a new pause does not
                    // restart playback.
                    IsPausedPlaying = false;
                    ((MyLearnPlayPanel) ParentControl).myPlayMp3.startPausedPlay();
                }

            } else if (ParentControl is MySearchPage) {
                ((MySearchPage) ParentControl).MySlidingPanel.showHidePanel(((MySearchPage) ParentControl).MenuBackground);
            }
        }
    }
}

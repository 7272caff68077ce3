/*
 * Shows one category as a user control: the constructor stores the category code, shows it as the
 * heading, hands the shared menubar a reference to this page, and shows its search button.
 * Clicking the menu background toggles the sliding panel, and setScrollViewerPosition restores an
 * earlier scroll offset.
 */
using System.Windows;


using System.Windows.Controls;
using System.Windows.Input;




namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MyCategoryPage.xaml
    /// </summary>
    public partial class MyCategoryPage : UserControl
    {
        string CategoryCode;
        public MyCategoryPage(string CategoryCode)
        {
            InitializeComponent();
            this.CategoryCode = CategoryCode;
            MyMenubar.ParentControl = this;
            MyMenubar.SearchBtn.Visibility = System.Windows.Visibility.Visible;
            // Places the back button in column 9 of the menubar's grid for this page.
            Grid.SetColumn(MyMenubar.BackBtn, 9);

            CategoryNameLbl.Content = CategoryCode;
        }
        private void MenuBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MySlidingPanel.showHidePanel(MenuBackground);
        }
        public void setScrollViewerPosition(double CurrentVerticalOffset)
        {
            // Offsets of zero or below are skipped, so the viewer stays at its top.
            if (CurrentVerticalOffset > 0)
            {
                ScrollViewer.ScrollToVerticalOffset(CurrentVerticalOffset);
                ScrollViewer.UpdateLayout();
            }
        }
    }

}

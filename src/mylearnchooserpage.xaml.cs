/*
 * Lets the user pick one of three learning modes inside a custom content dialog by turning each
 * button into a dialog result: the quick button gives Yes, the learn button No, and the example
 * button Cancel.
 */
using Technewlogic.WpfDialogManagement;
using System.Windows;
using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;



namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for MyLearnChooserPage.xaml
    /// </summary>




    public partial class MyLearnChooserPage : UserControl
    {
        public MyLearnChooserPage()
        {
            InitializeComponent();

            // The close button closes the dialog without any of the three choices.
            CloseBtn.Click += (s, a) => { Dialog.Close(); };


            LearnQuickButton.Click += (object s, RoutedEventArgs e) =>
            {
                Dialog.Yes();
            };

            LearnButton.Click += (object s, RoutedEventArgs e) =>
            {
                Dialog.No();
            };

            LearnExampleButton.Click += (object s, RoutedEventArgs e) =>
            {
                Dialog.Cancel();
            };

        }
        /// <summary>
        /// Read only when a button is clicked, so the host must assign it before the dialog is
        /// shown, not necessarily in the constructor.
        /// </summary>
        public ICustomContentDialog Dialog { get; set; }

    }
}

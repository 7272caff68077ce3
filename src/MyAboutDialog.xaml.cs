using System.Windows.Controls;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// Shows the program and licence text (plain text with line breaks) under the About caption.
    /// </summary>
    public partial class MyAboutDialog : UserControl
    {
        public MyAboutDialog()
        {
            InitializeComponent();
        }

        public void showDialog(string text)
        {
            AboutTextView.Text = text;
            ICustomContentDialog dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, LanguageResources.Resources.About, DialogMode.Ok);
            dialog.Ok = () => { dialog.Close(); };
            dialog.Show();
        }
    }
}

using System.Windows.Controls;
using Technewlogic.WpfDialogManagement;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// Shows the program and licence text, an HTML document, formatted under the About caption.
    /// </summary>
    public partial class MyAboutDialog : UserControl
    {
        public MyAboutDialog()
        {
            InitializeComponent();
        }

        public void showDialog(string text)
        {
            MyDocument.fromHtml(text, AboutTextView);
            ICustomContentDialog dialog = TormeNiaMain.myDialogManager.CreateCustomContentDialog(this, LanguageResources.Resources.About, DialogMode.Ok);
            dialog.Ok = () => { dialog.Close(); };
            dialog.Show();
        }
    }
}

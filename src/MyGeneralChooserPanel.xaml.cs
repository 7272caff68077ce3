using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// A title and the buttons the caller adds to ButtonPanel, shown in a custom-content dialog.
    /// </summary>
    public partial class MyGeneralChooserPanel : UserControl
    {
        public MyGeneralChooserPanel()
        {
            InitializeComponent();

            CloseBtn.Click += (s, a) => { Dialog.Close(); };
        }

        /// <summary>
        /// Must be set before the close button is clicked.
        /// </summary>
        public ICustomContentDialog Dialog { get; set; }
    }
}

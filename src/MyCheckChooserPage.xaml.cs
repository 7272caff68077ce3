using System.Windows.Controls;
using Technewlogic.WpfDialogManagement.Contracts;

namespace TormeNia.Main
{
    /// <summary>
    /// Chooses the checking mode: Yes checks the words, No checks the example sentences.
    /// </summary>
    public partial class MyCheckChooserPage : UserControl
    {
        public MyCheckChooserPage()
        {
            InitializeComponent();

            CloseBtn.Click += (s, a) => { Dialog.Close(); };
            CheckWordsButton.Click += (s, a) => { Dialog.Yes(); };
            CheckExampleButton.Click += (s, a) => { Dialog.No(); };
        }

        /// <summary>
        /// Must be set before any button is clicked.
        /// </summary>
        public ICustomContentDialog Dialog { get; set; }
    }
}

using System.Windows.Controls;

namespace TormeNia.Main
{
    /// <summary>
    /// One computer registered under a product number, with the button that removes it.
    /// </summary>
    public partial class ComputerListItem : UserControl
    {
        public ComputerListItem()
        {
            InitializeComponent();
        }
    }
}

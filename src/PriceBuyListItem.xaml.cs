using System.Windows.Controls;

namespace TormeNia.Main
{
    /// <summary>
    /// Interaction logic for PriceBuyListItem.xaml
    /// </summary>
    public partial class PriceBuyListItem : UserControl
    {
        public PriceBuyListItem()
        {
            // Named elements such as PayItemPriceTextView stay null until this call.
            InitializeComponent();
        }
    }
}

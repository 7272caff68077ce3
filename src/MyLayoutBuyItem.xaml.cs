using System.Windows.Controls;

namespace TormeNia.Main
{
    /// <summary>
    /// One offer of the purchase list: title, description, price button and level badges.
    /// </summary>
    public partial class MyLayoutBuyItem : UserControl
    {
        public MyLayoutBuyItem()
        {
            InitializeComponent();
        }
    }
}

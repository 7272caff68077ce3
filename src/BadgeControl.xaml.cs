using System.Windows.Controls;

namespace TormeNia.Main
{
    /// <summary>
    /// Round count badge; the count is set through BadgeText.Content.
    /// </summary>
    public partial class BadgeControl : UserControl
    {
        public BadgeControl()
        {
            InitializeComponent();
        }
    }
}

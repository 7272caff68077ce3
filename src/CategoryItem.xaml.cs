using System.Windows.Controls;

namespace TormeNia.Main
{
    /// <summary>
    /// A titled list of category tiles; MyCategoryPage holds one for the free and one for the
    /// other categories.
    /// </summary>
    public partial class CategoryItem : UserControl
    {
        public CategoryItem()
        {
            InitializeComponent();
        }
    }
}

/*
 * List item control whose constructor loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace TormeNia.Main
{
  public partial class ProductNumberListItem : UserControl
  {
    public ProductNumberListItem()
    {
      InitializeComponent();
    }
  }
}

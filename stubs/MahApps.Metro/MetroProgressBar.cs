// Stand-in for the MahApps.Metro package, which can't be had here: only MetroProgressBar, the one
// MahApps control the program uses (MyUpdateDialog.xaml), as a plain WPF ProgressBar.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro
{
}

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }
}

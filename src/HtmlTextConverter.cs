using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TormeNia.Main
{
    /// <summary>
    /// Shows a bound HTML text (the search results' words and examples, with their &lt;b&gt;
    /// highlights and &lt;br&gt; breaks) as a TextBlock rendered by MyDocument.fromHtml.
    /// </summary>
    public class HtmlTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap };
            MyDocument.fromHtml((string)value, text);
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

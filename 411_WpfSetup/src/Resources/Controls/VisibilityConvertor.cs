/*
 * Binding converter that maps null to Collapsed and any other value, including false or an empty
 * string, to Visible. ConvertBack returns null for every input.
 */
using System.Windows;
using System.Windows.Data;

namespace WpfSetup.Resources.Controls
{
    public class VisibilityConvertor : IValueConverter
    {
        public object Convert(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

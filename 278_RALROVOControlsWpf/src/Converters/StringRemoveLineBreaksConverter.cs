/*
 * Flattens an object's text onto one line for display by dropping or joining a few fixed markers,
 * removing carriage returns, turning each line feed into a " » " separator and each tab into a
 * space, then trimming.
 */
using System;
using System.Globalization;

namespace RALROVO.Controls.Wpf.Converters
{
    public class StringRemoveLineBreaksConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return value;

            string text = value.ToString();

            // Markers are matched with their trailing "\n", so they must be replaced before line
            // feeds are; for example "NEW:\nabc\r\ndef" becomes "NEW: abc » def".
            text = text.Replace("MAIL MESSAGE BODY\n/\n", "");
            text = text.Replace("NEW:\n", "NEW: ");
            text = text.Replace("OLD:\n", "OLD: ");
            text = text.Replace("ACT:\n", "ACT: ");

            text = text.Replace("\r", "");
            text = text.Replace("\n", " » ");
            text = text.Replace("\t", " ");
            text = text.Trim();

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

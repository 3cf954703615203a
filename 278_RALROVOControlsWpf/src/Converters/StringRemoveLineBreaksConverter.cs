using System;
using System.Globalization;

namespace RALROVO.Controls.Wpf.Converters
{
    public class StringRemoveLineBreaksConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return value;

            string str = value.ToString();

            // The labelled replacements must run before the bare "\n" replacement, otherwise their
            // newlines would already be turned into " » " and these patterns would never match.
            str = str.Replace("MAIL MESSAGE BODY\n/\n", "");
            str = str.Replace("NEW:\n", "NEW: ");
            str = str.Replace("OLD:\n", "OLD: ");
            str = str.Replace("ACT:\n", "ACT: ");

            // Removing "\r" first makes "\r\n" yield a single " » " rather than a stray carriage
            // return plus separator.
            str = str.Replace("\r", "");
            str = str.Replace("\n", " » ");
            str = str.Replace("\t", " ");
            str = str.Trim();

            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

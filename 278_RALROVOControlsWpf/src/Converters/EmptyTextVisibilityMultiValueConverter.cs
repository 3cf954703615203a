/*
 * Maps a multi-binding's values to Visible when at least one of them holds non-blank text and to
 * Collapsed otherwise; a "true" parameter inverts the result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{

    [ValueConversion(typeof(string), typeof(Visibility))]
    public class EmptyTextVisibilityMultiValueConverter : IMultiValueConverter
    {

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            bool allFlip = false;
            bool match = false;

            if (values == null || values.Length == 0)
            {
                match = false;
            }
            else
            {
                // A value counts only if it is not DependencyProperty.UnsetValue, not null and its
                // ToString() is not blank; e.g. {null, " ", "a"} matches because of "a".
                match = values.Where(x => x != DependencyProperty.UnsetValue && x != null && !string.IsNullOrWhiteSpace(x.ToString())).Count() > 0;
            }

            // Case-insensitive, so "TRUE" also inverts; any other parameter, including null,
            // leaves the result as is.
            if (parameter != null && string.Equals(parameter.ToString(), "true", StringComparison.InvariantCultureIgnoreCase))
            {
                allFlip = true;
            }

            if (allFlip)
            {
                match = !match;
            }

            return match ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

    }

}

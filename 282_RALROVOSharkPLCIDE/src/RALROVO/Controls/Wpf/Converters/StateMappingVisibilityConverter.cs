/*
 * Shows an element only when the bound StateMappingType matches the converter parameter by name,
 * ignoring case, and collapses it otherwise; converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.Controls.Wpf.Converters
{
    [ValueConversion(typeof(StateMappingType), typeof(System.Windows.Visibility))]
    public class StateMappingVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a StateMappingType, or a null parameter, falls through to
            // Collapsed; parameter "mask" matches Mask.
            if (value is StateMappingType mappingType && parameter != null)
                if (String.Equals(mappingType.ToString().ToLowerInvariant(), parameter.ToString().ToLowerInvariant()))
                    return System.Windows.Visibility.Visible;

            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

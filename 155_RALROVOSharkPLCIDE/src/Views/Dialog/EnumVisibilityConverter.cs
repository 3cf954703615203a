/*
 * Shows an element only when an enum value equals the member named by the converter parameter;
 * otherwise the element is hidden.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class EnumVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            // Uses Hidden rather than Collapsed, so the element keeps its layout space.
            return Enum.Parse(value.GetType(), parameterString).Equals(value) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion back is not supported and yields null.
            return null;
        }
    }
}

/*
 * Binds an enum property to a boolean, with the converter parameter naming the enum member that
 * means true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // Values not defined in their enum, such as an unnamed combination, give UnsetValue
            // instead of a comparison.
            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;


            // Parses the parameter as a member of the value's own enum type, so the name must
            // match a member of that type.
            return Enum.Parse(value.GetType(), parameterString).Equals(value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // Only true produces a value. False returns Binding.DoNothing, so clearing one option
            // leaves the source as it was.
            if (value != null && value is bool && ((bool)value))
            {
                return Enum.Parse(targetType, parameterString);
            }
            return Binding.DoNothing;
        }
    }
}

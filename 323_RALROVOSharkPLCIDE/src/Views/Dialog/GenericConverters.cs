/*
 * WPF value converters that compare a bound enum value with an enum member name given as
 * ConverterParameter. One yields a boolean for radio buttons, the other a visibility.
 */
using System;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                               object parameter,
                               System.Globalization.CultureInfo culture)
        {
            // Without a string parameter, or with a value that is no defined member, UnsetValue
            // makes the binding fall back to its default.
            string enumString = parameter as string;
            if (enumString == null)
                return System.Windows.DependencyProperty.UnsetValue;

            if (!Enum.IsDefined(value.GetType(), value))
                return System.Windows.DependencyProperty.UnsetValue;

            // Example: the value MbusAddressType.Primary with the parameter "Primary" gives true.
            object enumValue = Enum.Parse(value.GetType(), enumString);

            return enumValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType,
                                   object parameter,
                                   System.Globalization.CultureInfo culture)
        {
            string enumString = parameter as string;
            if (enumString == null)
                return System.Windows.DependencyProperty.UnsetValue;

            // Only a checked box writes back, as the parsed member of the target type. Unchecking
            // returns Binding.DoNothing, so the source keeps the value set by the newly checked
            // button.
            if ((value != null) && (value is bool) && (bool)value)
            {
                return Enum.Parse(targetType, enumString);
            }
            else return Binding.DoNothing;
        }
    }
    public class EnumVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                               object parameter,
                               System.Globalization.CultureInfo culture)
        {
            string enumString = parameter as string;
            if (enumString == null)
                return System.Windows.DependencyProperty.UnsetValue;

            if (!Enum.IsDefined(value.GetType(), value))
                return System.Windows.DependencyProperty.UnsetValue;

            object enumValue = Enum.Parse(value.GetType(), enumString);

            // Values that do not match give Hidden, which keeps the element's layout space, unlike
            // Collapsed.
            return enumValue.Equals(value) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// One-way only: nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
                                   object parameter,
                                   System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

}

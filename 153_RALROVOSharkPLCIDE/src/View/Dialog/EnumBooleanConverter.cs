/*
 * Binds an enum property to a group of boolean controls, such as radio buttons, where each control
 * names one enum member in its converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    public class EnumBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Returns true when the value equals the member named by the parameter, for example
        /// Semicolon against "Semicolon". A non-string parameter or an undefined enum value gives
        /// UnsetValue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string param = parameter as string;
            if (param == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (!Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }

            object paramValue = Enum.Parse(value.GetType(), param);
            return paramValue.Equals(value);
        }

        /// <summary>
        /// Only a true input sets the named member. False returns Binding.DoNothing, so unchecking
        /// one control leaves the value set by the checked one.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string param = parameter as string;
            if (param == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (value != null && value is bool && ((bool)value))
            {
                return Enum.Parse(targetType, param);
            }

            return Binding.DoNothing;
        }
    }
}

/*
 * Multiplies a bound numeric value by the converter parameter and rounds to a whole number, with
 * halves going away from zero. A null or unset value, a null parameter, or a value that can't be
 * converted yields UnsetValue, so the binding falls back to its fallback value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    [ValueConversion(typeof(double), typeof(double), ParameterType = typeof(double))]
    public sealed class MultiplyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
                return DependencyProperty.UnsetValue;

            if (parameter == null)
                return DependencyProperty.UnsetValue;

            try
            {
                // Invariant culture lets a string parameter such as "0.5" parse the same under any
                // UI culture; e.g. 7 × 0.5 = 3.5 rounds to 4.
                double val = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                double param = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                return Math.Round(val * param, MidpointRounding.AwayFromZero);
            }
            catch (Exception exc) when (exc is FormatException || exc is InvalidCastException || exc is OverflowException)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

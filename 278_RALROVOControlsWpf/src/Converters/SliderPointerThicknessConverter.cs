/*
 * Scales a bound value by the parameter to get a slider pointer thickness. The result is rounded
 * to two decimals, with halves going away from zero, and is never below 4. Missing, null or
 * unconvertible input yields UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    [ValueConversion(typeof(double), typeof(double), ParameterType = typeof(double))]
    public sealed class SliderPointerThicknessConverter : IValueConverter
    {
        /// <summary>
        /// Floor for the result; e.g. 10 × 0.3 = 3 is raised to 4, while 20 × 0.3 = 6 is kept.
        /// </summary>
        private const double k_MinThickness = 4;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue)
                return DependencyProperty.UnsetValue;

            if (parameter == null)
                return DependencyProperty.UnsetValue;

            // Only format, cast and overflow failures map to UnsetValue; any other exception
            // propagates to the binding engine.
            try
            {
                double val = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                double param = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                // Rounding happens before the floor, so 3.996 first becomes 4.00 and then passes
                // the floor unchanged.
                double computedThickness = Math.Round(val * param, 2, MidpointRounding.AwayFromZero);
                return Math.Max(k_MinThickness, computedThickness);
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

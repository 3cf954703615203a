using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.Controls.Wpf.Converters
{
    /// <summary>
    /// Defines a multi value converter that returns the first non-null input as its output.
    /// </summary>
    public class FirstNonNullMultiValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a set of values produced by the source of a multi-binding into a single value that is passed to the target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the multi-binding have produced.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">Culture information.</param>
        /// <returns>
        /// A <see cref="T:System.Object" /> Returns the output object after converting the input objects listed in values.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Scans in binding order, so the earliest source with a value wins; a null-valued
            // binding yields to the next. DependencyProperty.UnsetValue is not null and is
            // returned like any other value.
            for (int i = 0; i < values.Length; ++i)
                if (values[i] != null)
                    return values[i];

            // Reached when every source is null or the array is empty; the target then receives
            // null.
            return null;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">Culture information.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way only; a TwoWay or OneWayToSource multi-binding that uses it
            // throws here.
            throw new NotImplementedException();
        }
    }
}

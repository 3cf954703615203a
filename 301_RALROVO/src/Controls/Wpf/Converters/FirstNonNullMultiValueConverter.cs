/*
 * Multi-binding converter that yields the first non-null bound value, scanning left to right, or
 * null when every value is null or none are given; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JetBrains.Annotations;

namespace RALROVO.Controls.Wpf.Converters
{
    public class FirstNonNullMultiValueConverter : IMultiValueConverter
    {
        public object Convert([NotNull] object[] values, [CanBeNull] Type targetType, [CanBeNull] object parameter, [CanBeNull] CultureInfo culture)
        {
            // WPF passes DependencyProperty.UnsetValue for unresolved bindings; it is not null, so
            // it is returned if it comes first.
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                {
                    return values[i];
                }
            }
            return null;
        }

        public object[] ConvertBack(
            [CanBeNull] object value,
            [CanBeNull] Type[] targetTypes,
            [CanBeNull] object parameter,
            [CanBeNull] CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

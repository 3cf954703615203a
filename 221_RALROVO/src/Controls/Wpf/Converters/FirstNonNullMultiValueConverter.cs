/*
 * Multi-binding converter that yields the first non-null bound value in binding order, or null
 * when every value is null. It is one-way: ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RALROVO.Controls.Wpf.Converters
{
    public class FirstNonNullMultiValueConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null) return values[i];
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Turns a bound value into a Rect at the origin whose width and height both equal the value's
 * string form parsed as a double with the current culture; unparsable or null values leave the
 * target unchanged, and ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Converters
{
    [ValueConversion(sourceType: typeof(int), targetType: typeof(Rect))]
    public class DoubleToSquareRectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!double.TryParse(value?.ToString(), out double width))
                return Binding.DoNothing;
            return new Rect(0, 0, width, width);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Parses a color string with WPF's ColorConverter and reports success as a bool instead of
 * throwing; on blank or unparseable input it returns false and the out color stays Transparent.
 */
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf
{
    public static class ColorConverterHelper
    {
        public static bool TryConvertToColor(this string value, out Color color)
        {
            color = Colors.Transparent;

            if (string.IsNullOrWhiteSpace(value)) return false;

            try
            {
                color = (Color)(ColorConverter.ConvertFromString(value));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}

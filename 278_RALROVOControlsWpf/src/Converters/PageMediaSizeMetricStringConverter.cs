/*
 * Formats a print page media size as a localized "width cm x height cm" string, and returns an
 * empty string for anything that is not a PageMediaSize.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Data;
using RALROVO.Core.Gettext;

namespace RALROVO.Controls.Wpf.Converters
{

    /// <summary>
    ///     A value converter which converts a <see cref="System.Printing.PageMediaSize"/> to a user-friendly <see cref="String"/> value
    /// </summary>
    [ValueConversion(typeof(PageMediaSize), typeof(string))]
    public class PageMediaSizeMetricStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            PageMediaSize pms = value as PageMediaSize;

            if (pms != null)
            {
                // A missing width or height becomes 0 through GetValueOrDefault and so shows as 0
                // cm.
                double width = PointsToCentimeters(pms.Width.GetValueOrDefault());
                double height = PointsToCentimeters(pms.Height.GetValueOrDefault());

                // G4 keeps four significant digits, so 29.7003 shows as 29.7.
                return SH.Format(GT._("{0} cm x {1} cm"), width.ToString("G4"), height.ToString("G4"));
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static double PointsToCentimeters(double value)
        {
            // Treats the value as 1/96-inch units: e.g. 793.7 gives 793.7 / 96 * 2.54 ≈ 21.0 cm.
            double inches = 1.0 / 96.0;
            double centimeters = 2.54;

            return value * inches * centimeters;
        }

    }

}

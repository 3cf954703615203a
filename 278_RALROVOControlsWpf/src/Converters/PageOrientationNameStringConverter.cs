/*
 * Translates a print page orientation into display text passed through GT._, and hands any other
 * value back unchanged.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Data;
using RALROVO.Core.Gettext;

namespace RALROVO.Controls.Wpf.Converters
{

    /// <summary>
    ///     A value converter which converts a <see cref="System.Printing.PageOrientation"/> to a user-friendly <see cref="String"/> value
    /// </summary>
    [ValueConversion(typeof(PageOrientation), typeof(string))]
    public class PageOrientationNameStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PageOrientation)
            {
                // Each of the five known members returns its own text; an enum value outside these
                // cases falls through the switch to the final return.
                switch ((PageOrientation)value)
                {
                    case PageOrientation.Landscape:
                        return GT._("Landscape Orientation");
                    case PageOrientation.Portrait:
                        return GT._("Portrait Orientation");
                    case PageOrientation.ReverseLandscape:
                        return GT._("Reverse Landscape Orientation");
                    case PageOrientation.ReversePortrait:
                        return GT._("Reverse Portrait Orientation");
                    case PageOrientation.Unknown:
                        return GT._("Unknown Orientation");
                }
            }

            // Non-orientation values and undefined orientation values come back as they are rather
            // than as an empty string, so the binding still shows something.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}

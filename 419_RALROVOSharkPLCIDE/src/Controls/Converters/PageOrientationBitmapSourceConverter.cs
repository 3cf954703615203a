/*
 * Picks a portrait or landscape icon for a System.Printing.PageOrientation value in a one-way
 * binding. The two bitmaps are static and shared by all converter instances.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using RALROVO.Controls.Wpf;
using static RALROVO.Controls.Wpf.BitmapCache;

namespace RALROVO.SharkPLC.IDE.Controls.Converters
{
    public class PageOrientationBitmapSourceConverter : IValueConverter
    {
        private static BitmapSource m_LandscapeOrientationImage = GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/landscapeOrientation_32_enabled.png", BitmapCachingOptions.None);
        private static BitmapSource m_PortraitOrientationImage = GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/portraitOrientation_32_enabled.png", BitmapCachingOptions.None);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ( value is PageOrientation pageOrientation )
            {
                // Reverse orientations share the icon of their plain counterpart. Unknown, any
                // other enum value and non-PageOrientation input fall through to null.
                switch ( pageOrientation )
                {
                    case PageOrientation.Landscape:
                    case PageOrientation.ReverseLandscape:

                        return m_LandscapeOrientationImage;

                    case PageOrientation.Portrait:
                    case PageOrientation.ReversePortrait:

                        return m_PortraitOrientationImage;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way use is supported: a binding that writes back to the source reaches this
            // throw.
            throw new NotImplementedException();
        }
    }
}

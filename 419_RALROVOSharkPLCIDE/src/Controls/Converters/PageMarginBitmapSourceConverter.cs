/*
 * Maps a PageMargin object to one of four margin icons for a one-way binding. The icons are loaded
 * through BitmapCache.GetCreate into static fields when the type is first used, so every converter
 * instance returns the same BitmapSource objects. Anything that does not equal one of the four
 * PageMargin statics yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using RALROVO.Controls.Wpf;

using static RALROVO.Controls.Wpf.BitmapCache;

namespace RALROVO.SharkPLC.IDE.Controls.Converters
{
    public class PageMarginBitmapSourceConverter : IValueConverter
    {
        /// <summary>
        /// Each pack URI names a PNG among the RALROVO.SharkPLC.IDE.Solution assembly's resources,
        /// so these paths must match the resource files there. Caching is requested with
        /// BitmapCachingOptions.None.
        /// </summary>
        private static BitmapSource m_NoMarginsImage     = GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/noMargins_32_enabled.png", BitmapCachingOptions.None);
        private static BitmapSource m_NarrowMarginsImage = GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/narrowMargins_32_enabled.png", BitmapCachingOptions.None);
        private static BitmapSource m_NormalMarginsImage = GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/normalMargins_32_enabled.png", BitmapCachingOptions.None);
        private static BitmapSource m_WideMarginsImage   = GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/wideMargins_32_enabled.png", BitmapCachingOptions.None);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type becomes null here. It then falls through to the null result
            // unless one of the statics it is compared with is itself null.
            var pageMargin = value as PageMargin;

            if ( pageMargin == PageMargin.None )
            {
                return m_NoMarginsImage;
            }
            else if ( pageMargin == PageMargin.Narrow )
            {
                return m_NarrowMarginsImage;
            }
            else if ( pageMargin == PageMargin.Normal )
            {
                return m_NormalMarginsImage;
            }
            else if ( pageMargin == PageMargin.Wide )
            {
                return m_WideMarginsImage;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

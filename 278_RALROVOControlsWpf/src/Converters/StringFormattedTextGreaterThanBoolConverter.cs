/*
 * Decides whether a value's text, measured in a configurable typeface and size, would be wider
 * than the width given as the converter parameter. The font properties are plain settable fields
 * that are read on every conversion to build the typeface. A null value, a null parameter or a
 * parameter that does not parse as a number all give false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters
{

    public class StringFormattedTextGreaterThanBoolConverter : IValueConverter
    {

        /// <summary>
        /// Unless these properties are set, text is measured in Arial at size 12 with normal style,
        /// weight and stretch.
        /// </summary>
        private FontFamily m_FontFamily = new FontFamily("Arial");
        private FontStyle m_FontStyle = FontStyles.Normal;
        private FontWeight m_FontWeight = FontWeights.Normal;
        private FontStretch m_FontStretch = FontStretches.Normal;
        private Double m_FontSize = 12;

        public FontFamily FontFamily
        {
            get { return m_FontFamily; }
            set { m_FontFamily = value; }
        }

        public FontStyle FontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public FontWeight FontWeight
        {
            get { return m_FontWeight; }
            set { m_FontWeight = value; }
        }

        public FontStretch FontStretch
        {
            get { return m_FontStretch; }
            set { m_FontStretch = value; }
        }

        public Double FontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {

            if (value == null)
            {
                return false;
            }

            if (parameter == null)
            {
                return false;
            }

            double compareWidth;
            // Parsed with the current culture's number format because TryParse gets no culture; a
            // parameter such as "abc" yields false.
            if (!double.TryParse(parameter.ToString(), out compareWidth))
            {
                return false;
            }

            // Measures with the current culture rather than the culture argument and with a fixed
            // left-to-right flow; the brush only satisfies the constructor and does not change the
            // width.
            FormattedText text = new FormattedText(value.ToString(),
                                                    CultureInfo.CurrentCulture,
                                                    FlowDirection.LeftToRight,
                                                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                                                    FontSize,
                                                    Brushes.Black);

            // Width is in device-independent units, so a parameter of "100" returns true only once
            // the text is wider than 100 units; an equal width returns false.
            return text.Width > compareWidth;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}

/*
 * Picks one of three shared vertical gradient brushes for a bar from its current and maximum int
 * values, using the ratio value/max to choose high, medium or low. The brushes are built once and
 * frozen in the static constructor, so every converter instance returns the same objects. Inputs
 * that are missing, too few or not boxed ints return Binding.DoNothing, which leaves the target
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters
{
    public class LimitProgressBrushConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each brush runs top to bottom, from an opaque color at offset 0 to a partly transparent
        /// color (alpha 80) at offset 1.
        /// </summary>
        private static readonly LinearGradientBrush m_HighBrush = new LinearGradientBrush()
        {
            StartPoint = new Point(0.5, 0),
            EndPoint = new Point(0.5, 1),
            GradientStops =
            {
                new GradientStop() { Color = Color.FromRgb(213, 77, 73),        Offset = 0 },
                new GradientStop() { Color = Color.FromArgb(80, 213, 77, 73),   Offset = 1 },
            }
        };
        private static readonly LinearGradientBrush m_MediumBrush = new LinearGradientBrush()
        {
            StartPoint = new Point(0.5, 0),
            EndPoint = new Point(0.5, 1),
            GradientStops =
            {
                new GradientStop() { Color = Color.FromRgb(255, 213, 29),        Offset = 0 },
                new GradientStop() { Color = Color.FromArgb(80, 255, 113, 29),   Offset = 1 },
            }
        };
        private static readonly LinearGradientBrush m_LowBrush = new LinearGradientBrush()
        {
            StartPoint = new Point(0.5, 0),
            EndPoint = new Point(0.5, 1),
            GradientStops =
            {
                new GradientStop() { Color = Color.FromRgb(92, 184, 92),        Offset = 0 },
                new GradientStop() { Color = Color.FromArgb(80, 92, 184, 92),   Offset = 1 },
            }
        };

        /// <summary>
        /// Freezing makes the shared static brushes immutable, so WPF can hand them to any binding,
        /// on any thread, without tracking changes.
        /// </summary>
        static LimitProgressBrushConverter()
        {
            m_HighBrush.Freeze();
            m_MediumBrush.Freeze();
            m_LowBrush.Freeze();
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(values != null && values.Length >= 2)
            {
                object oValue = values[0];
                // Only a boxed int matches here; a double or long value falls through to
                // DoNothing.
                if (oValue is int intValue)
                {
                    int width = intValue;

                    oValue = values[1];
                    if (oValue is int intMaxValue)
                    {
                        int maxWidth = intMaxValue;
                        // Example: 45 of 50 gives 0.9, high; 30 of 50 gives 0.6, medium; 20 of 50
                        // gives 0.4, low. With a maximum of 0, a positive value gives infinity and
                        // picks high, while 0/0 gives NaN, fails both comparisons and picks low.
                        double progress = (double)width / (double)maxWidth;

                        // >= 90% High, >= 50% Medium, otherwise Low
                        return progress >= 0.9 ? m_HighBrush : progress >= 0.5 ? m_MediumBrush : m_LowBrush;
                    }
                }
            }
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Picks a vertical gradient brush for a memory usage bar from a multi-binding of the current usage
 * and the limit, both of which must be ints. The bar is red from 90% of the limit, yellow fading
 * to orange from 50%, and green below that. Each gradient runs from an opaque colour at the top to
 * a translucent one (alpha 80) at the bottom.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters;

public class MemoryLimitProgressConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values != null && values.Length >= 2)
        {
            if (values[0] is int current && values[1] is int limit)
            {
                LinearGradientBrush brush = new LinearGradientBrush();
                brush.StartPoint = new System.Windows.Point(0.5, 0);
                brush.EndPoint = new System.Windows.Point(0.5, 1);
                // Example: 460 of 512 gives about 0.898, so yellow. 461 of 512 gives about 0.900,
                // so red.
                double p = ((double)current / (double)limit);

                if (p >= 0.9)
                {
                    brush.GradientStops.Add(new GradientStop(Color.FromRgb(213, 77, 73), 0));
                    brush.GradientStops.Add(new GradientStop(Color.FromArgb(80, 213, 77, 73), 1));
                }
                else if (p >= 0.5)
                {
                    brush.GradientStops.Add(new GradientStop(Color.FromRgb(255, 213, 29), 0));
                    brush.GradientStops.Add(new GradientStop(Color.FromArgb(80, 255, 113, 29), 1));
                }
                else
                {
                    brush.GradientStops.Add(new GradientStop(Color.FromRgb(92, 184, 92), 0));
                    brush.GradientStops.Add(new GradientStop(Color.FromArgb(80, 92, 184, 92), 1));
                }

                // Freezing makes the brush immutable, so WPF can share it across threads without
                // tracking changes.
                brush.Freeze();
                return brush;
            }
        }

        // When there are fewer than two values, or they are not both ints, the target keeps its
        // current value.
        return Binding.DoNothing;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

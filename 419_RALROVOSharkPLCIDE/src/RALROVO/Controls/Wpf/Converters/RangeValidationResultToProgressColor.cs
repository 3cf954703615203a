/*
 * Turns a RangeValidationResult into a frozen top-to-bottom gradient brush: red for Error, yellow
 * to orange for Warning, green otherwise. A result whose Level is at or below Success is first
 * re-graded by its Pct. Any other input returns Binding.DoNothing, so the target keeps its current
 * value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace RALROVO.Controls.Wpf.Converters
{
    using RALROVO.SharkPLC.IDE.Definitions.Validation;

    using static RALROVO.SharkPLC.IDE.Definitions.Validation.ValidationResult;

    [ValueConversion(typeof(RangeValidationResult), typeof(Brush))]
    public class RangeValidationResultToProgressColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ( value is RangeValidationResult validationResult )
            {
                var linearGradientBrush = new LinearGradientBrush()
                {
                    StartPoint = new Point(0.5, 0),
                    EndPoint = new Point(0.5, 1)
                };

                Levels level = validationResult.Level;

                // Only levels ordered at or below Success are re-graded; a Warning or Error result
                // keeps its level. For example, Pct 95 gives Error, Pct 90 or 50 gives Warning,
                // and Pct 49 keeps the original level.
                if ( level <= Levels.Success )
                {
                    var pct = validationResult.Pct;

                    if ( pct > 90 )
                    {
                        level = Levels.Error;
                    }
                    else if ( pct >= 50 )
                    {
                        level = Levels.Warning;
                    }
                }

                if ( level == Levels.Error )
                {
                    linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(213, 77, 73), 0.0));
                    // Each bottom stop has alpha 80 out of 255, so the bar fades to a translucent
                    // tint toward the bottom.
                    linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(80, 213, 77, 73), 1.0));
                }
                else if ( level == Levels.Warning )
                {
                    linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(255, 213, 29), 0.0));
                    linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(80, 255, 113, 29), 1.0));
                }
                else
                {
                    linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromRgb(92, 184, 92), 0.0));
                    linearGradientBrush.GradientStops.Add(new GradientStop(Color.FromArgb(80, 92, 184, 92), 1.0));
                }

                // A frozen brush can no longer be changed and can be used from other threads.
                linearGradientBrush.Freeze();

                return linearGradientBrush;
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Decides whether a WPF brush would paint anything, and whether two brushes would paint alike,
 * comparing solid colors by value and other brushes by Equals.
 */
using System.Windows.Media;

namespace RALROVO.Core.Extensions
{
    public static class BrushExtensions
    {
        public static bool IsVisible(this Brush brush)
        {
            if (brush == null)
                return false;

            if (brush.Opacity == 0)
                return false;

            // Only solid brushes have their alpha checked; gradient, image and other brushes with
            // nonzero opacity count as visible.
            if (brush is SolidColorBrush)
                return ((brush as SolidColorBrush).Color.A != 0);

            return true;
        }

        public static bool LooksSame(this Brush brushA, Brush brushB)
        {
            if (brushA == null || brushB == null)
                return (brushA == null && brushB == null);

            if (brushA.Opacity != brushB.Opacity)
                return false;

            // Two separate SolidColorBrush instances with the same color and opacity count as the
            // same.
            if (brushA is SolidColorBrush && brushB is SolidColorBrush)
                return object.Equals((brushA as SolidColorBrush).Color, (brushB as SolidColorBrush).Color);

            return brushA.Equals(brushB);
        }
    }
}

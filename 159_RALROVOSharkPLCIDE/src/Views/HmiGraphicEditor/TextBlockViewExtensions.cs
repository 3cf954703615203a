/*
 * Measures a text block's rendered text with WPF FormattedText and snaps the size to a grid. The
 * width is the text width in grid cells, rounded by a custom rule, plus two cells; the height is
 * always two cells.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    internal static class TextBlockViewExtensions
    {
        public static (int Width, int Height) GetWidthHeightGridSize(this TextBlockView textBlockView, int gridSize)
        {
            if (textBlockView == null)
            {
                // A missing view measures as zero by zero.
                return (0, 0);
            }

            var format = new FormattedText(textBlockView.Text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(textBlockView.FontFamily, textBlockView.FontStyle, textBlockView.FontWeight, FontStretches.Normal),
                textBlockView.FontSize, textBlockView.Color, 1d);

            // Example: gridSize 10 and text width 47.3 give 4.73, which rounds to 4, so the width
            // is (4+2)*10 = 60.
            int width = (Round(format.Width / gridSize) + 2) * gridSize;
            int height = 2 * gridSize;

            return (width, height);
        }

        /// <summary>
        /// Truncates and rounds up only when the fraction exceeds 0.82, so 4.9 becomes 5 and 4.8
        /// stays 4.
        /// </summary>
        private static int Round(double value)
        {
            int n = (int)value;
            //rather more rounded up and the rest with tolerance 0.82
            return (value - n) > 0.82 ? ++n : n;
        }
    }
}

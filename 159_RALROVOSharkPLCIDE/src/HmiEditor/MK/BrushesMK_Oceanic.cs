/*
 * Builds brushes from the ColorsMK_Oceanic colors: a white brush, a solid background brush and a
 * background gradient.
 */
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK
{
    public static class BrushesMK_Oceanic
    {
        public static readonly Brush White = new SolidColorBrush(ColorsMK_Oceanic.White);
        public static readonly Brush GadgetBackground = new SolidColorBrush(ColorsMK_Oceanic.GadgetBackground);
        /// <summary>
        /// An angle of 0 runs the gradient horizontally, from the start color at the left to the
        /// stop color at the right.
        /// </summary>
        public static readonly Brush GadgetBackgroundGradient = new LinearGradientBrush(ColorsMK_Oceanic.GadgetBackgroundGradientStart, ColorsMK_Oceanic.GadgetBackgroundGradientStop, 0);
    }
}

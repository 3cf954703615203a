/*
 * Fixed opaque RGB colors for the Oceanic look, used by BrushesMK_Oceanic.
 */
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK
{
    public static class ColorsMK_Oceanic
    {
        public static readonly Color White = Color.FromRgb(255, 255, 255);
        /// <summary>
        /// Same value as the "BG Graphic Elements" entry in OceanicColorPalette.
        /// </summary>
        public static readonly Color GadgetBackground = Color.FromRgb(14, 30, 43);
        /// <summary>
        /// Start and stop equal the fourth and first entries of OceanicColorPalette.
        /// </summary>
        public static readonly Color GadgetBackgroundGradientStart = Color.FromRgb(50, 42, 212);
        public static readonly Color GadgetBackgroundGradientStop = Color.FromRgb(40, 194, 208);
    }
}

/*
 * Wraps the ColorsMK colors in solid brushes that are created once and shared through static
 * fields.
 */
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK
{
    public static class BrushesMK
    {
        public static readonly Brush Red = new SolidColorBrush(ColorsMK.Red);
        public static readonly Brush Blue = new SolidColorBrush(ColorsMK.Blue);
        public static readonly Brush GadgetBackground = new SolidColorBrush(ColorsMK.GadgetBackground);
    }
}

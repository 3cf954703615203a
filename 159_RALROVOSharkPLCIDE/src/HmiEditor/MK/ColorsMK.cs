/*
 * Fixed RGB colors, fully opaque because FromRgb sets alpha to 255, used by BrushesMK and the
 * standard palette.
 */
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.HmiEditor.MK
{
    public static class ColorsMK
    {
        public static readonly Color Red = Color.FromRgb(0xe3, 0x09, 0x0f);
        public static readonly Color Blue = Color.FromRgb(0x00, 0x80, 0xc8);
        public static readonly Color GadgetBackground = Color.FromRgb(32, 32, 32);
    }
}

/*
 * Handles colors kept as "#AARRGGBB" strings. It offers shared constants for common colors, an
 * instance that exposes each channel parsed from its string, and static helpers that replace
 * channels or test for full transparency. Parsing reads two hex digits at fixed offsets and yields
 * 0 instead of throwing.
 */
using System;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    public class ColorHelper
    {
        public static readonly string BlackColor = "#FF000000";
        public static readonly string WhiteColor = "#FFFFFFFF";
        public static readonly string TransparentColor = "#00FFFFFF";
        public static readonly string ButtonFaceColor = "#FFDCDCDC";
        public static readonly string ButtonPressedBackColor = "#FFC0DCC0";
        public static readonly string ButtonUnknownBackColor = "#FF880000";        
        public static readonly string ButtonPressedTextColor = "#FF000080";

        /// <summary>
        /// Each channel getter parses two hex digits at offset 1, 3, 5 or 7; for "#8012AB34", A is
        /// 128, R is 18, G is 171 and B is 52.
        /// </summary>
        public int A
        {
            get
            {
                return GetColorPart(1);
            }
            set
            {
                // setter is not used
            }
        }

        public int R
        {
            get
            {
                return GetColorPart(3);
            }
            set
            {
                // setter is not used
            }
        }

        public int G
        {
            get
            {
                return GetColorPart(5);
            }
            set
            {
                // setter is not used
            }
        }

        public int B
        {
            get
            {
                return GetColorPart(7);
            }
            set
            {
                // setter is not used
            }
        }

        /// <summary>
        /// "#AARRGGBB" format
        /// </summary>
        public string ColorString { get { return m_ColorString; } }
        private string m_ColorString = string.Empty;

        public ColorHelper(string colorString)
        {
            m_ColorString = colorString;
        }

        /// <summary>
        /// Parse HTML color
        /// </summary>
        /// <param name="colorString">A string in the format "#AARRGGBB"</param>
        /// <returns>Parsed color</returns>
        public static ColorHelper FromString(string colorString)
        {
            return new ColorHelper(colorString);
        }

        // "#AARRGGBB"
        private int GetColorPart(int pos)
        {
            // Any failure, such as a null or too-short string or non-hex digits, is caught and
            // reported as 0, so a malformed color reads as a zero channel.
            try
            {
                return Convert.ToInt32(m_ColorString.Substring(pos, 2), 16);
            }
            catch
            {
                return 0;
            }
        }

        // "#AARRGGBB"
        private static int GetColorPart(string color, int pos)
        {
            try
            {
                return Convert.ToInt32(color.Substring(pos, 2), 16);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A channel argument of -1 keeps the part parsed from color, and callers pass 0 to 255 so
        /// each part stays two hex digits. Example: SetColorComponent("#FF102030", a: 0) gives
        /// "#00102030".
        /// </summary>
        public static string SetColorComponent(string color, int a = -1, int r = -1, int g = -1, int b = -1)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a > -1 ? a : GetColorPart(color, 1), r > -1 ? r : GetColorPart(color, 3), g > -1 ? g : GetColorPart(color, 5), b > -1 ? b : GetColorPart(color, 7));
        }

        /// <summary>
        /// True only for a nine-character string whose alpha digits are "00", as in
        /// TransparentColor; any other length, and null, gives false.
        /// </summary>
        public static bool IsTransparent(string color)
        {
            return color != null && color.Length == 9 && color.Substring(1, 2) == "00";
        }
    }
}

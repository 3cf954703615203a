/*
 * Reads and rebuilds color strings in the "#AARRGGBB" form, with two hex digits per channel after
 * the hash sign. An instance wraps one string and exposes each channel through A, R, G and B. The
 * static helpers work on strings passed in. Every parse falls back to 0 rather than throwing, and
 * the named color constants use the same nine-character format.
 */
using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// Neki pomocini metodi za konvertovanje ColorRef-a u boju.
    /// 
    /// MORA biti u ovom folderu kako bi izgledalo da se bavi Graphics-om.
    /// Ne bih pravio poseban interface za ovo...
    /// </summary>
    public class ColorHelper
    {
        public int A
        {
            // Alpha is the two characters from index 1, so "#FF102030" gives 0xFF = 255; R, G and
            // B below read from indexes 3, 5 and 7, giving 16, 32 and 48 for that string.
            get { return this.GetColorPart(1); }
            set
            {

            }
        }

        public int R
        {
            get { return this.GetColorPart(3); }
            set
            {

            }
        }

        public int G
        {
            get { return this.GetColorPart(5); }
            set
            {

            }
        }

        public int B
        {
            get { return this.GetColorPart(7); }
            set
            {

            }
        }

        #region fields

        private String m_ColorString = String.Empty;

        public String ColorString
        {
            get
            {
                return this.m_ColorString;
            }
        }
        #endregion

        #region constructors & factory

        public ColorHelper(string colorString)
        {
            this.m_ColorString = colorString;
        }

        public static ColorHelper FromString(string colorString)
        {
            return new ColorHelper(colorString);
        }
        #endregion

        #region methods

        /// <summary>
        /// Any failure is swallowed and reported as 0, whether the string is null, too short or has
        /// non-hex characters, so a malformed color reads as zero channels.
        /// </summary>
        private int GetColorPart(int pos)
        {
            try
            {
                return Convert.ToInt32(this.m_ColorString.Substring(pos, 2), 16);
            }
            catch (Exception) { }

            return 0;
        }

        private static int GetColorPart(string color, int pos)
        {
            try
            {
                return Convert.ToInt32(color.Substring(pos, 2), 16);
            }
            catch (Exception) { }

            return 0;
        }

        #endregion

        /// <summary>
        /// A channel left at -1 keeps its value from the given color, and any other value replaces
        /// it; for example SetColorComponent("#FF102030", a: 0) returns "#00102030". Channels that
        /// cannot be parsed from the source come out as 00.
        /// </summary>
        public static string SetColorComponent(string color, int a = -1, int r = -1, int g = -1, int b = -1)
        {
            string result = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}",
              (a > -1 ? a : GetColorPart(color, 1)),
              (r > -1 ? r : GetColorPart(color, 3)),
              (g > -1 ? g : GetColorPart(color, 5)),
              (b > -1 ? b : GetColorPart(color, 7)));
            return result;
        }

        /// <summary>
        /// True only for a nine-character string whose alpha digits are "00", such as
        /// TransparentColor; a null or differently sized string counts as not transparent.
        /// </summary>
        public static bool IsTransparent(string color)
        {
            return color != null && color.Length == 9 && color.Substring(1, 2) == "00";
        }

        public static readonly string BlackColor = "#FF000000";

        public static readonly string WhiteColor = "#FFFFFFFF";

        public static readonly string TransparentColor = "#00FFFFFF";

        public static readonly string ButtonFaceColor = "#FFDCDCDC";

        public static readonly string ButtonPressedBackColor = "#FFC0DCC0";

        public static readonly string ButtonUnknownBackColor = "#FF880000";

        public static readonly string ButtonPressedTextColor = "#FF000080";

    }
}

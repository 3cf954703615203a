using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;

namespace RALROVO.Core.Extensions
{
    public static class ColorExtension
    {

        /// <summary>
        /// Converts a System.Drawing.Color value to a hexadecimal string representing
        /// the color including its alpha channel.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The hex string.</returns>
        public static string ColorToHexString(this Color color)
        {
            // The output is in A, R, G, B order, so opaque red is "#FFFF0000". ColorFromHexString
            // reads this back.
            return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Converts a string to its <see cref="Color"/> representation.
        /// </summary>
        /// <param name="colorAsString">The color as string using <see cref="Color.ToString()"/></param>
        /// <exception cref="FormatException">Remains unchanged exceptions.</exception>
        /// <returns>The <see cref="Color"/> (including alpha channel).</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Several string functions called")]
        public static Color ColorFromHexString(this string colorAsString)
        {
            var argb = 0;

            // Hexadecimal encoded colors (i.e. #ffd3f2 or #ffccccff where the alpha channel is the first value and is optional)
            if (colorAsString.StartsWith("#"))
            {
                var hexRepresentation = colorAsString.Replace("#", "");

                // no alpha channel given, so prepend one
                if (hexRepresentation.Length < 7)
                {
                    // A six-digit value has no alpha, so FF is prepended to make it fully opaque.
                    // "ffd3f2" becomes "FFffd3f2".
                    hexRepresentation = "FF" + hexRepresentation; // always fully opaque
                }

                // HexNumber reads eight digits as a raw bit pattern, so a value such as FFD3F2AA
                // gives a negative int, and FromArgb accepts that as-is.
                argb = int.Parse(hexRepresentation, NumberStyles.HexNumber);
                return Color.FromArgb(argb);
            }
            if (colorAsString.Contains(","))
            {
                // Color is saved in a comma seperated value string consisting of xxx,rrr,ggg,bbb where xxx is an optional alpha channel value
                var parts = colorAsString.Split(',');
                if (parts.Length > 2)
                {
                    try
                    {
                        // Only the last three parts are used for blue, green and red. "255,0,128"
                        // gives 128 + 0*256 + 255*65536.
                        argb = int.Parse(parts[parts.Length - 1]) + int.Parse(parts[parts.Length - 2]) * 256 + int.Parse(parts[parts.Length - 3]) * 256 * 256;
                        var a = parts.Length > 3 ? parts[parts.Length - 4] : "255"; // no transparency as default
                        // An alpha above 127 overflows int, but without checked arithmetic it
                        // wraps to the same bit pattern that FromArgb expects.
                        argb += int.Parse(a) * 256 * 256 * 256;

                        return Color.FromArgb(argb);
                    }
                    catch
                    {
                        // Any parse error here, such as a non-numeric part, is reported as a
                        // FormatException.
                        throw new FormatException("Color is not convertible (bad color parts): " + colorAsString);
                    }
                }
                throw new FormatException("Color is not convertible (bad length): " + colorAsString);
            }
            return Color.FromName(colorAsString);
        }
    }
}

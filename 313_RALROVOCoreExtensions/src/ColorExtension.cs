/*
 * Converts System.Drawing colors to and from text. Output is always "#AARRGGBB", while input may
 * be hex with or without alpha, comma-separated decimal parts, or a known color name.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace RALROVO.Core.Extensions
{
	public static class ColorExtension
	{
		public static string ColorToHexString(this Color color)
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
		}

		public static Color ColorFromHexString(this string colorAsString)
		{
			if (colorAsString.StartsWith("#"))
			{
				string hex = colorAsString.Replace("#", "");
				// Six hex digits get an opaque "FF" prefix, so "#102030" parses as 0xFF102030;
				// eight digits keep their own alpha.
				if (hex.Length < 7)
					hex = "FF" + hex;
				return Color.FromArgb(Int32.Parse(hex, NumberStyles.HexNumber));
			}
			else if (colorAsString.Contains(","))
			{
				// however, there are TWO format options - named property (return from this func) or value array
				string[] colorArrayString = colorAsString.Split(',');
				if (colorArrayString.Length > 2)
				{
					try
					{
						int result;
						// Only the last three parts are used, as red, green and blue: "10,20,30"
						// gives 30 + 256*20 + 65536*10 = 660510, and the part before them, or 255
						// by default, becomes the alpha byte.
						int color = int.Parse(colorArrayString[colorArrayString.Length - 1]) + 256 * int.Parse(colorArrayString[colorArrayString.Length - 2]) + 65536 * int.Parse(colorArrayString[colorArrayString.Length - 3]);
						string alpha = colorArrayString.Length > 3 ? colorArrayString[colorArrayString.Length - 4] : "255";
						result = color + (16777216 * int.Parse(alpha));
						return Color.FromArgb(result);
					}
					catch
					{
						// Any parse failure in the parts, including a part too large for int, is
						// rethrown as a FormatException carrying the input text.
						throw new FormatException("Color is not convertible (bad color parts): " + colorAsString);
					}
				}
				else
					throw new FormatException("Color is not convertible (bad length): " + colorAsString);
			}
			else
				return Color.FromName(colorAsString);
		}
	}
}

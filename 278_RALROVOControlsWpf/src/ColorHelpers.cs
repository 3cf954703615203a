/*
 * CMYKColor converts between RGB bytes and CMYK components in the range 0 to 1. ColorPalette's
 * static constructor builds six palettes once, when the type is first used, each as
 * ColorDescription entries carrying the palette's id. HSL, Light and Base step through hue and
 * lightness with one shared HSL-to-RGB routine. Grayscale uses fixed byte steps, and Named reads
 * the Colors properties by reflection. Zalnofen takes sixteen base colours, lightens each in CMYK
 * space, and then adds a gray ramp and Transparent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using RALROVO.Core.Gettext;

namespace RALROVO.Controls.Wpf
{
	/// <summary>
	/// https://www.codeproject.com/Articles/19045/Manipulating-colors-in-NET-Part
	/// </summary>
	public class CMYKColor
	{
		public double C;
		public double M;
		public double Y;
		public double K;

		public CMYKColor(double c, double m, double y, double k)
		{
			C = c;
			M = m;
			Y = y;
			K = k;
		}

		public static CMYKColor FromRgb(Color color)
		{
			return FromRgb(color.R, color.G, color.B);
		}

		public static CMYKColor FromRgb(byte r, byte g, byte b)
		{
			var rPrime = r / 255.0;
			var gPrime = g / 255.0;
			var bPrime = b / 255.0;

			// Pure black gives k = 1, so C, M and Y are taken as 0 rather than dividing 0 by 0.
			var k = 1 - Math.Max(Math.Max(rPrime, gPrime), bPrime);
			// For RGB (255, 128, 0): r' = 1, g' ≈ 0.502, b' = 0, so k = 0, c = 0, m ≈ 0.498 and y
			// = 1.
			var c = k < 1 ? (1 - rPrime - k) / (1 - k) : 0;
			var m = k < 1 ? (1 - gPrime - k) / (1 - k) : 0;
			var y = k < 1 ? (1 - bPrime - k) / (1 - k) : 0;

			return new CMYKColor(c, m, y, k);
		}

		public Color ToRgb()
		{
			// The byte casts truncate, so a round trip through FromRgb can come back one step
			// lower in a channel.
			var r = (byte)(255 * (1 - C) * (1 - K));
			var g = (byte)(255 * (1 - M) * (1 - K));
			var b = (byte)(255 * (1 - Y) * (1 - K));
			return Color.FromRgb(r, g, b);
		}
	}

	public class ColorDescription
	{
		public string Name { get; private set; }
		public string PaletteId { get; private set; }
		public Color Color { get; private set; }

		/// <summary>The tags a palette gives this colour (none of the palettes that came tag any).</summary>
		public ISet<string> Tags { get; } = new HashSet<string>();

		/// <summary>
		/// HashSet's default comparer is used, so the tag match is case-sensitive.
		/// </summary>
		public bool HasTag(string tag) => Tags.Contains(tag);

		public ColorDescription(Color color, string name, string paletteId)
		{
			Color = color;
			Name = name;
			PaletteId = paletteId;
		}
	}

	public class ColorPalette
	{
		public static string HSLId => "HSL";
		public static string GrayscaleId => "Grayscale";
		public static string NamedId => "Named";
		public static string LightId => "Light";
		public static string BaseId => "Base";
		public static string ZalnofenId => "Zalnofen";

		public static IEnumerable<ColorDescription> HSL { get; private set; }
		public static IEnumerable<ColorDescription> Grayscale { get; private set; }
		public static IEnumerable<ColorDescription> Named { get; private set; }
		public static IEnumerable<ColorDescription> Light { get; private set; }
		public static IEnumerable<ColorDescription> Base { get; private set; }
		public static IEnumerable<ColorDescription> Zalnofen { get; private set; }

		static ColorPalette()
		{
			GenerateHSLColors();
			GenerateGrayscaleColors();
			GenerateNamedColors();
			GenerateLightColors();
			GenerateBaseColors();
			GenerateZalnofenColors();
		}

		private static void GenerateHSLColors()
		{
			// A hue step of 30 gives 12 hues, each with lightness stepping down from 0.9 by 0.1.
			HSL = GenerateHSLColors(HSLId, 30, 0.9, 0.1, 0.1, 1);
		}

		private static void GenerateLightColors()
		{
			// Maximum and minimum are both 0.9, so there is one light colour per hue, 12 in all.
			Light = GenerateHSLColors(LightId, 30, 0.9, 0.9, 1, 1);
		}

		private static void GenerateBaseColors()
		{
			// A hue step of 15 gives 24 hues, each at the single lightness 0.3.
			Base = GenerateHSLColors(BaseId, 15, 0.3, 0.3, 1, 1);
		}

		/// <summary>
		/// Standard HSL to RGB: chroma is the colour's span, h picks the 60-degree sector, x is the
		/// secondary channel, and m lifts all channels to the target lightness. Hue 0 at lightness
		/// 0.5 and saturation 1 gives chroma 1, x 0 and m 0, so the result is (255, 0, 0).
		/// </summary>
		private static List<ColorDescription> GenerateHSLColors(string id, int hueStep, double lightnessMax, double lightnessMin, double lightnessStep, double saturation)
		{
			var colors = new List<ColorDescription>();
			for (int hue = 0; hue < 360; hue += hueStep)
			{
				for (var lightness = lightnessMax; lightness >= lightnessMin; lightness -= lightnessStep)
				{
					var chroma = (1 - Math.Abs(2 * lightness - 1)) * saturation;
					var h = hue / 60.0;
					var x = chroma * (1 - Math.Abs(h % 2 - 1));
					var r1 = 0.0;
					var g1 = 0.0;
					var b1 = 0.0;

					if (h >= 0 && h < 1)
					{
						r1 = chroma;
						g1 = x;
						b1 = 0;
					}

					if (h >= 1 && h < 2)
					{
						r1 = x;
						g1 = chroma;
						b1 = 0;
					}

					if (h >= 2 && h < 3)
					{
						r1 = 0;
						g1 = chroma;
						b1 = x;
					}

					if (h >= 3 && h < 4)
					{
						r1 = 0;
						g1 = x;
						b1 = chroma;
					}

					if (h >= 4 && h < 5)
					{
						r1 = x;
						g1 = 0;
						b1 = chroma;
					}

					if (h >= 5 && h < 6)
					{
						r1 = chroma;
						g1 = 0;
						b1 = x;
					}

					var m = lightness - 0.5 * chroma;
					var r = r1 + m;
					var g = g1 + m;
					var b = b1 + m;
					// Hue 0 at lightness 0.9 gives chroma 0.2 and m 0.8, so (1.0, 0.8, 0.8)
					// becomes (255, 204, 204); the casts truncate rather than round.
					colors.Add(new ColorDescription(Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255)), null, id));
				}
			}
			return colors;
		}

		private static void GenerateGrayscaleColors()
		{
			var colors = new List<ColorDescription>();
			colors.Add(new ColorDescription(Color.FromRgb(0, 0, 0), null, GrayscaleId));
			// i takes 25, 48, … 232, 255, which is 11 grays; with black first the palette has 12
			// entries.
			for (var i = 25; i <= 255; i += 23)
			{
				colors.Add(new ColorDescription(Color.FromRgb((byte)i, (byte)i, (byte)i), null, GrayscaleId));
			}
			Grayscale = colors;
		}

		private static void GenerateNamedColors()
		{
			// The query is deferred, so reflection and sorting run again each time Named is
			// enumerated; Transparent is left out.
			Named = typeof(Colors).GetProperties().Where(pi => pi.Name != "Transparent")
				.Select(pi => new ColorDescription((Color)pi.GetValue(null, null), pi.Name, NamedId))
				.OrderBy(cd => cd.Name);
		}

		private static void GenerateZalnofenColors()
		{
			var baseColors = new[] {
				Color.FromRgb(218, 33, 40),
				Color.FromRgb(245, 127, 32),
				Color.FromRgb(252, 204, 0),
				Color.FromRgb(194, 216, 46),
				Color.FromRgb(143, 199, 62),
				Color.FromRgb(89, 188, 111),
				Color.FromRgb(0, 147, 105),
				Color.FromRgb(80, 201, 239),
				Color.FromRgb(55, 142, 205),
				Color.FromRgb(33, 77, 161),
				Color.FromRgb(96, 79, 161),
				Color.FromRgb(125, 79, 160),
				Color.FromRgb(95, 27, 80),
				Color.FromRgb(188, 38, 99),
				Color.FromRgb(145, 145, 145),
				Color.FromRgb(24, 50, 90),
			};
			var colors = new List<ColorDescription>();

			foreach (var baseColor in baseColors)
			{
				// i = 5 keeps the exact base colour, avoiding the rounding of a CMYK round trip.
				// Lower i scales all four components to 80, 60, 40 and 20 percent, giving lighter
				// tints, five per base colour.
				for (int i = 5; i > 0; i--)
				{
					var cmykColor = CMYKColor.FromRgb(baseColor);
					cmykColor.C *= i / 5.0;
					cmykColor.M *= i / 5.0;
					cmykColor.Y *= i / 5.0;
					cmykColor.K *= i / 5.0;
					var colorItem = new ColorDescription(i < 5 ? cmykColor.ToRgb() : baseColor, null, ZalnofenId);
					colors.Add(colorItem);
				}
			}

			for (var j = 4; j >= 0; j--)
			{
				// j from 4 down to 0 sets all four components to j / 4, running from (1, 1, 1, 1),
				// which is black, through to white.
				var cmykColor = new CMYKColor(j * 1 / 4.0, j * 1 / 4.0, j * 1 / 4.0, j * 1 / 4.0);
				var colorItem = new ColorDescription(cmykColor.ToRgb(), null, ZalnofenId);
				colors.Add(colorItem);
			}

			// Transparent is the only named Zalnofen entry, and its name goes through GT for
			// translation.
			colors.Add(new ColorDescription(Colors.Transparent, GT._("Transparent"), ZalnofenId));

			// The list is copied to an array once, so later reads see a fixed set of 86 entries.
			Zalnofen = colors.ToArray();
		}
	}
}

/*
 * Converts colors between RGB and HSV and builds a hue strip. ConvertRgbToHsv turns channels of
 * 0–255 into hue in degrees with saturation and value in 0–1. ConvertHsvToRgb turns those back
 * into an opaque Color. GenerateHsvSpectrum calls ConvertHsvToRgb once for each hue step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace RALROVO.Controls.Wpf
{
    internal static class ColorUtilities
    {
        /// <summary>
        /// Channels are expected in 0–255, and the parameters come in the order r, b, g. The branch
        /// is picked by the largest channel. For r=0, g=0, b=255: max=255, delta=255, s=1,
        /// h=4+(0-0)/255=4, which becomes 240 degrees.
        /// </summary>
        public static HsvColor ConvertRgbToHsv(int r, int b, int g)
        {
            double min, max, delta;

            double h = 0;
            min = Math.Min(Math.Min(r, g), b);
            max = Math.Max(Math.Max(r, g), b);
            delta = max - min;

            double s;
            if (max == 0)
                s = 0;
            else
                s = delta/max;

            // Greys, black included, have no defined hue, so the hue stays 0.
            if (s == 0.0)
                h = 0;
            else
            {
                if (r == max)
                    h = (g - b)/delta;
                else if (g == max)
                    h = 2 + (b - r)/delta;
                else if (b == max)
                    h = 4 + (r - g)/delta;

                h = h*60;
                // Red-dominant colors with b > g give a negative value here, which is wrapped into
                // 0–360.
                if (h < 0)
                    h = h + 360;
            }

            return new HsvColor()
            {
                H = h,
                S = s,
                V = max / 255.0
            };
        }


        /// <summary>
        /// h is in degrees; s and v are in 0–1. For h=90, s=1, v=1: sector 1.5, i=1, f=0.5, p=0,
        /// q=0.5, t=0.5. Case 1 then gives (0.5, 1, 0), which the byte casts turn into (127, 255,
        /// 0).
        /// </summary>
        public static Color ConvertHsvToRgb(double h, double s, double v)
        {
            double r = 0;
            double g = 0;
            double b = 0;


            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }

            else
            {
                // A hue of exactly 360 becomes 0 so it lands in sector 0 rather than sector 6.
                if (h == 360)
                    h = 0;
                else
                    h = h/60;

                int i = (int) Math.Truncate(h);
                double f = h - i;

                double p = v*(1 - s);
                double q = v*(1 - s * f);
                double t = v*(1 - s * (1 - f));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;

                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;

                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;

                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;

                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;

                    // Covers sector 5, the hues from 300 up to 360.
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            return Color.FromArgb(255, (byte)(r*255.0), (byte)(g*255.0), (byte)(b*255.0));
        }


        public static List<Color> GenerateHsvSpectrum()
        {
            var colorsList = new List<Color>(8);

            // Produces full-saturation, full-value hues at 0, 12, …, 336 degrees (29 colors); with
            // the red added after the loop the list holds 30.
            for (int i = 0; i < 29; i++)
            {
                colorsList.Add(ConvertHsvToRgb(i*12, 1, 1));
            }

            //add missing 360 red
            colorsList.Add(ConvertHsvToRgb(0, 1, 1));

            return colorsList;
        }
    }

    internal struct HsvColor
    {
        public HsvColor(double h, double s, double v)
        {
            H = h;
            S = s;
            V = v;
        }

        public double H;
        public double S;
        public double V;
    }
}

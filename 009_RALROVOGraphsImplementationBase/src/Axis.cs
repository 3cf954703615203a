/*
 * Maps a data range onto a pixel range for one graph axis and converts values, distances and
 * positions between the two. Shown and pixel ends are set directly, then RecountValues and
 * RecountPixels refresh the spreads and the two scale factors that every conversion reads, so
 * setters alone leave conversions stale until a recount runs. RecountValues also recounts the
 * owned ScrollBarFeedback, which reads the shown and real ranges back through this axis's
 * properties, and it can raise OnScrollBarChanged. The protected pixel-usage helpers let derived
 * axes place labels in a per-pixel array without overlap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace RALROVO.Graphs.Implementation.Base
{
    public class Axis
    {
        /// <summary>
        /// Raised at the end of RecountValues, with this axis and its scrollbar object, only when
        /// the caller asks for scrollbar recounting and a handler is attached.
        /// </summary>
        public event ScrollBarChangedDelegate OnScrollBarChanged;

        protected Font m_font;

        protected float m_pixel_min;
        protected float m_pixel_max;
        protected float m_pixel_spread;

        protected double m_shown_data_min;
        protected double m_shown_data_max;
        protected double m_shown_data_spread;  // can be replaced with method

        protected double m_real_data_min;
        protected double m_real_data_max;
        protected double m_real_data_spread;

        /// <summary>
        /// Values per pixel and pixels per value; each is the reciprocal of the other, and
        /// RecountPixelValueConversions refreshes both together.
        /// </summary>
        protected double m_pixels_2_value;
        protected double m_value_2_pixels;

        protected ScrollBarFeedback m_scroll_bar;

        /// <summary>
        /// When false, the pixel axis runs opposite to the value axis, so the shown minimum sits at
        /// PixelMax instead of PixelMin.
        /// </summary>
        protected bool m_pixels_orientation_is_same_as_values_orientation;

        protected float m_min_pixels_between_lines;

        protected float m_min_pixels_between_texts;

        protected double m_perecent_of_dummy_space_on_sides;



        public float PixelMin
        {
            get { return m_pixel_min; }
            set { m_pixel_min = value; }
        }

        public float PixelMax
        {
            get { return m_pixel_max; }
            set { m_pixel_max = value; }
        }

        /// <summary>
        /// Has no setter; RecountPixels derives it from PixelMin and PixelMax.
        /// </summary>
        public float PixelSpread
        {
            get { return m_pixel_spread; }
        }

        public double ShownDataMin
        {
            get { return m_shown_data_min; }
            set { m_shown_data_min = value; }
        }

        public double ShownDataMax
        {
            get { return m_shown_data_max; }
            set { m_shown_data_max = value; }
        }

        public double ShownDataSpread
        {
            get { return m_shown_data_spread; }
            set { m_shown_data_spread = value; }
        }

        public double RealDataMin
        {
            get { return m_real_data_min; }
            set { m_real_data_min = value; }
        }

        public double RealDataMax
        {
            get { return m_real_data_max; }
            set { m_real_data_max = value; }
        }

        public double RealDataSpread
        {
            get { return m_real_data_spread; }
            set { m_real_data_spread = value; }
        }

        public ScrollBarFeedback ScrollBarFeedback
        {
            get { return m_scroll_bar; }
        }

        public bool PixelsOrientationIsSameAsValuesOrientation
        {
            set { m_pixels_orientation_is_same_as_values_orientation = value; }
            get { return m_pixels_orientation_is_same_as_values_orientation; }
        }

        public virtual float MinPixelsBetweenLines
        {
            set { m_min_pixels_between_lines = value; }
            get { return m_min_pixels_between_lines; }
        }

        public double DummySpaceOnSidesInPercents
        {
            set { m_perecent_of_dummy_space_on_sides = value; }
            get { return m_perecent_of_dummy_space_on_sides; }
        }

        public Font Font
        {
            set { m_font = value; }
            get { return m_font; }
        }

        public Axis()
        {
            m_font = new Font(new FontFamily("Arial"), 10);

            // The scrollbar's constructor runs Recount while the ranges below still hold default
            // values; RecountAll at the end recounts it with the real defaults.
            m_scroll_bar = new ScrollBarFeedback(this);

            m_pixel_min = 0;
            m_pixel_max = 100;

            m_shown_data_min = 0;
            m_shown_data_max = 100;

            InicializeRealDataValues();

            m_min_pixels_between_lines = 20;
            m_min_pixels_between_texts = 5;

            m_pixels_orientation_is_same_as_values_orientation = true;

            m_perecent_of_dummy_space_on_sides = 0.1;

            RecountAll();
        }

        // nastavi se tak, ze se udelaji k extremum takova hodnota,
        // nad kterou se rozhodne hodnota menší a nejmensi,
        // resp. pod kterou se rozhodne hodnota vyssi a nejvyssi.
        public void InicializeRealDataValues()
        {
            // Sentinel extremes, so any real value compared with them is no higher than this
            // minimum and no lower than this maximum.
            m_real_data_min = double.MaxValue;
            m_real_data_max = double.MinValue;
            
            m_real_data_spread = m_real_data_max - m_real_data_min;
        }
        
        public void ShitValue(double val, bool recount_scroll_bar)
        {
            // Both ends move by the same amount, so the shown spread is unchanged; passing false
            // suppresses OnScrollBarChanged, but the scrollbar is still recounted.
            m_shown_data_min += val;
            m_shown_data_max += val;
            RecountValues(recount_scroll_bar);
        }

        public void ShiftByPixels(float val, bool recount_scroll_bar)
        {
            // The pixel count is a distance, so the unoriented scale is used: with 100 values
            // shown over 200 pixels, 40 pixels shifts by 20.
            ShitValue(Pixels2Value(val), recount_scroll_bar);
        }


        // *** CONVERTIONS BEETWEEN VALUES AND PIXELS **** //

        /// <summary>
        /// Converts given count of pixels to given count of values
        /// </summary>
        /// <param name="pixels">count of pixels to convert</param>
        /// <returns>count of values</returns>
        public double Pixels2Value(float pixels)
        {
            // Scales a distance, not a position; PixelPosition2Value adds the offsets for
            // positions.
            return (double)(pixels * m_pixels_2_value);
        }

        public double Pixels2ValueAccording2Orientation(float pixels)
        {
            if (m_pixels_orientation_is_same_as_values_orientation)
            {
                return Pixels2Value(pixels);
            }
            else
            {
                // Negated for an inverted axis so a pixel movement maps to a value movement in the
                // matching direction.
                return -Pixels2Value(pixels);
            }
        }

        public double PixelPosition2Value(float pixels)
        {
            if (m_pixels_orientation_is_same_as_values_orientation)
            {
                return m_shown_data_min + Pixels2Value(pixels - m_pixel_min);
            }
            else
            {
                // Measured from PixelMax on an inverted axis: with pixels 0 to 100 and values 0 to
                // 100, pixel 20 gives 0 + (100 - 20) = 80.
                return m_shown_data_min + Pixels2Value(m_pixel_max - pixels);
            }
        }

        public float Value2Pixels(double val)
        {
            return (float)(val * m_value_2_pixels);
        }

        public float Value2PixelsAccording2Orientation(double val)
        {
            if (m_pixels_orientation_is_same_as_values_orientation)
            {
                return Value2Pixels(val);
            }
            else
            {
                return -Value2Pixels(val);
            }
        }

        public float Value2PixelPosition(double val)
        {
            if (m_pixels_orientation_is_same_as_values_orientation)
            {
                return m_pixel_min + Value2Pixels(val - m_shown_data_min);
            }
            else
            {
                // Example with shown 50 to 150 over pixels 10 to 210 (two pixels per value): value
                // 75 lands at 10 + 50 = 60, or at 210 - 50 = 160 when inverted.
                return m_pixel_max - Value2Pixels(val - m_shown_data_min);
            }
        }

        // ********************************** //








        public void RecountAll()
        {
            // Values first, then pixels: the factors computed inside RecountValues use whatever
            // pixel spread is current, and RecountPixels recomputes them with the fresh pixel
            // spread, so pixels must come last.
            RecountValues(true);
            RecountPixels();
        }

        public void RecountPixels()
        {
            // Equal ends would give a zero pixel spread and a division by zero in the
            // value-per-pixel factor; moving the maximum one pixel up avoids that.
            if (m_pixel_max == m_pixel_min)
            {
                m_pixel_max = m_pixel_min + 1;
            }
            // The absolute value keeps the spread positive even when PixelMin is above PixelMax.
            m_pixel_spread = Math.Abs(m_pixel_max - m_pixel_min);

            RecountPixelValueConversions();
        }

        public void RecountValues()
        {
            RecountValues(true);
        }

        public void RecountValues(bool recount_scroll_bar)
        {
            if (m_shown_data_max == m_shown_data_min)
            {
                m_shown_data_max = m_shown_data_min + 1;
            }
            m_shown_data_spread = Math.Abs(m_shown_data_max - m_shown_data_min);

            if (m_shown_data_spread < double.Epsilon)
			{
				m_shown_data_max = m_shown_data_min + 1;
				m_shown_data_spread = Math.Abs(m_shown_data_max - m_shown_data_min);
			}
            
            // Math.Abs turns the sentinel range left by InicializeRealDataValues into positive
            // infinity, which keeps the scrollbar enabled until real extremes are set.
            m_real_data_spread = Math.Abs(m_real_data_max - m_real_data_min);

            RecountPixelValueConversions();
            // The scrollbar reads the spreads updated above through this axis's properties, so it
            // must run after them.
            m_scroll_bar.Recount();

            if (recount_scroll_bar && OnScrollBarChanged != null)
            {
                OnScrollBarChanged(this, m_scroll_bar);
            }
        }



        private void RecountPixelValueConversions()
        {
            // Both factors depend on both spreads, so this runs at the end of either recount.
            m_pixels_2_value = m_shown_data_spread / m_pixel_spread;
            m_value_2_pixels = m_pixel_spread / m_shown_data_spread;
        }







        public virtual string MakeString(double val)
        {
            // The base label is a fixed placeholder; being virtual, it lets derived axes supply
            // their own formatting.
            return "???";
        }


        /// <summary>
        /// Checks every index from (int)(val_pos - bounds) to (int)(val_pos + bounds) and returns
        /// false without marking anything if one is outside the array, equals DummyBounds or
        /// already has TextLegend; otherwise it adds TextLegend to each and returns true. For
        /// val_pos 50.7 and bounds 3 the span is indices 47 to 53.
        /// </summary>
        protected bool FitTextIntoLegend(float val_pos, float bounds, PixelUsage[] is_pixel_used)
        {
            for (int i = (int)(val_pos - bounds); i <= (int)(val_pos + bounds); i++)
            {
                if ((i < 0) || (i >= is_pixel_used.Length) || 
                    is_pixel_used[i] == PixelUsage.DummyBounds || 
                    (is_pixel_used[i] & PixelUsage.TextLegend) != 0)
                {
                    return false;
                }
            }

            // vsechno zajiti
            for (int i = (int)(val_pos - bounds); i <= (int)(val_pos + bounds); i++)
            {
                if( i > 0 || i < is_pixel_used.Length)
                {
                    is_pixel_used[i] = is_pixel_used[i] | PixelUsage.TextLegend;
                }
            }

            return true;
        }

        protected void InicalizePixelUsage(PixelUsage[] pu_array)
        {
            // The array is left untouched when the larger axis end does not fit inside it.
            if (Math.Max(PixelMax, PixelMin) >= pu_array.Length)
            {
                return;
            }

            // Indices below PixelMin and from PixelMax up become DummyBounds and the rest None;
            // with pixels 10 to 90 in a 100-entry array, 0-9 and 90-99 end as DummyBounds and
            // 10-89 as None, since the last loop rewrites index 90.
            for (int i = 0; i < PixelMin; i++)
            {
                pu_array[i] = PixelUsage.DummyBounds;
            }

            for (int i = (int)PixelMin; i <= PixelMax; i++)
            {
                pu_array[i] = PixelUsage.None;
            }

            for (int i = (int)PixelMax; i < pu_array.Length; i++)
            {
                pu_array[i] = PixelUsage.DummyBounds;
            }
        }
    }
}

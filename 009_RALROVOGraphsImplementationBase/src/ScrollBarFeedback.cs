/*
 * Maps an axis's shown range onto an integer scrollbar running from 0 to 1000 and turns scrollbar
 * moves back into axis shifts. Recount places the thumb according to where the shown range lies
 * within the real range and sizes the large change from their ratio; the parent Axis calls it from
 * RecountValues. Setting ScrollBarValue shifts the parent axis, which recounts this object, and
 * then the value set replaces the computed thumb position.
 */
using System;

namespace RALROVO.Graphs.Implementation.Base
{
    public class ScrollBarFeedback
    {
        int m_scrollbar_min;
       	int m_scrollbar_max;
        int m_scrollbar_large_change;
        int m_scrollbar_value;
        bool m_scrollbar_enabled;
    
        // k vypoctu potrebuju scrollbar_value_2_axis_value
        // tzn, jak prepocitat posunuti scrollbaru na posunuti hodnoty axisu.
        double m_scrollbar_value_2_axis_value;

        Axis m_parent_axis;

        public int ScrollBarMax
        {
            get { return m_scrollbar_max; }
        }

        public int ScrollBarMin
        {
            get { return m_scrollbar_min; }
        }

        public int ScrollbarLargeChange
        {
            get { return m_scrollbar_large_change; }
        }

        public bool ScrollBarEnabled
        {
            get { return m_scrollbar_enabled; }
        }

        public int ScrollBarValue
        {
            set 
            {
                // shift data values
                long val = (long)(m_scrollbar_value_2_axis_value * (value - m_scrollbar_value));
                // The shift is the scrollbar delta times the ratio from Recount, truncated to a
                // whole number, and is negated for an inverted axis.
                if (m_parent_axis.PixelsOrientationIsSameAsValuesOrientation)
                {
                    // Passing false keeps OnScrollBarChanged from firing for a change that came
                    // from the scrollbar itself.
                    m_parent_axis.ShitValue(val, false);
                }
                else
                {
                    m_parent_axis.ShitValue(-val, false);
                }
                // Stored after the shift because ShitValue recounts this object and overwrites
                // m_scrollbar_value.
                m_scrollbar_value = value;
            }
            get { return m_scrollbar_value; }
        }

        public ScrollBarFeedback(Axis parent_axis)
        {
            m_scrollbar_min = 0;
            m_scrollbar_max = 1000;
            m_parent_axis = parent_axis;

            Recount();
        }

        public void Recount()
        {
            // When the real range is narrower than the shown range there is nothing to scroll, and
            // the other fields keep their previous values.
            if (m_parent_axis.RealDataSpread < m_parent_axis.ShownDataSpread)
            {
                m_scrollbar_enabled = false;
                return;
            }
            
            m_scrollbar_enabled = true;

            int temp_max_min_spread = m_scrollbar_max - m_scrollbar_min;

            // Example: real 0 to 1000, shown 200 to 300: large change min(1000, 0.1 * 1000) = 100,
            // coefficient 0.2, value (int)(0.2 * 900) = 180, and each scrollbar step equals 100 /
            // 1000 = 0.1 axis units.
            m_scrollbar_large_change = Math.Min(
                temp_max_min_spread, (int)(((double)m_parent_axis.ShownDataSpread / m_parent_axis.RealDataSpread) * temp_max_min_spread));

            double temp_shown_data_min_coef = (m_parent_axis.ShownDataMin - m_parent_axis.RealDataMin) / m_parent_axis.RealDataSpread;

            m_scrollbar_value = (int)(temp_shown_data_min_coef * (m_scrollbar_min + (m_scrollbar_max - m_scrollbar_large_change)));

            // Clamped so a shown range reaching past the real range still gives a position inside
            // the scrollbar.
            if( m_scrollbar_value > m_scrollbar_max)
            {
                m_scrollbar_value = m_scrollbar_max;
            }
            
            if (m_scrollbar_value < m_scrollbar_min)
            {
                m_scrollbar_value = m_scrollbar_min;
            }
            
            m_scrollbar_value_2_axis_value = (double)m_parent_axis.ShownDataSpread / temp_max_min_spread;
        }
    }
}

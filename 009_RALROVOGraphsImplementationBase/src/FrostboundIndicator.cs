/*
 * Draws a marker line at one data value across a graph, with labels. A vertical marker sits at
 * Value on the x axis, spans the y pixel range, and carries Text near the top and the value at the
 * bottom edge; a horizontal marker sits at Value on the y axis and draws only its line. The axes
 * are held by reference and read at each Draw, so the marker follows pans and zooms once the axes
 * are recounted. When the x axis is exactly a TimeAxis, the bottom label is split into a day part
 * and a time part, each switchable.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.Graphs.Implementation.Base
{
    public class FrostboundIndicator
    {
        private Axis m_x_axis;
        private Axis m_y_axis;
        
        private double m_value;
        private bool m_horizontal;
        private string m_text;
        
        /// <summary>
        /// A black pen of default width, created once and reused by every Draw.
        /// </summary>
        private Pen m_pen;

        private bool m_show_time;
        private bool m_show_days;

        public double Value
        {
            set { m_value = value; }
            get { return m_value; }
        }

        public bool Horizontal
        {
            set { m_horizontal = value; }
            get { return m_horizontal; }
        }

        public string Text
        {
            set { m_text = value; }
            get { return m_text; }
        }

        public bool ShowTime
        {
            set { m_show_time = value; }
            get { return m_show_time; }
        }

        public bool ShowDays
        {
            set { m_show_days = value; }
            get { return m_show_days; }
        }
        

        /// <summary>
        /// The axes are kept as references, so later changes to them affect where the marker is
        /// drawn.
        /// </summary>
        public FrostboundIndicator(Axis x_axis, Axis y_axis)
        {
            m_x_axis = x_axis;
            m_y_axis = y_axis;
            
            m_pen = new Pen(Color.Black);

            m_horizontal = false;
            m_show_time = true;
            m_show_days = true;

            m_value = 0;
            m_text = "???";
        }
        public void Draw(Graphics g)
        {
            // Nothing is drawn while the value lies outside the shown range of the relevant axis.
            if (!IsVisible())
                return;

            // draw graphic
            if (m_horizontal)
            {
                g.DrawLine(m_pen, 
                    m_x_axis.PixelMin, 
                    m_y_axis.Value2PixelPosition(m_value),
                    m_x_axis.PixelMax,
                    m_y_axis.Value2PixelPosition(m_value));
                
                // Horizontal markers get no text labels.
                return;
            }

            g.DrawLine(m_pen, 
                m_x_axis.Value2PixelPosition(m_value),
                m_y_axis.PixelMin,
                m_x_axis.Value2PixelPosition(m_value),
                m_y_axis.PixelMax);

            // The plot rectangle, passed as bounds to every label drawn below.
            RectangleF bounds = new RectangleF(
                m_x_axis.PixelMin,
                m_y_axis.PixelMin,
                m_x_axis.PixelSpread,
                m_y_axis.PixelSpread);
         
            // draw text
            BaseFunctions.DrawTextOnGraphWithsSemiTrasparentBackground(
                m_text,    
                new PointF(
                    m_x_axis.Value2PixelPosition(m_value) + 1,
                    m_y_axis.PixelMin + g.MeasureString(m_text, m_x_axis.Font).Height), 
                g,
                m_x_axis.Font,
                bounds);
        
            // An exact type test, so a class derived from TimeAxis fails it and gets the plain
            // MakeString label.
            TimeAxis t_axis = m_x_axis.GetType() == typeof(TimeAxis) ? (TimeAxis)m_x_axis : null;
            if (t_axis != null)
            {
                if (m_show_days)
                {
                    
                    // The day label ends one pixel left of the line by subtracting its measured
                    // width, while the time label starts one pixel right of it, so the two sit on
                    // either side of the line at the bottom edge.
                    BaseFunctions.DrawTextOnGraphWithsSemiTrasparentBackground(
                        t_axis.MakeDayString((long)m_value),
                        new PointF(
                            m_x_axis.Value2PixelPosition(m_value) - g.MeasureString(t_axis.MakeDayString((long)m_value), m_x_axis.Font).Width - 1,
                            m_y_axis.PixelMax),
                        g,
                        m_x_axis.Font,
                        bounds);
                }
                if (m_show_time)
                {
                    BaseFunctions.DrawTextOnGraphWithsSemiTrasparentBackground(
                        t_axis.MakeHourString((long)m_value),
                        new PointF(
                            m_x_axis.Value2PixelPosition(m_value) + 1,
                            m_y_axis.PixelMax),
                        g,
                        m_x_axis.Font,
                        bounds);
                }
            }
            else
            {
                // A single label starting exactly at the line, without the one-pixel offset used
                // by the other labels.
                BaseFunctions.DrawTextOnGraphWithsSemiTrasparentBackground(
                    m_x_axis.MakeString(m_value),
                    new PointF(
                    m_x_axis.Value2PixelPosition(m_value),
                    m_y_axis.PixelMax),
                    g,
                    m_x_axis.Font,
                    bounds);
            }

            
        }

        public bool IsVisible()
        {
            if (m_horizontal)
            {
                // Strict comparisons, so a value exactly at either shown end counts as hidden.
                return m_value > m_y_axis.ShownDataMin && m_value < m_y_axis.ShownDataMax;
            }
            else
            {
                return m_value > m_x_axis.ShownDataMin && m_value < m_x_axis.ShownDataMax;
            }
        }

    }

    }

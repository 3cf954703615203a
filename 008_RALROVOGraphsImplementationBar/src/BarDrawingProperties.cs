/*
 * Holds the brush, pen, font and font colour used to draw a bar, and serves them through
 * IDrawingPropertiesProvider. Every constructor chains to the four-argument one and fills in any
 * missing part: a new black SolidBrush, the shared Pens.Black, BarGraph.m_default_font or
 * Color.Black. The properties hand out the stored objects themselves rather than copies.
 */
using System.Drawing;

namespace RALROVO.Graphs.Implementation.Bar
{
    /// <summary>
    /// Represents drawing properties of a bar in graph
    /// </summary>
    public class BarDrawingProperties : IDrawingPropertiesProvider
    {

        private SolidBrush m_brush;
        private Pen m_pen;
        private Font m_font;
        private Color m_font_color;

        /// <summary>
        /// Stores the given objects as they are, so a brush or pen passed to several instances is
        /// shared by all of them.
        /// </summary>
        public BarDrawingProperties(SolidBrush br, Pen pn, Font fnt, Color fnt_clr)
        {
            m_brush = br;
            m_pen = pn;
            m_font = fnt;
            m_font_color = fnt_clr;
        }

        public BarDrawingProperties(SolidBrush br, Font fnt, Color fnt_clr) : this(br, Pens.Black, fnt, fnt_clr)
        {         
        }

        /// <summary>
        /// Constructors that take no brush make their own black one, so BarColor can be set.
        /// </summary>
        public BarDrawingProperties(Pen pn, Font fnt, Color fnt_clr) : this(new SolidBrush(Color.Black), pn, fnt, fnt_clr)
        { 
        }

        public BarDrawingProperties(SolidBrush br, Pen pn) : this(br, pn, BarGraph.m_default_font, Color.Black ) 
        {
        }

        public BarDrawingProperties(SolidBrush br) : this(br, Pens.Black, BarGraph.m_default_font, Color.Black) 
        { 
        }

        public BarDrawingProperties(Pen pn) : this(new SolidBrush(Color.Black), pn, BarGraph.m_default_font, Color.Black) 
        {
        }

        public BarDrawingProperties(Font fnt, Color fnt_clr) : this(new SolidBrush(Color.Black), Pens.Black, fnt, fnt_clr) 
        {
        }

        public BarDrawingProperties() : this(new SolidBrush(Color.Black), Pens.Black, BarGraph.m_default_font, Color.Black) 
        {
        }

        #region IDrawingPropertiesProvider interface implementation

        /// <summary>
        /// Changes the colour of the stored brush object itself, so every holder of that same
        /// SolidBrush changes colour too.
        /// </summary>
        public Color BarColor
        {
            get { return m_brush.Color; }
            set { m_brush.Color = value; }
        }

        /// <summary>
        /// Replacing the brush also changes what BarColor reads and writes from then on.
        /// </summary>
        public SolidBrush BarBrush
        {
            get { return m_brush; }
            set { m_brush = value; }
        }
        /// <summary>
        /// The default is the stock Pens.Black, which can't be modified, so set a different pen
        /// through this property instead.
        /// </summary>
        public Pen BarPen
        {
            get { return m_pen; }
            set { m_pen = value; }
        }

        public Font BarFont
        {
            get { return m_font; }
            set { m_font = value; }
        }

        public Color BarFontColor
        {
            get { return m_font_color; }
            set { m_font_color = value; }
        }
        #endregion
    }
}

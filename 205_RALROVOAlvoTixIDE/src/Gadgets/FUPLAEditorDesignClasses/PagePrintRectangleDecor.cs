/*
 * Draws one print-page frame on the FUPLA diagram, with its page number centered inside. Pen
 * width, text size and clip margin are divided by the view's DocScale, so they stay the same size
 * on screen at any zoom. The page number is turned into a string whenever it is set, and the
 * selection callbacks toggle a flag that makes Paint fill the frame with the brush. The object
 * hit-tests over its whole rectangle and stays out of the undo history.
 */
using Northwoods.Go;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
    //renders a print page frame with its page number for the designer
    public class PagePrintRectangleDecor : GoObject
    {
        private int m_VerticalIndex;
        public int VerticalIndex
        {
            get
            {
                return m_VerticalIndex;
            }
            set
            {
                m_VerticalIndex = value;
            }
        }

        private int m_HorizontalIndex;
        public int HorizontalIndex
        {
            get
            {
                return m_HorizontalIndex;
            }
            set
            {
                m_HorizontalIndex = value;
            }
        }

        protected Brush m_Brush;
        public Brush Brush
        {
            set
            {
                m_Brush = value;
            }
        }

        protected Pen m_Pen;
        public Pen Pen
        {
            set
            {
                m_Pen = value;
            }
        }

        /// <summary>
        /// The setter also refreshes m_PageNumberString, which Paint draws; the constructor sets it
        /// to 0, so the string exists before the first paint.
        /// </summary>
        private int m_PageNumber;
        public int PageNumber
        {
            get
            {
                return m_PageNumber;
            }
            set
            {
                m_PageNumber = value;
                m_PageNumberString = m_PageNumber.ToString();
            }
        }
        private string m_PageNumberString;

        /// <summary>
        /// Shared by all instances and created once in the static constructor; Paint takes only its
        /// font family and picks its own size.
        /// </summary>
        public static Font PageNumberFont;   
        static PagePrintRectangleDecor()
        {
            PageNumberFont = new Font(new FontFamily("Arial"), 48, FontStyle.Bold, GraphicsUnit.Pixel);
        }

        public PagePrintRectangleDecor(Brush br, Pen pn)
            : base()
        {
            m_Brush = br;
            m_Pen = pn;
            PageNumber = 0;
            // Changes to this object are not recorded by the document's undo manager.
            SkipsUndoManager = true;
        }

        /// <summary>
        /// Hit-testing depends only on ContainsPoint, so any point inside the bounds picks this
        /// object whether or not selectableOnly is set.
        /// </summary>
        public override GoObject Pick(PointF pt, bool selectableOnly)
        {
            GoObject result = null;

            if (ContainsPoint(pt))
            {
                result = this;
            }
            return result;
        }

        /// <summary>
        /// Returns a handle sized to the frame's own bounds and tied back to this object.
        /// </summary>
        public override IGoHandle CreateBoundingHandle()
        {
            GoHandle boundHandle = new GoHandle();
            boundHandle.Bounds = Bounds;
            boundHandle.SelectedObject = this;
            return boundHandle;
        }


        public virtual void Paint(Graphics g, GoView view, RectangleF clipRect)
        {
        }



        /// <summary>
        /// Set by OnGotSelection only when the object is Selectable, and cleared by
        /// OnLostSelection; Paint fills the frame while it is true.
        /// </summary>
        private bool m_IsSelected = false;

        //paints the page frame and the page number scaled to the view
        public override void Paint(Graphics g, GoView view)
        {
            float penOldWidth = m_Pen.Width;
            Pen oldPen = m_Pen;
            // Example: at DocScale 0.5 the multiplier is 2, so a pen of width 1 becomes 2 document
            // units, which still shows as one screen pixel.
            float width_and_height_actual_multiplier = 1 / view.DocScale; //multiplier to get width of 1 PIXEL in actual model

            // The scaled pen replaces m_Pen only for this call; the original is put back at the
            // end, so the width is not scaled again on the next paint.
            m_Pen = new Pen(m_Pen.Color, penOldWidth * width_and_height_actual_multiplier);

            if (Visible)
            {
                //first put the text string
                RectangleF saveR = g.ClipBounds;
                RectangleF rd = new RectangleF();
                rd = Bounds;
                // Widens the clip by one screen pixel on the left and top and by two on the right
                // and bottom, so the outline stroke is not cut off.
                rd.X -= 1 * width_and_height_actual_multiplier;
                rd.Y -= 1 * width_and_height_actual_multiplier;
                rd.Width += 3 * width_and_height_actual_multiplier;
                rd.Height += 3 * width_and_height_actual_multiplier;
                g.SetClip(rd);
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.Trimming = StringTrimming.None;
                stringFormat.LineAlignment = StringAlignment.Center;
                // The font size is scaled the same way, so the page number keeps one on-screen
                // size at every zoom.
                Font drawFont = new Font(PageNumberFont.FontFamily, 24 * width_and_height_actual_multiplier, FontStyle.Bold);
                g.DrawString(m_PageNumberString, drawFont,
                                   new SolidBrush(Color.FromArgb(128, Color.Red)),
                                   Bounds, stringFormat);



                g.DrawRectangle(m_Pen, Left, Top, Width, Height);

                if (m_IsSelected)
                {
                    g.FillRectangle(m_Brush, Left, Top, Width, Height);
                }

                // Restores the clip saved before drawing.
                g.SetClip(saveR);
            }

            m_Pen = oldPen;
        }

        /// <summary>
        /// Turns two corner points given in any order into bounds: pa=(10,20) and pb=(4,8) give
        /// X=4, Y=8, Width=6, Height=12.
        /// </summary>
        public virtual void SetSizeAndPosition(PointF pa, PointF pb)
        {
            RectangleF r = new RectangleF(pa, SizeF.Empty);
            r = RectangleF.Union(r, new RectangleF(pb, SizeF.Empty));
            Bounds = r;
        }

        #region SelectionCallbacks

        public override void OnGotSelection(GoSelection sel)
        {
            if (Selectable)
            {
                m_IsSelected = true;
            }
            base.OnGotSelection(sel);
        }

        public override void OnLostSelection(GoSelection sel)
        {
            m_IsSelected = false;
            base.OnLostSelection(sel);
        }

        #endregion
    }
}

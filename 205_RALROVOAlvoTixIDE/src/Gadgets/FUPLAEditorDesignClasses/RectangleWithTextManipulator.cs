/*
 * Draws a rectangle with a centered, half-transparent red label, meant to be shown and placed by
 * other code rather than by the user. The constructor hides it and turns off editing, moving,
 * printing, reshaping, resizing and selection. Its bounds come from two corner points, and
 * painting is clipped to those bounds.
 */
using System;
using Northwoods.Go;
using System.Drawing;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
    //renders the selection rectangle and text for the designer
    public class RectangleWithTextManipulator : GoObject
    {
        protected Brush m_Brush;

        protected Pen m_Pen;

        protected String m_Str;
        public String Text
        {
            set
            {
                // Null is ignored, so m_Str keeps its previous value; it starts as an empty
                // string.
                if (value != null)
                {
                    m_Str = value;
                }
            }
        }

        protected bool m_FillInterior;

        public RectangleWithTextManipulator(Brush br, Pen pn)
            : base()
        {
            m_Pen = pn;
            m_Brush = br;

            Visible = false;
            Editable = false;
            Movable = false;
            Printable = false;
            Reshapable = false;
            Resizable = false;
            Selectable = false;
            // Fill is on by default; the brush is drawn after the text and the outline, so it lies
            // over them.
            m_FillInterior = true;
            m_Str = "";
        }



        /// <summary>
        /// Two zero-size rectangles at the corners are united, so the points can come in any order:
        /// pa=(10,20) and pb=(4,8) give X=4, Y=8, Width=6, Height=12.
        /// </summary>
        public virtual void SetSizeAndPosition(PointF pa, PointF pb)
        {
            RectangleF r = new RectangleF(pa, SizeF.Empty);
            r = RectangleF.Union(r, new RectangleF(pb, SizeF.Empty));
            Bounds = r;
        }

        public virtual void Paint(Graphics g, RectangleF clipRect)
        {
            if (Visible)
            {
                RectangleF saveR = g.ClipBounds;
                RectangleF rd = new RectangleF();
                rd = Bounds;
                // The clip grows by one unit on the left and top and by two on the right and
                // bottom, so the outline stroke stays visible.
                rd.X -= 1;
                rd.Y -= 1;
                rd.Width += 3;
                rd.Height += 3;
                g.SetClip(rd);

                //first put the text string
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.Trimming = StringTrimming.None;
                stringFormat.LineAlignment = StringAlignment.Center;
                Font drawFont = new Font(new FontFamily("Arial"), 48, FontStyle.Bold, GraphicsUnit.Pixel);


                g.DrawString(m_Str, drawFont,
                                   new SolidBrush(Color.FromArgb(128, Color.Red)),
                                   Bounds, stringFormat);

                g.DrawRectangle(m_Pen, Left, Top, Width, Height);
                if (m_FillInterior)
                {
                    g.FillRectangle(m_Brush, Left, Top, Width, Height);
                }


                g.SetClip(saveR);
            }

        }


        public override void Paint(Graphics g, GoView view)
        {
            // Hands off to the clip-rectangle overload, passing the view's client area.
            Paint(g, view.ClientRectangle);
        }
    }
}

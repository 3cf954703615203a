/*
 * Draws a corner handle from a polygon that is loaded once from an embedded SVG resource and
 * shared by every instance. Location, AssignedCorner and the scale go into one matrix in
 * ComputeBounds; Paint then draws with that same matrix, so the bounds and the drawn shape match.
 * Setting Location or AssignedCorner calls UpdateBounds. The handle cannot be written to or read
 * from XML.
 */
using Northwoods.Go;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.Reflection;
using System.IO;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
    public class PLCCornerManipulator : RALROVO.AlvoTix.IDE.Gadgets.PLCVisualManipulatorBase
    {
        /// <summary>
        /// Chooses how the shape is mirrored in ComputeBounds; the shape as given is the TOPLEFT
        /// one.
        /// </summary>
        public enum Corner
        {
            TOPLEFT,
            TOPRIGHT,
            BOTTOMLEFT,
            BOTTOMRIGHT
        }

        protected GraphicsPath m_Shape;
        protected PointF m_Location;
       
        /// <summary>
        /// Holds the mapping from shape to document coordinates and is refilled on each bounds
        /// computation; Paint reuses it without recomputing it.
        /// </summary>
        protected Matrix m_Transformation = new Matrix();
        protected float m_Scale = 1;

        public static GraphicsPath DEFAULTSHAPE;
        protected Corner m_Corner;

        public Corner AssignedCorner
        {
            get
            {
                return m_Corner;
            }
            set
            {
                m_Corner = value;
                UpdateBounds();
            }
        }

        protected PointF m_OriginalShapeCenter;
        protected Brush m_ActiveBrush;
        protected Brush m_PassiveBrush;

        /// <summary>
        /// If the SVG path yields no points, DEFAULTSHAPE stays an empty path rather than null.
        /// </summary>
        static PLCCornerManipulator()
        {
            DEFAULTSHAPE = new GraphicsPath();

            XmlDocument doc = new XmlDocument();

            using (Stream svgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RALROVO.AlvoTix.IDE.SVGRes.CornerHandle.svg"))
            {
                doc.Load(svgStream);
            }

            PointF[] pointArray = SVGTransform.GetPath(doc, "//svg:path[1]/@d");

            if(pointArray != null)
            {
                DEFAULTSHAPE.AddPolygon(pointArray);
            }
        }

        public PLCCornerManipulator()
            : base()
        {
            // The shape is assigned by reference, so all default handles share one GraphicsPath.
            SetShape(DEFAULTSHAPE, new PointF(155.96873f, 473.216f));

            m_Scale = 0.5f;
        }

        /// <summary>
        /// The shape is given in its top-left form, and the corner mirroring is derived from it.
        /// </summary>
        public void SetShape(GraphicsPath shapeAsTopLeft, PointF shapeCenter)
        {
            m_Shape = shapeAsTopLeft;
            m_OriginalShapeCenter = shapeCenter;
            UpdateBounds();
            m_ActiveBrush = new SolidBrush(Color.Yellow);
            m_PassiveBrush = new SolidBrush(Color.Coral);
        }

        public override PointF Location
        {
            get
            {
                return m_Location;
            }
            set
            {
                m_Location = value;
                UpdateBounds();
            }
        }
         
        /// <summary>
        /// The matrix maps a shape point p to Location + S·(p − center), since each Translate and
        /// Scale call is prepended. For example, with TOPRIGHT and a scale of 0.5, a point 10 units
        /// right of the center ends up 5 units left of Location.
        /// </summary>
        protected override RectangleF ComputeBounds()
        {
            float scale = m_Scale;
            // With FixedSizeToScreen, dividing by DocScale keeps the on-screen size constant. For
            // example, m_Scale 0.5 at DocScale 2 gives 0.25 document units, which is still 0.5 on
            // screen.
            if (View != null && FixedSizeToScreen)
            {
                scale /= View.DocScale;
            }
            else
            {
                scale *= 1;
            }

            m_Transformation.Reset();
            m_Transformation.Translate(m_Location.X, m_Location.Y);

            switch (AssignedCorner)
            {
                case Corner.TOPLEFT:
                    m_Transformation.Scale(scale, scale);
                    break;
                case Corner.TOPRIGHT:
                    m_Transformation.Scale(-scale, scale);
                    break;
                case Corner.BOTTOMLEFT:
                    m_Transformation.Scale(scale, -scale);
                    break;
                case Corner.BOTTOMRIGHT:
                    m_Transformation.Scale(-scale, -scale);
                    break;
                default:
                    break;
            }
            m_Transformation.Translate(-m_OriginalShapeCenter.X, -m_OriginalShapeCenter.Y);

            m_Shape.GetBounds(m_Transformation);
            return m_Shape.GetBounds(m_Transformation);
        }

        public override void Paint(Graphics g, GoView view)
        {
            Pen drawingPen = new Pen(Color.Coral);
            drawingPen.Width = 5;
            
            // Keeps the caller's transform and puts it back at the end, so later drawing on g is
            // not mirrored or scaled.
            Matrix orig = g.Transform;
            g.MultiplyTransform(m_Transformation);

            g.DrawPath(drawingPen, m_Shape);

            // The fill comes after the outline, so it paints over the inner part of the stroke.
            if (ActionActivated)
            {
                g.FillPath(m_ActiveBrush, m_Shape);
            }
            else
            {
                g.FillPath(m_PassiveBrush, m_Shape);
            }

            g.Transform = orig;
        }

        // A handle is an editing aid, never saved with the schema (as the print layout's manipulators).
        public override void SaveToXML(XmlWriter p_xml_writer)
        {
            throw new System.NotSupportedException();
        }

        public override void LoadFromXML(XmlReader reader, double fileVersion)
        {
            throw new System.NotSupportedException();
        }
    }
}

/*
 * Defines a temporary port drawn as a small ellipse on a schema diagram, and no link may be drawn
 * to or from it. A terminal port can be assigned to it. Assigning one raises a visual-state
 * change, and painting then adds a translucent halo, so the paint bounds are widened.
 * CanReplaceTempPort asks the document's LinkManager whether the far end of every link could
 * connect to a given terminal instead. As with the junction port, positions are aligned to the
 * grid and schema bounds, and the port is saved as a tport element. It removes its parent node
 * once its last link is gone.
 */
using System;
using System.Drawing;
using System.Xml;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets {
    public class PLCTempPort : PLCVisualPortBase {
        /// <summary>
        /// Custom change subhint raised when the assigned terminal port changes, so handlers can
        /// tell this visual-state change apart.
        /// </summary>
        public const int ChangedVisualState = 11000;


        protected int index;

        protected float t_par;


        protected float from_link_dir;

        protected float to_link_dir;

        protected TerminalLogicalDirection direction;

        private int m_ID;

        public int ID {
            get {
                return m_ID;
            }
            set {
                m_ID = value;
            }
        }

        public override TerminalLogicalDirection LogicalDirection {
            // Always reports UNKNOWN, whatever the direction field holds.
            get { return TerminalLogicalDirection.UNKNOWN; }
        }

        /// <summary>
        /// Shared by every instance; alpha 128 makes the halo half transparent.
        /// </summary>
        protected static Brush m_AttachedPortBrush = new SolidBrush(Color.FromArgb(128, Color.IndianRed));
        protected PLCVisualPort m_assignedPort;


        public bool IsAssigned {
            get { return m_assignedPort != null; }
        }

        public PLCVisualPort AssignedTerminalPort {
            get {
                return m_assignedPort;
            }
            set {
                // Null clears the assignment, but either way a ChangedVisualState change is raised
                // with an empty old rectangle and the current bounds.
                m_assignedPort = value;
                //если порт присоединен обновляем его внешний вид
                Changed(ChangedVisualState, 0, null, RectangleF.Empty, 0, null, Bounds);
            }
        }


        private bool ch_bounds = false;
        public override RectangleF Bounds {
            get {
                return base.Bounds;
            }
            set {
                // Same handling as the junction port: the center is grid-aligned, then clipped,
                // and the rectangle is shifted by the difference with its size kept.
                PointF new_center = new PointF(value.X + value.Width / 2, value.Y + value.Height / 2);
                PointF cp = new_center;

                //если порт подключен к схеме, значения округляем до координат сетки
                if (ParentSchemaDocument != null) {
                    cp = ActualGrid.AlignPointWithGrid(cp);
                    //округляем до границ схемы
                    cp = ParentSchemaDocument.ClipPointIntoSchemaBounds(cp);
                }

                //если координаты не изменились -- просто присваиваем новый размер и выходим
                if (new_center.Equals(cp)) {
                    base.Bounds = value;
                    return;
                }

                //иначе необходимо сместить на необходимое расстояние
                RectangleF new_rect = value;
                new_rect.Location = PointF.Add(value.Location, new SizeF(-new_center.X + cp.X, -new_center.Y + cp.Y));

                base.Bounds = new_rect;
            }
        }

        public override PointF Location {
            get {
                // Location reports the center.
                return base.Center;
            }
            set {
                PointF new_center = value;

                //если порт подключен к схеме, значения округляем до координат сетки и по границам схемы
                if (ParentSchemaDocument != null) {
                    new_center = ParentSchemaDocument.ClipPointIntoSchemaBounds(new_center);
                    new_center = ActualGrid.AlignPointWithGrid(new_center);
                }

                base.Center = new_center;
            }
        }


        public PLCTempPort(PointF p, bool is_source)  : base(null) {
            // The center is set before the size, and the size is a fixed 7x7 here and in
            // UpdateVisualAppearance rather than a schema attribute.
            base.Center = p;

            Style = GoPortStyle.Ellipse;
            Size = new SizeF(7, 7);
            Pen = new Pen(Color.Black, 1);
            Brush = new SolidBrush(Color.Red);
            Visible = true;
            Selectable = false;
            Movable = false;
            Copyable = false;
            m_assignedPort = null;
        }

        public bool CanReplaceTempPort(PLCVisualTerminal prt) {
            bool result = true;
            // Every link must end at a PLCVisualPortBase that the LinkManager allows to connect to
            // prt. Any other port type or a refusal ends the loop with false, and a port with no
            // links yields true.
            foreach (IGoLink link in Links) {
                PLCVisualPortBase othPrt = link.GetOtherPort(this) as PLCVisualPortBase;
                if (othPrt != null) {
                    result &= ParentSchemaDocument.LinkManager.CanConnect(othPrt, prt);
                }
                else {
                    result = false;
                }
                if (!result) {
                    break;
                }
            }
            return result;
        }






        [Obsolete("this method should be replaced by method override, when PLCJunction port will derive from IPLCBase")]
        public void SaveToXML(XmlTextWriter p_xml_writer) {
            p_xml_writer.WriteStartElement("tport");
            p_xml_writer.WriteAttributeString("id", XmlConvert.ToString(ID));
            p_xml_writer.WriteAttributeString("x", XmlConvert.ToString(Center.X));
            p_xml_writer.WriteAttributeString("y", XmlConvert.ToString(Center.Y));
            p_xml_writer.WriteEndElement();
        }


        [Obsolete("use loading from PLCSchemaDocument")]
        public static PLCTempPort LoadFromXML(PLCSchemaDocument doc, XmlReader reader) {
            if (!reader.IsStartElement("tport"))
                return null;

            String f_x = reader.GetAttribute("x"),
                f_y = reader.GetAttribute("y"),
                f_id = reader.GetAttribute("id");

            int id;
            float x = 0, y = 0;
            
            if(f_id == null)
                return null;

            id = XmlConvert.ToInt32(f_id);

            if (f_x != null)
                x = (float)XmlConvert.ToDouble(f_x);

            if (f_y != null)
                y = (float)XmlConvert.ToDouble(f_y);

            PointF p = new PointF(x, y);

            PLCTempPort port = doc.CreateTempPortAt(p);
            port.ID = id;
            // Raises TempPortsCount to the id when the id is larger, e.g. count 3 and id 7 gives
            // 7, while count 10 and id 7 keeps 10.
            doc.TempPortsCount = doc.TempPortsCount > id ? doc.TempPortsCount : id;
            
            return port;
        }





        protected void UpdateVisualAppearance() {
            // The flags are saved, forced on for the restyle and restored afterwards. Updates
            // resume before the notification, and undo skipping stays on through it, as in the
            // junction port.
            bool go_skip = SkipsUndoManager;
            bool sup_upd = SuspendsUpdates;

            SkipsUndoManager = true;
            SuspendsUpdates = true;

            Style = GoPortStyle.Ellipse;

            PointF p = Center;
            Size = new SizeF(7, 7);
            Center = p;
            
            SuspendsUpdates = sup_upd;
            Changed(1003, 0, null, Bounds, 0, null, Bounds);
            
            SkipsUndoManager = go_skip;
        }







        /// <summary>
        /// Both direction getters return the stored angle for any link, ignoring which link asks.
        /// </summary>
        public override float GetFromLinkDir(IGoLink link) {
            return from_link_dir;
        }

        public override float GetToLinkDir(IGoLink link) {
            return to_link_dir;
        }

        /// <summary>
        /// Returning false here and in CanLinkFrom, IsValidLink and IsCorrectForEngine means no
        /// link may be drawn to or from this port through these checks.
        /// </summary>
        public override bool CanLinkTo() {
            return false;
        }

        public override bool CanLinkFrom() {
            return false;
        }

        public override bool IsValidLink(IGoPort toPort) {
            bool result = false;  
 
            return result;
        }

        public override bool IsCorrectForEngine(PLCVisualPortBase toPort) {
            return false;
        }

        public override Type GetPortType() {
            return null;
        }

        protected override void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj) {
            UpdateVisualAppearance();
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
        }

        public override void OnLinkChanged(IGoLink l, int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect) {
            // After the base handles the change, a port left with no links removes its whole
            // parent node, so a temp port does not outlive its last link.
            base.OnLinkChanged(l, subhint, oldI, oldVal, oldRect, newI, newVal, newRect);
            if (LinksCount == 0)
                ParentNode.Remove();
        }

        //отрисовка объекта
        public override void Paint(Graphics g, GoView view) {
            // The Printing flag is set the same way as for junction ports.
            if ((view is PLCSchemaPrintLayoutView) || ((view is PLCVisualSchema) && ((PLCVisualSchema)view).IsPrinting))
                Printing = true;
            else
                Printing = false;

            RectangleF bounds = Bounds;

            // An assigned port gets a halo reaching 10 units past each side, e.g. a 7x7 port at
            // (0,0) gets a 27x27 ellipse at (-10,-10).
            if (IsAssigned) {
                RectangleF r = Bounds;
                r.Inflate(10, 10);
                g.FillEllipse(m_AttachedPortBrush, r);
            }
            
            g.FillEllipse(this.ActualSchemaVisualAttributes.TempPortBrush, bounds);
            g.DrawEllipse(this.ActualSchemaVisualAttributes.TempPortPen, bounds);
        }

        public override RectangleF ExpandPaintBounds(RectangleF rect, GoView view) {
            // Widens the repaint area by the same 10 units as the halo, so the halo is redrawn and
            // erased together with the port.
            rect.Inflate(10, 10);
            return rect;
        }
    }
}

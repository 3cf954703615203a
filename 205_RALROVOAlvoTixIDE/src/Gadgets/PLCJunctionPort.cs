/*
 * Defines a round junction port on a schema diagram built on Northwoods GoDiagram, and links may
 * start or end on it. Once the port belongs to a schema document, any position set through Bounds
 * or Location is aligned to the grid and clipped into the schema. The port is saved as a jport
 * element holding its id and center. Loading asks the document to create the port and raises the
 * document's junction port counter. Entering a layer resizes the port from the schema's visual
 * attributes.
 */
using System;
using System.Drawing;
using System.Xml;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets {
    public class PLCJunctionPort : PLCVisualPortBase {
        /// <summary>
        /// Identifier written to and read from the id attribute; the loader also feeds it into the
        /// document's JunctionPortsCount.
        /// </summary>
        private int m_ID;

        public int ID {
            get {
                return m_ID;
            }
            set {
                m_ID = value;
            }
        }


        private bool ch_bounds = false;
        public override RectangleF Bounds {
            get {
                return base.Bounds;
            }
            set {
                // The requested rectangle's center is aligned and clipped, and the rectangle is
                // shifted by the same offset with its size kept; e.g. a value of (10,10,8,8) has
                // center (14,14), and if alignment gives (16,16) the stored rectangle becomes
                // (12,12,8,8).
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
                    // Nothing moved, which also covers ports not yet in a schema, so the value is
                    // stored as given.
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
            // Location here means the center, not the top-left corner.
            get {
                return base.Center;
            }
            set {
                PointF new_center = value;

                //если порт подключен к схеме, значения округляем до координат сетки и по границам схемы
                if (ParentSchemaDocument != null) {
                    // Unlike the Bounds setter, clipping runs before grid alignment here.
                    new_center = ParentSchemaDocument.ClipPointIntoSchemaBounds(new_center);
                    new_center = ActualGrid.AlignPointWithGrid(new_center);
                }

                base.Center = new_center;
            }
        }



        public PLCJunctionPort() : base(null) {
            Visible = true;
            Selectable = false;
            Copyable = false;
            Movable = false;
        }






        [Obsolete("this method should be replaced by method override, when PLCJunction port will derive from IPLCBase")]
        public void SaveToXML(XmlTextWriter p_xml_writer) {
            p_xml_writer.WriteStartElement("jport");
            p_xml_writer.WriteAttributeString("id", XmlConvert.ToString(ID));
            p_xml_writer.WriteAttributeString("x", XmlConvert.ToString(Center.X));
            p_xml_writer.WriteAttributeString("y", XmlConvert.ToString(Center.Y));
            p_xml_writer.WriteEndElement();
        }


        [Obsolete("use loading from PLCSchemaDocument")]
        public static PLCJunctionPort LoadFromXML(PLCSchemaDocument doc, XmlReader reader) {
            if (!reader.IsStartElement("jport"))
                return null;

            String f_x = reader.GetAttribute("x"),
                f_y = reader.GetAttribute("y"),
                f_id = reader.GetAttribute("id");

            int id;
            float x = 0, y = 0;
            
            if(f_id == null)
                return null;

            id = int.Parse(f_id);

            if (f_x != null)
                x = (float)XmlConvert.ToDouble(f_x);

            if (f_y != null)
                y = (float)XmlConvert.ToDouble(f_y);


            PLCJunctionPort port = doc.CreateJunctionPortAt(new PointF(x, y));
            port.ID = id;
            // Keeps the counter at the largest id seen: a count of 5 and id 9 gives 9, and a count
            // of 12 and id 9 keeps 12.
            doc.JunctionPortsCount = doc.JunctionPortsCount > id ? doc.JunctionPortsCount : id;
           
            return port;
        }





        protected void UpdateVisualAppearance() {
            // Both flags are saved and forced on so the restyle is not recorded for undo and does
            // not repaint step by step.
            bool go_skip = SkipsUndoManager;
            bool sup_upd = SuspendsUpdates;

            SkipsUndoManager = true;
            SuspendsUpdates = true;

            Style = GoPortStyle.Ellipse;


            // ParentSchemaDocument is used without a null check, so the port must already be in a
            // schema document; the ellipse is twice JunctionPortSize wide and high.
            float size = ParentSchemaDocument.ActualSchemaVisualAttributes.JunctionPortSize;
            PointF p = Center;
            Size = new SizeF(size * 2, size * 2);
            // Restoring the saved center keeps the port on the same point after the resize.
            Center = p;
            
            // Updates resume before the change notification so it is delivered, while undo
            // skipping is restored only afterwards so the notification is not recorded either.
            SuspendsUpdates = sup_upd;
            Changed(1003, 0, null, Bounds, 0, null, Bounds);
            
            SkipsUndoManager = go_skip;
        }







        public override bool CanLinkTo() {
            return true;
        }

        public override bool CanLinkFrom() {
            return true;
        }

        public override bool IsValidLink(IGoPort toPort) {
            bool result = base.IsValidLink(toPort);   
 
            return result;
        }

        protected override void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj) {
            UpdateVisualAppearance();
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
        }

        public override void ChangeValue(GoChangedEventArgs e, bool undo) {
            base.ChangeValue(e, undo);
        }

        //отрисовка объекта
        public override void Paint(Graphics g, GoView view) {
            // Printing is true for a print layout view or a schema view that is currently
            // printing.
            if ((view is PLCSchemaPrintLayoutView) || ((view is PLCVisualSchema) && ((PLCVisualSchema)view).IsPrinting))
                Printing = true;
            else
                Printing = false;

            RectangleF bounds = Bounds;

            // The fill is drawn first and the outline on top, both taken from the schema's visual
            // attributes; base painting is not called.
            g.FillEllipse(this.ActualSchemaVisualAttributes.JunctionPortBrush, bounds);
            g.DrawEllipse(this.ActualSchemaVisualAttributes.JunctionPortPen, bounds);
        }
    }
}

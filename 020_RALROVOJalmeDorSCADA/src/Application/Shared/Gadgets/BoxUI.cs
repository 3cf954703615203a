/*
 * Shows a GadgetBase on a GoDiagram view as a rectangle. Its Bounds are read from and written to
 * the gadget's Geometry, so the box stores no position of its own. Paint lets the gadget draw
 * itself, then overlays a red "locked" label and, when ShowLayers is on, a green layer label, and
 * finally draws the base rectangle. Gadget events come back as GoDiagram bounds-change notices and
 * view invalidations. The context menu moves the box into a newly created layer, and
 * MaintainLayersIdentifiers then renumbers the non-empty layers, copies each number into the
 * gadgets and drops empty layers.
 */
using System;
using Northwoods.Go;
using System.Drawing;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
    public class BoxUI : GoRectangle
    {
        /// <summary>
        /// Every member dereferences this gadget without a null check, so it must be set before
        /// anything else; the constructor does so.
        /// </summary>
        private GadgetBase m_GadgetBase;
        ContextMenu m_context_menu;
        private bool m_showLayers = false; 
        public bool ShowLayers
        {
            get { return m_showLayers; }
            set { m_showLayers = value; }
        }

        public GadgetBase SchemaGadget
        {
            get
            {
                return m_GadgetBase;
            }
            set
            {
                m_GadgetBase = value;
                m_GadgetBase.GadgetGeometryChangedEvent += new GeometryChangedEventHandler(m_GadgetBase_GadgetGeometryChangedEvent);
                m_GadgetBase.GadgetChangedEvent += new GadgetChangedEventHandler(m_GadgetBase_GadgetChangedEvent);
            }
        }

        /// <summary>
        /// Write-only: true turns off both moving and resizing. Paint's label reads the gadget's
        /// own Locked flag, not this setting.
        /// </summary>
        public bool Locked
        {
            set
            {
                Movable = !value;
                Resizable = !value;
            }
        }
        /// <summary>
        /// The setter raises the change notice before writing, so the old bounds are still read
        /// from the gadget.
        /// </summary>
        public override RectangleF Bounds
        {
            get
            {
                return m_GadgetBase.Geometry.Bounds;
            }
            set
            {
                Changed(GoObject.ChangedBounds, 0, null, m_GadgetBase.Geometry.Bounds, 0, null, value);
                m_GadgetBase.Geometry.BoundsF = new RectangleF(value.X, value.Y, value.Width, value.Height);
            }
        }
        /// <summary>
        /// The getter ignores any pen stored by the setter: it returns black when the gadget's
        /// border is visible and white otherwise.
        /// </summary>
        public override Pen Pen
        {
            get
            {
                if (m_GadgetBase.VisualAttributes.BorderVisibility)
                {
                    return Pens.Black;
                }
                else
                {
                    return Pens.White;
                } 
            }
            set
            {
                base.Pen = value;
            }
        }
        public void GadgetGeometryChanged(RectangleF oldBounds)
        {

            Changed(GoObject.ChangedBounds, 0, null, oldBounds, 0, null, m_GadgetBase.Geometry.BoundsF);

        }

        /// <summary>
        /// Order matters: the gadget draws first, the labels go over it, and the base rectangle is
        /// drawn last on top. The locked label is right-aligned 2 units inside the edge, so Right
        /// 200 with a text width of 30 gives x = 168.
        /// </summary>
        public override void Paint(Graphics g, GoView view)
        {
            m_GadgetBase.Paint(g);
            if (m_GadgetBase.Locked)
            {
                using (Font messageFont = new Font("Arial", 8))
                {
                    g.DrawString("locked", messageFont, Brushes.Red, this.Right - g.MeasureString("locked", messageFont).Width - 2.0F, this.Top + 1.0F);
                }
            }

            if (ShowLayers)
            {
                using (Font messageFont = new Font("Arial", 8))
                {
                    g.DrawString("layer:" + (this.Layer.Identifier == null ? "null" : this.Layer.Identifier.ToString()), messageFont, Brushes.Green, this.Left + 1.0F, this.Top + 1.0F);
                }
            }
            base.Paint(g, view);
        }

        public BoxUI(GadgetBase GadgetBase)
            : base()
        {
            this.m_showLayers = false;
            this.m_GadgetBase = GadgetBase;
            // The gadget is linked back before Bounds is assigned. That assignment writes the
            // gadget's own bounds back to it and raises a notice whose old and new values are
            // equal.
            this.m_GadgetBase.GoObject = this;

            this.Bounds = m_GadgetBase.Geometry.Bounds;
            this.Locked = m_GadgetBase.Locked;
            m_GadgetBase.GadgetGeometryChangedEvent += new GeometryChangedEventHandler(m_GadgetBase_GadgetGeometryChangedEvent);
            m_GadgetBase.GadgetChangedEvent+=new GadgetChangedEventHandler(m_GadgetBase_GadgetChangedEvent);

            m_context_menu = new ContextMenu();

            m_context_menu.MenuItems.Add(new MenuItem("Bring to front", new EventHandler(this.Bring2FrontClick)));
            m_context_menu.MenuItems.Add(new MenuItem("Send to back", new EventHandler(this.Send2BackClick)));

        }

        protected override void OnBoundsChanged(RectangleF old)
        {
            base.OnBoundsChanged(old);
            m_GadgetBase.Geometry.X = this.Bounds.X;
            m_GadgetBase.Geometry.Y = this.Bounds.Y;
            m_GadgetBase.Geometry.Width = this.Bounds.Width;
            m_GadgetBase.Geometry.Height = this.Bounds.Height;
        }

        public override bool OnContextClick(GoInputEventArgs evt, GoView view)
        {
            // The menu is shown on the view's parent control at the click's document point,
            // rounded to whole units.
            m_context_menu.Show(((Control)view).Parent, Point.Round(evt.DocPoint));
            return base.OnContextClick(evt, view);
        }

        private void Send2BackClick(object o, EventArgs e)
        {
            GoLayer gl1 = this.Layer.LayerCollectionContainer.Layers.CreateNewLayerBefore(null);
            // The box leaves its old layer before renumbering, so MaintainLayersIdentifiers
            // deletes that layer if this box was its only object.
            this.Layer.Remove(this);
            gl1.Add(this);
            MaintainLayersIdentifiers();
        }

        private void Bring2FrontClick(object o, EventArgs e)
        {
            GoLayer gl1 = this.Layer.LayerCollectionContainer.Layers.CreateNewLayerAfter(null);
            this.Layer.Remove(this);
            gl1.Add(this);
            MaintainLayersIdentifiers();
        }

        public void BringToFront()
        {
            Bring2FrontClick(null, null);
        }
        /// <summary>
        /// Example: layers A (2 objects), B (empty) and C (1 object) end as A = 0 and C = 1, with B
        /// removed. Empty layers are collected first and removed after the loop, so the collection
        /// is not changed while it is being enumerated.
        /// </summary>
        public void MaintainLayersIdentifiers()
        {
            GoLayerCollection layers = this.Layer.LayerCollectionContainer.Layers;
            int i = 0;
            System.Collections.Generic.List<GoLayer> removegl = new System.Collections.Generic.List<GoLayer>();
            foreach (GoLayer gl in layers)
            {
                if (gl.Count > 0)
                {
                   gl.Identifier = i;
                    foreach (GoObject o in gl)
                    {
                        // Only BoxUI objects carry a gadget, so other objects in the layer get no
                        // layer number.
                        if (o is BoxUI)
                        {
                            (o as BoxUI).SchemaGadget.VisualAttributes.Layer = i;
                        }
                    }
                    i++;
                }
                else
                {
                    removegl.Add(gl);
                }
            }
            foreach (GoLayer  gl  in removegl )
            {
                layers.Remove(gl);
            }
        }

        private void m_GadgetBase_GadgetGeometryChangedEvent(RectangleF oldRect, RectangleF newRect)
        {
            Changed(GoObject.ChangedBounds, 0, null, oldRect, 0, null, newRect);
        }

        private void m_GadgetBase_GadgetChangedEvent(GadgetBase gb, bool hasToBeRedrawn, string actionDescription)
        {
            // Views are invalidated only when the gadget reports that a redraw is needed.
            if (hasToBeRedrawn)
            {
                InvalidateViews();
            }
        }
    }
}

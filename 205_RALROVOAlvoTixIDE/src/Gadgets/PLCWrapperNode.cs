/*
 * Wraps a single port in a draggable node made of three children: a translucent round handle, the
 * port itself, and a hidden four-point Bezier stroke. While the handle is being dragged,
 * LayoutChildren bends the stroke from the handle to the port. Otherwise it hides the stroke and
 * snaps the handle back over the port. The node observes its handle and recentres the port on it
 * when notified. Two lazily built manipulators live in the schema document's active-objects layer:
 * one deletes the port and its links in a single transaction, the other hands the node to the
 * view's dragging tool. Wrapper nodes and their handles throw on any attempt to save or load them.
 */
namespace RALROVO.AlvoTix.IDE.Gadgets 
{
    using Northwoods.Go;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System.Xml;

    public class PLCWrapperNode : PLCVisualNodeBase
    {
        // Fields
        private RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses.MoveManipulator m_moveManipulator;
        private RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses.IconManipulator m_removeManipulator;
        private PLCVisualPortBase m_Port;
        private WrapperHandle m_WrapperBody;
        private WrapperHandle m_LinkNorthHnd;
        private WrapperHandle m_LinkWestHnd;
        private WrapperHandle m_LinkSouthHnd;
        private WrapperHandle m_LinkEastHnd;
        /// <summary>
        /// Curve from the handle to the port, shown only while the handle is being dragged and
        /// collapsed onto the port otherwise.
        /// </summary>
        private GoStroke m_stroke;
        /// <summary>
        /// Size the handle is reset to on every layout that happens outside a drag.
        /// </summary>
        private SizeF m_WrapperSize;

        // Methods
        public PLCWrapperNode(PLCVisualPortBase port)
        {
            this.m_WrapperBody = new WrapperHandle();
            this.m_WrapperBody.Brush = new SolidBrush(Color.FromArgb(0x80, Color.IndianRed));
            this.m_WrapperBody.Visible = true;
            this.m_WrapperBody.SkipsUndoManager = false;
            // Observing the body routes its change notifications to OnObservedChanged, where the
            // port follows it.
            this.m_WrapperBody.AddObserver(this);
            this.m_WrapperSize = new SizeF(40f, 40f);
            this.m_WrapperBody.ActionEnabled = false;
            this.m_WrapperBody.Transparent = false;
            this.m_stroke = new GoStroke();
            this.m_stroke.Style = GoStrokeStyle.Bezier;
            this.m_stroke.Visible = false;
            this.m_stroke.Selectable = false;
            this.m_stroke.Movable = false;
            this.m_stroke.Copyable = false;
            // LayoutChildren writes indices 0 to 3 with SetPoint, so these four placeholder points
            // have to exist first.
            this.m_stroke.AddPoint(PointF.Empty);
            this.m_stroke.AddPoint(PointF.Empty);
            this.m_stroke.AddPoint(PointF.Empty);
            this.m_stroke.AddPoint(PointF.Empty);
            // Faint pen, twice as wide as a junction port, so the curve reads as a thick shadow.
            this.m_stroke.Pen = new Pen(Color.FromArgb(0x20, Color.Black), ActualSchemaVisualAttributes.JunctionPortSize * 2f);
            this.m_stroke.FromArrow = false;
            // The stroke's geometry is recomputed on every layout from the body and port, so undo
            // does not need to record it.
            this.m_stroke.SkipsUndoManager = true;
            base.Resizable = false;
            base.Reshapable = false;
            base.Movable = true;
            base.Copyable = false;
            base.Selectable = true;
            base.SkipsUndoManager = false;
            // Children are added as body, then port, then stroke, so each sits above the earlier
            // ones in the group's paint order.
            base.Add(this.m_WrapperBody);
            base.Add(port);
            base.Add(this.m_stroke);
            // m_Port is assigned only after the Add calls. Any layout triggered by them returns
            // early at the null check in LayoutChildren.
            this.m_Port = port;
        }

        public override void AddSelectionHandles(GoSelection sel, GoObject selectedObj)
        {
            base.AddSelectionHandles(sel, selectedObj);
        }

        protected override void MoveChildren(RectangleF prevRect)
        {
            base.MoveChildren(prevRect);
            // Marks the group bounds stale so they are recomputed from the moved children.
            base.InvalidBounds = true;
        }

        public override void LayoutChildren(GoObject childchanged)
        {
            if ((this.m_Port == null) || (this.m_WrapperBody == null) || (this.m_stroke == null))
            {
                return;
            }
            // Example: body centre (0,0) and port centre (100,0) give a quarter of (25,0) and a
            // perpendicular of (0,10). The control points are then (25,10) and (75,10), so the
            // curve bows sideways by a tenth of the distance.
            if (this.m_WrapperBody.ActionActivated)
            {
                this.m_stroke.Visible = true;
                this.m_stroke.SetPoint(0, this.m_WrapperBody.Center);
                SizeF factor = VectorMath.Sub(this.m_Port.Center, this.m_WrapperBody.Center);
                SizeF quarter = VectorMath.Mul(factor, 0.25f);
                factor = VectorMath.Mul(factor, 0.1f);
                factor = new SizeF(-factor.Height, factor.Width);
                this.m_stroke.SetPoint(1, VectorMath.Add(this.m_WrapperBody.Center, VectorMath.Add(quarter, factor)));
                this.m_stroke.SetPoint(2, VectorMath.Sub(this.m_Port.Center, VectorMath.Sub(quarter, factor)));
                this.m_stroke.SetPoint(3, this.m_Port.Center);
                return;
            }
            // Outside a drag, the stroke collapses to the port centre, and the handle returns to
            // 40 by 40 centred on the port.
            this.m_stroke.Visible = false;
            this.m_stroke.SetPoint(0, this.m_Port.Center);
            this.m_stroke.SetPoint(1, this.m_Port.Center);
            this.m_stroke.SetPoint(2, this.m_Port.Center);
            this.m_stroke.SetPoint(3, this.m_Port.Center);
            this.m_WrapperBody.Size = this.m_WrapperSize;
            this.m_WrapperBody.Center = this.m_Port.Center;
        }

        public override bool OnEnterLeave(GoObject from, GoObject to, GoView view)
        {
            // Entering or leaving always shows the body and reports the event as handled.
            this.m_WrapperBody.Visible = true;
            return true;
        }

        public override bool OnMouseOver(GoInputEventArgs evt, GoView view)
        {
            return base.OnMouseOver(evt, view);
        }

        protected override void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            // The document is null both when the node is removed from a layer and when the layer
            // belongs to some other document type.
            PLCSchemaDocument document = (newlayer != null) ? (newlayer.Document as PLCSchemaDocument) : null;
            if (document == null)
            {
                // Reading these properties creates the manipulators if they do not exist yet, and
                // then detaches them from their layer.
                this.MoveManipulator.Remove();
                this.RemoveManipulator.Remove();
            }
            else
            {
                // The manipulators are not group children. They go into the document's
                // active-objects layer and are positioned by the Bounds setter.
                document.ActiveObjectsLayer.Add(this.MoveManipulator);
                document.ActiveObjectsLayer.Add(this.RemoveManipulator);
            }
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
        }

        protected override void OnObservedChanged(GoObject observed, int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
        {
            // Without a parent schema document, every notification is ignored, including those
            // from the body.
            if (base.ParentSchemaDocument == null)
            {
                return;
            }
            PLCSchemaDocument parentSchemaDocument = base.ParentSchemaDocument;
            if (observed == this.m_WrapperBody)
            {
                // On subhint 10002 from the body, the port moves to the body's centre and the
                // group bounds are marked stale. Any other subhint from the body is ignored.
                if (subhint == 10002)
                {
                    this.m_Port.Center = observed.Center;
                    base.InvalidBounds = true;
                }
            }
            else if (subhint == 11001)
            {
                // Subhint 11001 from any other observed object hides both manipulators.
                this.RemoveManipulator.MustBeVisible = false;
                this.MoveManipulator.MustBeVisible = false;
            }
            else if (subhint == ChangedVisualState)
            {
                if (observed == this.RemoveManipulator)
                {
                    parentSchemaDocument.StartBaseTransaction();
                    // Links are copied out first, so that removing them does not change the
                    // collection being enumerated.
                    List<PLCVisualLink> links = new List<PLCVisualLink>();
                    foreach (PLCVisualLink link in this.Links)
                    {
                        links.Add(link);
                    }
                    foreach (PLCVisualLink link in links)
                    {
                        link.RemoveFromDocument();
                    }
                    // Only junction and temp ports are removed from the document. For a port of
                    // any other type, only its links are removed.
                    if (this.m_Port is PLCJunctionPort)
                    {
                        parentSchemaDocument.RemoveJunctionPort(this.m_Port as PLCJunctionPort);
                    }
                    else if (this.m_Port is PLCTempPort)
                    {
                        parentSchemaDocument.RemoveTempPort(this.m_Port as PLCTempPort);
                    }
                    // Link and port removal form one transaction, so a single undo restores them
                    // all.
                    parentSchemaDocument.FinishTransaction("Junction port deleted");
                }
                else if (observed == this.MoveManipulator)
                {
                    // For the move manipulator, the view arrives in oldVal. Nothing happens if it
                    // is not a PLCVisualSchema.
                    PLCVisualSchema view = oldVal as PLCVisualSchema;
                    if (view == null)
                    {
                        return;
                    }
                    // Shifts the screen cursor by the gap between the last document point and the
                    // node centre. Example: last point (110,60) and centre (100,50) move the
                    // cursor by (-10,-10). The shift is exact only when document units match
                    // screen pixels.
                    Cursor.Position = new Point(Cursor.Position.X - ((int) (((float) view.LastInput.DocPoint.X) - base.Center.X)), Cursor.Position.Y - ((int) (view.LastInput.DocPoint.Y - base.Center.Y)));
                    view.Selection.Clear();
                    view.Selection.Add(this);
                    this.RemoveManipulator.MustBeVisible = false;
                    this.MoveManipulator.MustBeVisible = false;
                    // The drag tool starts on this node with a zero offset and without
                    // reselecting, so the node is carried by its centre.
                    view.toolDragging.SelectsWhenStarts = false;
                    view.toolDragging.CurrentObject = this;
                    view.toolDragging.MoveOffset = System.Drawing.SizeF.Empty;
                    view.Tool = view.toolDragging;
                }
            }
        }

        public override void OnGotSelection(GoSelection sel)
        {
            base.OnGotSelection(sel);
        }

        public override void OnLostSelection(GoSelection sel)
        {
            base.OnLostSelection(sel);
        }

        public override void Paint(System.Drawing.Graphics g, GoView view)
        {
            PLCVisualSchema schema = view as PLCVisualSchema;
            // When printing, only the port is drawn; the handle and stroke are left out.
            if ((schema != null) && schema.IsPrinting)
            {
                this.m_Port.Paint(g, view);
                return;
            }
            base.Paint(g, view);
        }

        public override void SaveToXML(XmlWriter p_xml_writer)
        {
            // Saving always throws, so wrapper nodes have to be kept out of any document
            // serialization.
            throw new Exception("this class is not determined to be saved");
        }

        public override void LoadFromXML(XmlReader reader, double fileVersion)
        {
            throw new Exception("this class is not determined to be loaded");
        }

        // Properties
        public FUPLAEditorDesignClasses.MoveManipulator MoveManipulator
        {
            get
            {
                if (this.m_moveManipulator == null)
                {
                    // Path for the move icon's tail, running from the origin to (5,10).
                    GraphicsPath path = new GraphicsPath();
                    path.AddLines(new PointF[] { new PointF(0f, 0f), new PointF(0f, 0f), new PointF(5f, 10f), new PointF(5f, 10f) });
                    // Created on first access and observed by this node, so its ChangedVisualState
                    // reaches OnObservedChanged.
                    this.m_moveManipulator = new FUPLAEditorDesignClasses.MoveManipulator(this, ActualSchemaVisualAttributes.objectMoveIcon, path);
                    this.m_moveManipulator.IconSize = new SizeF(15f, 15f);
                    // A negative Y offset puts this icon on the opposite side of the node from the
                    // remove icon, whose offset is +20.
                    this.m_moveManipulator.TailToIconSpot = new SizeF(-15f, -20f);
                    this.m_moveManipulator.Visible = false;
                    this.m_moveManipulator.AddObserver(this);
                }
                return this.m_moveManipulator;
            }
        }

        public FUPLAEditorDesignClasses.IconManipulator RemoveManipulator
        {
            get
            {
                if (this.m_removeManipulator == null)
                {
                    GraphicsPath path = new GraphicsPath();
                    path.AddLines(new PointF[] { new PointF(0f, 10f), new PointF(0f, 10f), new PointF(5f, 0f), new PointF(5f, 0f) });
                    // Mirrored path from (0,10) to (5,0) for the remove icon's tail. It is
                    // observed like the move manipulator.
                    FUPLAEditorDesignClasses.ClickManipulator manipulator = new FUPLAEditorDesignClasses.ClickManipulator(null, path);
                    this.m_removeManipulator = manipulator;
                    manipulator.IconSize = new SizeF(15f, 15f);
                    manipulator.TailToIconSpot = new SizeF(-15f, 20f);
                    manipulator.Visible = false;
                    manipulator.AddObserver(this);
                }
                return this.m_removeManipulator;
            }
        }

        public override RectangleF Bounds
        {
            get
            {
                return base.Bounds;
            }
            set
            {
                base.Bounds = value;
                // After every bounds change, both manipulators are placed at the node centre with
                // a zero offset.
                this.MoveManipulator.Location = PointF.Add(this.Center, new SizeF(0f, 0f));
                this.RemoveManipulator.Location = PointF.Add(this.Center, new SizeF(0f, 0f));
            }
        }

        public override PointF Location
        {
            get
            {
                // Location means the port centre, not the group corner. Setting it moves only the
                // port, and LayoutChildren recentres the body on the port whenever no drag is in
                // progress.
                return this.m_Port.Center;
            }
            set
            {
                this.m_Port.Center = value;
            }
        }

        public PLCVisualPortBase Port
        {
            get
            {
                return this.m_Port;
            }
            set
            {
                // Replaces only the reference used by layout, painting and removal. Group
                // membership is not changed.
                this.m_Port = value;
            }
        }

        /// <summary>
        /// Round grab handle for a wrapper node. When the port is exactly a PLCTempPort
        /// (IsRelinking), activating the handle hands control to the view's relinking tool for the
        /// port's first link. Otherwise, a drag runs inside a transaction that OnActionActivated
        /// opens, OnAction finishes and OnActionCancelled aborts, with the centre snapped to the
        /// grid.
        /// </summary>
        protected class WrapperHandle : PLCVisualManipulatorBase, IGoActionObject, IInputMultiplexor
        {
            // Fields
            protected static Brush m_ActivatedBrush = new SolidBrush(Color.FromArgb(0x80, Color.IndianRed));
            private Boolean m_ActionEnabled = true;
            private RectangleF m_Bounds;
            private Brush m_Brush;
            protected static Brush m_DeactivatedBrush = new SolidBrush(Color.FromArgb(0x40, Color.LightBlue));
            /// <summary>
            /// Handles start transparent and paint nothing until Transparent is cleared, which the
            /// node constructor does for its body.
            /// </summary>
            private bool m_Trasnparent = true;

            // Methods
            public WrapperHandle()
            {
                this.Selectable = false;
                this.Resizable = false;
                this.Reshapable = false;
                // Not printable. PLCWrapperNode.Paint also skips the handle when printing.
                this.Printable = false;
            }

            // A handle is a transient editing aid like its wrapper node: never saved or loaded.
            public override void SaveToXML(XmlWriter p_xml_writer)
            {
                throw new Exception("this class is not determined to be saved");
            }

            public override void LoadFromXML(XmlReader reader, double fileVersion)
            {
                throw new Exception("this class is not determined to be loaded");
            }

            protected override RectangleF ComputeBounds()
            {
                // Reports the handle's stored bounds instead of deriving them from anything else.
                return this.Bounds;
            }

            public override PointF ComputeMove(PointF origLoc, PointF newLoc)
            {
                // Snaps the centre, not the corner. Example, assuming a 10-unit grid: a 40 by 40
                // handle moved to (103,98) has its centre at (123,118), which aligns to (120,120),
                // giving a location of (100,100).
                SizeF factor = VectorMath.Mul(base.Size, 0.5f);
                PointF center = VectorMath.Add(newLoc, factor);
                center = ActualGrid.AlignPointWithGrid(center);
                newLoc = VectorMath.Sub(center, factor);
                return newLoc;
            }

            public override void OnAction(GoView view, GoInputEventArgs e)
            {
                if (this.IsRelinking)
                {
                    return;
                }
                base.OnAction(view, e);
                // Closes the transaction that OnActionActivated opened, keeping the move.
                base.Document.FinishTransaction("port moving transaction");
            }

            public override void OnActionActivated(GoView view, GoInputEventArgs e)
            {
                if (this.IsRelinking)
                {
                    // Only the port's first link is handed to the relinking tool. A port with no
                    // links leaves the tool unchanged.
                    PLCVisualPortBase port = ((PLCWrapperNode)base.Parent).Port;
                    GoPortLinkEnumerator enumerator = port.Links;
                    if (enumerator.MoveNext())
                    {
                        PLCVisualLink current = enumerator.Current as PLCVisualLink;
                        PLCVisualSchema schema = view as PLCVisualSchema;

                        // Forwards is true when the port is the link's ToPort.
                        schema.toolRelinking.Forwards = current.ToPort == (GoPort) port;
                        schema.toolRelinking.Link = enumerator.Current;
                        schema.toolRelinking.InitStart(port, current);
                        schema.Tool = schema.toolRelinking;
                    }
                }
                else
                {
                    // The transaction is opened before the base activation, so every change made
                    // during the drag belongs to it.
                    base.Document.StartTransaction();
                    base.OnActionActivated(view, e);
                }
            }

            public override void OnActionAdjusted(GoView view, GoInputEventArgs e)
            {
                if (this.IsRelinking)
                {
                    return;
                }
                // Each drag step puts the handle's centre on the grid-aligned mouse position.
                base.Center = ActualGrid.AlignPointWithGrid(view.LastInput.DocPoint);
            }

            public override void OnActionCancelled(GoView view)
            {
                if (this.IsRelinking)
                {
                    return;
                }
                // Closes the transaction opened in OnActionActivated without keeping the move.
                base.Document.AbortTransaction();
            }

            public override void Paint(System.Drawing.Graphics g, GoView view)
            {
                // A transparent handle draws nothing, not even its centre dot.
                if (this.Transparent)
                {
                    return;
                }
                if (this.ActionActivated)
                {
                    base.Paint(g, view);
                    g.FillEllipse(m_ActivatedBrush, this.Bounds);
                }
                else
                {
                    base.Paint(g, view);
                    g.FillEllipse(m_DeactivatedBrush, this.Bounds);
                }
                RectangleF dot = RectangleF.Empty;
                dot.Size = new SizeF(2f, 2f);
                // A 2 by 2 dot shifted up and left by 1, so it is centred on the handle centre.
                dot.Location = VectorMath.Sub(base.Center, new SizeF(1f, 1f));
                g.FillEllipse(new SolidBrush(Color.Black), dot);
            }

            public virtual IPLCVisualBase ResolveInputTarget(GoView view, GoInputEventArgs args)
            {
                // The search starts from this handle's own distance. Only strictly closer wrapper
                // nodes replace it, so ties keep the current target.
                double euklideanDistance = VectorMath.GetEuklideanDistance(base.Center, args.DocPoint);
                IPLCVisualBase target = this;
                foreach (PLCWrapperNode node in base.Parent.Layer)
                {
                    double distance = VectorMath.GetEuklideanDistance(node.Center, args.DocPoint);
                    if (distance >= euklideanDistance)
                    {
                        continue;
                    }
                    euklideanDistance = distance;
                    target = node.m_WrapperBody;
                }
                PLCWrapperNode parent = ((GoObject) target).Parent as PLCWrapperNode;
                // Once the nearest handle is chosen, the first link of its port that passes within
                // 2 units of the point takes over as target.
                foreach (IPLCVisualLinkBase linkBase in parent.Port.Links)
                {
                    float linkDistance = float.MaxValue;
                    linkBase.Geometry.FindNearestPoint(args.DocPoint, out linkDistance);
                    if (linkDistance >= 2f)
                    {
                        continue;
                    }
                    target = linkBase;
                    break;
                }
                // A point inside the port's bounds selects the port over both the handle and any
                // link.
                if (parent.Port.Bounds.Contains(args.DocPoint))
                {
                    target = parent.Port;
                }
                return target;
            }

            // Properties
            public override bool ActionActivated
            {
                get
                {
                    return this.m_ActionActivated;
                }
                set
                {
                    this.m_ActionActivated = value;
                }
            }

            public override bool ActionEnabled
            {
                get
                {
                    return this.m_ActionEnabled;
                }
                set
                {
                    this.m_ActionEnabled = value;
                }
            }

            public Brush Brush
            {
                get
                {
                    return this.m_Brush;
                }
                set
                {
                    this.m_Brush = value;
                }
            }

            public bool IsRelinking
            {
                get
                {
                    // True only when the port's exact runtime type is PLCTempPort; subclasses do
                    // not count.
                    return (base.Parent as PLCWrapperNode).Port.GetType() == typeof(PLCTempPort);
                }
            }

            public override GoObject SelectionObject
            {
                get
                {
                    // Selecting the handle selects its owning node instead.
                    return this.ParentNode;
                }
            }

            public bool Transparent
            {
                get
                {
                    return this.m_Trasnparent;
                }
                set
                {
                    this.m_Trasnparent = value;
                    // Raises ChangedVisualState with the current bounds. The owning node reacts to
                    // its body only on subhint 10002, so it ignores this notification.
                    base.Changed(PLCVisualObjectBase.ChangedVisualState, 0, null, RectangleF.Empty, 0, null, this.Bounds);
                }
            }
        }
    }
}

/*
 * Provides an abstract diagram port, built on Northwoods Go, that ties a variable accessor to
 * painted port text and to a set of separate decoration objects. Subclasses supply the lowercase
 * layout and update hooks; the public wrappers call a hook and then raise Changed with one of the
 * hint codes below so views and observers refresh. Location, link points, text and decorations are
 * all stored as offsets from Position and converted to document coordinates when read. Decorations
 * are not children of the port: they live in the schema document's DecorationsLayer and are added,
 * removed and moved by this class.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;

using Northwoods.Go;
using Northwoods.Go.Layout;

using RALROVO.AlvoTix.IDE.Gadgets;
using Janus.Windows.UI.CommandBars;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public abstract class PLCVisualPort : PLCVisualPortBase
    {

        #region constants 

        /// <summary>
        /// Hint codes passed to Changed, each distinct so observers can tell a value, text, layout
        /// or appearance update apart.
        /// </summary>
        public const int VisualPortValueUpdated = 10347;
        public const int VisualPortTextUpdated = 10346;
        public const int VisualPortLayoutUpdated = 10348;
        public const int VisualPortAppearanceChanged = 10349;


        #endregion

        #region data members

        /// <summary>
        /// Offset from Position to the logical Location; with Position (10,20) and locSpot (4,6),
        /// Location reads (14,26), and setting Location to (14,26) puts Position back at (10,20).
        /// </summary>
        protected PointF locSpot;

        /// <summary>
        /// Offset from Position where links attach; read by the link point members and
        /// GetLinkPointFromPoint.
        /// </summary>
        protected PointF endPointSpot;

        /// <summary>
        /// Offset of the text origin from Position, used by InnerSize.
        /// </summary>
        protected PointF textLocSpot;

        protected PointF rectPointSpot;

        protected string portTextString = "";

        protected StringFormat portTextFormat = new StringFormat();

        /// <summary>
        /// Text rectangle relative to Position; PaintText shifts it by Position before drawing.
        /// </summary>
        protected RectangleF portTextLayoutRect = RectangleF.Empty;

        /// <summary>
        /// Set only through VariableAccessor so the change-event subscription stays matched to the
        /// current accessor.
        /// </summary>
        protected IVariableAccessor variableAccessor;

        private static UIContextMenu m_ContextMenu;

        #endregion

        #region abstract methods

        /// <summary>
        /// Hook called by LayoutPort while updates are suspended.
        /// </summary>
        protected abstract void layoutPort();

        protected abstract void layoutDecorations();

        protected abstract void updateDecorationsAppearance();

        protected abstract void updatePortValue();

        protected abstract void updatePortText();

        #endregion 

        #region abstract properties

        public abstract Font PortTextFont
        {
            get;
        }

        public abstract float PortTextSize
        {
            get;
        }

        public abstract Color PortTextColor
        {
            get;
        }

        public abstract Side Side
        {
            get;
            set;
        }

        public abstract GoObject[] DecorationsObjects 
        {
            get;
        }

        public abstract PointF[] DecorationsSpots
        {
            get;
        }

        public abstract bool IsProbed
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so one setting is shared by every port.
        /// </summary>
        public static bool PortValuesVisible = true;

        #endregion 

        #region events

        /// <summary>
        /// Subscribed to the accessor's OnVariableAccessorChanged event by the VariableAccessor
        /// setter.
        /// </summary>
        public abstract void VariableStateChanged(IVariableAccessor variable_accessor);
        
        #endregion 

        #region constructors 

        /// <summary>
        /// Both link spots sit at the middle, and GoPortStyle.None keeps Go from drawing a port
        /// shape of its own, so only Paint's output and the decorations are shown.
        /// </summary>
        public PLCVisualPort()
            : base(null)
        {
            ToSpot = GoObject.Middle;
            FromSpot = GoObject.Middle;
            Style = GoPortStyle.None;
        }

        #endregion 

        #region properties

        public IVariableAccessor VariableAccessor
        {
            get
            {
                return variableAccessor;
            }

            set
            {
                // The old accessor is unsubscribed first, so it stops calling this port; assigning
                // the same accessor again leaves exactly one subscription.
                if (variableAccessor != null)
                {
                    variableAccessor.OnVariableAccessorChanged -= VariableStateChanged;
                }

                variableAccessor = value;

                if (variableAccessor != null)
                {
                    variableAccessor.OnVariableAccessorChanged += VariableStateChanged;
                }

                // After a new accessor, value, text and decoration appearance are refreshed, each
                // raising Changed, and the decoration layout hook runs last.
                UpdatePortValue();
                UpdatePortText();
                UpdateDecorationsAppearance();
                layoutDecorations();
            }
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible=value;
                // Decorations are separate objects, so a visibility change is passed on through
                // the appearance update.
                UpdateDecorationsAppearance();
            }
        }

        public SizeF IconSize
        {
            get
            {
                // Square icon whose side is the schema's terminal icon size.
                return new SizeF(ActualSchemaVisualAttributes.terminalIconSize, ActualSchemaVisualAttributes.terminalIconSize);
            }
        }

        public override PointF Location
        {
            get
            {
                PointF result = Position;
                result.X += locSpot.X;
                result.Y += locSpot.Y;
                return result;
            }
            set
            {
                PointF new_pos_pnt = value;
                new_pos_pnt.X -= locSpot.X;
                new_pos_pnt.Y -= locSpot.Y;

                Position = new_pos_pnt;
            }
        }

        /// <summary>
        /// Distance from the location spot across the text, measured along the port's side; for
        /// LEFT with locSpot.X 0, textLocSpot.X 8 and text width 30 it is 0 + 8 + 30 = 38. A Side
        /// outside the four cases gives 0.
        /// </summary>
        public float InnerSize
        {
            get
            {
                float result = 0;

                switch (Side)
                {
                    case Side.LEFT:
                        result = -locSpot.X + textLocSpot.X + portTextLayoutRect.Width;
                        break;
                    case Side.RIGHT:
                        result = locSpot.X - textLocSpot.X;
                        break;
                    case Side.TOP:
                        result = -locSpot.Y + textLocSpot.Y + portTextLayoutRect.Height;
                        break;
                    case Side.BOTTOM:
                        result = -locSpot.Y + textLocSpot.Y;
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Link direction in degrees, with 0 pointing right and 90 pointing down in y-down
        /// coordinates; other Side values give 0.
        /// </summary>
        public virtual float FromLinkDir
        {
            get
            {
                float result = 0;

                switch (Side)
                {
                    case Side.LEFT:
                            result = 180.0f;
                        break;
                    case Side.RIGHT:
                        result = 0.0f;
                        break;
                    case Side.TOP:
                        result = 270.0f;
                        break;
                    case Side.BOTTOM:
                        result = 90.0f;
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Incoming and outgoing links share one direction and one attach point.
        /// </summary>
        public virtual float ToLinkDir
        {
            get
            {
                return FromLinkDir;
            }
        }

        public virtual PointF FromLinkPoint
        {
            get
            {
                PointF to_return = Position;
                to_return.X += endPointSpot.X;
                to_return.Y += endPointSpot.Y;
                return to_return;
            }
        }

        public virtual PointF ToLinkPoint
        {
            get
            {
                return FromLinkPoint;
            }
        }

        #region GoObject overrides

        public override System.Drawing.RectangleF Bounds
        {
            get
            {
                return base.Bounds;
            }
            set
            {
                // Decorations are not children, so they are moved by hand whenever the bounds
                // change.
                base.Bounds = value;
                UpdateDecorationsPositions();
            }
        }

        public override OrthoDirection TerminalLinkDirection
        {
            get
            {
                OrthoDirection result = OrthoDirection.NO_DIR_SPEC;

                switch (Side)
                {
                    case Side.LEFT:
                        result = OrthoDirection.WEST;
                        break;
                    case Side.RIGHT:
                        result = OrthoDirection.EAST;
                        break;
                    case Side.TOP:
                        result = OrthoDirection.NORTH;
                        break;
                    case Side.BOTTOM:
                        result = OrthoDirection.SOUTH;
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// The given point is ignored; links always attach at endPointSpot.
        /// </summary>
        public override PointF GetLinkPointFromPoint(PointF p)
        {
            PointF to_return = Position;
            to_return.X += endPointSpot.X;
            to_return.Y += endPointSpot.Y;

            return to_return;
        }

        #endregion

        #region PLCVisualPortBase overrides 

        public override PointF GetToLinkPoint(IGoLink link)
        {
            return ToLinkPoint;
        }

        public override PointF GetFromLinkPoint(IGoLink link)
        {
            return FromLinkPoint;
        }

        public override float GetFromLinkDir(IGoLink link)
        {
            return FromLinkDir;
        }

        public override float GetToLinkDir(IGoLink link)
        {
            return ToLinkDir;
        }

        #endregion

        #endregion

        #region methods 

        #region overridable

        public override void Paint(Graphics g, GoView view)
        {
            // A hidden port paints neither the base shape nor the text.
            if (Visible)
            {
                base.Paint(g, view);

                PaintText(g, view);
            }
        }

        public override float GetLinkFirstSegmentSize(IGoLink link)
        {
            float result = 0;

            // Only stackable inputs get a first link segment, one grid cell long; every other
            // direction gets 0.
            if (LogicalDirection == GadgetVisualDescriptors.TerminalLogicalDirection.STACKABLE_INPUT)
            {
                result = ActualSchemaVisualAttributes.SchemaGridCellSize;
            }

            return result;
        }

        public override void OnLinkChanged(IGoLink l, int subhint, int oldI, object oldVal, RectangleF oldRect, int newI, object newVal, RectangleF newRect)
        {
            // A link change can alter how decorations look and where they sit, so both are
            // refreshed before the base handler runs.
            UpdateDecorationsAppearance();
            LayoutDecorations();
            base.OnLinkChanged(l, subhint, oldI, oldVal, oldRect, newI, newVal, newRect);
        }

        protected virtual void PaintText(Graphics g, GoView view)
        {
            RectangleF trect = portTextLayoutRect;
            trect.X += Position.X;
            trect.Y += Position.Y;
            // A new SolidBrush is created on every paint call.
            g.DrawString(portTextString, PortTextFont, new SolidBrush(PortTextColor), trect, portTextFormat);
        }

        public virtual void UpdatePortValue()
        {
            updatePortValue();
            // A value update does not move the port, so the current Bounds serve as both old and
            // new.
            Changed(VisualPortValueUpdated, 0, null, Bounds, 0, null, Bounds);
        }

        public void LayoutDecorations()
        {
            layoutDecorations();
            Changed(VisualPortAppearanceChanged, 0, null, Bounds, 0, null, Bounds);
        }

        public void LayoutPort()
        {
            // The earlier SuspendsUpdates value is saved and restored rather than reset to false,
            // so a suspension already in force by a caller stays in force.
            bool updateBeforeEnd = SuspendsUpdates;
            SuspendsUpdates = true;
            // Bounds are captured before layout so Changed and the link notification carry the old
            // and the new rectangles.
            RectangleF bounds = Bounds;
            layoutPort();
            SuspendsUpdates = updateBeforeEnd;
            Changed(VisualPortLayoutUpdated, 0, null, bounds, 0, null, Bounds);
            // Attached links are told with hint 1001 that the port changed, so they can reroute to
            // the new bounds.
            LinksOnPortChanged(1001, 0, null, bounds, 0, null, Bounds);
        }

        public virtual void UpdatePortText()
        {
            // Same suspend, hook, restore and notify order as LayoutPort, but links are not
            // notified.
            bool updateBeforeEnd = SuspendsUpdates;
            SuspendsUpdates = true;
            RectangleF bounds = Bounds;
            updatePortText();

            SuspendsUpdates = updateBeforeEnd;
            Changed(VisualPortTextUpdated, 0, null, bounds, 0, null, Bounds);
        }

        public virtual void UpdateDecorationsAppearance()
        {
            updateDecorationsAppearance();
            Changed(VisualPortAppearanceChanged, 0, null, Bounds, 0, null, Bounds);
        }

        /// <summary>
        /// Returns null here, regardless of the VariableAccessor property; subclasses may override
        /// it.
        /// </summary>
        public virtual IVariableAccessor GetVariableAccessor()
        {
            return null;
        }

        #endregion

        #region Layer management 

        protected override void OnLayerChanged(GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            // It is layer to remove 
            if (newlayer == null || !(newlayer.Document is PLCSchemaDocument))
            {
                // When the port leaves a schema document, or moves to a layer of another document
                // type, each decoration is removed from its layer.
                for (int i = 0; i < DecorationsObjects.Length; i++)
                {
                    DecorationsObjects[i].Remove();
                }
            }
            // It is layer to add
            else if (newlayer.Document is PLCSchemaDocument)
            {
                // Otherwise each decoration goes into the target document's DecorationsLayer
                // rather than into the port's own layer.
                for (int i = 0; i < DecorationsObjects.Length; i++)
                {
                    ((PLCSchemaDocument)newlayer.Document).DecorationsLayer.Add(DecorationsObjects[i]);
                }
            }

            // The base handler runs after the decorations have moved.
            base.OnLayerChanged(oldlayer, newlayer, mainObj);
        }

        #endregion 

        #region position mgnt

        protected virtual void UpdateDecorationsPositions()
        {
            // Each decoration is placed at its spot plus Position, so DecorationsSpots must hold
            // an entry for each index of DecorationsObjects.
            SizeF absolute_adjusmtent = new SizeF(Position.X, Position.Y);

            for (int i = 0; i < DecorationsObjects.Length; i++)
            {
                DecorationsObjects[i].Position = PointF.Add(DecorationsSpots[i], absolute_adjusmtent);
            }
        }

        #endregion 
        #endregion 

    }
}

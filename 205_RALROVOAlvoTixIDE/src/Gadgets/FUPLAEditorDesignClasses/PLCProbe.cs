/*
 * A circular probe marker for a GoDiagram view that can be attached to a link and shows its action
 * state by colour: red while active, blue otherwise. It brings three hidden helpers: a link
 * running from a port at the probe's centre to a second port. These helpers join the
 * DecorationsLayer when the probe enters a PLCSchemaDocument and are removed when it leaves. The
 * active flag is set through the IGoActionObject callbacks and read by Paint. The shape comes from
 * an ellipse path that is rebuilt whenever Bounds is set.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets.FUPLAEditorDesignClasses
{
    public class PLCProbe : GoShape,
        IGoActionObject

    {
        /// <summary>
        /// Link being probed; the ProbedLink setter keeps this probe registered as an observer of
        /// it whenever it is a GoObject.
        /// </summary>
        protected IGoLink probedLink = null;
        public Pen pen;
        /// <summary>
        /// Ellipse inscribed in the current bounds, used by Paint as the clip region, the outline
        /// and the fill.
        /// </summary>
        protected GraphicsPath path = new GraphicsPath ();
        /// <summary>
        /// Shared between the action callbacks and Paint: true gives a red fill, false a blue one.
        /// </summary>
        public bool active = false;
        protected bool enabled = false;
        /// <summary>
        /// Hidden, unselectable helpers wired together in the constructor so that denotingLink runs
        /// from probePort to linkPort.
        /// </summary>
        protected GoLink denotingLink = new GoLink ();
        protected GoPort probePort = new GoPort ();
        protected GoPort linkPort = new GoPort ();

        #region IGoActionObject Implementation

        #region ActionActivated
        public bool ActionActivated
        {
            get
            {
                return active;
            }
            set
            {
                active = value;
            }
        }
        #endregion

        #region ActionEnabled
        /// <summary>
        /// Reports true whatever value is assigned.
        /// </summary>
        public bool ActionEnabled
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        #endregion

        #region OnAction
        public void OnAction (GoView view, GoInputEventArgs e)
        {
            active = false;
        }
        #endregion

        #region OnActionActivated
        public void OnActionActivated (GoView view, GoInputEventArgs e)
        {
            active = true;
        }
        #endregion

        #region OnActionAdjusted
        public void OnActionAdjusted (GoView view, GoInputEventArgs e)
        {
        }
        #endregion

        #region OnActionCancelled
        public void OnActionCancelled (GoView view)
        {
            // Flipping Visible off and back leaves its value unchanged but passes the shape
            // through two visibility changes, so views pick up the cleared active state.
            active = false;
            bool visible = Visible;
            Visible = !visible;
            Visible = visible;
        }
        #endregion
        #endregion


        public PLCProbe (SizeF size)
        {
            pen = new Pen (Color.Red, 2.0f);
            pen.DashStyle = DashStyle.Solid;
            Brush = Brushes.Yellow;

            Editable = false;
            Movable = true;
            Printable = false;
            Reshapable = false;
            Resizable = false;
            Selectable = true;

            probedLink = null;

            // The helpers are hidden and unselectable so the user can neither see nor pick them,
            // and only the probe itself responds to input.
            denotingLink.Visible = false;
            denotingLink.Selectable = false;

            probePort.Visible = false;
            probePort.Selectable = false;

            linkPort.Visible = false;
            linkPort.Selectable = false;

            denotingLink.FromPort = probePort;
            denotingLink.ToPort = linkPort;
        }

        public bool Enable
        {
            set
            {
                enabled = value;
            }
        }

        /// <summary>
        /// Null while the probe belongs to no document.
        /// </summary>
        protected GoLayer LinkLayers
        {
            get
            {
                GoLayer layer = null;

                if (Document != null) {
                    layer = Document.LinksLayer;
                }

                return layer;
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
                // Rebuilding the ellipse on every bounds change keeps the clip and outline aligned
                // with the shape. For example, bounds (10,10,20,20) give an ellipse centred on
                // (20,20), where probePort is then placed.
                path.Reset ();
                path.AddEllipse (value);
                base.Bounds = value;

                probePort.Center = Center;
            }
        }

        public GoObject ProbedLinkAsGoObject
        {
            get
            {
                return probedLink as GoObject;
            }
        }
        public PLCVisualLink ProbedLinkAsPLCVisualLink
        {
            get
            {
                return probedLink as PLCVisualLink;
            }
        }
        public IGoLink ProbedLink
        {
            get
            {
                return probedLink;
            }
            set
            {
                // The old link stops notifying this probe before the field changes. Null or a
                // non-GoObject value means nothing is observed.
                if (ProbedLinkAsGoObject != null) {
                    ProbedLinkAsGoObject.RemoveObserver (this);
                }

                probedLink = value;

                if (ProbedLinkAsGoObject != null) {
                    ProbedLinkAsGoObject.AddObserver (this);
                }
            }
        }
        protected PointF FindNearestPointOn (PLCVisualLink link)
        {
            return PointF.Empty;
        }

        public override void Paint (Graphics g, GoView view)
        {
            // The base painting is clipped to the ellipse. The fill is drawn after the outline, so
            // it covers the inner half of the red stroke and everything drawn inside the clip.
            g.SetClip (path);
            base.Paint (g, view);
            g.ResetClip ();
            g.DrawPath (pen, path);

            if (active) {
                g.FillPath (Brushes.Red, path);
            } else {
                g.FillPath (Brushes.Blue, path);
            }
        }
        protected override void OnLayerChanged (GoLayer oldlayer, GoLayer newlayer, GoObject mainObj)
        {
            // Leaving all layers or moving to any other document type detaches the helpers.
            // Entering a PLCSchemaDocument puts them in its DecorationsLayer instead of the
            // probe's own layer.
            if (newlayer == null ||
                !(newlayer.Document is PLCSchemaDocument)) {
                denotingLink.Remove ();
                probePort.Remove ();
                linkPort.Remove ();
            } else if (newlayer.Document is PLCSchemaDocument) {
                (newlayer.Document as PLCSchemaDocument).DecorationsLayer.Add (denotingLink);
                (newlayer.Document as PLCSchemaDocument).DecorationsLayer.Add (probePort);
                (newlayer.Document as PLCSchemaDocument).DecorationsLayer.Add (linkPort);
            }
            base.OnLayerChanged (oldlayer, newlayer, mainObj);
        }
        protected override void OnObservedChanged (GoObject observed,
                                                          int subhint,
                                                          int oldI,
                                                          object oldVal,
                                                          RectangleF oldRect,
                                                          int newI,
                                                          object newVal,
                                                          RectangleF newRect)
        {
            base.OnObservedChanged (observed, subhint, oldI, oldVal, oldRect, newI, newVal, newRect);
        }

    }
}

/*
 * Shows two square handles on the end points of a single selected link and lets the user drag
 * either end onto another port. UpdateHandles places the handles while no drag runs. StartAction
 * records the end that stays fixed as FromPort, along with the link's control points, and then
 * pushes a LinkGesture as manipulator. ILinkGestureState exposes that state, with settable ToPort
 * and SuggestedToPort, together with the port picking, coloring and validation rules. EndAction
 * resolves the target port, possibly creating a dynamic one, reassigns the dragged end of the link
 * and queues a geometry refresh; OnReset clears the shared state.
 */
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class RelinkGesture
        : HandleGestureBase, ILinkGestureState
    #region "Members, constants, properties"
    {
        #region "Constants"
        private const double HANDLE_SIZE = 10;

        private const int HANDLE_TAG_FROM = 0;
        private const int HANDLE_TAG_TO = 1;
        #endregion
        #region "Members"

        /// <summary>
        /// Set by UpdateHandles when exactly one link is selected. StartAction returns early when
        /// either field is null.
        /// </summary>
        private ILinkView m_SelectedLinkView;
        private GraphicalLink m_SelectedGraphicalLink;

        /// <summary>
        /// A handle's index in this list matches its id: 0 sits on the From end and 1 on the To
        /// end.
        /// </summary>
        private IList<HandleBase> m_Handles;


        #endregion
        public override IEnumerable<HandleBase> GetHandles()
        {
            return m_Handles;
        }

        public RelinkGesture()
        {
            m_Handles = new List<HandleBase>();
        }

        protected override void StartAction(MouseEventArgs e)
        {
            GraphicalLink selectedGraphicalLink = this.m_SelectedGraphicalLink;
            ILinkView selectedLinkView = this.m_SelectedLinkView;
            if ((selectedGraphicalLink == null) || (selectedLinkView == null))
            {
                return;
            }
            // Tag 0 is the handle on the From end, so that end moves. The link's To port becomes
            // the fixed FromPort, and the control points are reversed so they run from that fixed
            // end. Tag 1 keeps the link's From port fixed and leaves the points in their order.
            switch (((int)base.CurrentHandle.Tag))
            {
                case 0:
                    {
                        this.FromPort = selectedGraphicalLink.ToPort.WrappedModel;
                        if (selectedLinkView.LinkControlPoints != null)
                        {
                            this.InitialControlPoints = selectedLinkView.LinkControlPoints.Reverse().ToArray();
                        }
                        break;
                    }
                case 1:
                    {
                        this.FromPort = selectedGraphicalLink.FromPort.WrappedModel;
                        if (selectedLinkView.LinkControlPoints != null)
                        {
                            // Copies the points in their existing order into a new array.
                            var pointlist = new List<Point>();
                            foreach (var p in selectedLinkView.LinkControlPoints) {
                                pointlist.Add(new Point(p.X, p.Y));
                                   }
                            this.InitialControlPoints = pointlist.ToArray();
                        }
                        break;
                    }
            }
            // The drag is handed over only when this gesture is the active manipulator; the
            // predicate selects a LinkGesture. DoAction here stays empty.
            if (base.Environment.CurrentManipulatorGesture == this)
            {
                base.DiagramComponent.DiagramInteraction.PushManipulatorGesture(delegate (IGestureTool x) {
                    return x is LinkGesture;
                });
            }
        }

        protected override void DoAction(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Runs on release. The target comes from GetCreateToPort, and nothing changes unless
        /// ValidationStrategy accepts the pair.
        /// </summary>
        protected override void EndAction(MouseEventArgs e)
        {
            ILogicalPortModel fromPort = this.FromPort;
            ILogicalPortModel toPort = this.GetCreateToPort();
            if (!this.ValidationStrategy(fromPort, toPort))
            {
                return;
            }
            if ((fromPort != null) && (toPort != null))
            {
                // A hidden target port is made visible so the reconnected end is shown.
                if (!((FbdPort)toPort).GetIsVisible())
                {
                    ((FbdPort)toPort).Setting.Visible = true;
                }
                GraphicalLink link = this.m_SelectedGraphicalLink;
                if (link == null)
                {
                    return;
                }
                // Only the dragged end is replaced: handle 0 rewires From and handle 1 rewires To.
                // The fixed end keeps its port.
                switch (((int)base.CurrentHandle.Tag))
                {
                    case 0:
                        {
                            ((ILogicalLinkModel<ILogicalPortModel>)link.WrappedModel).From = toPort;
                            break;
                        }
                    case 1:
                        {
                            ((ILogicalLinkModel<ILogicalPortModel>)link.WrappedModel).To = toPort;
                            break;
                        }
                }
                // The geometry is rebuilt through the dispatcher at Loaded priority, so it runs
                // after pending work of higher priority such as layout and render.
                base.DiagramComponent.Dispatcher.BeginInvoke(new Action(delegate {
                    link.UpdateGeometry(null);
                }), DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Clears the state shared through ILinkGestureState, so the next drag starts without a
        /// stale port or stale control points.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();
            this.InitialControlPoints = null;
            this.FromPort = null;
            this.SuggestedToPort = null;
            this.ToPort = null;
        }

        private void SetMouseCursor()
        {
            if (base.CurrentHandle != null)
            {
                Mouse.SetCursor(Cursors.SizeAll);
            }
        }

        // no handle of it changes on its own; nothing reads it
        public override bool HasChangedHandles => false;

        /// <summary>
        /// Handles are repositioned only while no drag is running, so they stay where they were
        /// during a relink.
        /// </summary>
        public override void UpdateHandles()
        {
            this.SetMouseCursor();
            if (!base.Manipulating)
            {
                IEnumerable<GraphicalLink> selectedLinks = base.Environment.DiagramComponent.SelectedElements.OfType<GraphicalLink>();
                // Any count other than one, including zero, hides both handles.
                if (selectedLinks.Count<GraphicalLink>() != 1)
                {
                    this.m_SelectedLinkView = null;
                }
                else
                {
                    this.m_SelectedGraphicalLink = selectedLinks.First<GraphicalLink>();
                    this.m_SelectedLinkView = this.m_SelectedGraphicalLink.AbstractView as ILinkView;
                }
                if (this.m_SelectedLinkView == null)
                {
                    this.HideHandles();
                }
                else
                {
                    // The snap points are mapped with the diagram tree transform and then shifted
                    // up and left by half the handle size, so each handle is centered on its
                    // point. Example: a mapped point at (40, 20) puts the handle's corner at (35,
                    // 15).
                    Point fromPointConvert = this.m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint;
                    Point toPointConvert = this.m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint;

                    Transform transform = TransformationsHelper.GetTransformFromDiagramTree(base.DiagramComponent);
                    fromPointConvert = transform.Transform(fromPointConvert);
                    toPointConvert = transform.Transform(toPointConvert);

                    var zoomRatio = TransformationsHelper.GetDiagramZoomRatio(base.DiagramComponent);
                    Vector handleSize = new Vector(RelinkGesture.HANDLE_SIZE, RelinkGesture.HANDLE_SIZE);

                    fromPointConvert.Offset(-handleSize.X / 2.0, -handleSize.Y / 2.0);
                    toPointConvert.Offset(-handleSize.X / 2.0, -handleSize.Y / 2.0);

                    // Creates the two handles on the first call and reuses them afterwards; after
                    // these calls the list holds indexes 0 and 1.
                    this.AddOrUpdateHandle(0, true);
                    this.AddOrUpdateHandle(1, true);

                    Size currentSize = new Size(handleSize.X, handleSize.Y);
                    this.m_Handles[0].Size = currentSize;
                    this.m_Handles[1].Size = currentSize;

                    TransformationsHelper.TranslationSet(this.m_Handles[0], (Vector)fromPointConvert, TransformationsHelper.CoordinatesFrameType.DiagramTreeCoordinates);
                    TransformationsHelper.TranslationSet(this.m_Handles[1], (Vector)toPointConvert, TransformationsHelper.CoordinatesFrameType.DiagramTreeCoordinates);
                }
            }
        }


        private void HideHandles()
        {
            foreach (HandleBase handle in this.m_Handles)
            {
                handle.HandleVisibility = false;
            }
        }


        /// <summary>
        /// An existing handle gets its Tag and visibility reset. An id beyond the list appends a
        /// new handle, so ids must be requested in order starting at 0 for index and id to match.
        /// </summary>
        private void AddOrUpdateHandle(int id, bool visibility)
        {
            if (id < m_Handles.Count)
            {
                m_Handles[id].Tag = id;
                m_Handles[id].HandleVisibility = true;
            }
            else
            {
                m_Handles.Add(CreateHandle(id, "Square_Blue", "Square_Red"));
            }
        }

        /// <summary>
        /// Blue square normally and red when highlighted, both looked up as dynamic resources; the
        /// id goes into HandleTag.
        /// </summary>
        private HandleBase CreateHandle(int id, string geomId, string highlightGeomId)
        {
            HandleBase handle = new HandleBase();
            handle.Size = new Size(HANDLE_SIZE, HANDLE_SIZE);
            handle.SetResourceReference(HandleBase.HighlightDrawingProperty, highlightGeomId);
            handle.SetResourceReference(HandleBase.DrawingProperty, geomId);
            handle.HandleTag = id;
            handle.HandleVisibility = true;
            return handle;
        }


        private GraphicalPort FindPort(Point dtPosition)
        {
            GraphicalPort closestPort = null;

            List<FrameworkElement> picked = base.DiagramTree.PickByPoint(dtPosition);
            // Fair assumption: snap-points are reachable by the gesture 
            double minDistance = 50;

            foreach (FrameworkElement pickedModel in picked)
            {
                closestPort = pickedModel as GraphicalPort;
                if (closestPort != null)
                {
                    Transform t = closestPort.RenderTransform;

                    if ((dtPosition - t.Transform(closestPort.SnapPointCenter)).Length < minDistance)
                        break;
                    closestPort = null;
                }
            }

            return closestPort;
        }

        #endregion "Members, construnctor and overrides"


        #region ILinkGestureState Members
        public IEnumerable<Point> InitialControlPoints { get; private set; }
        public ILogicalPortModel FromPort { get; private set; }
        public ILogicalPortModel ToPort { get; set; }
        public LinkingToPortOperation SuggestedToPort { get; set; }


        /// <summary>
        /// The search radius is 50 while dragging and 10 otherwise, so a port is easier to hit
        /// during a relink.
        /// </summary>
        public ILogicalPortModel PickingPortStrategy(MouseEventArgs e)
        {
            Point positionInDTC = e.GetPosition(this.DiagramTree);

            return FbdEditorRulesLinking.PortPickingStrategy(Environment.TreePickedObjects, positionInDTC, this.Manipulating ? 50 : 10);
        }

        /// <summary>
        /// Green marks a valid reconnection and red an invalid one. Orange (RGB 255, 170, 0) shows
        /// while either end is still unknown.
        /// </summary>
        public Brush ColoringStrategy(ILogicalPortModel from, ILogicalPortModel to)
        {
            if ((to != null) && (from != null))
            {

                if (from.IsValidToReconnect(to))
                    return Brushes.LightGreen;
                else
                    return Brushes.Red;
            }
            else
            {
                return new SolidColorBrush(Color.FromRgb(255, 170, 0));
            }
        }

        /// <summary>
        /// Both ends must be present, and the fixed port must accept the target through
        /// IsValidToReconnect.
        /// </summary>
        public bool ValidationStrategy(ILogicalPortModel from, ILogicalPortModel to)
        {
            bool isPortValid = from != null && to != null && from.IsValidToReconnect(to);
            return isPortValid;
        }

        /// <summary>
        /// When no existing port is found but a suggestion names a node, a dynamic port is added to
        /// that node with the suggested orientation and returned.
        /// </summary>
        private ILogicalPortModel GetCreateToPort()
        {
            ILogicalPortModel to = this.GetToPort();
            if (to != null)
            {
                return to;
            }

            if (SuggestedToPort != null)
            {
                return SuggestedToPort.Node.AddDynamic(SuggestedToPort.DesiredOrientation);
            }
            return null;
        }

        /// <summary>
        /// A suggestion, when present, takes precedence over ToPort even if its Port is null; in
        /// that case GetCreateToPort creates a port.
        /// </summary>
        private ILogicalPortModel GetToPort()
        {
            if (this.SuggestedToPort == null)
            {
                return this.ToPort;
            }
            ILogicalPortModel port = this.SuggestedToPort.Port;
            return port;
        }
        #endregion

        #region ILinkGestureState Members


        /// <summary>
        /// Exposes the base Manipulating flag through the interface.
        /// </summary>
        bool ILinkGestureState.Manipulating
        {
            get { return this.Manipulating; }
        }
        #endregion
    }
}

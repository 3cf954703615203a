/*
 * Draws a live preview of a link while another gesture is building one. The building gesture is
 * found on the manipulator stack as an ILinkGestureState; it supplies the source port and receives
 * the target port picked here. On the first performing move a fake link is added to the graph
 * layer, from the source port's view to a free end at the cursor, together with a thick overlay.
 * Later moves re-pick the target, recolour the overlay and re-route the free end. OnReset detaches
 * the fake link and removes it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class LinkGesture : GestureToolBase
    {
        /// <summary>
        /// Graph attached to the current DiagramComponent; OnReset uses it to remove the fake link.
        /// </summary>
        protected Graph DiagramGraph
        {
            get { return Graph.GetGraph(DiagramComponent); }
        }

        /// <summary>
        /// Free end of the preview link, placed at the cursor whenever no target port is found.
        /// </summary>
        protected ConnectionGeometryAdapter m_Adapter;
        private GraphicalLink m_FakeLink;
        private ILinkGeometry m_OverlayGeom;
        /// <summary>
        /// True while the next performing move must build the preview link and overlay from
        /// scratch.
        /// </summary>
        protected bool m_Starting;
        private ILinkGestureState m_CurrentLinkGesture;

        /// <summary>
        /// Result and FakeLink return the same preview link; it is null before the first performing
        /// move and after OnReset.
        /// </summary>
        public GraphicalLink Result
        {
            get { return m_FakeLink; }
        }

        public GraphicalLink FakeLink
        {
            get { return m_FakeLink; }
        }

        /// <summary>
        /// Picks the target port with a tolerance of 50, the same value NewLinkGesture uses while
        /// it is manipulating.
        /// </summary>
        private ILogicalPortModel FindPort(MouseEventArgs e)
        {
            return FbdEditorRulesLinking.PortPickingStrategy(Environment.TreePickedObjects, e.GetPosition(DiagramTree), 50); 
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            ToolEnvironmentBase env = Environment;
            if (env == null) return;
            DiagramComponent surface = env.DiagramComponent;
            if (surface == null) return;
            // The link-building gesture is taken fresh from the manipulator stack on every move.
            ILinkGestureState gesture = m_CurrentLinkGesture = env.ManipulatorStack.OfType<ILinkGestureState>().FirstOrDefault();
            Graph graph = Graph.GetGraph(surface);
            if (graph == null) return;

            // While testing, this gesture offers to start only once the builder is actually
            // manipulating, and it arms the preview setup.
            if (TestingPhase && gesture != null && gesture.Manipulating)
            {
                CanStart = true;
                m_Starting = true;
                return;
            }
            else if (PerformingPhase && gesture != null)
            {
                // When this gesture becomes the current manipulator, it pushes the gesture that
                // finishes linking.
                if (env.CurrentManipulatorGesture == this)
                    surface.DiagramInteraction.PushManipulatorGesture(x => x is FinishLinkingGesture); // FinishLinkingGesture instance to come...

                Point pt = e.GetPosition(DiagramTree);
                // FromPort should never be null (check in TestSetup)...
                GraphicalPort fromPortView = graph.GetViewFor(gesture.FromPort);
                if (fromPortView == null) return;

                if (m_Starting)
                {
                    ConnectionGeometryAdapter adapter = m_Adapter = new ConnectionGeometryAdapter(null);
                    GraphicalLink link = m_FakeLink = graph.CreateFakeLink(); // will be decorated 
                    graph.GraphLayer.AddElement(link);
                    link.FromPort = fromPortView;
                    link.ToPort = null;
                    // The direction points from the cursor back to the source: source snap
                    // (100,50) and cursor (160,50) give (-60,0), normalised to (-1,0).
                    var d = link.FromConnectionGeometry.LinkSnapPoint - pt;
                    d.Normalize();
                    adapter.LinkSnapPoint = pt;
                    adapter.LinkSnapDirection = d;
                    link.ToConnectionGeometry = adapter; // we always have a valid ToPort, at most a phantom one created on the fly..
                    if (gesture.InitialControlPoints != null)
                        ((ILinkView)link.AbstractView).LinkControlPoints = gesture.InitialControlPoints;
                    link.UpdateGeometry();
                    m_OverlayGeom = link.CreateOverlay(surface.ToolOverlay);
                    // The wide stroke makes the overlay stand out; its colour is set on later
                    // moves.
                    m_OverlayGeom.StrokeThickness = 8.0;
                    m_Starting = false;
                }
                else
                {
                    ConnectionGeometryAdapter adapter = m_Adapter;
                    // If the adapter is missing, setup is re-armed so the next move rebuilds the
                    // preview.
                    if (adapter == null)
                    {
                        m_Starting = true;
                        return;
                    }
                    
                    // The picked port is written back to the builder, which reads it when the link
                    // is finished.
                    gesture.ToPort = FindPort(e);
                    GraphicalPort toPortView = graph.GetViewFor(gesture.ToPort);

                    GraphicalLink link = m_FakeLink;
                    link.ToPort = toPortView;
                    m_OverlayGeom.Stroke = FbdEditorRulesLinking.ColoringStrategy(fromPortView.WrappedModel, toPortView == null ? null : toPortView.WrappedModel, Environment);
                    // With no target the free end follows the cursor; with a target the link snaps
                    // to that port's view.
                    if (toPortView == null)
                    {
                        var d = link.FromConnectionGeometry.LinkSnapPoint - pt;
                        d.Normalize();
                        adapter.LinkSnapPoint = pt;
                        adapter.LinkSnapDirection = d;
                        link.ToConnectionGeometry = adapter; // we always have a valid ToPort, at most a phantom one created on the fly..
                    }
                    link.UpdateGeometry();
                    link.UpdateOverlay(); 
                }
            }
        }

        /// <summary>
        /// Clears both ends, removes the overlay and the fake link from the graph layer, and drops
        /// the reference so the next gesture starts clean.
        /// </summary>
        public override void OnReset()
        {
            base.OnReset();
            GraphicalLink fl = m_FakeLink;
            if (fl != null)
            {
                fl.ToPort = fl.FromPort = null;
                fl.RemoveOverlay();
                DiagramGraph.GraphLayer.RemoveElement(fl);
                m_FakeLink = null;
            }
        }
    }
}

/*
 * Draws a new link between two ports with the mouse. In the testing phase, the gesture can start
 * only if an ILinkAction resolves for the diagram and the pointer is over a port. Pressing the
 * left button on a port starts the action. Each move then feeds the pointer position to DoLinking
 * until release. On release the action is ended. If it reports both ports, a link model is made
 * with graph.LinkFactory and added to the underlying graph's Links.
 */
using RALROVO.AppCore.Objects;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.View;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.ApplicationModel;

namespace RALROVO.Diagrams.Graphs.Wpf.Tools.Gestures {
    public class LinkingGesture : GestureToolBase{
        private ILinkAction m_ActualLinkAction = null;
        private GraphicalPort m_PortFrom;

        /// <summary>
        /// True only between a left press on a port and its release (or a reset).
        /// </summary>
        private bool m_Manipulating = false;

        private GraphicalPort FindPort(MouseEventArgs e) {
            // Ports are picked at the pointer position measured relative to DiagramTree.
            return GraphHelpers.PickPort(DiagramComponent, e.GetPosition(DiagramTree));
        }

        public LinkingGesture() {
            CaptureInputAfterStart = true;
        }

        public override void OnMouseMove(MouseEventArgs e) {
            if (TestingPhase) {
                m_Manipulating = false;
                // The link action is resolved again on every move in this phase. CanStart is set
                // only when both an action and a port under the pointer are found.
                m_ActualLinkAction = ActionsResolver.ResolveActionInterface(typeof(ILinkAction), DiagramComponent) as ILinkAction;

                if (m_ActualLinkAction != null) {
                    m_PortFrom = FindPort(e);
                    if (m_PortFrom != null) {
                        CanStart = true;
                    }
                }
            } else if (PerformingPhase) {
                // Before the button is pressed, moving off every port stops the gesture. Over a
                // port, the cursor shows a hand.
                if (m_Manipulating == false) {
                    m_PortFrom = FindPort(e);
                    if (m_PortFrom == null) {
                        HasStopped = true;
                    } else {
                        Mouse.SetCursor(Cursors.Hand);
                    }
                } else {
                    m_ActualLinkAction.DoLinking(DiagramComponent, e.GetPosition(DiagramTree));
                }
            }
        }

        public override void OnMouseDown(MouseButtonEventArgs e) {
            // Only the left button counts. A press that is not on a port stops the gesture.
            if (TestingPhase == false && e.ChangedButton == MouseButton.Left) {
                m_PortFrom = FindPort(e);
                if (m_PortFrom == null) {
                    HasStopped = true;
                    return;
                }

                m_Manipulating = true;
                m_ActualLinkAction.StartAction(DiagramComponent);
                // The first DoLinking call happens at the press position, before any move.
                m_ActualLinkAction.DoLinking(DiagramComponent, e.GetPosition(DiagramTree));
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e) {
            if (TestingPhase == false && e.ChangedButton == MouseButton.Left) {
                m_Manipulating = false;
                // EndAction is called first, so that FromPort and ToPort hold their final values
                // when they are read.
                m_ActualLinkAction.EndAction(DiagramComponent);

                if (m_ActualLinkAction.FromPort != null && m_ActualLinkAction.ToPort != null) {
                    var graph = Graph.GetGraph(DiagramComponent);
                    var model = graph.LinkFactory();
                    model.From = m_ActualLinkAction.FromPort.WrappedModel;
                    model.To = m_ActualLinkAction.ToPort.WrappedModel;
                    graph.UnderlayGraph.Links.Add(model);
                }
            }
        }

        public override void OnReset() {
            if (m_Manipulating) {
                // The action is ended with a null component, and only when a drag is in progress.
                m_ActualLinkAction.EndAction(null);
            }

            m_Manipulating = false;
            Mouse.SetCursor(Cursors.Arrow);

            base.OnReset();
        }
    }
}

/*
 * Shows drop targets on diagram nodes while a port-to-port link is being dragged, so the link can
 * end on a hidden port or on a new dynamic port. UpdateHandles reads the active link state from
 * the manipulator stack and works in two modes. By default it places one expansion handle on each
 * node that has hidden ports of the needed orientation or any dynamic inputs or outputs. Once the
 * pointer moves over an expansion handle, OnMouseMove records the node under it and switches to an
 * expanded mode that lists that node's hidden ports of the opposite orientation, plus an optional
 * new-port handle. Both handle lists grow on demand, are reused by index, and are collapsed and
 * re-shown on each update; a left release hands the picked handle's LinkingToPortOperation to the
 * link state, and OnReset returns to the default mode.
 */
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class FinishLinkingGesture : HandleGestureBase
    {
        /// <summary>
        /// Base handle height in diagram units; GetTransformedHandleSize doubles it by default, and
        /// each row of port handles steps by the transformed doubled value.
        /// </summary>
        const double HANDLE_SIZE = 20;
        /// <summary>
        /// Base handle width; also the horizontal shift that puts output-side handles to the right
        /// of the node's left edge.
        /// </summary>
        const double MAXIMUM_WIDTH_VARIABLE = 40;

        /// <summary>
        /// In the expanded mode, index i shows hidden port i and the index right after the last
        /// hidden port shows the new-port option; the list only grows.
        /// </summary>
        IList<HandleBase> m_PortHandles;
        /// <summary>
        /// Holds one handle from construction, so index 0 is reused in the default mode.
        /// </summary>
        IList<HandleBase> m_ExpansionHandles;

        /// <summary>
        /// Link state found during the last update; EndAction clears it after handing over the
        /// target.
        /// </summary>
        ILinkGestureState m_CurrentLinkGesture;
        /// <summary>
        /// Set to the node under the pointer while it is over an expansion handle; together with
        /// m_Expanded it selects the expanded mode until OnReset.
        /// </summary>
        GraphicalNode m_CurrentNode = null;
        bool m_Expanded = false;

        public override IEnumerable<HandleBase> GetHandles()
        {
            return m_PortHandles.Concat(m_ExpansionHandles);
        }

        public FinishLinkingGesture()
            : base()
        {
            m_PortHandles = new List<HandleBase>();
            m_ExpansionHandles = new List<HandleBase>()
            {
                CreateHandle(0),
            };
        }

        /// <summary>
        /// Returns the model's FbdPorts that are not visible and have the given orientation; these
        /// are offered as hidden targets.
        /// </summary>
        private FbdPort[] GetHiddenPorts(ILogicalNodeModel node, PortOrientation preferredOrientation)
        {
            return node.Ports.OfType<FbdPort>()
                .Where(p => !p.GetIsVisible() && p.Orientation == preferredOrientation).ToArray();
        }

        /// <summary>
        /// Sums the rendered heights of the visible ports of one orientation, so handles start
        /// below them; for example, three visible inputs of height 20 give 60.
        /// </summary>
        private double GetVisiblePortsHeight(GraphicalNode node, PortOrientation preferredOrientation)
        {
            return node.Ports.Where(p => (p.WrappedModel as FbdPort).GetIsVisible())
                .Where(p => (p.WrappedModel as FbdPort).Orientation == preferredOrientation)
                .Sum(p => p.ActualHeight);
        }

        // no handle of it changes on its own; nothing reads it
        public override bool HasChangedHandles => false;

        /// <summary>
        /// Needs the link's FromPort, because targets must face the opposite way, and reads
        /// m_CurrentNode and m_Expanded as set by OnMouseMove.
        /// </summary>
        public override void UpdateHandles()
        {
            //Chcek if we are connecting ports
            m_CurrentLinkGesture = Environment.ManipulatorStack.OfType<ILinkGestureState>().FirstOrDefault();
            Graph graph = Graph.GetGraph(DiagramComponent);

            if (m_CurrentLinkGesture == null || !m_CurrentLinkGesture.Manipulating)
            {
                // With no link in progress everything is collapsed and made unhittable, but the
                // expanded state stays until OnReset.
                HideHandles(false);
                return;
            }
            else if (m_CurrentNode != null && m_Expanded && m_CurrentLinkGesture.Manipulating)
            {
                // Collapses everything first, including expansion handles, so only the handles
                // re-shown below are visible in this mode.
                HideHandles(allowHitTest: false);
                // A link from an input looks for outputs, and a link from an output looks for
                // inputs.
                PortOrientation preferredOrientation = 
                 (m_CurrentLinkGesture.FromPort as FbdPort).Orientation == PortOrientation.Input
                 ? PortOrientation.Output
                 : PortOrientation.Input;

                FbdPort[] hiddenPorts = GetHiddenPorts(m_CurrentNode.WrappedModel, preferredOrientation);
                FbdNode nodeView = (FbdNode)m_CurrentNode.WrappedModel;

                // && binds tighter than ||, so this reads (input and spare input slots) or (output
                // and spare output slots); for example, a max of 4 and a current count of 2 leaves
                // 2 free, so a new port is offered.
                bool allowNewVariable = preferredOrientation == PortOrientation.Input
                                       && nodeView.GetDynamicInputMaxCount() - nodeView.GetDynamicCurrentCount(preferredOrientation) > 0
                                       || preferredOrientation == PortOrientation.Output
                                       && nodeView.GetDynamicOutputMaxCount() - nodeView.GetDynamicCurrentCount(preferredOrientation) > 0;

                // Nothing to offer, so all handles stay collapsed.
                if (hiddenPorts.Length == 0 && !allowNewVariable)
                {
                    return;
                }

                const int COLLUMNS = 1;
                double visiblePortsHeight = GetVisiblePortsHeight(m_CurrentNode, preferredOrientation);
                Vector topLeft = GetTransformedHandleTopLeft(m_CurrentNode.Bounds, preferredOrientation, visiblePortsHeight);
                Size handleSize = GetTransformedHandleSize();

                int handleIndex;
                // With one column the loop runs Length + 1 rows, and the extra row breaks at once
                // because its index equals Length; for example, 3 hidden ports give handles 0, 1
                // and 2 at y offsets 0, h and 2h.
                for (int handleVerticalIndex = 0; handleVerticalIndex < ((hiddenPorts.Length / COLLUMNS) + 1); handleVerticalIndex++)
                {
                    for (int handleHorisontalIndex = 0; handleHorisontalIndex < COLLUMNS; handleHorisontalIndex++)
                    {
                        handleIndex = handleVerticalIndex * COLLUMNS + handleHorisontalIndex;
                        Vector topLeftDelta = new Vector(handleHorisontalIndex * handleSize.Width, handleVerticalIndex * handleSize.Height);

                        if (hiddenPorts.Length <= handleIndex)
                        {
                            break;
                        }

                        // Indexes run from 0 in order, so a handle appended here lands at
                        // handleIndex and the next statement can index it.
                        AddOrUpdateHandle(handleIndex,
                            new LinkingToPortOperation
                            {
                                Node = (FbdNode)m_CurrentNode.WrappedModel,
                                Port = hiddenPorts[handleIndex],
                                DesiredOrientation = preferredOrientation
                            }, visibility: true);

                        m_PortHandles[handleIndex].TranslationSet(
                            topLeft + topLeftDelta,
                            TransformationsHelper.CoordinatesFrameType.Parent);
                    }
                }

                // The new-port handle sits one row below the last hidden port, at index Length;
                // with 3 hidden ports it is index 3 at offset 3h.
                if (allowNewVariable)
                {
                    Vector topLeftDelta = new Vector(0, hiddenPorts.Length * handleSize.Height);

                    AddOrUpdateHandle(hiddenPorts.Length,
                        new LinkingToPortOperation
                        {
                            Node = (FbdNode)m_CurrentNode.WrappedModel,
                            DesiredOrientation = preferredOrientation
                        }, visibility: true);

                    m_PortHandles[hiddenPorts.Length].TranslationSet(
                        topLeft + topLeftDelta,
                        TransformationsHelper.CoordinatesFrameType.Parent);
                }
            }
            else
            {
                HideHandles(false);

                // Gets the view of every node in the underlying graph; each node that qualifies
                // takes the next expansion handle index.
                GraphicalNode[] gn = graph.UnderlayGraph.Nodes.Select(n => graph.GetViewFor(n)).ToArray();
                int expansionHandle = 0;

                foreach (GraphicalNode node in gn)
                {
                    PortOrientation portOrientation = (m_CurrentLinkGesture.FromPort as FbdPort).Orientation == PortOrientation.Input ? PortOrientation.Output : PortOrientation.Input;
                    // A node qualifies if it has hidden ports of the needed orientation, or has
                    // any dynamic input or output regardless of orientation.
                    if (GetHiddenPorts(node.WrappedModel, portOrientation).Length > 0
                        || (node.WrappedModel as FbdNode).HasDynamicInput() || (node.WrappedModel as FbdNode).HasDynamicOutput())
                    {
                        double ports = GetVisiblePortsHeight(node, portOrientation);

                        Vector topLeft = GetTransformedHandleTopLeft(node.Bounds, portOrientation, ports);

                        AddOrUpdateHandle(expansionHandle, portOrientation)
                            .TranslationSet(
                                topLeft,
                                TransformationsHelper.CoordinatesFrameType.Parent);

                        expansionHandle++;
                    }
                }
            }
        }

        /// <summary>
        /// Left empty, so a press has no effect; the gesture acts only on move and release.
        /// </summary>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Acts only while the pointer is over an expansion handle; the node found there
            // switches UpdateHandles to the expanded mode, and moving off the handle does not
            // clear it.
            if (!TestingPhase && m_ExpansionHandles.Contains(CurrentHandle))
            {
                m_CurrentNode = FindNode(Environment.DiagramMousePosition);
                if (m_CurrentNode != null)
                {
                    m_Expanded = true;
                }
            }
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Only a left release outside testing ends the gesture, running the three action steps
            // in order; only EndAction does work.
            if (!TestingPhase && e.ChangedButton == MouseButton.Left)
            {
                HasStopped = true;
                StartAction(e);
                DoAction(e);
                EndAction(e);
            }
        }

        protected override void StartAction(MouseEventArgs e)
        {
        }

        protected override void DoAction(MouseEventArgs e)
        {
        }

        protected override void EndAction(MouseEventArgs e)
        {
            if (m_CurrentLinkGesture != null)
            {
                // A Tag that is not a LinkingToPortOperation, such as an expansion handle's int
                // index, yields null through the as cast.
                m_CurrentLinkGesture.SuggestedToPort = CurrentHandle.Tag as LinkingToPortOperation;
                m_CurrentLinkGesture = null;
            }
        }

        public override void OnReset()
        {
            // Clearing both fields makes the next update use the default per-node mode again.
            base.OnReset();
            HideHandles(false);
            m_Expanded = false;
            m_CurrentNode = null;
        }

        /// <summary>
        /// Every caller here passes false, so collapsed handles also stop taking clicks.
        /// </summary>
        private void HideHandles(bool allowHitTest = true)
        {
            foreach (HandleBase portHandle in m_PortHandles)
            {
                portHandle.Visibility = Visibility.Collapsed;
                portHandle.IsHitTestVisible = allowHitTest;
            }

            foreach (HandleBase expansionHandle in m_ExpansionHandles)
            {
                expansionHandle.Visibility = Visibility.Collapsed;
                expansionHandle.IsHitTestVisible = allowHitTest;
            }
        }

        /// <summary>
        /// Input handles go at the node's left edge and output handles MAXIMUM_WIDTH_VARIABLE
        /// further right; both start heightDelta below the top, shifted 1 up and 1 left, and are
        /// then mapped by the diagram transform. For example, bounds at (100, 50) with outputs and
        /// a delta of 60 give (139, 109) before the transform.
        /// </summary>
        private Vector GetTransformedHandleTopLeft(Rect bounds, PortOrientation portOrientation, double heightDelta = 0)
        {
            if (DiagramComponent != null)
            {
                Transform transform = TransformationsHelper.GetTransformFromDiagramTree(DiagramComponent);

                if (portOrientation == PortOrientation.Input)
                {
                    return (Vector)transform.Transform(new Point(bounds.Left - 1, bounds.Top + heightDelta - 1));
                }
                else
                {
                    return (Vector)transform.Transform(new Point(bounds.Left + MAXIMUM_WIDTH_VARIABLE - 1, bounds.Top + heightDelta - 1));
                }
            }
            // Without a diagram component, the raw top-left corner is used with no offsets.
            return new Vector(bounds.Left, bounds.Top);
        }

        /// <summary>
        /// The default doubles the base size, e.g. 80 by 40 before the transform; the row step in
        /// expanded mode uses the default too, so each row is 40 high before the transform.
        /// </summary>
        private Size GetTransformedHandleSize(double multiplication = 2)
        {
            if (DiagramComponent != null)
            {
                Rect bounds = TransformationsHelper.GetTransformFromDiagramTree(DiagramComponent).TransformBounds(
                        new Rect(0, 0, MAXIMUM_WIDTH_VARIABLE * multiplication, HANDLE_SIZE * multiplication));
                return new Size(bounds.Width, bounds.Height);
            }
            return new Size(MAXIMUM_WIDTH_VARIABLE * 2, HANDLE_SIZE * 2);
        }

        /// <summary>
        /// Reuses an existing handle at the index by retagging and showing it; past the end it
        /// appends a new one, so later indexing matches only when index equals Count.
        /// </summary>
        private void AddOrUpdateHandle(int index, LinkingToPortOperation id, bool visibility)
        {
            if (index < m_PortHandles.Count)
            {
                m_PortHandles[index].Tag = id;
                m_PortHandles[index].DataContext = id;
                m_PortHandles[index].Content = id;
                m_PortHandles[index].Size = GetTransformedHandleSize();
                m_PortHandles[index].Visibility = Visibility.Visible;
                m_PortHandles[index].IsHitTestVisible = true;
            }
            else
            {
                m_PortHandles.Add(CreateHandle(id));
            }
        }

        /// <summary>
        /// Reuses an expansion handle with its index as Tag and the orientation as content, or
        /// appends a new one when the list is too short.
        /// </summary>
        private HandleBase AddOrUpdateHandle(int index, PortOrientation orientation)
        {
            if (index < m_ExpansionHandles.Count)
            {
                m_ExpansionHandles[index].Size = GetTransformedHandleSize();
                m_ExpansionHandles[index].Content = orientation;
                m_ExpansionHandles[index].Tag = index;
                m_ExpansionHandles[index].Visibility = Visibility.Visible;
                m_ExpansionHandles[index].IsHitTestVisible = true;

                return m_ExpansionHandles[index];
            }

            HandleBase newExpansionHandle = CreateHandle(index, orientation);
            m_ExpansionHandles.Add(newExpansionHandle);

            return newExpansionHandle;
        }

        private HandleBase CreateHandle(LinkingToPortOperation id)
        {
            // Uses the handle_FinishLinkingGesture template resource and sets the operation as
            // tag, data context and content for the template to bind to.
            HandleBase result = new HandleBase { Size = GetTransformedHandleSize() };

            result.SetResourceReference(TemplatedOverlay.ContentTemplateProperty, "handle_FinishLinkingGesture");
            result.HandleTag = id;
            result.DataContext = id;
            result.Content = id;

            return result;
        }

        private HandleBase CreateHandle(int id, PortOrientation orientation = PortOrientation.Input)
        {
            HandleBase result = new HandleBase { Size = GetTransformedHandleSize() };
            result.SetResourceReference(TemplatedOverlay.ContentTemplateProperty, "handle_Expansion");

            result.HandleTag = id;
            result.Content = orientation;

            return result;
        }

        /// <summary>
        /// Returns the first GraphicalNode among the elements picked at the point, or null when
        /// there is none.
        /// </summary>
        private GraphicalNode FindNode(Point dtPosition)
        {
            GraphicalNode gn = null;
            foreach (FrameworkElement item in DiagramTree.PickByPoint(dtPosition, null, null))
            {
                gn = item as GraphicalNode;
                if (gn != null)
                {
                    break;
                }
            }
            return gn;
        }
    }
}

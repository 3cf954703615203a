/*
 * Moves a multiselection of FBD nodes by drag, treating call nodes, ladder-bound nodes and links
 * differently. StartAction creates a shared MoveActionContext and stores each selected ladder
 * node's starting translation in PerObjectState. Move runs for each node in a round: the first
 * call computes a delta corrected against the graph bounds, and the last call snaps ladder nodes
 * to free slots and shifts link control points. GetLocalSelectionBounds supplies the padded
 * selection rectangle used for that correction, and EndAction drops all per-drag state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.Diagrams.Graphs.Wpf.Nodes;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
    public class FbdNodeMoveAction : AbstractSynchronousAction, IMoveAction, IMultiselectionAction
    {
        public override ActionTarget AllowedTargets
        {
            get { return ActionTarget.Multiselection; }
        }

        /// <summary>
        /// Shared by all Move calls of one drag; it holds the round delta, the accumulated delta
        /// and the selection bounds, is created in StartAction and is cleared in EndAction.
        /// </summary>
        private MoveActionContext m_Context;

        /// <summary>
        /// Selected nodes bound to the left or right ladder, filled by InitLadderNodes and null
        /// outside a drag.
        /// </summary>
        private IEnumerable<LogicalSchemaGenericNode> m_SelectedLeftLadderNodes;
        private IEnumerable<LogicalSchemaGenericNode> m_SelectedRightLadderNodes;

        /// <summary>
        /// Unions each selected node's surface bounds with padding so a correction keeps room
        /// around the selection. Call nodes get extra height, ladder nodes span the graph's full
        /// width at their start Y plus the accumulated delta, and other nodes get 80 units on each
        /// side: X=100 and Width=50 become X=20 and Width=210.
        /// </summary>
        public Rect GetLocalSelectionBounds()
        {
            Rect result = Rect.Empty;
            foreach (LogicalSchemaGenericNode graphicalNode in this.PerObjectState.Keys)
            {
                Rect bounds = TransformationsHelper.ComputeBounds(graphicalNode,
                                                                                 TransformationsHelper.CoordinatesFrameType.CommonSurface,
                                                                                 TransformationsHelper.BoundingBoxAccuracyType.Global);
                FbdNode fbdNode = graphicalNode.WrappedModel as FbdNode;

                if (fbdNode.GetIsCall())
                {
                    // With an image, the node grows 40 above and 20 below (Y-40, Height+60);
                    // without one, it grows 20 on each side (Y-20, Height+40).
                    if (fbdNode.HasImage())
                    {
                        bounds.Y -= 40;
                        bounds.Height += 60;
                    }
                    else
                    {
                        bounds.Y -= 20;
                        bounds.Height += 40;
                    }
                }

                // Any nonzero ladder value marks a ladder node; its PerObjectState value is the
                // start translation stored by InitLadderNodes, which is why the Vector cast holds.
                if ((int)FbdEditorProperties.Ladder.Get(fbdNode) != 0)
                {
                    Rect graphBounds = FbdEditorProperties.Bounds.Get(graphicalNode.ParentGraph.UnderlayGraph);
                    bounds.X = graphBounds.X;
                    bounds.Width = graphBounds.Width;
                    bounds.Y = ((Vector)this.PerObjectState[graphicalNode]).Y + m_Context.AccumulatedSelectionMoveDelta.Y;
                }
                else
                {
                    bounds.X -= 80;
                    bounds.Width += 160;
                }

                result = Rect.Union(result, bounds);
            }
            return result;
        }

        public void SetMultiSetectionBounds(Rect bounds)
        {
            m_Context.SelectionBounds = bounds;
        }

        public override void StartAction(DependencyObject o)
        {
            if (!(o is GraphicalNode))
                throw new Exception("This action can be attached only to GraphicalNodes");

            base.StartAction(o);

            // An existing context is reused, so repeated StartAction calls within one drag share
            // one context.
            if (m_Context == null)
            {
                m_Context = new MoveActionContext();
            }

            // Overwrites each ladder node's PerObjectState value with its current translation, the
            // origin that MoveLadderNode and GetLocalSelectionBounds add deltas to.
            InitLadderNodes();
        }

        public void Move(DependencyObject o, Vector delta, TransformationsHelper.CoordinatesFrameType coordType)
        {
            CheckAction(o);
            GraphicalNode graphicalNode = o as GraphicalNode;

            // While VisualStateValidation is validating, the given delta is applied directly, with
            // no correction, ladder snapping or link shifting.
            if (VisualStateValidation.IsValidating)
            {
                BaseMove(graphicalNode, delta, coordType);
                return;
            }

            // The first node of a round sets the round delta and folds its correction into the
            // context, so every node in the round uses the same values.
            if (IsFirstInRound)
            {
                m_Context.SelectionMoveDelta = delta;
                ActionHelpers.AccumulateCorrectedDelta(ActionHelpers.GetCorrection(FbdEditorProperties.Bounds.Get(graphicalNode.ParentGraph.UnderlayGraph), m_Context.SelectionBounds, m_Context.SelectionMoveDelta), m_Context);
            }

            if (IsLastInRound)
            {
                // Ladder snapping needs a vertical move; this guard also keeps the 20-unit step in
                // MoveLadderNode nonzero, which its search loop needs in order to end.
                if (m_Context.SelectionMoveDelta.Y != 0)
                {
                    MoveLadderNodes(m_SelectedLeftLadderNodes, graphicalNode, LadderType.Left, coordType);
                    MoveLadderNodes(m_SelectedRightLadderNodes, graphicalNode, LadderType.Right, coordType);
                }

                if (m_Context.SelectionMoveDelta.X != 0 || m_Context.SelectionMoveDelta.Y != 0)
                {
                    MoveLinks(graphicalNode);
                }
            }

            // trigger for call body
            if (graphicalNode.WrappedModel.GetIsCall())
            {
                // Call nodes are translated by the round's shared delta, not by the delta passed
                // in for this node.
                BaseMove(graphicalNode, m_Context.SelectionMoveDelta, coordType);
            }
        }

        public override void EndAction(DependencyObject o)
        {
            CheckAction(o);
            base.EndAction(o);

            // Cleared so the next StartAction builds a fresh context.
            m_Context = null;
            m_SelectedLeftLadderNodes = null;
            m_SelectedRightLadderNodes = null;
        }

        /// <summary>
        /// Translates the node and raises its position-changed notification. It then scans every
        /// link in the graph and recomputes geometry from the endpoint port on this node, so the
        /// cost grows with the total number of links.
        /// </summary>
        private void BaseMove(GraphicalNode graphicalNode, Vector delta, TransformationsHelper.CoordinatesFrameType coordType)
        {
            TransformationsHelper.TranslationAdd(graphicalNode, delta, coordType);
            graphicalNode.OnNodePositionChanged();

            foreach (var link in graphicalNode.ParentGraph.UnderlayGraph.Links)
            {
                GraphicalLink graphicalLink = graphicalNode.ParentGraph.GetViewFor(link);
                if (graphicalLink.FromNode == graphicalNode)
                {
                    graphicalLink.UpdateGeometry(graphicalLink.FromPort);
                }
                else if (graphicalLink.ToNode == graphicalNode)
                {
                    graphicalLink.UpdateGeometry(graphicalLink.ToPort);
                } 
            }
        }

        private void MoveLinks(GraphicalNode graphicalNode)
        {
            // A dictionary gives constant-time membership checks against the selection.
            var selectedNodes = this.PerObjectState.Keys.OfType<GraphicalNode>().ToDictionary(node => node, node => node);
            foreach (var link in graphicalNode.ParentGraph.UnderlayGraph.Links)
            {
                GraphicalLink graphicalLink = graphicalNode.ParentGraph.GetViewFor(link);
                
                // only if both of the connected nodes were selected
                if (graphicalLink.AbstractView is ILinkView linkView 
                    && linkView.LinkControlPoints != null
                    && selectedNodes.ContainsKey(graphicalLink.FromNode)
                    && selectedNodes.ContainsKey(graphicalLink.ToNode))
                {
                    // Each control point is shifted by the round delta, so a link whose ends both
                    // move keeps its routed shape.
                    linkView.LinkControlPoints = linkView.LinkControlPoints
                        .Select(controlPoint => controlPoint + m_Context.SelectionMoveDelta).ToArray();
                }
            }
        }

        /// <summary>
        /// Places one side's selected ladder nodes into free slots; occupiedSlots is seeded from
        /// every node on that ladder, selected or not.
        /// </summary>
        private void MoveLadderNodes(IEnumerable<LogicalSchemaGenericNode> selectedLadderNodes, 
            GraphicalNode graphicalNode, LadderType ladderType, TransformationsHelper.CoordinatesFrameType coordType)
        {
            if(selectedLadderNodes == null) return;

            var ladderNodes = VisualStateValidation.GetNodes(graphicalNode.ParentGraph, ladderType);
            var occupiedSlots = new HashSet<int>();
            foreach(var ladderNode in ladderNodes)
            {
                occupiedSlots.Add(VisualStateValidation.GetSlotFromPosition(ladderNode.GetTranslation()));
            }

            // Nodes leading the move go first. A move down (positive Y) sorts by -Y, so the lowest
            // node claims a slot before those above it; a move up sorts by ascending Y.
            foreach (LogicalSchemaGenericNode ladderNode in selectedLadderNodes.OrderBy(ladderNode => -Math.Sign(m_Context.SelectionMoveDelta.Y) * ladderNode.GetTranslation().Y))
            {
                MoveLadderNode(ladderNode, occupiedSlots, coordType);
            }
        }

        /// <summary>
        /// Frees the node's own slot and aims at its start translation plus the accumulated delta.
        /// It then steps 20 units against the move direction until the slot is free; for example,
        /// moving down onto an occupied slot, delta.Y drops by 20 and that position's slot is
        /// tried.
        /// </summary>
        private void MoveLadderNode(LogicalSchemaGenericNode ladderNode, HashSet<int> occupiedSlots, TransformationsHelper.CoordinatesFrameType coordType)
        {
            occupiedSlots.Remove(VisualStateValidation.GetSlotFromPosition(ladderNode.GetTranslation()));

            Rect bounds = FbdEditorProperties.Bounds.Get(ladderNode.ParentGraph.UnderlayGraph);
            Vector delta = (Vector)this.PerObjectState[ladderNode] + m_Context.AccumulatedSelectionMoveDelta;

            int currentSlot = VisualStateValidation.GetSlotFromPosition(delta);
            while (occupiedSlots.Contains(currentSlot))
            {
                delta.Y += Math.Sign(-m_Context.SelectionMoveDelta.Y) * 20;
                currentSlot = VisualStateValidation.GetSlotFromPosition(delta);

                // Leaving the graph bounds (the node height is taken as 20) aborts the move: the
                // original slot is reclaimed and the node stays where it is.
                if (delta.Y < bounds.Y || delta.Y + 20 > bounds.Y + bounds.Height)
                {
                    occupiedSlots.Add(VisualStateValidation.GetSlotFromPosition(ladderNode.GetTranslation()));
                    return;
                }
            }

            // BaseMove takes a relative delta, so the current translation is subtracted from the
            // target; the slot is then saved as LadderOrder and marked taken for the next node.
            BaseMove(ladderNode, delta - ladderNode.GetTranslation(), coordType);
            FbdEditorProperties.LadderOrder.Set(ladderNode.WrappedModel, currentSlot);
            occupiedSlots.Add(currentSlot);
        }

        private void InitLadderNodes()
        {
            // Split by ladder side so that MoveLadderNodes checks slots only against that side's
            // nodes.
            m_SelectedLeftLadderNodes = this.PerObjectState.Keys.OfType<LogicalSchemaGenericNode>()
                .Where(logicalNode => FbdEditorProperties.Ladder.Get(logicalNode.WrappedModel) == LadderType.Left).ToArray();
            m_SelectedRightLadderNodes = this.PerObjectState.Keys.OfType<LogicalSchemaGenericNode>()
                .Where(logicalNode => FbdEditorProperties.Ladder.Get(logicalNode.WrappedModel) == LadderType.Right).ToArray();
            if (m_SelectedLeftLadderNodes != null)
            {
                foreach (LogicalSchemaGenericNode ladderNode in m_SelectedLeftLadderNodes)
                {
                    this.PerObjectState[ladderNode] = ladderNode.GetTranslation();
                }
            }
            if (m_SelectedRightLadderNodes != null)
            {
                foreach (LogicalSchemaGenericNode ladderNode in m_SelectedRightLadderNodes)
                {
                    this.PerObjectState[ladderNode] = ladderNode.GetTranslation();
                }
            }
        }
    }
}

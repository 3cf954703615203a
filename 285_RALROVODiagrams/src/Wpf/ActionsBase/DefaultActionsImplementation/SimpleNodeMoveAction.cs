/*
 * Drags a graphical node by adding a translation offset to it, with either axis able to be locked.
 * After the offset is applied, the geometry of links attached to the node is redone. StartAction
 * accepts only GraphicalNode targets, and Move requires that the action was started for the same
 * object first.
 */
using System;

using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using static RALROVO.Diagrams.Wpf.TransformationsHelper;
using System.Windows;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;


namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
    /// <summary>
    /// Action which performs actual move of the diagram components, which do support IMove interface , actually performing "drag" operation of the diagram node
    /// </summary>
    public class SimpleNodeMoveAction : AbstractSynchronousAction, IMoveAction
    {
        bool m_AllowsMoveHorizontally;
        bool m_AllowsMoveVertically;
        public bool AllowMoveHorizontally
        {
            get { return m_AllowsMoveHorizontally; }
            set { m_AllowsMoveHorizontally = value; }
        }
        public bool AllowMoveVertically
        {
            get { return m_AllowsMoveVertically; }
            set { m_AllowsMoveVertically = value; }
        }
        public void Move(DependencyObject o, Vector delta, CoordinatesFrameType coordType)
        {
            if (!IsStartedFor(o))
                throw new Exception("Cannot run Move on object  for which Action has not yet started");
            // Locked axes are zeroed on the local copy of the Vector struct; for example, delta
            // (5, 3) with vertical moves disallowed becomes (5, 0).
            if (!AllowMoveHorizontally)
                delta.X = 0;
            if (!AllowMoveVertically)
                delta.Y = 0;
            TransformationsHelper.TranslationAdd(o, delta, coordType);
            GraphicalNode node = o as GraphicalNode;
            node.OnNodePositionChanged();
            // Every link in the underlying model graph is scanned, and only links whose from or to
            // node is this node get their geometry redone at the port on that node. Because of the
            // else branch, a link that loops from the node to itself is updated only at its
            // FromPort.
            foreach (ILogicalLinkModel link in node.ParentGraph.UnderlayGraph.Links)
            {
                GraphicalLink l = node.ParentGraph.GetViewFor(link);
                if (l.FromNode == node)
                    l.UpdateGeometry(l.FromPort);
                else if (l.ToNode == node)
                    l.UpdateGeometry(l.ToPort);

            }
        }

        public override void StartAction(DependencyObject o)
        {
            if (!(o is GraphicalNode))
                throw new Exception("This action can be attached only to nodes");
            base.StartAction(o);
        }
       
        public override ActionTarget AllowedTargets
        {
            get { return ActionTarget.Selection; }
        }
        public SimpleNodeMoveAction()
        {
            AllowMoveVertically = AllowMoveHorizontally = true;
        }
    }
}

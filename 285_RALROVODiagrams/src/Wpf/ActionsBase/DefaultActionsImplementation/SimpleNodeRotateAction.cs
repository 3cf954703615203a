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
    /// Action which performs actual change in the transform of the diagram components, which do support IRotate interface, actually performing possible "rotate" operation of the diagram node
    /// </summary>
    public class SimpleNodeRotateAction : RotateAction
    {
        public override void RotateAbsolute(DependencyObject o, double angle)
        {
            base.RotateAbsolute(o, angle);
            GraphicalNode node = o as GraphicalNode;
            node.OnNodePositionChanged();
            // As with a move, links attached to the rotated node are updated so their ends follow
            // the new transform.
            foreach (ILogicalLinkModel link in node.ParentGraph.UnderlayGraph.Links)
            {
                GraphicalLink l = node.ParentGraph.GetViewFor(link);
                if (l.FromNode == node)
                    l.UpdateGeometry(l.FromPort);
                else if (l.ToNode == node)
                    l.UpdateGeometry(l.ToPort);

            }
        }
    }
}

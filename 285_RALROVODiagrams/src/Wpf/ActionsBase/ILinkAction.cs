/*
 * An interactive linking action. SetStartPort fixes FromPort, and DoLinking takes a diagram
 * position. Replaceable delegates pick the target port, validate the link and choose its brush,
 * and Result exposes the link that was built.
 */
using RALROVO.Diagrams.Graphs.Wpf;
using System;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.ActionsBase
{
    public interface ILinkAction : IAction
    {
        void DoLinking(DependencyObject o, Point dtPos);
        GraphicalPort FromPort { get; }
        GraphicalPort ToPort { get; }

        Func<ILinkAction, Brush> ColoringStrategy { get; set; }
        Func<ILinkAction, bool> ValidationStrategy { get; set; }
        Func<ILinkAction, Point, GraphicalPort> PortPickingStrategy { get; set; }

        void SetStartPort(GraphicalPort fromPort);
        GraphicalLink Result { get; }

    }
}

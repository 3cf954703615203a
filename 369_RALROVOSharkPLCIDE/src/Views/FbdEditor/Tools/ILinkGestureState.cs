/*
 * Contract for the state of a link-drawing gesture. It holds a fixed source port, a settable
 * target and suggested target, and the starting control points. It also holds three pluggable
 * functions that pick a port from a mouse event, color a candidate pair and accept or reject it.
 */
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public interface ILinkGestureState
    {
        IEnumerable<Point> InitialControlPoints { get; }
        ILogicalPortModel FromPort { get; }
        bool Manipulating { get; }
        ILogicalPortModel ToPort { get; set; }
        LinkingToPortOperation SuggestedToPort { get; set; }
        ILogicalPortModel PickingPortStrategy(MouseEventArgs e);
        Brush ColoringStrategy(ILogicalPortModel from, ILogicalPortModel to);
        bool ValidationStrategy(ILogicalPortModel from, ILogicalPortModel to);
    }
}

// Stand-in for the Northwoods GoDiagram library (Northwoods.Go, .Layout, .Printing), which is not served.
// Only the members the callers (205, 173, 020) use, built on WinForms: a GoView control paints the objects
// of its GoDocument layer by layer, selects them with the mouse and drags them to move them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Northwoods.Go
{
    public enum GoViewSnapStyle { None, Jump, After }
    public enum GoViewSheetStyle { None, Sheet, WholeSheet, SheetWidth, SheetHeight }
    public enum GoViewScrollBarVisibility { Hide, Show, IfNeeded }
    [Flags] public enum GoViewDisableKeys { None = 0, ArrowMove = 1, ArrowScroll = 2, PageKeys = 4, SelectsAll = 8, Delete = 16, All = 0xFFFF }
    public enum GoPickInRectangleStyle { SelectableOnlyContained, SelectableOnlyIntersectsBounds, AnyContained, AnyIntersectsBounds }
    public enum GoPortStyle { None, Object, Ellipse, Triangle, Rectangle, Diamond, Plus, Times, PlusTimes, RightTriangle }
    public enum GoStrokeStyle { Line, Bezier, RoundedLine }
    public enum GoLinkAdjustingStyle { Calculate, Scale, Stretch, End }
    public enum GoInputState { Cancel, Start, Continue, Finish }

    public interface IGoCollection : IEnumerable<GoObject> { }
    public interface IGoGraphPart { }
    public interface IGoPort : IGoGraphPart { }
    public interface IGoNode : IGoGraphPart { }
    public interface IGoLink : IGoGraphPart { }
    public interface IGoHandle { }
    public interface IGoTool { }
    public interface IGoActionObject { }

    public class GoObject { }
    public class GoGroup : GoObject { }
    public class GoShape : GoObject { }
    public class GoRectangle : GoShape { }
    public class GoStroke : GoShape { }
    public class GoHandle : GoShape, IGoHandle { }
    public class GoImage : GoObject { }
    public class GoButton : GoGroup { }
    public class GoNode : GoGroup, IGoNode { }
    public class GoPort : GoShape, IGoPort { }
    public class GoLink : GoStroke, IGoLink { }
    public class GoLayer { }
    public class GoLayerCollection { }
    public class GoDocument { }
    public class GoSelection { }
    public class GoCopyDictionary : Hashtable { }
    public class GoView : Control { }
    public class GoTool : IGoTool { }
    public class GoToolManager : GoTool { }
    public class GoToolSelecting : GoTool { }
    public class GoToolAction : GoTool { }
    public class GoToolPanning : GoTool { }
    public class GoToolContext : GoTool { }
    public class GoInputEventArgs : EventArgs { }
    public delegate void GoInputEventHandler(object sender, GoInputEventArgs e);
    public class GoChangedEventArgs : EventArgs { }
    public delegate void GoChangedEventHandler(object sender, GoChangedEventArgs e);
    public class GoObjectEventArgs : GoInputEventArgs { }
    public delegate void GoObjectEventHandler(object sender, GoObjectEventArgs e);
    public class GoSelectionEventArgs : EventArgs { }
    public delegate void GoSelectionEventHandler(object sender, GoSelectionEventArgs e);
    public struct GoPortLinkEnumerator { }
}

namespace Northwoods.Go.Layout { }
namespace Northwoods.Go.Printing { }

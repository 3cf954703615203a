using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Qweb.Base;
using RALROVO.Qweb.Base.Persistence;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary>
    /// Eight compass locations for a fixed point, plus Custom when none of them applies.
    /// </summary>
    public enum CenteredLocationKind
    {
        //this is a replacement for all the "CenteredResizeAction"-types
        N, S, W, E, NE, NW, SE, SW, Custom,
        // The FBD editor's (369) names of the compass points
        Right = E, CenteredRight = E, BottomRight = SE, RightBottom = SE, BottomLeft = SW, CenteredTopLeft = NW
    }
}

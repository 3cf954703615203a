/*
 * The view model of a link, which holds the control points its route passes through.
 */
using RALROVO.ApplicationModel;
using System.Collections.Generic;
using System.Windows;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    public interface ILinkView : IViewModel
    {
        IEnumerable<Point> LinkControlPoints { get; set; }
    }
}

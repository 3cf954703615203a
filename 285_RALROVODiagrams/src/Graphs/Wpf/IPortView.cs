using RALROVO.ApplicationModel;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using System.Windows;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    /// <summary>
    /// Describes the viewmodel of a port in a graph
    /// Any Visual Element viewmodel should implement this interface as the implementation acts as indicator,
    /// if the viewmodel is a shape that implements the Visual Element functionality
    /// </summary>
    public interface IPortView : IViewModel
    {
        /// <summary>
        /// Position of the port among the ports of its node.
        /// </summary>
        int LayoutOrder { get; set; }

        PortOrientation Orientation { get; set; }

        Visibility Visibility { get; }

        /// <summary>
        /// View model carried by the port.
        /// </summary>
        IViewModel Value { get; }

        string AutomationDescription { get; }
    }
}

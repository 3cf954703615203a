using System.Windows;
using RALROVO.ApplicationModel;
using RALROVO.Core;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    /// <summary>
    /// Describes the viewmodel of an node in a graph
    /// Any Visual Element viewmodel should implement this interface as the implementation acts as indicator,
    /// if the viewmodel is a shape that implements the Visual Element functionality
    /// </summary>
    public interface INodeView : IViewModel
    {
        /// <summary>
        /// Offset of the node in diagram coordinates.
        /// </summary>
        Vector Translation { get; set; }
        
        /// <summary>
        /// Rotation angle, in degrees.
        /// </summary>
        double Rotation { get; set; } // in deg
    }
}

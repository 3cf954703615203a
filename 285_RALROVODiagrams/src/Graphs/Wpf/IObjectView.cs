using RALROVO.ApplicationModel;
using RALROVO.Core;
using System.Windows;

namespace RALROVO.Diagrams.Graphs.Wpf
{
    /// <summary>
    /// Describes the viewmodel of an object in a graph
    /// Any Visual Element viewmodel should implement this interface as the implementation acts as indicator,
    /// if the viewmodel is a shape that implements the Visual Element functionality
    /// </summary>
    public interface IObjectView : IViewModel
    {
        /// <summary>
        /// Minimum sizes the object's Width and Height are meant to respect.
        /// </summary>
        double MinWidth { get; set; }
        double MinHeight { get; set; }
        double Width { get; set; }
        double Height { get; set; }

        Vector Translation { get; set; }
        /// <summary>
        /// Read-only; whether the object is shown collapsed.
        /// </summary>
        bool Collapsed { get;  }
    }
}

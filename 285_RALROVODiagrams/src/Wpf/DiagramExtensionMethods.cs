using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// The placement helpers the FBD editor (369) calls as extensions
    /// (<c>node.GetTranslation()</c>, <c>diagram.GetMatrixFromDiagramTree()</c>); they are the
    /// diagram's own static helpers.
    /// </summary>
    public static class DiagramExtensionMethods
    {
        public static Vector GetTranslation(this DependencyObject o)
        {
            return DiagramComponent.GetTranslation(o);
        }

        public static Matrix GetMatrixFromDiagramTree(this DiagramComponent dc)
        {
            return TransformationsHelper.GetMatrixFromDiagramTree(dc);
        }
    }
}

using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// TransformationsHelper's translation called on the element, as the FBD editor (369) calls it
    /// on its handles.
    /// </summary>
    public static class TransformationsHelperExtensions
    {
        public static void TranslationSet(this DependencyObject o, Vector v, TransformationsHelper.CoordinatesFrameType type)
        {
            TransformationsHelper.TranslationSet(o, v, type);
        }
    }
}

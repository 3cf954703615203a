using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>A dependency property's value read as its type (the FBD editor (369) reads its graph so).</summary>
    public static class DependencyObjectExtensions
    {
        public static T GetValue<T>(this DependencyObject o, DependencyProperty property)
        {
            return (T)o.GetValue(property);
        }
    }
}

/*
 * Routed event arguments that carry an integer event type and sort the event's Source into a
 * diagram component, tool layer, tree layer or other framework element.
 */
using System.Windows;

namespace RALROVO.Diagrams.Wpf
{
    public class ChangedEventArgs : RoutedEventArgs
    {
        public readonly int EventType;
        public bool IsFromComponent
        {
            get { return Source is DiagramComponent; }
        }
        public bool IsFromToolLayer
        {
            get { return Source is DiagramToolLayer; }
        }
        public bool IsFromTreeLayer
        {
            get { return Source is DiagramTreeLayer; }
        }
        public bool IsFromElement
        {
            // The other three flags take precedence, so a diagram component, tool layer or tree
            // layer never counts as a plain element.
            get { return !IsFromComponent && !IsFromToolLayer && !IsFromTreeLayer && Source is FrameworkElement; }
        }
    }
}

/*
 * Picks a container style for AvalonDock layout items: AnchorableContainerStyle for anchorable
 * containers and DocumentContainerStyle for document containers. Any other container falls back to
 * the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Controls;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class LayoutItemContainerSelector : StyleSelector
    {
        public Style AnchorableContainerStyle { get; set; }

        public Style DocumentContainerStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // If the matching style property was never set, null is returned for that container.
            if (container is LayoutAnchorableItem)
                return this.AnchorableContainerStyle;
            else if (container is LayoutDocumentItem)
                return this.DocumentContainerStyle;

            return base.SelectStyle(item, container);
        }
    }
}

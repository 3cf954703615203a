/*
 * Style selector for AvalonDock layout containers. Anchorable items get AnchorableContainerStyle,
 * document items get DocumentContainerStyle, and any other container falls back to the base
 * selector.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Controls;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    public class LayoutItemContainerSelector : StyleSelector
    {
        /// <summary>
        /// May be left unset, in which case anchorable containers receive a null style.
        /// </summary>
        public Style AnchorableContainerStyle { get; set; }

        public Style DocumentContainerStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (container is LayoutAnchorableItem)
            {
                return AnchorableContainerStyle;
            }
            else if (container is LayoutDocumentItem)
            {
                return DocumentContainerStyle;
            }
            return base.SelectStyle(item, container);
        }
    }
}

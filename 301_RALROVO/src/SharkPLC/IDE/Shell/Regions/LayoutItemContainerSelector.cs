/*
 * Style selector for AvalonDock containers: anchorable containers get one style and document
 * containers get another.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Controls;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
	public class LayoutItemContainerSelector : StyleSelector
	{
		public Style AnchorableContainerStyle
		{
			get;
			set;
		}

		public Style DocumentContainerStyle
		{
			get;
			set;
		}

		public override Style SelectStyle(object item, DependencyObject container)
		{
			if (container is LayoutAnchorableItem)
				return AnchorableContainerStyle;

			if (container is LayoutDocumentItem)
				return DocumentContainerStyle;

			// Containers of any other type fall back to the base selector.
			return base.SelectStyle(item, container);
		}
	}
}

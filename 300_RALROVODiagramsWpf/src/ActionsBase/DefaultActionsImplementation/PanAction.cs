/*
 * Scrolls the started component's ScrollViewer against a given offset.
 */
using System.Windows;

namespace RALROVO.Diagrams.Wpf.ActionsBase.DefaultActionsImplementation
{
	public class PanAction : AbstractDiagramAction, IPanAction
	{
		public void DoPan(DependencyObject o, Vector offset)
		{
			Point horizontalOffset = new Point(this.DiagramComponent.ScrollViewer.HorizontalOffset, this.DiagramComponent.ScrollViewer.VerticalOffset);
			// The offset is subtracted, so an offset of (10, 0) from scroll position (100, 50)
			// scrolls to (90, 50).
			horizontalOffset -= offset;
			this.DiagramComponent.ScrollViewer.ScrollToHorizontalOffset(horizontalOffset.X);
			this.DiagramComponent.ScrollViewer.ScrollToVerticalOffset(horizontalOffset.Y);
		}
	}
}

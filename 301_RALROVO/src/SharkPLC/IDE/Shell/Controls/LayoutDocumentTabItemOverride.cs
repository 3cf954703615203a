/*
 * Tab header for AvalonDock documents that swallows a middle-button press when the tab's layout
 * item or its close command is missing.
 */
using System.Windows.Input;
using Xceed.Wpf.AvalonDock.Controls;

namespace RALROVO.SharkPLC.IDE.Shell.Controls
{
	internal class LayoutDocumentTabItemOverride : LayoutDocumentTabItem
	{
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e == null)
				return;

			// Only a middle press is checked; any other button, or a middle press with a close
			// command present, reaches the base handler.
			if (e.MiddleButton == MouseButtonState.Pressed)
			{
				var layoutItem = this.LayoutItem;
				if (layoutItem == null || layoutItem.CloseCommand == null)
					return;
			}

			base.OnMouseDown(e);
		}
	}
}

/*
 * Layout update strategy for AvalonDock that places IToolView anchorables by their DefaultDock
 * value. Returning true means the strategy did the insert itself; false leaves it to AvalonDock.
 * Panes it creates are named after the dock value, so later tools with the same dock reuse them.
 * Documents keep the default placement and only get a floating size.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using Xceed.Wpf.AvalonDock.Layout;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
	public class LayoutStrategy : ILayoutUpdateStrategy
	{
		public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
		{
		}

		public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
		{
		}

		public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
		{
			// Drops into floating windows are left to AvalonDock's default handling.
			if (destinationContainer != null && destinationContainer.FindParent<LayoutFloatingWindow>() != null)
			{
				return false;
			}

			IToolView toolView = anchorableToShow.Content as IToolView;
			if (toolView == null)
			{
				return false;
			}

			anchorableToShow.FloatingWidth = 300;
			anchorableToShow.FloatingHeight = 400;

			anchorableToShow.AutoHideWidth = 300;
			anchorableToShow.AutoHideMinWidth = 150;

			anchorableToShow.AutoHideHeight = 300;
			anchorableToShow.AutoHideMinHeight = 150;

			// The pane name is the enum name, for example "Left" for ToolViewDock.Left, as set
			// when a pane is created below.
			var paneGroup = layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault(d => d.Name == toolView.DefaultDock.ToString());
			if (paneGroup != null)
			{
				// The solution explorer tool is marked active when it joins an existing pane.
				if (toolView is SolutionExplorerTool)
				{
					((IActivable)toolView).IsActive = true;
				}
				paneGroup.Children.Add(anchorableToShow);

				return true;
			}

			paneGroup = new LayoutAnchorablePane(anchorableToShow);
			paneGroup.Name = toolView.DefaultDock.ToString();
			// New side panes are 300 wide, matching the floating and auto-hide widths above.
			paneGroup.DockWidth = new GridLength(300);

			switch (toolView.DefaultDock)
			{
				case ToolViewDock.Left:
					{
						// A left or right pane needs a horizontal root; otherwise the root is
						// wrapped first so the pane sits beside the old content.
						if (layout.RootPanel.Orientation != Orientation.Horizontal)
						{
							InsertRootHorizontalPanel(layout);
						}
						layout.RootPanel.Children.Insert(0, paneGroup);
						return true;
					}
				case ToolViewDock.Right:
					{
						if (layout.RootPanel.Orientation != Orientation.Horizontal)
						{
							InsertRootHorizontalPanel(layout);
						}
						layout.RootPanel.Children.Add(paneGroup);
						return true;
					}
				case ToolViewDock.Bottom:
					{
						// The first document pane group is wrapped in a vertical panel.
						// ReplaceChild takes the group out of its parent, and inserting it at
						// index 0 puts the documents above the 200-high tool pane.
						var toolPane = layout.Descendents().OfType<LayoutDocumentPaneGroup>().FirstOrDefault();
						var parent = toolPane.Parent;
						var panel = new LayoutPanel();
						panel.Orientation = Orientation.Vertical;
						paneGroup.DockHeight = new GridLength(200);

						panel.Children.Add(paneGroup);

						parent.ReplaceChild(toolPane, panel);
						panel.Children.Insert(0, toolPane);
						return true;
					}
				case ToolViewDock.Document:
					{
						// The tool is shown as a tab in the first document pane.
						var doc = layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
						doc.Children.Add(anchorableToShow);
						return true;
					}
				default:
					return false;
			}

		}

		/// <summary>
		/// Keeps the old root as the only child of a new horizontal root, so panes can be added on
		/// its left or right.
		/// </summary>
		private static void InsertRootHorizontalPanel(LayoutRoot layoutRoot)
		{
			var newRoot = new LayoutPanel();
			newRoot.Orientation = Orientation.Horizontal;

			var oldRoot = layoutRoot.RootPanel;
			layoutRoot.RootPanel = newRoot;

			newRoot.Children.Add(oldRoot);
		}

		public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
		{
			anchorableToShow.FloatingWidth = 600;
			anchorableToShow.FloatingHeight = 400;
			// Returning false lets AvalonDock insert the document itself.
			return false;
		}
	}
}

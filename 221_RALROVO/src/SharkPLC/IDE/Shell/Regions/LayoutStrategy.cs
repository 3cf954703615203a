/*
 * Decides where AvalonDock puts newly shown tool panes, and sets their default floating and
 * auto-hide sizes. BeforeInsertAnchorable takes over only when the content is an IToolView and the
 * target is not inside a floating window. It either reuses a pane named after the view's
 * DefaultDock, or builds a new pane and attaches it at the left, right or bottom of the layout, or
 * adds the tool to the first document pane. Returning true tells AvalonDock the insertion is done,
 * and false leaves it to the default logic.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace RALROVO.SharkPLC.IDE.Shell.Regions
{
    /// <summary>
    /// Позволяет открывать окна в необходимых разделах
    /// </summary>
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
            // When the target container sits inside a floating window, placement is left to
            // AvalonDock.
            if (destinationContainer != null)
            {
                var floatingWindow = destinationContainer.FindParent<LayoutFloatingWindow>();
                if (floatingWindow != null) return false;
            }

            if (anchorableToShow.Content is not IToolView view) return false;

            anchorableToShow.FloatingWidth = 300;
            anchorableToShow.FloatingHeight = 400;

            anchorableToShow.AutoHideWidth = 300;
            anchorableToShow.AutoHideMinWidth = 150;

            anchorableToShow.AutoHideHeight = 300;
            anchorableToShow.AutoHideMinHeight = 150;

            // Panes are matched by Name, which is the text of the DefaultDock value (for example,
            // Left gives "Left"). New panes get the same name below, so each dock side reuses one
            // pane once it exists.
            var defaultPane = layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault(d => d.Name == view.DefaultDock.ToString());

            if (defaultPane != null)
            {
                // Only the solution explorer is activated, and only when it joins an existing
                // pane.
                if (view is SolutionExplorerTool)
                    view.IsActive = true;

                defaultPane.Children.Add(anchorableToShow);
                return true;
            }

            defaultPane = new LayoutAnchorablePane(anchorableToShow)
            {
                Name = view.DefaultDock.ToString(),
                DockWidth = new GridLength(300),
            };

            switch (view.DefaultDock)
            {
                case ToolViewDock.Left:
                    // Left and right panes must sit beside the existing content, so a root panel
                    // that is not horizontal is first wrapped in a horizontal one.
                    if (layout.RootPanel.Orientation != Orientation.Horizontal)
                    {
                        InsertRootHorizontalPanel(layout);
                    }

                    layout.RootPanel.Children.Insert(0, defaultPane);
                    return true;
                case ToolViewDock.Right:
                    if (layout.RootPanel.Orientation != Orientation.Horizontal)
                    {
                        InsertRootHorizontalPanel(layout);
                    }

                    layout.RootPanel.Children.Add(defaultPane);
                    return true;
                case ToolViewDock.Bottom:
                    // Replaces the first document pane group with a vertical panel that holds the
                    // group and a new pane 200 high.
                    var existedDocGroup = layout.Descendents().OfType<LayoutDocumentPaneGroup>().FirstOrDefault();
                    var existedDocParent = existedDocGroup.Parent;
                    var newDocGroup = new LayoutPanel
                    {
                        Orientation = Orientation.Vertical,
                    };
                    defaultPane.DockHeight = new GridLength(200);
                    newDocGroup.Children.Add(defaultPane);
                    existedDocParent.ReplaceChild(existedDocGroup, newDocGroup);
                    // Index 0 puts the documents above the tool pane.
                    newDocGroup.Children.Insert(0, existedDocGroup);
                    return true;
                case ToolViewDock.Document:
                    var targetToAdd = layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
                    targetToAdd.Children.Add(anchorableToShow);
                    return true;
            }

            // Any other DefaultDock value falls back to AvalonDock's own placement.
            return false;
        }

        /// <summary>
        /// Makes the current root panel the only child of a new horizontal root, so that later
        /// panes can be inserted beside it.
        /// </summary>
        static void InsertRootHorizontalPanel(LayoutRoot layoutRoot)
        {
            var rootPanel = new LayoutPanel { Orientation = Orientation.Horizontal };
            var oldRootPanel = layoutRoot.RootPanel;
            layoutRoot.RootPanel = rootPanel;
            rootPanel.Children.Add(oldRootPanel);
        }

        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
        {
            // These sizes apply when the document is floated; where it is placed stays with
            // AvalonDock.
            anchorableToShow.FloatingWidth = 600;
            anchorableToShow.FloatingHeight = 400;

            return false;
        }
    }
}

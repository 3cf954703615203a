/*
 * Code-behind event handlers for the theme's resource dictionary. OnSelectionChanged reacts to tab
 * changes in document and anchorable pane controls. After the current dispatcher work, it moves
 * keyboard focus into the first document or anchorable element found in the tab control. The
 * preview focus handler blocks keyboard focus from entering an anchorable pane's grid while that
 * pane has no selected content.
 */
using System.Linq;
using Xceed.Wpf.AvalonDock;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace RALROVO.SharkPLC.IDE.Shell.Resources
{
    public partial class ThemeAero : ResourceDictionary
    {
        /// <summary>
        /// True from the moment a focus pass is queued until it finishes; selection changes that
        /// arrive in between are dropped.
        /// </summary>
        private volatile bool m_OnSelectionChangedProcessing = false;
        private void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            // Selection events bubble up from nested selectors too; only those raised by the dock
            // pane controls themselves are acted on.
            if (!(args.OriginalSource is LayoutDocumentPaneControl || args.OriginalSource is LayoutAnchorablePaneControl))
                return;

            if (m_OnSelectionChangedProcessing)
                return;

            m_OnSelectionChangedProcessing = true;

            // Background priority places the search after pending layout and render work, so the
            // visual children of the newly selected tab exist.
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                Control firstVisibleChild = null;
                var tabControl = sender as TabControl;

                // Document types are tried before anchorable types, and within each kind the
                // content control before the tab item; the first match wins.
                if (firstVisibleChild == null)
                    firstVisibleChild = tabControl.FindVisualChildren<LayoutDocumentControl>().FirstOrDefault();
                if (firstVisibleChild == null)
                    firstVisibleChild = tabControl.FindVisualChildren<LayoutDocumentTabItem>().FirstOrDefault();

                if (firstVisibleChild == null)
                    firstVisibleChild = tabControl.FindVisualChildren<LayoutAnchorableControl>().FirstOrDefault();
                if (firstVisibleChild == null)
                    firstVisibleChild = tabControl.FindVisualChildren<LayoutAnchorableTabItem>().FirstOrDefault();

                //If we've found an element if it's not currently focussed then move focus to it first
                if (firstVisibleChild != null && !firstVisibleChild.IsKeyboardFocusWithin)
                {
                    // Focus goes to the first focusable element inside the child rather than to
                    // the child itself.
                    firstVisibleChild.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                }

                // Cleared inside the queued work, so the next selection change can schedule a new
                // pass only after this search has run.
                m_OnSelectionChangedProcessing = false;
            },DispatcherPriority.Background);
        }
        
        /// <summary>
        /// Acts only on a grid whose visual parent is a LayoutAnchorablePaneControl backed by a
        /// LayoutAnchorablePane; any other arrangement is passed through.
        /// </summary>
        private void LayoutAnchorablePanelControlGrid_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var grid = sender as Grid;
            if (grid == null)
                return;

            var anchorableControl = VisualTreeHelper.GetParent(grid) as LayoutAnchorablePaneControl;
            if (anchorableControl == null)
                return;

            var anchorable = anchorableControl.Model as LayoutAnchorablePane;
            if (anchorable == null)
                return;

            if (anchorable.SelectedContent == null)
            {
                // Marking the preview event handled cancels the focus change, so an empty
                // anchorable pane cannot take keyboard focus.
                e.Handled = true;
                return;
            }
        }
    }
}

/*
 * Handles events raised by the theme's templates for AvalonDock panes. When a document or
 * anchorable pane changes its selected tab, focus is moved into the shown content on a later
 * dispatcher pass. A flag makes the handler ignore further selection changes until that pass has
 * run. Keyboard focus that tries to enter an anchorable pane's grid is refused while the pane has
 * no selected content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Controls;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Shell.Resources
{
    public partial class ThemeAero : ResourceDictionary
    {
        /// <summary>
        /// Set when a focus pass is queued and cleared at the end of that pass, so a burst of
        /// selection changes queues only one pass.
        /// </summary>
        private volatile bool m_OnSelectionChangedProcessing = false;

        private void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            // SelectionChanged is a routed event and can bubble up from selectors nested inside
            // the content. Only events raised by the pane controls themselves are acted on.
            if (!(args.OriginalSource is LayoutDocumentPaneControl) && !(args.OriginalSource is LayoutAnchorablePaneControl))
                return;

            if (m_OnSelectionChangedProcessing)
                return;

            m_OnSelectionChangedProcessing = true;

            // Background priority runs after layout and rendering, so the visual tree of the newly
            // selected tab can already be searched.
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                var tc = sender as TabControl;

                // The search order is document content, then document tab, then anchorable
                // content, then anchorable tab. The first kind found wins.
                var currFocus = tc.FindVisualChildren<LayoutDocumentControl>().FirstOrDefault()
                                as Control
                                ?? tc.FindVisualChildren<LayoutDocumentTabItem>().FirstOrDefault()
                                as Control
                                ?? tc.FindVisualChildren<LayoutAnchorableControl>().FirstOrDefault()
                                as Control
                                ?? tc.FindVisualChildren<LayoutAnchorableTabItem>().FirstOrDefault()
                                as Control;

                // Focus that is already inside the found control is left where it is.
                if (currFocus != null && !currFocus.IsKeyboardFocusWithin)
                    currFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

                m_OnSelectionChangedProcessing = false;
            }, DispatcherPriority.Background);
        }

        private void LayoutAnchorablePanelControlGrid_PreviewGotKeyboardFocus(object sender, 
                                                                              KeyboardFocusChangedEventArgs e)
        {
            if (!(sender is Grid grid))
                return;

            if (!(VisualTreeHelper.GetParent(grid) is LayoutAnchorablePaneControl pane))
                return;

            if (!(pane.Model is Xceed.Wpf.AvalonDock.Layout.LayoutAnchorablePane container))
                return;

            var selContent = container.SelectedContent;
            if (selContent == null)
            {
                // Marking the preview event handled cancels the focus change, so an anchorable
                // pane with nothing selected cannot take keyboard focus.
                e.Handled = true;
            }
        }
    }
}

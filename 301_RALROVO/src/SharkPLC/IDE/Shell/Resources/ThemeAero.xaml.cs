/*
 * Code-behind for a theme dictionary that manages keyboard focus in the dock layout's panes. When
 * a document or anchorable pane's selection changes, one deferred pass moves focus into the first
 * matching content or tab control of that tab control, unless focus is already inside it. Keyboard
 * focus entering an anchorable pane's grid is refused while that pane has no selected content.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace RALROVO.SharkPLC.IDE.Shell.Resources
{
    public partial class ThemeAero : ResourceDictionary
    {
        private void OnSelectionChanged(object sender, RoutedEventArgs args)
        {
            if (args.OriginalSource is LayoutDocumentPaneControl || args.OriginalSource is LayoutAnchorablePaneControl)
            {
                // The flag lets only one focus pass be queued at a time. Selection changes that
                // arrive while a pass is pending are dropped, and the flag is cleared at the end
                // of the queued pass.
                if (!this.m_OnSelectionChangedProcessing)
                {
                    this.m_OnSelectionChangedProcessing = true;
                    // Background priority lets the pass run after pending higher-priority
                    // dispatcher work such as layout and rendering, so the search runs on the
                    // updated visual tree.
                    Dispatcher.CurrentDispatcher.InvokeAsync(delegate ()
                    {
                        TabControl tabControl = sender as TabControl;
                        // Search order is document content, then document tab item, then
                        // anchorable content, then anchorable tab item; the first one found wins.
                        Control control = tabControl.FindVisualChildren<LayoutDocumentControl>().FirstOrDefault<LayoutDocumentControl>();
                        if (control == null)
                        {
                            control = tabControl.FindVisualChildren<LayoutDocumentTabItem>().FirstOrDefault<LayoutDocumentTabItem>();
                            if (control == null)
                            {
                                control = tabControl.FindVisualChildren<LayoutAnchorableControl>().FirstOrDefault<LayoutAnchorableControl>();
                                if (control == null)
                                {
                                    control = tabControl.FindVisualChildren<LayoutAnchorableTabItem>().FirstOrDefault<LayoutAnchorableTabItem>();
                                }
                            }
                        }
                        Control focusTarget = control;
                        if (focusTarget != null)
                        {
                            if (!focusTarget.IsKeyboardFocusWithin)
                            {
                                // Focus moves to the first focusable element inside the control,
                                // and only when focus is not already within it, so a child that
                                // already has focus keeps it.
                                focusTarget.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                            }
                        }
                        this.m_OnSelectionChangedProcessing = false;
                    }, DispatcherPriority.Background);
                }
            }
        }

        private void LayoutAnchorablePanelControlGrid_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                LayoutAnchorablePaneControl layoutAnchorablePaneControl = VisualTreeHelper.GetParent(grid) as LayoutAnchorablePaneControl;
                if (layoutAnchorablePaneControl != null)
                {
                    LayoutAnchorablePane pane = layoutAnchorablePaneControl.Model as LayoutAnchorablePane;
                    // Marking the preview event handled cancels the focus change, which keeps
                    // focus out of an anchorable pane that shows nothing.
                    if (pane != null && pane.SelectedContent == null)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private volatile bool m_OnSelectionChangedProcessing;
    }
}

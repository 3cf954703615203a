/*
 * Code-behind for the page editor ScrollViewer. Ctrl plus mouse wheel zooms around the mouse
 * position through the ZoomIn and ZoomOut commands. Every scroll change is forwarded to
 * UpdateScrollInfo. A mouse press outside the content grid deselects the page's selected gadgets,
 * and every press then attaches the page view to the property grid selection context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    public partial class GraphicEditorPageView : ResourceDictionary
    {
        private void PageEditorScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer editorScrollViewer = sender as ScrollViewer;

            if (editorScrollViewer == null)
                return;

            // Without Ctrl the event stays unhandled and the wheel scrolls as usual.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // The position is taken relative to the scroll viewer so the zoom command can keep
                // that spot under the mouse.
                Point editorLocation = e.MouseDevice.GetPosition(editorScrollViewer);

                // A positive delta means the wheel turned away from the user; zero or negative
                // zooms out.
                if (e.Delta > 0)
                {
                    if (HmiGraphicEditorCommands.ZoomIn.CanExecute(editorLocation, editorScrollViewer))
                    {
                        HmiGraphicEditorCommands.ZoomIn.Execute(editorLocation, editorScrollViewer);

                        // Handled is set only after a zoom ran, so a refused zoom lets the viewer
                        // scroll instead.
                        e.Handled = true;
                    }
                }
                else
                {
                    if (HmiGraphicEditorCommands.ZoomOut.CanExecute(editorLocation, editorScrollViewer))
                    {
                        HmiGraphicEditorCommands.ZoomOut.Execute(editorLocation, editorScrollViewer);

                        e.Handled = true;
                    }
                }
            }

        }

        private void PageEditorScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Both the viewer and the event args travel in one tuple; a sender that is not a
            // ScrollViewer puts null in the tuple and gives no target.
            HmiGraphicEditorCommands.UpdateScrollInfo.Execute(System.Tuple.Create<ScrollViewer, ScrollChangedEventArgs>(sender as ScrollViewer, e), sender as IInputElement);
        }

        private void PageEditorScrollViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null)
                return;

            RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.GraphicEditorPageView pageView = scrollViewer.DataContext as RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor.GraphicEditorPageView;
            if (pageView == null)
                return;

            Grid contentGrid = scrollViewer.Content as Grid;

            // When Content is not a Grid the null-conditional gives null, not false, so nothing is
            // deselected.
            if (contentGrid?.IsMouseOver == false)
            {
                // If the ScrollViewer's (first) content grid is not directly under the mouse let any (indirect) gadget deselect themselves.

                foreach (IGraphicGadgetView gadgetView in pageView.SelectedGadgets)
                    gadgetView.IsSelected = false;
            }

            // This runs on every press, inside or outside the content grid.
            HmiGraphicEditorPropertyGridRules.GraphicEditorPageSelectionContext.Attach(pageView.WrappedItem, pageView);
        }
    }
}

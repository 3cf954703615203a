/*
 * Code-behind for the graphic page editor template, holding three handlers and no state. Ctrl plus
 * mouse wheel over the scroll viewer becomes a ZoomIn or ZoomOut command, with the pointer
 * position as the parameter. Focus that lands on the page object list is passed on to the editor
 * canvas. Every scroll change is forwarded to the UpdateScrollInfo command. The zoom and scroll
 * commands are executed with the scroll viewer as their target.
 */
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    public class GraphicEditorPage : ResourceDictionary
    {
        private void PageEditorScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is ScrollViewer scrollViewer))
            {
                return;
            }

            // Without Ctrl the event is left unhandled, so normal wheel scrolling goes on.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                Point mousePos = e.MouseDevice.GetPosition(scrollViewer);
                // A positive delta, for example +120 for one notch away from the user, zooms in;
                // zero or a negative delta zooms out.
                if (e.Delta > 0)
                {
                    if (HmiGraphicEditorCommands.ZoomIn.CanExecute(mousePos, scrollViewer))
                    {
                        HmiGraphicEditorCommands.ZoomIn.Execute(mousePos, scrollViewer);
                        // The event is marked handled only after a command runs, which stops the
                        // ScrollViewer from also scrolling; if the command cannot execute, the
                        // wheel scrolls as usual.
                        e.Handled = true;
                    }
                }
                else
                {
                    if (HmiGraphicEditorCommands.ZoomOut.CanExecute(mousePos, scrollViewer))
                    {
                        HmiGraphicEditorCommands.ZoomOut.Execute(mousePos, scrollViewer);
                        e.Handled = true;
                    }
                }
            }
        }

        private void PART_PageObjectList_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is DataGrid senderDataGrid))
            {
                return;
            }

            // Find the parent graphic page editor root.
            Grid parentEditorRootGrid = VisualTreeHelper.GetParent(senderDataGrid) as Grid;
            // The search climbs only while each parent is a Grid; the as-cast gives null at the
            // first non-Grid ancestor, which ends the search without a match.
            while (parentEditorRootGrid is object && parentEditorRootGrid.Name != "PageEditorRoot")
            {
                parentEditorRootGrid = VisualTreeHelper.GetParent(parentEditorRootGrid) as Grid;
            }

            if (parentEditorRootGrid is null)
            {
                return;
            }

            // Attempt to find the HmiEditorCanvas control.
            var parentCanvas = VisualTreeHelpers.GetFirstChildByName<HmiEditorCanvas>(parentEditorRootGrid, nameof(HmiEditorCanvas));
            // If no canvas is found under that name, focus stays on the list.
            parentCanvas?.Focus();
        }

        /// <summary>
        /// The viewer and event args are bundled into one tuple parameter; if the sender is not a
        /// ScrollViewer, the tuple carries null for the viewer.
        /// </summary>
        private void PageEditorScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) => HmiGraphicEditorCommands.UpdateScrollInfo.Execute(
            new Tuple<ScrollViewer, ScrollChangedEventArgs>(
                sender as ScrollViewer,
                e
           ),
           (IInputElement)sender);
    }
}

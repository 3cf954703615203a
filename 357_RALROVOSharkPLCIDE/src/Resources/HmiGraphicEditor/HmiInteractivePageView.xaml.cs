/*
 * Ctrl plus mouse wheel over the scroll viewer becomes the editor's zoom-in or zoom-out routed
 * command, with the pointer position as its parameter. Every scroll change is forwarded through
 * the UpdateScrollInfo command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    /// <summary>
    ///     Resources of HMI interactive page view.
    /// </summary>
    public partial class HmiInteractivePageView : ResourceDictionary
    {

        #region Individual Methods

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) return;

            if (!(sender is ScrollViewer scrollViewer)) return;

            Point point = e.MouseDevice.GetPosition(scrollViewer);

            // A positive Delta zooms in, and zero or a negative Delta zooms out.
            RoutedCommand command = e.Delta > 0 ? HmiGraphicEditorCommands.ZoomIn : HmiGraphicEditorCommands.ZoomOut;
            if (!command.CanExecute(point, scrollViewer)) return;

            command.Execute(point, scrollViewer);
            // Handling the wheel only after executing stops the ScrollViewer from also scrolling;
            // without Ctrl, or when the command cannot run, the wheel scrolls normally.
            e.Handled = true;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The scroll viewer and the event arguments travel together as one Tuple parameter,
            // routed from the sender.
            HmiGraphicEditorCommands.UpdateScrollInfo.Execute(
                Tuple.Create(sender as ScrollViewer, e),
                (IInputElement)sender);
        }

        #endregion

    }
}

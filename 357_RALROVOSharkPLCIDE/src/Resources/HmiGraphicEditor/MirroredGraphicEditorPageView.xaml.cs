/*
 * Gives the mirrored page view the same Ctrl plus wheel zooming and scroll forwarding as the main
 * page editor, without its mouse-press selection handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    public partial class MirroredGraphicEditorPageView : ResourceDictionary
    {
        private void PageEditorScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer mirrorScrollViewer = sender as ScrollViewer;

            if (mirrorScrollViewer == null)
                return;

            // Without Ctrl the wheel is left to scroll the mirror normally.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // Zoom is centered on the mouse position relative to the mirror's own viewer,
                // which is also the command target.
                Point mirrorLocation = e.MouseDevice.GetPosition(mirrorScrollViewer);

                if (e.Delta > 0)
                {
                    if (HmiGraphicEditorCommands.ZoomIn.CanExecute(mirrorLocation, mirrorScrollViewer))
                    {
                        HmiGraphicEditorCommands.ZoomIn.Execute(mirrorLocation, mirrorScrollViewer);

                        // Handled only after a zoom ran, so a refused zoom still scrolls.
                        e.Handled = true;
                    }
                }
                else
                {
                    if (HmiGraphicEditorCommands.ZoomOut.CanExecute(mirrorLocation, mirrorScrollViewer))
                    {
                        HmiGraphicEditorCommands.ZoomOut.Execute(mirrorLocation, mirrorScrollViewer);

                        e.Handled = true;
                    }
                }
            }

        }

        private void PageEditorScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The mirror's viewer and event args are sent to the same UpdateScrollInfo command as
            // the main editor uses.
            HmiGraphicEditorCommands.UpdateScrollInfo.Execute(System.Tuple.Create<ScrollViewer, ScrollChangedEventArgs>(sender as ScrollViewer, e), sender as IInputElement);
        }
    }
}

/*
 * Passes mouse-wheel input from a DataGrid up to its visual parent instead of letting the grid
 * handle it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public partial class AddGadgetToStylesDialog : ResourceDictionary
    {
        public void DataGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is DataGrid grid))
            {
                return;
            }

            if (!(VisualTreeHelper.GetParent(grid) is FrameworkElement parent))
            {
                return;
            }

            // Handling the preview suppresses the grid's own scroll; the parent then receives a
            // fresh MouseWheel event with the same delta.
            e.Handled = true;
            e = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent
            };

            parent.RaiseEvent(e);
        }
    }
}

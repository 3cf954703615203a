/*
 * Lets a DataGrid that sits inside another DataGrid hand its mouse-wheel scrolling to the outer
 * grid. Setting the attached MouseWheelOnParentDataGrid property to true hooks PreviewMouseWheel
 * on the grid. The handler then swallows the wheel and re-raises it as MouseWheel on the parent
 * grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
    public static class DataGridBehaviour
    {
        public static readonly DependencyProperty MouseWheelOnParentDataGridProperty = DependencyProperty.RegisterAttached
        (
            "MouseWheelOnParentDataGrid",
            typeof(bool),
            typeof(System.Windows.Controls.DataGrid),
            new PropertyMetadata
            (
                false, (sender, e) =>
                {
                    // WPF calls this only when the value actually changes, so setting true twice
                    // subscribes only once. On elements that are not a DataGrid, the property has
                    // no effect.
                    if ( sender is System.Windows.Controls.DataGrid dataGrid )
                    {
                        if ( e.NewValue is bool && (bool)e.NewValue == true )
                        {
                            dataGrid.PreviewMouseWheel += DataGrid_PreviewMouseWheel;
                        }
                        else
                        {
                            dataGrid.PreviewMouseWheel -= DataGrid_PreviewMouseWheel;
                        }
                    }
                }
            )
        );

        public static bool GetMouseWheelOnParentDataGrid(DependencyObject obj) => (bool)obj.GetValue(MouseWheelOnParentDataGridProperty);

        public static void SetMouseWheelOnParentDataGrid(DependencyObject obj, bool value) => obj.SetValue(MouseWheelOnParentDataGridProperty, value);

        private static void DataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ( e.Handled ) return;

            var innerDataGrid = sender as System.Windows.Controls.DataGrid;
            if ( innerDataGrid == null ) return;

            // The event is marked handled even when no parent grid is found, so the inner grid
            // never scrolls by wheel, and without a parent the wheel does nothing.
            e.Handled = true;

            var parentDataGrid = VisualTreeHelpers.FindVisualParent<System.Windows.Controls.DataGrid>(innerDataGrid);

            if ( parentDataGrid != null )
            {
                // Raises a fresh MouseWheel event with the same device, timestamp and Delta, with
                // the inner grid as its Source.
                parentDataGrid.RaiseEvent
                (
                    new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                    {
                        RoutedEvent = UIElement.MouseWheelEvent,
                        Source = innerDataGrid,
                    }
                );
            }
        }
    }
}

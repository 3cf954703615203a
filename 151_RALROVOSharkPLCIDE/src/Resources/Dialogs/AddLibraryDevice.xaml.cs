/*
 * Keyboard handlers for the data grids of a device-selection resource dictionary. Left and Right
 * collapse or expand the selected expandable row. Enter runs the add-device command on the grid's
 * data context. Delete runs the remove-device command on the selected rows, passing the button
 * kept in the grid's Tag. Enter pressed on a single cell is marked handled, which stops the grid's
 * default Enter handling from running.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace Resources.Dialogs
{
    public class AddLibraryDevice : ResourceDictionary
    {
        private void dg_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid == null) return;

            // Only Left, Right and Enter go further. Enter breaks out to the add command below,
            // and every other key returns without being handled.
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                    bool expand = e.Key == Key.Right;
                    // The row changes only when it can expand and is not already in the wanted
                    // state. For example, Right on a collapsed row expands it, while Right on an
                    // already expanded row falls through unhandled so the grid's default handling
                    // runs.
                    if (dataGrid.SelectedItem is IExpandable selected && selected.IsExpandable && selected.IsExpanded != expand)
                    {
                        selected.IsExpanded = expand;
                        dataGrid.ScrollIntoView(selected);
                        // Focus moves to the row's first cell so later keys arrive from that row;
                        // if no container exists for the item, focus is left unchanged.
                        if (dataGrid.ItemContainerGenerator.ContainerFromItem(selected) is DataGridRow dataGridRow)
                        {
                            if (dataGridRow.GetFirstChild<DataGridCell>() is DataGridCell cell)
                                cell.Focus();
                        }
                        e.Handled = true;
                    }
                    return;

                case Key.Enter:
                    break;

                default:
                    return;
            }

            // The command runs only when CanExecute allows it for the grid's data context.
            if (DeviceSelectorCommands.AddDevice.CanExecute(dataGrid.DataContext, e as IInputElement))
                DeviceSelectorCommands.AddDevice.Execute(dataGrid.DataContext, e as IInputElement);
        }

        private void Selected_DG_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var selectedDevices = (sender as DataGrid).SelectedItems;
                var removeButton = (sender as DataGrid).Tag as Button;
                if (DeviceSelectorCommands.RemoveDevice.CanExecute(selectedDevices, removeButton))
                    DeviceSelectorCommands.RemoveDevice.Execute(selectedDevices, removeButton);
            }
        }

        private void DataGridCell_GotFocus(object sender, RoutedEventArgs e)
        {
            var cell = sender as DataGridCell;
        }

        private void DataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var cell = sender as DataGridCell;
            if(e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }
    }
}

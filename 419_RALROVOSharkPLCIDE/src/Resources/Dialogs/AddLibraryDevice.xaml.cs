/*
 * Keyboard handlers for the device-picking grids: Right and Left expand or collapse the selected
 * tree node, Return runs AddDevice with the grid's data context, and Delete runs RemoveDevice on
 * the selected items of the other grid.
 */
namespace Resources.Dialogs
{
    using RALROVO.ApplicationModel;
    using RALROVO.Controls.Wpf;
    using RALROVO.SharkPLC.IDE.Definitions.Commands;
    using RALROVO.SharkPLC.IDE.Views;
    using System.Collections;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class AddLibraryDevice : ResourceDictionary
    {
        private void dg_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg == null)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Right:
                case Key.Left:
                    // Right means expand and Left means collapse; a key that would not change the
                    // node breaks out and leaves the event to the grid's own arrow handling.
                    bool expandCmd = e.Key == Key.Right;

                    var node = dg.SelectedItem as IExpandable;
                    if (node != null && node.IsExpandable && node.IsExpanded != expandCmd)
                    {
                        node.IsExpanded = expandCmd;
                        // After the node changes state, its row is brought into view and its first
                        // cell takes focus, so the next key presses keep acting on the same item.
                        dg.ScrollIntoView(node);

                        var row = dg.ItemContainerGenerator.ContainerFromItem(node) as DataGridRow;
                        if (row != null)
                        {
                            var c = row.GetFirstChild<DataGridCell>();
                            if (c != null)
                            {
                                c.Focus();
                            }
                        }

                        // Marking the key handled stops the grid from also moving the current cell
                        // left or right.
                        e.Handled = true;
                        return;
                    }
                    break;

                case Key.Return:
                    if (DeviceSelectorCommands.AddDevice.CanExecute(dg.DataContext, e as IInputElement))
                    {
                        DeviceSelectorCommands.AddDevice.Execute(dg.DataContext, e as IInputElement);
                    }
                    return;
            }
        }

        private void Selected_DG_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var items = (sender as DataGrid).SelectedItems as IList;
                // The grid's Tag, read as a Button, serves as the command target for both the
                // check and the call.
                if (DeviceSelectorCommands.RemoveDevice.CanExecute(items, (sender as DataGrid).Tag as Button))
                {
                    DeviceSelectorCommands.RemoveDevice.Execute(items, (sender as DataGrid).Tag as Button);
                }
            }
        }

        private void DataGridCell_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void DataGridCell_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing Return at the cell keeps it from reaching the grid's default Enter
            // handling, which would move the current cell to the next row.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
    }

}

/*
 * Event handlers for a shared data grid style that sort on header clicks and start editing as soon
 * as a cell is focused, typed into, or receives Enter. GridColumnFastEdit picks its action from
 * the cell: read-only cells with a writable SimplePropertyView pass focus onward, check box cells
 * are only selected, and combo box and other cells enter edit mode and move focus into the editor.
 * The two edit paths share the static m_PendingEdits counter through CheckPendingEdits and
 * DummyDel, which limits how many of them can be in progress at once.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Controls.Wpf;

namespace RALROVO.SharkPLC.IDE.Solution.Resources
{
    public partial class DataGrid:ResourceDictionary
    {
        #region Private Fields

        /// <summary>
        /// Number of fast-edit passes started but not yet released by DummyDel. It is static, so
        /// every grid using these resources shares it, and Interlocked keeps its updates atomic.
        /// </summary>
        static int m_PendingEdits;

        #endregion

        #region Handler Declarations

        private void DataGridHeaderBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var headerBorder = sender as Microsoft.Windows.Themes.DataGridHeaderBorder;

            var header = VisualTreeHelpers.FindVisualParent<System.Windows.Controls.Primitives.DataGridColumnHeader>(headerBorder);

            if(e.LeftButton == MouseButtonState.Pressed)
            {
                // Only Control on its own counts here: with Control plus Shift the modifiers
                // differ, so plain Sort runs instead. If Control alone is held but SortMultiselect
                // cannot execute, nothing is sorted.
                if(Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // The header border's Tag serves as the command parameter for both sort
                    // commands.
                    if(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.SortMultiselect.CanExecute(headerBorder.Tag, headerBorder))
                    {
                        RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.SortMultiselect.Execute(headerBorder.Tag, headerBorder);
                    }
                }
                else if(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Sort.CanExecute(headerBorder.Tag, headerBorder))
                {
                    RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Sort.Execute(headerBorder.Tag, headerBorder);
                }
            }
        }

        private void DataGridCell_GotFocus(object sender, RoutedEventArgs e)
        {
            GridColumnFastEdit(sender as System.Windows.Controls.DataGridCell, e);
        }

        private void DataGridCell_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            GridColumnFastEdit(sender as System.Windows.Controls.DataGridCell, e);
        }

        private void DataGridCell_GotFocus_JustSelect(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Applies only to FullRow selection. With Control held, the row's selection is toggled;
        /// otherwise the row's item becomes the grid's SelectedItem.
        /// </summary>
        private static void GridColumnSelectOnFocus(DataGridCell cell, RoutedEventArgs e)
        {
            var cloneModifier = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;

            if(cell == null || cell.IsEditing)
            {
                return;
            }

            var row = VisualTreeHelpers.FindVisualParent<DataGridRow>(cell);

            if(row == null)
            {
                return;
            }

            var grid = VisualTreeHelpers.FindVisualParent<System.Windows.Controls.DataGrid>(cell);

            if(grid == null)
            {
                return;
            }

            if(row != null && grid.SelectionUnit == System.Windows.Controls.DataGridSelectionUnit.FullRow)
            {
                if(cloneModifier)
                {
                    row.IsSelected = !row.IsSelected;
                }
                else
                {
                    grid.SelectedItem = row.DataContext;
                }
                
            }
        }

        private static void GridColumnFastEdit(DataGridCell cell, RoutedEventArgs e)
        {
            if(!RALROVO.ApplicationModel.KeyedSingletonActivityContext.CanBeCreated(System.Windows.Controls.DataGrid.CancelEditCommand))
            {
                return;
            }

            // A cell already in edit mode is left alone, so input goes to its editor.
            if(cell == null || cell.IsEditing)
            {
                return;
            }

            var row = VisualTreeHelpers.FindVisualParent<DataGridRow>(cell);

            if(row == null)
            {
                return;
            }

            var grid = VisualTreeHelpers.FindVisualParent<System.Windows.Controls.DataGrid>(cell);

            if(grid == null)
            {
                return;
            }

            if(cell.IsReadOnly)
            {
                // when start typing in boolean fields, move focus to its content and trigger edit box
                if(cell.DataContext is SimplePropertyView && (cell.DataContext as SimplePropertyView).IsWritable)
                {
                    cell.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            else if(cell.Content is CheckBox)
            {
                // Check box cells are only selected, never put into edit mode. With cell selection
                // the cell itself is selected; with FullRow selection the whole row is.
                if(grid.SelectionUnit != System.Windows.Controls.DataGridSelectionUnit.FullRow)
                {
                    if(!cell.IsSelected)
                    {
                        cell.IsSelected = true;
                    }
                }
                else
                {
                    if(row != null && !row.IsSelected)
                    {
                        row.IsSelected = true;
                    }
                }
            }
            else if(cell.Content is ComboBox comboBox)
            {
                // If two passes are already pending, this event does nothing.
                if(CheckPendingEdits())
                {
                    // delMove queues DummyDel at Background priority on the cell's dispatcher.
                    // This is the only point where the slot taken by CheckPendingEdits is given
                    // back.
                    var delMove = new Action(() => cell.Dispatcher.Invoke(DispatcherPriority.Background, new Action(DummyDel)));

                    grid.BeginEdit(e);
                    // For combo boxes, focus moves to the next element from the grid, and the
                    // drop-down is opened so a choice can be made at once.
                    grid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    delMove();

                    comboBox.IsDropDownOpen = true;
                }
            }
            else
            {
                if(CheckPendingEdits())
                {
                    var delMove = new Action(() => cell.Dispatcher.Invoke(DispatcherPriority.Background, new Action(DummyDel)));

                    grid.BeginEdit(e);
                    // Moving focus right after BeginEdit carries focus into the editing element
                    // the cell now shows.
                    cell.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    delMove();
                }
            }
        }

        /// <summary>
        /// Reserves a slot. With the counter at 0 or 1, the increment yields 1 or 2 and true is
        /// returned. At 2, the increment yields 3, it is undone, and false is returned.
        /// </summary>
        private static bool CheckPendingEdits()
        {
            if(Interlocked.Increment(ref m_PendingEdits) <= 2)
            {
                return true;
            }
            else
            {
                Interlocked.Decrement(ref m_PendingEdits);
                return false;
            }
        }

        /// <summary>
        /// Run through the dispatcher by delMove, and releases one slot reserved by
        /// CheckPendingEdits.
        /// </summary>
        private static void DummyDel()
        {
            Interlocked.Decrement(ref m_PendingEdits);
        }

        /// <summary>
        /// Enter on a cell that is not yet editing starts the edit and moves focus right into the
        /// editor. Marking the key handled keeps the grid from also acting on it.
        /// </summary>
        private void DataGridCell_BeginEditOnEnter(object sender, KeyEventArgs e)
        {
            var cell = sender as System.Windows.Controls.DataGridCell;
            if(cell == null || cell.IsEditing)
            {
                return;
            }

            var grid = VisualTreeHelpers.FindVisualParent<System.Windows.Controls.DataGrid>(cell);

            if(grid == null)
            {
                return;
            }

            if(e.Key == Key.Return)
            {
                grid.BeginEdit(e);
                cell.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter never leaves the current cell here. An edit in progress is committed through
        /// CommitEditCommand when the grid allows it, and the key is marked handled whenever a cell
        /// and its grid were found.
        /// </summary>
        private void DataGridCell_NoopOnEnter(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                var cell = sender as System.Windows.Controls.DataGridCell;
                if(cell == null)
                {
                    return;
                }

                var grid = VisualTreeHelpers.FindVisualParent<System.Windows.Controls.DataGrid>(cell);

                if(grid == null)
                {
                    return;
                }

                if(cell.IsEditing)
                {
                    if(System.Windows.Controls.DataGrid.CommitEditCommand.CanExecute(null, grid))
                    {
                        System.Windows.Controls.DataGrid.CommitEditCommand.Execute(null, grid);
                    }
                }

                e.Handled = true;
            }
        }

        #endregion
    }
}

/*
 * Extends a data grid with three bindable triggers and with row items that ask to be selected or
 * focused once their row loads. The triggers clear the selection, move focus into the grid, or
 * focus the first cell of a given item's row. OnLoadingRow gives such rows a one-shot Loaded
 * handler and records them in a locked list. That handler, or the grid's Unloaded, detaches them
 * again. When Up or Down is pressed while focus is inside the grid but not on a cell or row, focus
 * first moves to the first cell of the selected row, or of the first item if nothing is selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using RALROVO.SharkPLC.IDE.Resources.Dialogs;
using RALROVO.SharkPLC.IDE.Controls.Wpf;

namespace RALROVO.Controls.Wpf
{
    public class TestDataGrid : TweakedDataGrid
    {
        /// <summary>
        /// Only a new value of boolean true clears SelectedItems. Because change callbacks fire
        /// only when the value changes, setting true twice in a row clears the selection once.
        /// </summary>
        public static readonly DependencyProperty ResetSelectionProperty = DependencyProperty.Register(
          "ResetSelection", typeof(object), typeof(TestDataGrid), new PropertyMetadata(null, (d, e) =>
              {
                  var grid = d as TestDataGrid;
                  if (grid != null && e.NewValue is bool && (bool)e.NewValue)
                      grid.SelectedItems.Clear();
              }));


        /// <summary>
        /// A new value of true focuses the grid's first focusable child, unless keyboard focus is
        /// already within that child.
        /// </summary>
        public static readonly DependencyProperty StealFocusProperty = DependencyProperty.Register(
            "StealFocus", typeof(object), typeof(TestDataGrid), new PropertyMetadata(null, (d, e) =>
            {
                var grid = d as TestDataGrid;
                if (grid != null && e.NewValue is bool && (bool)e.NewValue)
                {
                    var firstFocusableChild = VisualTreeHelpers.GetFirstFocusableChild(grid);
                    if (firstFocusableChild != null && !firstFocusableChild.IsKeyboardFocusWithin)
                        firstFocusableChild.Focus();
                }
            }));

        /// <summary>
        /// Takes a row item. A row that has no generated container, for example one virtualized out
        /// of view, gets no focus.
        /// </summary>
        public static readonly DependencyProperty GiveFocusToCellProperty = DependencyProperty.Register(
            "GiveFocusToCell", typeof(object), typeof(TestDataGrid), new PropertyMetadata(null, (d, e) =>
            {
                var grid = d as TestDataGrid;
                if (grid != null && e.NewValue != null)
                {
                    var row = grid.ItemContainerGenerator.ContainerFromItem(e.NewValue) as DataGridRow;
                    if (row != null)
                        grid.GiveFocusToRowCell(row, 0);
                }
            }));

        public object ResetSelection
        {
            get { return GetValue(ResetSelectionProperty); }
            set { SetValue(ResetSelectionProperty, value); }
        }

        public object StealFocus
        {
            get { return GetValue(StealFocusProperty); }
            set { SetValue(StealFocusProperty, value); }
        }

        public object GiveFocusToCell
        {
            get { return GetValue(GiveFocusToCellProperty); }
            set { SetValue(GiveFocusToCellProperty, value); }
        }

        /// <summary>
        /// Rows that still carry OnRowLoadedSelectAndFocus, kept so the handlers can be removed on
        /// unload.
        /// </summary>
        private List<DataGridRow> m_RowsWithAttachedEvents;
        /// <summary>
        /// Guards m_RowsWithAttachedEvents against concurrent adds and removes.
        /// </summary>
        private object locker = new object();

        public TestDataGrid()
        {
            this.Unloaded += OnUnloaded;
            m_RowsWithAttachedEvents = new List<DataGridRow>();
        }

        /// <summary>
        /// Removes its own subscription, so this runs at most once per instance.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs args)
        {
            this.Unloaded -= OnUnloaded;
            lock (locker)
            {
                // Iterates a snapshot, because removing from the list while enumerating it would
                // throw.
                foreach (var row in m_RowsWithAttachedEvents.ToList())
                {
                    row.Loaded -= OnRowLoadedSelectAndFocus;
                    m_RowsWithAttachedEvents.Remove(row);
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    if (IsKeyboardFocusWithin)
                    {
                        {
                            var focusedElement = Keyboard.FocusedElement;
                            // Reacts only when focus sits on something other than a cell or row,
                            // such as the grid itself.
                            if (!(focusedElement is DataGridCell || focusedElement is DataGridRow))
                            {
                                object rowItem = SelectedItem;
                                bool changedSelection = false;
                                if (rowItem == null)
                                {
                                    // Takes the first item of the non-generic Items collection.
                                    // With no items, rowItem stays null and no cell is focused.
                                    foreach (var item in Items)
                                    {
                                        rowItem = item;
                                        changedSelection = true;
                                        break;
                                    }
                                }

                                var targetRow = ItemContainerGenerator.ContainerFromItem(rowItem) as DataGridRow;
                                if (targetRow != null)
                                {
                                    var cell = SelectHmiVariableDialog.GetCell(this, targetRow, 0);
                                    if (cell != null)
                                        cell.Focus();
                                }
                                // The key is swallowed only when the first item was used.
                                // Otherwise the base grid still handles the arrow from the newly
                                // focused cell.
                                if (changedSelection)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                    }
                    break;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Items whose SelectOnLoad or FocusOnLoad flag is set get a Loaded handler and are
        /// scrolled into view, so their row can be realized and loaded.
        /// </summary>
        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            var vm = e.Row.Item as IFocusSelectOnLoad;
            if (vm != null && (vm.SelectOnLoad || vm.FocusOnLoad))
            {
                lock (locker)
                {
                    e.Row.Loaded += OnRowLoadedSelectAndFocus;
                    m_RowsWithAttachedEvents.Add(e.Row);
                }

                ScrollIntoView(vm);
            }

            base.OnLoadingRow(e);
        }

        /// <summary>
        /// Focuses the cell at cellIndex in target, and does nothing if GetCell finds no cell.
        /// </summary>
        private void GiveFocusToRowCell(DataGridRow target, int cellIndex = 0)
        {
            var cell = SelectHmiVariableDialog.GetCell(this, target, cellIndex);
            if (cell != null)
                cell.Focus();
        }

        /// <summary>
        /// Handles a row's first load. It focuses the grid, detaches itself, then applies and
        /// clears the item's flags so a later reload does not repeat them.
        /// </summary>
        private void OnRowLoadedSelectAndFocus(object sender, RoutedEventArgs e)
        {
            var row = sender as DataGridRow;
            if (row != null)
            {
                if (!IsFocused)
                    Focus();

                lock (locker)
                {
                    row.Loaded -= OnRowLoadedSelectAndFocus;
                    m_RowsWithAttachedEvents.Remove(row);
                }

                var interactionItem = row.Item as IFocusSelectOnLoad;
                if (interactionItem != null)
                {
                    if (interactionItem.SelectOnLoad)
                    {
                        // In Single mode, assigning SelectedItem replaces the selection. Otherwise
                        // the item is added to the existing selection.
                        if (SelectionMode == DataGridSelectionMode.Single)
                            SelectedItem = interactionItem;
                        else
                            SelectedItems.Add(interactionItem);

                        interactionItem.SelectOnLoad = false;
                    }
                    if (interactionItem.FocusOnLoad)
                    {
                        GiveFocusToRowCell(row, 0);
                        interactionItem.FocusOnLoad = false;
                    }
                }
            }
        }

    }
}

/*
 * A data grid built on TweakedDataGrid that adds keyboard and focus handling. Up or Down pressed
 * while focus is inside the grid, but not on a cell or row, first moves focus to a cell of the
 * selected item or the first item. Three Object-typed dependency properties let a binding clear
 * the selection, pull focus into the grid, or focus the row of a given item. Both paths get the
 * cell from SelectHmiVariableDialog.GetCell with index 0, and they move no focus when the row
 * container or the cell comes back null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
    public class PotatoDataGrid : TweakedDataGrid
    {
        public PotatoDataGrid()
        {

        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    {
                        // Only acts when keyboard focus is already inside the grid; otherwise the
                        // key goes straight to base handling.
                        if (this.IsKeyboardFocusWithin)
                        {
                            IInputElement p = Keyboard.FocusedElement;
                            Object o = this.SelectedItem;

                            bool selectedIsFirst = false;

                            // Focus on another element inside the grid is redirected to a cell;
                            // when a cell or row already holds focus, normal navigation is left
                            // alone.
                            if (!(p is DataGridCell) 
                                && !(p is DataGridRow))
                            {
                                // With nothing selected, the first entry of Items is taken; for an
                                // empty grid o stays null and selectedIsFirst stays false.
                                if (o == null)
                                {
                                    foreach (Object x in this.Items)
                                    {
                                        o = x;
                                        selectedIsFirst = true;
                                        break;
                                    }
                                }

                                // ContainerFromItem returns null for an item whose row has not
                                // been generated, such as one scrolled out of a virtualized view,
                                // and then no focus is moved.
                                DataGridRow r = this.ItemContainerGenerator.ContainerFromItem(o) as DataGridRow;
                                if (r != null)
                                {
                                    DataGridCell c = RALROVO.SharkPLC.IDE.Resources.Dialogs.SelectHmiVariableDialog.GetCell(this, r, 0);
                                    if (c != null)
                                    {
                                        c.Focus();
                                    }
                                }
                            }

                            // When the first item was picked because nothing was selected, the
                            // press is consumed here and base.OnPreviewKeyDown is skipped, so this
                            // press only places focus.
                            if (selectedIsFirst)
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                    break;
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// The callback acts only when the new value is a boxed true; WPF calls it only when the
        /// value changes, so a binding must move to another value before true triggers it again.
        /// The same holds for the two properties below.
        /// </summary>
        public static readonly DependencyProperty ResetSelectionProperty = DependencyProperty.Register("ResetSelection", typeof(Object), typeof(PotatoDataGrid),
             new PropertyMetadata(null, (d, e) =>
             {
                 var grid = d as PotatoDataGrid;
                 if (grid != null && e.NewValue is Boolean && ((Boolean)e.NewValue) == true)
                 {
                     grid.SelectedItems.Clear();
                 }
             }));

        public static readonly DependencyProperty StealFocusProperty = DependencyProperty.Register("StealFocus", typeof(Object), typeof(PotatoDataGrid),
            new PropertyMetadata(null, (d, e) =>
            {
                var grid = d as PotatoDataGrid;
                if (grid != null && e.NewValue is Boolean && ((Boolean)e.NewValue) == true)
                {
                    // Focus moves only if it is not already within the first focusable child, so
                    // focus already inside it is not disturbed.
                    IInputElement ch = VisualTreeHelpers.GetFirstFocusableChild(grid);
                    if (ch != null && !ch.IsKeyboardFocusWithin)
                    {
                        ch.Focus();
                    }
                }
            }));

        public static readonly DependencyProperty GiveFocusToCellProperty = DependencyProperty.Register("GiveFocusToCell", typeof(Object), typeof(PotatoDataGrid),
            new PropertyMetadata(null, (d, e) =>
            {
                var grid = d as PotatoDataGrid;
                // Any non-null value is treated as an item of the grid, and the cell of its row is
                // focused the same way as in OnPreviewKeyDown.
                if (grid != null && e.NewValue != null)
                {
                    DataGridRow r = grid.ItemContainerGenerator.ContainerFromItem(e.NewValue) as DataGridRow;
                    if (r != null)
                    {
                        DataGridCell c = RALROVO.SharkPLC.IDE.Resources.Dialogs.SelectHmiVariableDialog.GetCell(grid, r, 0);
                        if (c != null)
                        {
                            c.Focus();
                        }
                    }
                }
            }));

        #region Property Accessors

        public Object ResetSelection
        {
            get { return GetValue(ResetSelectionProperty); }
            set { SetValue(ResetSelectionProperty, value); }
        }

        public Object StealFocus
        {
            get { return GetValue(StealFocusProperty); }
            set { SetValue(StealFocusProperty, value); }
        }

        public Object GiveFocusToCell
        {
            get { return GetValue(GiveFocusToCellProperty); }
            set { SetValue(GiveFocusToCellProperty, value); }
        }

        #endregion
    }
}

/*
 * Adds keyboard-style navigation to a DataGrid through the attached Enable property. When the
 * value changes on a DataGrid, command bindings are added for ComponentCommands: move up and down,
 * page up and down, home and end. Each change of the value adds another set of bindings, and
 * nothing here removes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
    public static class DataGridNavigationExtension
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(DataGridNavigationExtension),
                new PropertyMetadata(false, OnEnableChanged));

        public static bool GetEnable(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableProperty);
        }

        public static void SetEnable(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableProperty, value);
        }

        public static void AddNavigationCommandBindings(this DataGrid dataGrid)
        {
            // CanExecute requires SelectedIndex + 1 < Count, so the increment stays in range. For
            // example, with Count 5, index 3 moves to 4, and at index 4 the command is disabled;
            // with no selection, -1 moves to 0.
            dataGrid.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveDown,
                (s, a) =>
                {
                    dataGrid.SelectedIndex++;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                },
                (s, a) => a.CanExecute = (dataGrid.Items != null && dataGrid.Items.Count > (dataGrid.SelectedIndex + 1))));
            // CanExecute requires SelectedIndex > 0, so the command is disabled both with no
            // selection (-1) and on the first row.
            dataGrid.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveUp,
                (s, a) =>
                {
                    dataGrid.SelectedIndex--;
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                },
                (s, a) => a.CanExecute = (dataGrid.Items != null && dataGrid.SelectedIndex > 0)));
            // Paging moves only the scroll position, not the selection, and does nothing if no
            // ScrollViewer child is found.
            dataGrid.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToPageDown,
                (s, a) =>
                {
                    ScrollViewer scrollViewer = dataGrid.GetFirstChild<ScrollViewer>();
                    if (scrollViewer != null)
                        scrollViewer.PageDown();
                },
                (s, a) => a.CanExecute = (dataGrid.Items != null)));
            dataGrid.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToPageUp,
                (s, a) =>
                {
                    ScrollViewer scrollViewer = dataGrid.GetFirstChild<ScrollViewer>();
                    if (scrollViewer != null)
                        scrollViewer.PageUp();
                },
                (s, a) => a.CanExecute = (dataGrid.Items != null)));
            dataGrid.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToEnd,
                (s, a) =>
                {
                    ScrollViewer scrollViewer = dataGrid.GetFirstChild<ScrollViewer>();
                    if (scrollViewer != null)
                        scrollViewer.ScrollToEnd();
                    // Selects the last row after scrolling, or index 0 when the grid has no items.
                    dataGrid.SelectedIndex = (dataGrid.Items.Count > 0 ? dataGrid.Items.Count - 1 : 0);
                },
                (s, a) => a.CanExecute = (dataGrid.Items != null)));
            // Scrolls to the top and selects the first row.
            dataGrid.CommandBindings.Add(new CommandBinding(ComponentCommands.MoveToHome,
                (s, a) =>
                {
                    ScrollViewer scrollViewer = dataGrid.GetFirstChild<ScrollViewer>();
                    if (scrollViewer != null)
                        scrollViewer.ScrollToHome();
                    dataGrid.SelectedIndex = 0;
                },
                (s, a) => a.CanExecute = (dataGrid.Items != null)));
        }
        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On an element that is not a DataGrid, the property is stored but has no effect.
            var dataGrid = d as DataGrid;
            if (dataGrid == null)
            {
                return;
            }
            dataGrid.AddNavigationCommandBindings();
        }
    }
}

/*
 * Code-behind for a WPF resource dictionary that supplies event handlers and hotkey label strings
 * for the state mappings dialog. The hotkey strings are built once, when the type is first used,
 * from the key bindings of the dialog's commands. The handlers select a text box's text, give
 * keyboard focus to an element, reset a grid's selection to its first row, and move focus to the
 * value text box after the grid selection changes. FocusValueTextBox reuses SetKeyboardFocus with
 * null event args, which is why that method checks e for null.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    public class StateMappingsDialog : ResourceDictionary
    {
        /// <summary>
        /// Each string is null when its binding is null or its gesture is not a KeyGesture.
        /// </summary>
        public static readonly string AddButtonHotkey = GetHotKey(StateMappingsDialogCommands.AddKeyBindings);
        public static readonly string RemoveButtonHotkey = GetHotKey(StateMappingsDialogCommands.RemoveKeyBindings);
        public static readonly string MoveUpButtonHotkey = GetHotKey(StateMappingsDialogCommands.MoveUpKeyBindings);
        public static readonly string MoveDownButtonHotkey = GetHotKey(StateMappingsDialogCommands.MoveDownKeyBindings);

        public void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Checks OriginalSource rather than sender, so the handler can be attached to a
            // container and still act on the inner text box that raised the event.
            if (e.OriginalSource is TextBox tb)
            {
                tb.SelectAll();
                e.Handled = true;
            }
        }

        public void SetKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement control)
            {
                if (!control.IsKeyboardFocused)
                {
                    Keyboard.Focus(control);
                }

                // e is null when FocusValueTextBox calls this directly.
                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }

        public void SelectFirstItem(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                // Clearing first makes the assignment of 0 below a real change, so
                // SelectionChanged is raised even when row 0 was already selected.
                if (dataGrid.SelectedIndex != -1)
                {
                    dataGrid.SelectedIndex = -1;
                }

                if (dataGrid.Items.Count > 0)
                {
                    dataGrid.SelectedIndex = 0;
                }
            }
        }

        public void FocusValueTextBox(object sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                // With several rows selected, no single row's editor applies, so focus goes to the
                // grid itself.
                if (dataGrid.SelectedItems.Count > 1)
                {
                    Keyboard.Focus(dataGrid);
                    e.Handled = true;
                }
                else
                {
                    // The text box keeps its focus after the selection in the DataGrid changes, so find the current one
                    var grid = (Grid)dataGrid.Parent;
                    // The cast above expects the DataGrid to sit directly in a Grid. A null grid
                    // means the DataGrid has no parent.
                    if (grid != null)
                    {
                        var contentControl = grid.Children.OfType<ContentControl>().FirstOrDefault();
                        if ((contentControl != null) && (VisualTreeHelper.GetChildrenCount(contentControl) > 0))
                        {
                            if (VisualTreeHelper.GetChild(contentControl, 0) is ContentPresenter presenter)
                            {
                                // The presenter is the element the content template was applied
                                // to, so it is the scope in which the template's named
                                // ValueTextBox is found.
                                if (contentControl.ContentTemplate.FindName("ValueTextBox", presenter) is TextBox box)
                                {
                                    if (box.IsVisible && box.IsEnabled)
                                        SetKeyboardFocus(box, null);

                                    // The event is marked handled even when the box is hidden or
                                    // disabled and gets no focus.
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        public static string GetHotKey(KeyBinding keyBinding)
        {
            if (keyBinding == null)
                return null;

            if (!(keyBinding.Gesture is KeyGesture gesture))
                return null;

            // Modifiers uses flags enum formatting: Ctrl+N gives "Control + N", Ctrl+Shift+N gives
            // "Control, Shift + N", and a gesture with no modifier gives "None + N".
            return $"{gesture.Modifiers} + {gesture.Key}";
        }
    }
}

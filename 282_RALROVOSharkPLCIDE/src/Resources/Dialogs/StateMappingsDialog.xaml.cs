/*
 * Event handlers and helpers for the state mappings dialog resources. SetKeyboardFocus and
 * SelectFirstItem prepare the control that raised them. FocusValueTextBox moves focus from the
 * DataGrid to the ValueTextBox of the view hosted beside it when one row is selected. GetHotKey
 * turns the dialog commands' key bindings into the labels held in the hotkey fields.
 */
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static RALROVO.SharkPLC.IDE.Definitions.Commands.StateMappingsDialogCommands;

namespace RALROVO.SharkPLC.IDE.Resources.Dialogs
{
    /// <summary>
    /// Interaction logic for StateMappingsDialog.xaml
    /// </summary>
    public partial class StateMappingsDialog : ResourceDictionary
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappingsDialog"/> class.
        /// </summary>
        public StateMappingsDialog()
        {
        }

        #endregion Constructors

        #region HotKeys

        /// <summary>
        /// These labels are computed once, when the class is initialized; a binding that is null or
        /// has no KeyGesture gives a null label.
        /// </summary>
        public static readonly string AddButtonHotkey = GetHotKey(AddKeyBindings);
        public static readonly string RemoveButtonHotkey = GetHotKey(RemoveKeyBindings);
        public static readonly string MoveUpButtonHotkey = GetHotKey(MoveUpKeyBindings);
        public static readonly string MoveDownButtonHotkey = GetHotKey(MoveDownKeyBindings);

        #endregion

        #region Event handlers

        public void SetKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement visual)
            {
                if (!visual.IsKeyboardFocused)
                {
                    _ = Keyboard.Focus(visual);
                }

                if (e is not null)
                {
                    e.Handled = true;
                }
                
            }
        }

        public void SelectFirstItem(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                
                // Clearing the selection first makes selecting row 0 a real change, so
                // SelectionChanged is raised even when row 0 was already selected. An empty grid
                // is left with no selection.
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

        /// <summary>
        /// Sets focus to the ValueTextBox within the selected StateMapping View.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FocusValueTextBox(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not DataGrid dataGrid)
            {
                return;
            }

            // With several rows selected there is no single value to edit, so focus stays on the
            // grid.
            if (dataGrid.SelectedItems.Count > 1)
            {
                _ = Keyboard.Focus(dataGrid);

                e.Handled = true;
                return;
            }

            // This is a direct cast: a parent that is not a Grid throws InvalidCastException,
            // while a null parent reaches the check below.
            var grid = (Grid)dataGrid.Parent;

            if (grid is null)
            {
                return;
            }
                
            if (grid.Children
                .OfType<ContentControl>()
                .FirstOrDefault() is not ContentControl viewHost)
            {
                return; 
            }

            if (viewHost.GetFirstChildByName<TextBox>("ValueTextBox") is not TextBox valueTextBox)
            {
                return;
            }
                
            if (valueTextBox.IsVisible && valueTextBox.IsEnabled)
            {
                // Null is passed as the event args; SetKeyboardFocus accepts that and skips
                // setting Handled.
                SetKeyboardFocus(valueTextBox, null);
            }


            e.Handled = true;
        } 
        #endregion

        #region UI_Helpers

        public static string GetHotKey(KeyBinding keyBinding)
        {
            if (keyBinding is null)
            {
                return null;
            }

            if (keyBinding.Gesture is not KeyGesture gesture)
            {
                return null;
            }

            // Modifiers is a flags value, so Control with A gives "Control + A", Control and Shift
            // with A give "Control, Shift + A", and no modifier gives "None + A".
            return gesture.Modifiers.ToString() + " + " + gesture.Key.ToString();
        } 
        #endregion
    }
}

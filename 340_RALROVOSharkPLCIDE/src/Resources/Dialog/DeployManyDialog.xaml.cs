/*
 * Handles UI events for a dialog's resource dictionary. Expanders show or hide columns of the data
 * grid held in their Tag. Each header toggle button passes its own Name to the shared HeaderClick
 * build command, so the Name identifies which header was clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Resources.Dialog
{
    /// <summary>
    /// 一括配置ダイアログのリソースディクショナリに対するコードビハインドを
    /// 実装したクラスです。
    /// </summary>
    public partial class DeployManyDialog : ResourceDictionary
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public DeployManyDialog()
        {

        }

        /// <summary>
        /// Shows the trailing columns of the grid taken from the expander's Tag.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (sender as Expander).Tag as DataGrid;
            // Starting at display index 2 leaves the first two displayed columns untouched, and a
            // grid with two or fewer columns is not changed. Stepping by display position follows
            // the order on screen even after columns are reordered.
            for (int i = 2; i < grid.Columns.Count; i++)
            {
                grid.ColumnFromDisplayIndex(i).Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the same display positions that Expander_Expanded shows, so while collapsed only
        /// the first two displayed columns remain.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (sender as Expander).Tag as DataGrid;

            for (int i = 2; i < grid.Columns.Count; i++)
            {
                grid.ColumnFromDisplayIndex(i).Visibility = Visibility.Collapsed;
            }
        }

        private void Lcd_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            // The button's Name is the command parameter and the button is the second argument;
            // Execute runs only if CanExecute accepts that same pair.
            if (BuildCommands.HeaderClick.CanExecute(button.Name, button))
            {
                BuildCommands.HeaderClick.Execute(button.Name, button);
            }
        }

        /// <summary>
        /// Forwards the click exactly as Lcd_Click does.
        /// </summary>
        private void Program_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (BuildCommands.HeaderClick.CanExecute(button.Name, button))
            {
                BuildCommands.HeaderClick.Execute(button.Name, button);
            }
        }

        private void Deploy_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (BuildCommands.HeaderClick.CanExecute(button.Name, button))
            {
                BuildCommands.HeaderClick.Execute(button.Name, button);
            }
        }

        private void Web_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (BuildCommands.HeaderClick.CanExecute(button.Name, button))
            {
                BuildCommands.HeaderClick.Execute(button.Name, button);
            }
        }

        private void Graphic_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (BuildCommands.HeaderClick.CanExecute(button.Name, button))
            {
                BuildCommands.HeaderClick.Execute(button.Name, button);
            }
        }

        /// <summary>
        /// Forwards the click like the other header handlers.
        /// </summary>
        private void TargetSpecific_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton button = sender as ToggleButton;
            if (BuildCommands.HeaderClick.CanExecute(button.Name, button))
            {
                BuildCommands.HeaderClick.Execute(button.Name, button);
            }
        }
    }
}

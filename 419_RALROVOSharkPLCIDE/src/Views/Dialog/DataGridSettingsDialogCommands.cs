/*
 * Declares the two routed commands handled by the column settings dialog, exported through MEF so
 * other parts can import them.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public static class DataGridSettingsDialogCommands
    {
        [Export]
        public static readonly RoutedCommand MoveColumn = new RoutedCommand("MoveColumn", typeof(DataGridSettingsDialogCommands));

        [Export]
        public static readonly RoutedCommand CommitWidth = new RoutedCommand("CommitWidth", typeof(DataGridSettingsDialogCommands));
    }
}

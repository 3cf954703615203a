/*
 * Declares the routed commands for the chart mappings dialog of the HMI graphic editor: clearing
 * or picking a variable, removing an entry, and resetting text, format string and unit. Each
 * command is a static RoutedCommand owned by this class. Each is also exported through MEF so
 * other parts can import the same instance.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    public static class ChartMappingsDialogCommands
    {
        /// <summary>
        /// The name string only labels the command. WPF matches a CommandBinding to the command
        /// instance, so bindings must reference this field and not a new command with the same
        /// name.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ClearVariable = 
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ChartMappingsDialog.ClearVariable", typeof(ChartMappingsDialogCommands));

        [Export]
        public static readonly RoutedCommand SelectVariable = 
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ChartMappingsDialog.SelectVariable", typeof(ChartMappingsDialogCommands));

        [Export]
        public static readonly RoutedCommand RemoveEntry = 
                    new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ChartMappingsDialog.RemoveEntry", typeof(ChartMappingsDialogCommands));

        [Export]
        public static readonly RoutedCommand ResetText =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ChartMappingsDialog.ResetText", typeof(ChartMappingsDialogCommands));

        [Export]
        public static readonly RoutedCommand ResetFormatString =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ChartMappingsDialog.ResetFormatString", typeof(ChartMappingsDialogCommands));

        [Export]
        public static readonly RoutedCommand ResetUnit =
            new RoutedCommand("RALROVO.SharkPLC.IDE.HmiGraphicEditor.ChartMappingsDialog.ResetUnit", typeof(ChartMappingsDialogCommands));
    }
}

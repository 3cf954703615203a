/*
 * Declares the routed command for choosing a path in the Modbus table import dialog, exported
 * through MEF.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{

    internal static class ImportModbusTableDialogCommands
    {
        [Export]
        public static readonly RoutedCommand SelectPath = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.ImportModbusTableDialog.SelectPath",
            typeof(ImportModbusTableDialogCommands)
        );

    }
}

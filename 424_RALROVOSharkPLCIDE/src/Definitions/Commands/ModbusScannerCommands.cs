/*
 * Declares the routed commands of the Modbus scanner: opening a serial or TCP scanner, running or
 * retrying a scan, and cancelling an action. Each command is exported through MEF, has a unique
 * name under the Hw.ModbusScanner prefix and has typeof(ModbusScannerCommands) as its owner.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{

    internal static class ModbusScannerCommands
    {
        [Export]
        public static RoutedCommand OpenSerialScanner = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusScanner.OpenSerialScanner",
            typeof(ModbusScannerCommands)
        );

        [Export]
        public static RoutedCommand OpenTcpScanner = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusScanner.OpenTcpScanner",
            typeof(ModbusScannerCommands)
        );

        [Export]
        public static RoutedCommand PerformScan = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusScanner.PerformScan",
            typeof(ModbusScannerCommands)
        );

        [Export]
        public static RoutedCommand RetryScan = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusScanner.RetryScan",
            typeof(ModbusScannerCommands)
        );

        [Export]
        public static RoutedCommand CancelAction = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusScanner.CancelAction",
            typeof(ModbusScannerCommands)
        );

    }
}

using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Modbus Commands
    /// </summary>
    internal static class ModbusServerCommands
    {
        /// <summary>
        /// Register
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddRegister = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusServer.AddRegister",
            typeof(ModbusCommands));

        /// <summary>
        /// Coil
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddCoil = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusServer.AddRegister",
            typeof(ModbusCommands));

        /// <summary>
        /// Add variable as register or coil.
        /// </summary>
        [Export]
        public static readonly RoutedCommand AddVariable = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusServer.AddVariable",
            typeof(ModbusCommands));


        /// <summary>
        /// Select element.
        /// </summary>
        [Export]
        public static readonly RoutedCommand SelectElement = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusServer.SelectElement",
            typeof(ModbusCommands));

        /// <summary>
        /// Export registers and coils into CSV files.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ExportModbusTable = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusServer.ExportModbusTable",
            typeof(SolutionItemCommandsHwServerModel));

        /// <summary>
        /// Import registers and coils from CSV file.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ImportModbusTable = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusServer.ImportModbusTable",
            typeof(SolutionItemCommandsHwServerModel));

        /// <summary>
        /// Shortcut for browsing file path.
        /// </summary>
        [Export]
        public static readonly RoutedCommand SelectPath = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.ModbusServer.SelectPath",
            typeof(SolutionItemCommandsHwServerModel));

    }
}

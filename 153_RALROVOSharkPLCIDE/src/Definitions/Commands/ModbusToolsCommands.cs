/*
 * Declares two WPF routed commands, one to import a Modbus device definition and one to export a
 * server device definition, for menus and handlers to bind to.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    using System.ComponentModel.Composition;
    using System.Windows.Input;

    static class ModbusToolsCommands
    {
        /// <summary>
        /// Export makes the command instance available to MEF composition.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ImportDefinition =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.ImportDefinition", typeof(ModbusToolsCommands));

        [Export]
        public static readonly RoutedCommand ExportServerDeviceDefinition =
            new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.ExportServerDeviceDefinition", typeof(ModbusToolsCommands));
    }
}

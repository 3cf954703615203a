/*
 * Declares two routed commands, one for detecting UniPi modules and one for configuring a module,
 * and exports each static instance through MEF composition under the RoutedCommand type.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Commands {
    using System.ComponentModel.Composition;
    using System.Windows.Input;

    public static class UniPiModbusCommands {
        [Export]
        public static readonly RoutedCommand UniPiDetectModules = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.UniPiDetectModules", typeof(UniPiModbusCommands));
        [Export]
        public static readonly RoutedCommand UniPiConfigureModule = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Modbus.UniPiConfigureModule", typeof(UniPiModbusCommands));
    }
}

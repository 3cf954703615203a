/*
 * Declares routed commands for Piranha hardware: editing the topology, inspecting the bus, marking
 * a device as removed or inserted, writing an ID with a fixed address, and uploading firmware.
 * Each is a readonly field exported through MEF, named under the Hw.Piranha prefix and owned by
 * PiranhaCommands. A RoutedCommand carries no logic of its own; it is routed through the element
 * tree to a CommandBinding that handles it.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Declaration of Piranha commands
    /// </summary>
    internal static class PiranhaCommands
    {
        [Export]
        public static readonly RoutedCommand EditTopology = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Piranha.EditTopology", typeof(PiranhaCommands));

        [Export]
        public static readonly RoutedCommand InspectBus = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Piranha.InspectBus", typeof(PiranhaCommands));

        [Export]
        public static readonly RoutedCommand MarkDeviceAsRemoved = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Piranha.MarkDeviceAsRemoved", typeof(PiranhaCommands));

        [Export]
        public static readonly RoutedCommand MarkDeviceAsInserted = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Piranha.MarkDeviceAsInserted", typeof(PiranhaCommands));

        [Export]
        public static readonly RoutedCommand WriteIdAndFixedAddress = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Piranha.WriteIdAndFixedAddress", typeof(PiranhaCommands));

        [Export]
        public static readonly RoutedCommand UploadFirmware = new RoutedCommand(
            "RALROVO.SharkPLC.IDE.Definitions.Hw.Piranha.UploadFirmware", typeof(PiranhaCommands));
    }
}

using System.ComponentModel.Composition;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.Definitions.Commands;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
    /// <summary>
    /// Command set for the IEC 60870-5-104 device import dialog
    /// </summary>
	public static class Iec104DeviceImportDialogCommands
    {
        /// <summary>
        /// Command that is raised to select the input path
        /// </summary>
        [Export]
        public static readonly RoutedCommand SelectPath = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Iec104ImportDeviceDialogCommands.SelectPath", typeof(Iec104DeviceImportDialogCommands));
	}
}

/*
 * Declares three WPF routed commands for the SmaNet tools: creating a device, searching for
 * devices and setting a device address. Each one is a static instance exported through MEF, so
 * importers share the same object.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SmaNetCommands
	{
		[Export]
		public static readonly RoutedCommand CreateSmaNetDevice = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.SmaNet.CreateSmaNetDevice", typeof(SmaNetCommands));

		[Export]
		public static readonly RoutedCommand SearchForDevices = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.SmaNet.SearchForDevices", typeof(SmaNetCommands));

		[Export]
		public static readonly RoutedCommand SetDeviceAddressTask = new RoutedCommand("RALROVO.SharkPLC.IDE.Tools.SmaNet.SetDeviceAddressTask", typeof(SmaNetCommands));
	}
}

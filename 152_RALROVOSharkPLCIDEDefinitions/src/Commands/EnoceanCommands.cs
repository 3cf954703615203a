/*
 * Exports one routed command, for attaching a sensor ID, through MEF so that composed parts can
 * import it.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	static class EnoceanCommands
	{
		[Export]
		public static readonly RoutedCommand AttachSensorId = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Enocean.AttachSensorId", typeof(EnoceanCommands));
	}
}

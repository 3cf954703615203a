/*
 * Exports the routed command that attaches a terminal, defined in the same way as the controller
 * commands.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class TerminalCommands
	{
		[Export]
		public static readonly RoutedCommand AttachTerminal = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Terminal.AttachTerminal", typeof(TerminalCommands));
	}
}

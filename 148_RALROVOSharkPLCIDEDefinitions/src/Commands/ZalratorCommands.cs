/*
 * Declares a routed command for importing a Zalrator definition and exports it through MEF so
 * other parts can bind it.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	static class ZalratorCommands
	{
		/// <summary>
		/// Definitions.Commands.ImportDefinition
		/// </summary>
		[Export]
		public static readonly RoutedCommand ImportDefinition = new RoutedCommand("RALROVO.SharkPLC.IDE.Definitions.Hw.Zalrator.ImportDefinition", typeof(ZalratorCommands));
	}

}

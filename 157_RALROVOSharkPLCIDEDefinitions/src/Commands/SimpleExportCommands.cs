/*
 * Declares three WPF routed commands for the export actions and exports each through MEF, so that
 * menu entries and command implementations bind to the same instance. Each command's owner type is
 * SolutionItemCommands.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SimpleExportCommands
	{
		[Export]
		public static readonly RoutedCommand ExportPlcIo2CSV = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.ExportPlcIo2CSV", typeof(SolutionItemCommands));

		[Export]
		public static readonly RoutedCommand ExportFBIOL = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.ExportFBIOL", typeof(SolutionItemCommands));

		[Export]
		public static readonly RoutedCommand ExportEnum = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.ExportEnum", typeof(SolutionItemCommands));
	}
}

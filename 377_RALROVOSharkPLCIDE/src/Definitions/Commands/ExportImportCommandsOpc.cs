/*
 * Defines the routed command that requests an export to OPC, held as one shared static instance
 * that menu items and command bindings refer to.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	/// <summary>
	/// Commands implemented by the ExportImportShell.
	/// </summary>
	public static class ExportImportCommandsOpc
	{
		/// <summary>
		/// Exported through MEF so composed parts can import this command.
		/// </summary>
		[Export]
		public static readonly RoutedCommand ExportToOpc = new RoutedCommand("RALROVO.SharkPLC.IDE.Infrastructure.Solution.ExportToOpc", typeof(ExportImportCommandsOpc));
	}
}

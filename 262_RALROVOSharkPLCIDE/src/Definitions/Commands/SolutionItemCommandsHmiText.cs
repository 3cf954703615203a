/*
 * Declares four routed commands for the HMI text editor as static fields and exports each one
 * through MEF. Each command is given a name under the HmiEditor prefix and uses
 * SolutionItemCommandsHmi as its owner type.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions.Commands
{
	public static class SolutionItemCommandsHmiText
	{
		/// <summary>
		/// An Export with no contract name takes the field type, RoutedCommand, as its contract.
		/// Importers therefore receive these together with any other RoutedCommand exported the
		/// same way.
		/// </summary>
		[Export]
		public static readonly RoutedCommand ImportLegacyHmiTemplate = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditor.ImportLegacyHmiTemplate", typeof(SolutionItemCommandsHmi));

		[Export]
		public static readonly RoutedCommand ReAssignHmiTemplate = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditor.ReAssignHmiTemplate", typeof(SolutionItemCommandsHmi));

		[Export]
		public static readonly RoutedCommand DeleteTextTemplate = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditor.DeleteTextTemplate", typeof(SolutionItemCommandsHmi));

		[Export]
		public static readonly RoutedCommand ExportTemplatePreview = new RoutedCommand("RALROVO.SharkPLC.IDE.HmiEditor.ExportTemplatePreview", typeof(SolutionItemCommandsHmi));
	}
}

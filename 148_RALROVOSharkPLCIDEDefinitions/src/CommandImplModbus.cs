/*
 * Binds the ImportDefinition command to items marked with the "channel" definition: it asks the
 * user for an hw.ini file and passes the chosen path to the device-definition import task. The
 * command is enabled only in the default editing mode, and only when no RoutedCommand activity is
 * keyed or the internal activity context is active.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.DebugEngine;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Zalrator;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using RALROVO.SharkPLC.ImageParser;
using System.ComponentModel.Composition;
using Microsoft.Win32;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using System.Windows.Input;
using RALROVO.SharkPLC.IDE.SimpleMode;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
	/// Inject RoutedCommands into the applicable module document_types
	/// </summary>
	internal static class CommandImplModbus
	{
        private static Factory m_Factory = Factory.Current;

		[ItemDefinition]
		[Definition("channel")]
		private static IDefinitionChunk m_ImportDefinitionCommandImplementation = ItemCommandDefinition.Create<Item, object>(
			ZalratorCommands.ImportDefinition,
			async (x, par) =>
			{
				var dlg = new OpenFileDialog
				{
					Filter = GT._("ZalraTor definition (hw.ini)|hw.ini|All Files (*.*)|*.*"),
					Title = GT._("Select hw.ini file"),
				};
				// The dialog is awaited before the import runs, so the task receives the file name
				// only after the user has closed the dialog.
				await dlg.ShowAsync().OnResult();

				// The current command token goes both to the task invocation and into the
				// parameters, together with the item, the selected path and a comma character.
				ImportDeviceDefinitionTask.Bundle.Invoke(CommandContext.CurrentToken, new ImportDeviceDefinitionParams(CommandContext.CurrentToken, x, dlg.FileName, ','));
			},
			(x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());
	}
}

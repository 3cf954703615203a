/*
 * Binds the IEC104 server editor's export and import device commands to handlers. For each
 * selected item in turn, a handler shows a dialog. Unless the dialog is cancelled, it then builds
 * and runs the matching task bundle with the dialog's choices. Each dialog and task is awaited
 * before the next item starts, so items are processed one after another.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Services.Solution.PouReferencing;
using RALROVO.SharkPLC.IDE.Solution.Utilities;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Void = RALROVO.ApplicationModel.Infrastructure.Void;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior {
	/// <summary>
	/// Implementation of the IEC104 Server Editor commands
	/// </summary>
	public static class CommandImplIec104Server {
		#region Commands

		[CommandImplementation]
		static ICommand m_ExportIec104DeviceCommandImplementation = CommandFactory.Create<Item, object>("IContext", Iec104ServerEditorCommands.ExportDevice, async (x, par) => {
			foreach (var item in x) {
				// The proposed file sits in the item's nearest definition stream directory and
				// takes the item's name, so an item named Dev1 gives <dir>/Dev1.csv; the dialog
				// may replace this path.
				var outputPath = Path.Combine(ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(item), string.Format("{0}.csv", item.GetName()));

				using (var dialog = new ExportItemDialog(GT._("Export device"), outputPath, Array.Empty<ResourceColumnDataGridRules>())) {
					var result = await dialog.ShowAsync(GT._("Export device"));

					// A cancelled dialog yields no value, so that item is skipped and the loop
					// moves on to the next one.
					if (!result.HasValue) continue;

					// The bundle is cast to its typed definition so that Build accepts the export
					// parameters; the cast throws if the bundle is of another type.
					await ((TaskBundleDefinition<TaskBundleParameters, Void, Iec104DeviceExportParameters>)ExportIec104DeviceTask.Bundle).Build(new TaskBundleParameters(), new Iec104DeviceExportParameters() {
						ColumnSeparator = result.Value.ColumnSeparator,
						IncludeHeader = result.Value.IncludeHeader,
						IncludeFooter = result.Value.IncludeFooter,
						Device = item,
						Path = result.Value.OutputPath
					}).InvokeAsync();
				};
			}
		}, (x, par) => true);

		private static readonly IIdentifier m_HwNamespaceIdent = CanonicalIdentifier.Create("hw");

		[CommandImplementation]
		static ICommand m_ImportIec104DeviceCommandImplementation = CommandFactory.Create<Item, object>("IContext", Iec104ServerEditorCommands.ImportDevice, async (x, par) => {
			// This list is computed once before the loop, so every import dialog offers the same
			// choices: the keys of module origins whose element is a project item, with duplicates
			// removed.
			var moduleNames = (
				from m in TypeManager.Current.ModuleItemOriginsDictionary
				where m.Value.Element.IsItem("project")
				select m.Key
			).Distinct().ToArray();

			foreach (var item in x) {
				var defaultPath = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(item);
				using (var dialog = new ImportIec104DeviceDialog(defaultPath, moduleNames)) {
					var result = await dialog.ShowAsync(GT._("Import device"));

					if (!result.HasValue) continue;

					// The selected item is the import target, and the input path, default module
					// and import mode come straight from the dialog's result.
					await ((TaskBundleDefinition<TaskBundleParameters, Void, Iec104DeviceImportParameters>)ImportIec104DeviceTask.Bundle).Build(new TaskBundleParameters(), new Iec104DeviceImportParameters() {
						Device = item,
						Path = result.Value.InputPath,
						DefaultModule = result.Value.DefaultModuleName,
						ImportMode = result.Value.ImportMode
					}).InvokeAsync();
				};
			}
		}, (x, par) => true);

		#endregion
	}
}

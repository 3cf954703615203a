/*
 * Registers Modbus and Caldelio command implementations for channels and devices. These cover
 * module detection, uploading and downloading module configuration, opening the address view
 * editor, downloading and uploading value lists, and importing or exporting Modbus tables. Most
 * commands run a commissioning wizard. Its callback receives the stage that just finished and
 * returns the next stage, or null to end the wizard. Shared result objects created before the
 * wizard carry user choices and task outcomes from one stage to the next. Detected Caldelio
 * modules become devices through AddDevices, which adds matching library prototypes to the channel
 * and then writes each module's bus address into the new device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.AddressViewEditor;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using DownloadValueListDialog = RALROVO.SharkPLC.IDE.Views.Dialog.DownloadValueListDialog;
using UploadValueListDialog = RALROVO.SharkPLC.IDE.Views.Dialog.UploadValueListDialog;

namespace RALROVO.SharkPLC.IDE.Definitions {
	static class CommandImplModbus {
		/// <summary>
		/// Returns the devices added under the channel, or null when DetectedModules is null, when
		/// no imported module has a prototype, or when the add command's result is missing or has a
		/// different count.
		/// </summary>
		public static List<Item> AddDevices(Item channel, DetectModbusModulesResult result) {
			List<Item> addedDevices = null;
			if (result.DetectedModules != null) {
				var hints = PropertyBackingStore.Current;
				// Both transaction scopes enclose the whole sequence: prototype lookup, device
				// addition and address assignment.
				using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
				using (hints.CreateTransaction()) {
					var toAdd = new List<(Item prototype, byte deviceAddress)>();
					foreach (CaldelioModule module in result.DetectedModules) {
						if (module.Import) {
							// A prototype matches on the Modbus protocol key, the autodetect flag,
							// the manufacturer string, a module id equal to the module type, and
							// the firmware version. A module with no match emits an error and is
							// left out, while the other modules are still added.
							var proto = DevicePrototypeFactory.Current.GetDeviceWithVersion(
								ModbusProtocol.Key,
								protoItem => CaldelioDevice_Properties.IncludeInAutodetect.Get(protoItem) && DevicePrototypeProperties.ManufacturerIdProperty.Get(protoItem) == CaldelioDevice_Properties.CaldelioString && CaldelioDevice_Properties.ModuleId.Get(protoItem) == (int)module.Type, module.FwVersion);
							if (proto != null)
								toAdd.Add((proto, module.Address));
							else
								CommonTaskHelpers.EmitError(GT._("Caldelio detect"), RALROVO.Core.Gettext.SH.Format(GT._("Device prototype for module {0}, type 0x{1:X4}, version 0x{2:X4} not found"), module.Address, module.Type, module.FwVersion));
						}
					}
					// For example, three modules marked Import with one unmatched prototype give
					// two entries here. A single AddLibraryDevice call then adds both prototypes.
					if (toAdd.Count > 0) {
						channel.Invoke(SolutionItemCommands.AddLibraryDevice, toAdd.Select(p => p.prototype).ToArray());
						var added = AddCommandContract.TryGetResult<List<Item>>(channel);
						// The address loop pairs added[i] with toAdd[i] by index, so a count
						// mismatch returns null before any address is written.
						if ( added == null || added.Count != toAdd.Count)
							return null;
						// The channel's link protocol configuration is active while the addresses
						// are set, and the previous configuration is restored afterwards.
						var savedLink = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, channel);
						for (int i = 0; i < added.Count; i++) {
							// The cast requires each added device's parameters to be
							// ModbusDeviceParameters.
							ModbusDeviceParameters dp = (ModbusDeviceParameters)DeviceProperties.DeviceParameters.Get(added[i]);
							ModbusDeviceParameters.DeviceAddressProperty.Set(dp, toAdd[i].deviceAddress);
						}
						ConfigurationHelpers.RestoreBackedUpConfiguration(savedLink);
						addedDevices = added;
					}
				}
			}
			return addedDevices;
		}

		/// <summary>
		/// Enabled only in the default editing mode, and only when no routed-command activity is
		/// running or an internal activity is active. The device configuration commands below use
		/// the same rule.
		/// </summary>
		[ItemDefinition, Definition("channel")]
		static IDefinitionChunk m_DetectCaldelioModulesCommandImplementation = ItemCommandDefinition.Create<Item, object>(ModbusCommands.DetectCaldelioModules,
			async delegate(Item x, object par) {
				var resultVar = new DetectCaldelioModulesResult();
				resultVar.Endpoint = x;
				bool addedDevices = false;
				// The stages run in this order: range selection, then detection progress, then the
				// found-modules list, then the configuration download for the added devices. The
				// found-modules list is shown only when the detection task returned NoError.
				await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Detect Caldelio Modules"), resultVar, delegate(IDialogLogic<DriverCommandCommissioningResult> prev, DriverCommandCommissioningResult result) {
					if (prev == null)
						return PrevNextDialogLogic.CreateStage(new DetectModbusModulesRangeDialog(resultVar));
					else if (prev is DetectModbusModulesRangeDialog)
						return PrevNextDialogLogic.CreateStage(new DetectModbusModulesProgressDialog(resultVar), outerIsModal: true);
					else if (prev is DetectModbusModulesProgressDialog) {
						if (resultVar.DetectionTaskResult == ErrorCodes.NoError)
							return PrevNextDialogLogic.CreateStage(new DetectCaldelioFoundDialog(resultVar));
					}
					else if (prev is DetectCaldelioFoundDialog) {
						// Add devices here instead of the command implementation because the AddCommandContract should not be called from nested commands
						addedDevices = true;
						var added = AddDevices(x, resultVar);
						return PrevNextDialogLogic.CreateStage(new CaldelioDetectDownloadCongiguration(resultVar, added), outerIsModal: true);
					}
					return null;
				});
				// If the wizard ended before the found-modules step, the result is still passed to
				// AddDevices. Nothing is added when DetectedModules is null.
				if (!addedDevices) {
					AddDevices(x, resultVar);
				}
			},
			(Item x, object par) => ( !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive ) && RALROVO.Core.Extensions.ModeManagerExtensions.IsCurrent(EditingModes.Default));
		
		[ItemDefinition, Definition("device")]
		static IDefinitionChunk m_CaldelioConfigureModuleCommandImplementation = ItemCommandDefinition.Create<Item, object>(ModbusCommands.CaldelioModuleConfigurationUpload,
			async delegate(Item x, object par) {
				var resultOuter = new ConfigureModbusModuleResult();
				resultOuter.Endpoint = x;
				// The single commissioning step installs a write hook and then runs the
				// configuration task using the current command's cancellation token.
				var result = await CommandImplCommon.ExecuteSimpleCommissioningAsync(GT._("Upload module configuration"), resultOuter, async (res) => {
					ConfigureModbusModuleResult resultInner = res as ConfigureModbusModuleResult;
					// The task calls this hook with the parameters of a property write. For a
					// property stored in EEPROM, it first sends a fixed driver request built
					// around the device address.
					resultInner.OnBeforeWriteProperty = (ActionConfigureModbusModuleResult param) => {
						var resultWrite = ErrorCodes.NoError;
						if (ModbusAssignablePropertyParameters.StoredInEeprom.Get(param.Params)) {
							byte[] req = new byte[] { 12, (byte)param.DeviceAddress, 0, 0x20, 0, 1, 0xFF, 0xFF };
							byte[] rsp;
							try {
								if (param.Client.DriverCommand(param.SscpAddress, param.ChannelId, req, out rsp, param.CancellationToken))
									resultWrite = ErrorCodes.NoError;
							}
							catch (SscpErrorException ex) {
								// An SSCP error becomes the hook's return code. Otherwise the hook
								// returns NoError.
								resultWrite = ex.ErrorCode;
							}
						}
						return resultWrite;
					};
					var taskResult = await ConfigureModbusModuleTask.Bundle.InvokeAsync(RALROVO.ApplicationModel.Infrastructure.CommandContext.CurrentToken, resultInner);
					// On a task error, the driver message is stored on the result, the command is
					// flagged as failed, and the error is emitted.
					if (taskResult.TaskBundle.OperationResult == TaskOperationResult.Error) {
						string message = CommandImplCommon.GetErrorMessageDriverCommand(taskResult.TaskBundle.Result);
						resultInner.CommandFailed = true;
						resultInner.ErrorStatusText = message;
						CommonTaskHelpers.EmitError(GT._("Upload module configuration"), message);
					}
				});
			},
			(Item x, object par) => ( !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive ) && RALROVO.Core.Extensions.ModeManagerExtensions.IsCurrent(EditingModes.Default));
		
		[ItemDefinition, Definition("device")]
		static IDefinitionChunk m_CaldelioModuleConfigurationDownloadCommandImplementation = ItemCommandDefinition.Create<Item, object>(ModbusCommands.CaldelioModuleConfigurationDownload,
			async delegate(Item endpoint, object a) {
				var resultOuter = new ModbusModuleConfigurationDownloadResult { Endpoint = endpoint };
				await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Download module configuration"), resultOuter,
					delegate(IDialogLogic<DriverCommandCommissioningResult> prev, DriverCommandCommissioningResult result) {
						if (prev == null) {
							// The module id check always runs first. The download stage follows
							// only if the check did not fail and no skip was requested; otherwise
							// the wizard ends.
							return PrevNextDialogLogic.CreateStage(new ModbusModuleConfigurationDownloadCheckIdProgressDialog(resultOuter));
						}
						else if (prev is ModbusModuleConfigurationDownloadCheckIdProgressDialog && !resultOuter.CommandFailed && !resultOuter.IsSkipRequested) {
							return PrevNextDialogLogic.CreateStage(new ModbusModuleConfigurationDownloadProgressDialog(resultOuter), outerIsModal: true);
						}
						return null;
					});
			},
			delegate (Item _, object __) { return (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && RALROVO.Core.Extensions.ModeManagerExtensions.IsCurrent(EditingModes.Default); });
		
		[ItemDefinition, Definition("channel")]
		static IDefinitionChunk m_CaldelioOpenAdressViewEditorCommandImplementation = ItemCommandDefinition.Create<Item, object>(ModbusCommands.CaldelioOpenAddressView,
			async delegate(Item x, object par) {
				// Items without a document use themselves as the document, so editors are matched
				// against the channel item.
				object document = x.GetDocument();
				if (document == null)
					document = x;
				var editors = from ed in GlobalContext.LookupManager.GlobalLookup["editor"].OfType<Editor>()
							  where ed.Document == document && ed.ViewKey == "ADDRESSVIEW_EDITOR"
							  select ed;
				// At most one address view is reused per document: the first editor with the same
				// document and view key.
				Editor existing = editors.FirstOrDefault();
				if (existing != null) {
					var activable = existing.ViewModel as IActivable;
					if (activable != null) {
						// Editors are not properly reactivating their viewmodels
						activable.IsActive = false;
						activable.IsActive = true;
						// Returning here keeps a second editor from opening. If the existing view
						// model is not IActivable, a new editor is opened below.
						return;
					}
				}
				if (x != null) {
					var view = new Views.AddressViewEditor.AddressViewEditor(x);
					// After the editor opens, a posted toggle of IsActive runs on the UI context,
					// and then the port monitor is opened through the view's command.
					Editor.Open(view, document, "Documents", "ADDRESSVIEW_EDITOR");
					GlobalContext.UIContext.Post(_ => {
						view.IsActive = false;
						view.IsActive = true;
					}, null);

					//open portmonitor view (is a bit ugly but fasters opening)
					await view.InvokeIfCan(AddressViewCommands.OpenPortMonitor, null);
				}
			},
			(channel, par) => true);
		
		[ItemDefinition, Definition("device")]
		static IDefinitionChunk s_DownloadValueListImpl = ItemCommandDefinition.Create<Item, object>(ModbusCommands.DownloadValues,
			async delegate (Item device, object a) {
				// The save dialog's file name is stored on the parameters before the wizard
				// starts. The wizard then shows the parameters stage, then the progress stage, and
				// ends.
				var parameters = new DownloadValueListTask.Parameters { Endpoint = device };
				// First mandatory step is the file selection, so we don't allocate a real task just yet.
				var fileSelectDialop = new SaveFileDialog
				{
					Title = GT._("Download Value List"),
					Filter = GT._("Value List|*.drl"),
				};
				var paramsResult = await fileSelectDialop.ShowFormsAsync().OnResult();
				parameters.Filepath = paramsResult.FileName;
				await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Download Value List"), parameters,
					delegate (IDialogLogic<DriverCommandCommissioningResult> previous, DriverCommandCommissioningResult __) {
						if (previous == null) {
							return PrevNextDialogLogic.CreateStage(new DownloadValueListDialog.ParametersStage(parameters));
						}
						else if (previous is DownloadValueListDialog.ParametersStage) {
							return PrevNextDialogLogic.CreateStage(new DownloadValueListDialog.ProgressStage(parameters), outerIsModal: true);
						}
						else if (previous is DownloadValueListDialog.ProgressStage) {
							// Finished
							return null;
						}
						else {
							// Any stage not built by this wizard is rejected.
							throw new ArgumentOutOfRangeException();
						}
					});
			},
			SolutionRules.ItemCommandCanExecutePredicate);
		
		[ItemDefinition, Definition("device")]
		static IDefinitionChunk s_UploadRegistersCommandImpl = ItemCommandDefinition.Create<Item, object>(ModbusCommands.UploadValues,
			async delegate (Item device, object a) {
				var parameters = new UploadValueListTask.Parameters { Endpoint = device };
				// First mandatory step is the file selection, so we don't allocate a real task just yet.
				await PrevNextDialogLogic.Create<DriverCommandCommissioningResult>((prev, __) => {
					if (prev == null) {
						return PrevNextDialogLogic.CreateStage(new UploadValueListDialog.FileSelectStage(parameters), hideNavButtons: true);
					}
					else {
						throw new ArgumentOutOfRangeException();
					}
				}).ShowAsync(GT._("Upload Value List")).OnResult();
				
				await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Upload Value List"), parameters,
					delegate (IDialogLogic<DriverCommandCommissioningResult> prev, DriverCommandCommissioningResult __) {
						if (prev == null) {
							return PrevNextDialogLogic.CreateStage(new UploadValueListDialog.UploadingStage(parameters), outerIsModal: true);
						}
						else if (prev is UploadValueListDialog.UploadingStage) {
							// Finished
							return null;
						}
						else {
							// Any stage other than the uploading stage is rejected.
							throw new ArgumentOutOfRangeException();
						}
					});
			},
			SolutionRules.ItemCommandCanExecutePredicate);
		
		[CommandImplementation]
		static ICommand m_ImportModbusTableCommandImplementation = CommandFactory.Create("IContext", ModbusServerCommands.ImportModbusTable,
			async delegate (IEnumerable<Item> devices, object __) {
				// The candidate files are the distinct keys of the module origins whose element is
				// a project item.
				var modules = from kvp in TypeManager.Current.ModuleItemOriginsDictionary where kvp.Value.Element.IsItem("project") select kvp;
				var files = modules.Select(module => module.Key).Distinct().ToArray();
				// A separate dialog is shown for each device. Cancelling one returns at once, so
				// the remaining devices are not imported.
				foreach (var device in devices) {
					var directory = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(device);
					var dialog = new ImportModbusTableDialog(directory, files);
					Option<ImportModbusTableDialogResult> data;
					using (dialog) {
						data = await dialog.ShowAsync(GT._("Import device"));
					}
					if (!data.HasValue) return;
					var args = new ImportModbusTableArgs(device, data.Value);
					// Each confirmed dialog result runs its own import task before the next
					// device's dialog appears.
					await ImportModbusTableTask.Bundle.Build(new TaskBundleParameters(), args).InvokeAsync();
				}
			},
			(_, __) => true);

		[CommandImplementation]
		static ICommand m_ExportModbusTableCommandImplementation = CommandFactory.Create("IContext", ModbusServerCommands.ExportModbusTable,
			async delegate (IEnumerable<Item> devices, object par) {
				foreach (var endpoint in devices) {
					// Only items of type hw.server.device with the Data role are exported. All
					// other selected items are skipped without a message.
					if (endpoint.TypeId == "hw.server.device" && DataPointProperties.RoleProperty.Get(endpoint) == DataPointRole.Data) {
						await DoExport(endpoint);
					}
				}
			},
			(_, __) => true);

		/// <summary>
		/// Shows the export dialog for one item, then runs the export task with the dialog result
		/// and the item. Cancelling the dialog ends it without running the task.
		/// </summary>
		private static async Task DoExport(Item item) {
			ExportModbusTableDialog exportDialog = new ExportModbusTableDialog(item);
			Option<ExportModbusTableDialogResult> data = await exportDialog.ShowAsync(GT._("Export Modbus Table"));
			if (!data.HasValue) return;
			var args = Tuple.Create(data.Value, item);
			await ExportModbusTableTask.Bundle.Build(new TaskBundleParameters(), args).InvokeAsync();
		}
	}
}

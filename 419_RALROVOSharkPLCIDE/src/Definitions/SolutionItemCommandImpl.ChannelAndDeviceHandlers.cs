/*
 * Handles commands on the solution items of a PLC project: restoring saved variable values into
 * runtime nodes, exporting and importing channel hardware definitions, adding devices to a
 * channel, and saving after an auto-configure cancel. Each handler is async void and receives the
 * target item and the command parameter. The handlers share state through the singletons
 * VariableManager.Current, RuntimeInfoManager.Current, PropertyBackingStore.Current and
 * DevicePrototypeFactory.Current. Value restoring first clears the nodes, then validates the saved
 * collection, then merges saved values with the initial values in the controller's parsed VM
 * image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xaml;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Controls;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.DeviceSelectorDialog;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using Microsoft.Win32;
using SH = RALROVO.Core.Gettext.SH;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static partial class SolutionItemCommandImpl
	{
		/// <summary>
		/// Nothing happens when the item has no "controller" parent or that controller has no
		/// parsed image stored in its compilation properties.
		/// </summary>
		private static async void OnActualizeValues_Executed(Item item, object parameter)
		{                    
            var moduleProject = item.Parents("controller").FirstOrDefault();
            if (moduleProject != null)
            {
                Image img = CompilationProperties.ParsedVmImageProperty.Get(moduleProject);

                // We need to clear old values first ...                                                
                ItemReference refInfo = moduleProject.GetRef();
                if (img != null)
                {
                    // Clears each VariableModel that has a node for this controller, so a variable
                    // missing from the saved document shows no value instead of a stale one.
                    foreach (VariableModel var in VariableManager.Current.Children.OfType<VariableModel>())
                    {
                        VariableValueNode v;
                        if (RuntimeInfoManager.Current.TryGetNode(var, refInfo, out v))
                        {
                            v.UpdateReadValue(VariableRuntimeInfo.NoValue, DateTime.MinValue);
                        }
                    }

                    // Now apply the values from the saved variables document ...
                    if (ItemProperties.DocumentProperty.Get(item) is SavedVariablesDocument sv)
                    {
					    // Before we attempt to read values from VarsIE, we have to ensure the variables are identical, otherwise we will get either some bogus values or exception ...
					    var validationResult = (await ValidateVariableCollectionTask.Bundle.InvokeAsync(CommandContext.CurrentToken, moduleProject, item).ConfigureAwait().Post()).TaskBundle.Result;

                        // A failed validation only shows the dialog; the loop below still runs,
                        // and each mismatching variable then reports its own error.
                        if (validationResult.IsError)
                        {
                            await new VarsCollectionValidation(validationResult).ShowAsync(GT._("Variables collection validation")).OnResult();
                        }
					    // One timestamp is taken for all values, so every restored node shows the
					    // same read time.
					    var timestamp = DateTime.Now;

                        foreach (KeyValuePair<IIdentifier, InitialValue> kvp in sv)
                        {
                            try
                            {
                                bool success = false;

                                // Saved keys are looked up in the current variable set; a key that
                                // is no longer there falls through to the "no longer exists"
                                // error.
                                var localVar = VariableManager.Current.Get(kvp.Key);
                                if (localVar != null)
                                {
	                                // Expansion is posted to the UI context rather than run here,
	                                // so it happens later on that thread and not necessarily
	                                // before the value update below.
	                                GlobalContext.UIContext.Post(s =>
	                                {
		                                ValueHelpers.ExpandAllChildren(localVar);
	                                }, null);

                                    // Builds a two-part identifier of the module name followed by
                                    // the saved key, which is used to find the variable's section
                                    // in the image.
                                    var varIdentifier = CasePreservingCompoundIdentifier.Create(CasePreservingIdentifier.Create(localVar.ModuleName), kvp.Key);
                                    var section = img.GetSectionByPath(null, varIdentifier);

                                    VariableValueNode node;
                                    if (section != null && RuntimeInfoManager.Current.TryGetNode(localVar, refInfo, out node))
                                    {
                                        var runtimeInfo = RuntimeInfoManager.Current.Get(moduleProject, localVar);
                                        // The section is cast to VariableSection; the node
                                        // receives the result of merging the image's initial value
                                        // with the saved value.
                                        var vs = (section as VariableSection).Initval;
                                        node.UpdateReadValue(RALROVO.SharkPLC.ImageParser.Utilities.InitValHelpers.MergeValues(vs, kvp.Value), timestamp);
                                        success = true;
                                    }
                                }
                                // success stays false when the variable, its image section or its
                                // runtime node is missing, and all three cases give the same
                                // error.
                                if (!success)
                                {
                                    CommonTaskHelpers.EmitError("", SH.Format(GT._("Variable '{0}' no longer exists"), kvp.Key.Value));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions are caught per variable, so one bad entry is reported
                                // and the remaining entries are still processed.
                                CommonTaskHelpers.EmitError("", SH.Format(GT._("Failed to process '{0}' variable ({1})"), kvp.Key.Value, ex.Message));
                            }
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Saves the channel's default-generated prototype to a ".hw" file the user chooses, with
		/// the dialog starting in the controller's definition stream directory.
		/// </summary>
		private static async void OnChannelExport_Executed(Item item, object parameter)
		{
			var controller         = item.ParentsFirstOrDefault("controller");
			var name               = item.GetName();
			var definitionDir      = ItemProperties.NearestDefinitionStreamDirectoryProperty.Get(controller);

            var fileDialog = await new SaveFileDialog()
            {
                Title = SH.Format(GT._("Export channel {0}"), name),
                DefaultExt = "hw",
                Filter = SH.Format(GT._("Hw definition file|*.{0}|All Files|*.*"), "hw"),
                InitialDirectory = definitionDir.WithoutExtendedPrefix(),
                FileName = name
            }.ShowAsync().OnResult();

            var fileName = fileDialog.FileName;
            // The prototype is built from the item, and GenerateDefault produces what is written;
            // the write goes through FileAccessLock.PerformActionSafe.
            var prototype = FactoryPrototype.Create(item);

            FileAccessLock.PerformActionSafe(new FileInfo(fileName), fs => prototype.GenerateDefault().SaveToStream(fs));
		}

		/// <summary>
		/// Loads a ".hw" file as a FactoryPrototype and adds an instance under the item only if the
		/// solution rules allow that child.
		/// </summary>
		private static async void OnChannelImport_Executed(Item item, object parameter)
		{
            var fileDialog = await new OpenFileDialog()
            {
                Title = SH.Format(GT._("Import channel {0}"), item.GetName()),
                DefaultExt = "hw",                
                Filter = SH.Format(GT._("Hw definition file|*.{0}|All Files|*.*"), "hw")
            }.ShowAsync().OnResult();

            var fileName = fileDialog.FileName;
			// The load is given exactly one file name, and every file gets the name "template".
			var importTask = await LoadTask.InvokeLoadMany(default(CancellationToken), typeof(FactoryPrototype), fi => "template", "http://dev.jalmedor.eu/shark-ide-2", new[] { fileName }).AsActivity().ConfigureAwait().Post();                

            // Import fails if any load subtask faulted, if nothing was loaded, or if the first
            // result is not a FactoryPrototype; only the first result is used.
            if (importTask.TaskBundle.Subtasks.Any(subtask => subtask.Task.IsFaulted) || importTask.TaskBundle.Result.Length == 0 || !(importTask.TaskBundle.Result[0] is FactoryPrototype))
            {
                MessageBox.Show(GT._("The file does not seem like a HW definition file, the import operation has failed"), GT._("Channel import failed"), MessageBoxButton.OK);
            }
            else
            {
                FactoryPrototype prototype = importTask.TaskBundle.Result[0] as FactoryPrototype;
                // The instantiated item is cloned, and the clone is the object that gets added.
                var newItem = prototype.Instantiate<Item>().CloneTyped();

                if (SolutionRules.IsValidChildItem(item, newItem))
                {
					item.Children.Add(newItem);
                }
                else
                {
                    // Maps the item type to the parent type it needs; any other type leaves the
                    // string empty.
                    string expectedContainerTypeId = string.Empty;
                    switch (newItem.TypeId)
                    {
                        case "device"   : expectedContainerTypeId = "channel";   break;
                        case "datapoint": expectedContainerTypeId = "device";    break;
                        case "channel"  : expectedContainerTypeId = "controller";break;
                    }

                    // Only a channel gets the "wrong place" message; a device or datapoint gets
                    // the "not supported" text, so the mapping above only shows for channels.
                    MessageBox.Show(newItem.IsItem("channel") ? 
                            SH.Format(GT._("The imported item is being added at a wrong place. The item represents a {0} and it must be added into a {1}"), newItem.TypeId, expectedContainerTypeId) : 
                            SH.Format(GT._("The imported item represents a {0} and that is not supported for now"), newItem.TypeId),
                        GT._("Channel import failed"),
                        MessageBoxButton.OK);
                }
            }
		}

		/// <summary>
		/// Device objects come from the command parameter when it is an object sequence, otherwise
		/// from the device selector dialog; a dialog closed without a value ends the command with
		/// no change.
		/// </summary>
		private static async void OnAddDevice_Executed(Item i_channel, object par)
		{
			List<object> an_objectList;

			if (par is IEnumerable<object> objects)
			{
				an_objectList = objects.ToList();
			}
			else
			{
				// The channel's communication protocol is given to the dialog, which uses it when
				// offering devices.
				var protocol = ChannelProperties.CommunicationProtocol.Get(i_channel);

				var ar_list = await new DeviceSelectorDialog(i_channel, protocol).ShowAsync(GT._("Add Library Device"));

				if (!ar_list.HasValue)
				{
					return;
				}

				an_objectList = ar_list.Value;
			}

			// Collects the devices added below, and this list becomes the command result.
			var ar_addedDevices = new List<Item>();

			// All property changes made while adding devices are grouped in one backing store
			// transaction.
			using (PropertyBackingStore.Current.CreateTransaction())
			{
				foreach (var devicePart in an_objectList)
				{
					// A plain "device" item is added as a prototype directly.
					if (devicePart is Item item && item.TypeId == "device")
					{
						AddDevicePrototype(i_channel, ar_addedDevices, item, out Item addedDevice, out string addedTypeId);
					}
					else if (devicePart is CompoundDevicePrototype)
					{
						// Each child of a compound prototype is looked up by prototype id; ids
						// that do not resolve, or that resolve to a non-device, are skipped.
						foreach (var childSetter in CompoundDevicePrototypeProperties.ChildPrototypesProperty.Get(devicePart))
						{
							var device = DevicePrototypeFactory.Current.GetDeviceByPrototypeId(childSetter.PrototypeRef);

							if (device != null && device.IsItem("device"))
							{
                                // The first Name setter's value becomes the device name during
                                // adding, so the loop below skips Name to avoid setting it a
                                // second time.
                                var name = childSetter.DeviceSetters.Where(setter => setter.Property.Equals(ItemProperties.NameProperty)).Select(p => p.Value as string).FirstOrDefault();

								AddDevicePrototype(i_channel, ar_addedDevices, device, out Item addedDevice, out string addedTypeId, name);

								foreach (var setter in childSetter.DeviceSetters)
								{
                                    if (!setter.Property.Equals(ItemProperties.NameProperty))
                                    {
                                        setter.Property.Set(addedDevice, setter.Value);
                                    }
								}

								// Parameter setters apply to the device's DeviceParameters object,
								// not to the device item itself.
								if (childSetter.DeviceParametersSetters.Length > 0)
								{
									var deviceParameters = DeviceProperties.DeviceParameters.Get(addedDevice);
									foreach (var setter in childSetter.DeviceParametersSetters)
									{
										setter.Property.Set(deviceParameters, setter.Value);
									}
								}
							}
						}
					}
					else
					{
						// The channel's LinkProtocol configuration is set only around the factory
						// call and is restored right after it.
						var backup       = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, i_channel);
						var addedDevice1 = (Item)m_Factory.Create("device", ItemProperties.NameProperty, "Device");
						ConfigurationHelpers.RestoreBackedUpConfiguration(backup);
					}
				}
			}

			// Runs after the transaction is disposed and records the list even when it is empty,
			// for example when the dialog returned no devices.
			AddCommandContract.SetOrOverwriteResult(i_channel, ar_addedDevices);
		}

        private static async void OnAutoConfigureCancel_Executed(Item item, object par)
        {
            // Saves only when RenameCommandContract reports the rename as valid; otherwise the
            // command does nothing.
            if (RenameCommandContract.IsRenameValid)
            {
                await ApplicationModel.Definitions.Commands.BaseCommands.Save.InvokeIfCan();
            }
        }
    }
}

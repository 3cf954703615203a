/*
 * Defines two OneWire commissioning commands and the module start-up that registers the PlatformIO
 * editor view. Both commands run a two-stage wizard: a detection progress dialog, then a dialog of
 * found sensors. One DetectOneWireResult carries the target item and what the dialogs collect. The
 * detect command, run on a channel, builds a new device from a copy of each chosen sensor's
 * prototype and regenerates the channel. The assign command, run on a device, writes the selected
 * sensor's address, CRC and family code into that device's link parameters.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal static class PlatformIOCommandImpl
	{
		private static Factory m_Factory = Factory.Current;

		/// <summary>Detect OneWire sensors command implementation.</summary>
		[ItemDefinition]
		[Definition("channel")]
		private static IDefinitionChunk m_DetectOneWireSensorsCommandImplementation = ItemCommandDefinition.Create<Item, object>(PlatformIOCommands.DetectOneWireSensors, async (x, par) =>
		{
			// initRes is captured by the stage callback, so both dialogs read and fill this same
			// object.
			DetectOneWireResult initRes = new DetectOneWireResult() { Endpoint = x };

			// The stage callback gets the previous dialog: null yields the progress stage, the
			// progress dialog yields the found list, and anything after that returns null to end
			// the wizard. GetValueOrDefault turns a missing result into null, which skips all
			// changes below.
			DriverCommandCommissioningResult res = (await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Detect OneWire Sensors"), initRes, (prev, result) =>
			{
				if (prev == null)
					return PrevNextDialogLogic.CreateStage(new DetectOneWireProgressDialog(initRes), true);
				if (prev is DetectOneWireProgressDialog)
					return PrevNextDialogLogic.CreateStage(new DetectOneWireFoundDialog(initRes, false), false, true, 2);
				return null;
			})).GetValueOrDefault();

			if (res != null)
			{
				DetectOneWireResult dwRes = res as DetectOneWireResult;

				if (dwRes.DetectedSensors != null)
				{
					// The configuration switch, the device generation and the restore all happen
					// inside one backing-store transaction.
					using (PropertyBackingStore.Current.CreateTransaction())
					{
						// The channel's configuration is switched for the link protocol property
						// while devices are generated. The returned previous configuration is kept
						// so it can be put back afterwards.
						Item prevCfg = ConfigurationHelpers.SetConfigurationForProperty(Definitions.SolutionModel.ChannelProperties.LinkProtocol, dwRes.ItemChannel);

						Definitions.SolutionModel.GenerateChannelDevices gen = new Definitions.SolutionModel.GenerateChannelDevices() { Channel = dwRes.ItemChannel };

						foreach (OneWireSensor sensor in dwRes.DetectedSensors)
						{
							// Only sensors marked for import that have a prototype become devices.
							// A failed import returns null and is skipped, so the channel is
							// generated with the remaining ones.
							if (sensor.Import && sensor.SelectedPrototype != null)
							{
								string deviceName;
								Item dev = ImportModule(sensor, out deviceName);
								if (dev != null)
									gen.CompleteDevicesToAdd.Add(new Definitions.SolutionModel.CompleteDevice(deviceName, dev));
							}
						}

						await Definitions.SolutionModel.ChannelHelpers.GenerateChannel(gen);

						// The restore runs synchronously on the UI context, after GenerateChannel
						// has finished and before the transaction is disposed.
						GlobalContext.UIContext.SendInContext(state => ConfigurationHelpers.RestoreBackedUpConfiguration(prevCfg), null);
					}
				}
			}
		}, (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<System.Windows.Input.RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());

		/// <summary>Import module definition.</summary>
		private static Item ImportModule(OneWireSensor module, out string deviceName)
		{
			// Assigned first so the out value is an empty string on every failure path.
			deviceName = string.Empty;

			try
			{
				// A null prototype is reported as an error below and yields no device.
				Item proto = Definitions.SolutionModel.DevicePrototypeFactory.Current.ProceedWithFullLoadIfRequired(module.SelectedPrototype);
				if (proto != null)
				{
					// Copying means the device's link parameters can be changed without touching
					// the prototype item.
					Item dev = Factory.Current.DeepCopyItem(proto);
					PlatformIODeviceParameters devParams = (PlatformIODeviceParameters)Definitions.SolutionModel.DeviceProperties.DeviceParameters.Get(dev);
					DeviceOneWireLinkParameters linkParams = (DeviceOneWireLinkParameters)Definitions.SolutionModel.DeviceProperties.DeviceLinkParameters.Get(dev);
					// The detected address and CRC tie this copy to one physical sensor.
					DeviceOneWireLinkParameters.DeviceAddressProperty.Set(linkParams, module.Address);
					DeviceOneWireLinkParameters.CrcCodeProperty.Set(linkParams, module.Crc);
					deviceName = ItemProperties.NameProperty.Get(dev);
					// The device keeps the prototype's id as a reference to the prototype it came
					// from.
					Definitions.SolutionModel.DeviceProperties.PrototypeRef.Set(dev, Definitions.SolutionModel.DevicePrototypeProperties.PrototypeIdProperty.Get(proto));

					return dev;
				}
				else
				{
					// Example: address 0x1A2B and family 0x28 format as "0x001A2B" and "0x28",
					// padded to six and two hex digits.
					Tasks.CommonTaskHelpers.EmitError(GT._("Onewire detect"), SH.Format(GT._("Device prototype for sensor 0x{0:X6}, family 0x{1:X2} not found"), module.Address, module.FamilyId));
				}
			}
			catch (Exception)
			{ }

			// Reached when the prototype is missing or any step above throws. The exception is
			// dropped without a report, and the caller skips the null.
			return null;
		}

		/// <summary>Assign OneWire sensors command implementation.</summary>
		[ItemDefinition]
		[Definition("device")]
		private static IDefinitionChunk m_AssignOneWireSensorsCommandImplementation = ItemCommandDefinition.Create<Item, object>(PlatformIOCommands.AssignOneWireSensors, async (x, par) =>
		{
			DetectOneWireResult initRes = new DetectOneWireResult() { Endpoint = x };

			// This uses the same two stages as detection, but the completion callback below
			// updates the existing device instead of adding devices.
			CommandImplCommon.ExecuteCommissioningCommandAsync(GT._("Attach a OneWire Sensor"), initRes, (prev, result) =>
			{
				if (prev == null)
					return PrevNextDialogLogic.CreateStage(new DetectOneWireProgressDialog(initRes), true);
				if (prev is DetectOneWireProgressDialog)
					return PrevNextDialogLogic.CreateStage(new DetectOneWireFoundDialog(initRes, true));
				return null;
			}, null, async (res) =>
			{
				// The result is the initRes object filled by the dialogs. The selected sensor is
				// written into the device x that the command was invoked on.
				DetectOneWireResult dwRes = res as DetectOneWireResult;

				if (dwRes.DetectedSensors != null)
				{
					// The writes are grouped in a lookup transaction on the global lookup. With no
					// selected sensor, nothing changes.
					using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
					{
						if (dwRes.SelectedSensor != null)
						{
							PlatformIODeviceParameters devParams = (PlatformIODeviceParameters)Definitions.SolutionModel.DeviceProperties.DeviceParameters.Get(x);
							DeviceOneWireLinkParameters linkParams = (DeviceOneWireLinkParameters)Definitions.SolutionModel.DeviceProperties.DeviceLinkParameters.Get(x);
							DeviceOneWireLinkParameters.DeviceAddressProperty.Set(linkParams, dwRes.SelectedSensor.Address);
							DeviceOneWireLinkParameters.CrcCodeProperty.Set(linkParams, dwRes.SelectedSensor.Crc);
							// The family code is written here along with the address and CRC, so
							// the device matches the sensor on all three fields.
							DeviceOneWireLinkParameters.FamilyCodeProperty.Set(linkParams, dwRes.SelectedSensor.FamilyId);
						}
					}
				}

			});
		}, (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<System.Windows.Input.RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());
	}

	/// <summary>Module initialization.</summary>
	internal class Module : IModule
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			RALROVO.Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

			// PlatformIOEditor is registered under the same view name for the three keys
			// Array_device, Array_group and Array_datapoint.
			ViewsManager.RegisterView<object[], PlatformIOEditor>("AssignableProperties_PlatformIO", "Array_device");
			ViewsManager.RegisterView<object[], PlatformIOEditor>("AssignableProperties_PlatformIO", "Array_group");
			ViewsManager.RegisterView<object[], PlatformIOEditor>("AssignableProperties_PlatformIO", "Array_datapoint");
		}
	}
}

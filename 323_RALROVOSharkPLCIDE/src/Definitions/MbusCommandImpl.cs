/*
 * Registers two channel commands for M-Bus meters. One runs a wizard that probes a single meter
 * and generates a device from the variables the user picks. The other scans the bus, probes each
 * selected meter in turn and then generates all of them. Both hand a stage callback to
 * CommandImplCommon.ExecuteAdvancedCommissioningAsync. The callback gets the dialog just finished
 * and returns the next stage, or null to end. Every stage reads and fills one shared result
 * object, and meters become devices either by copying a matching prototype (ImportMeter) or by
 * building groups and data points (CreateMbusMeterFromDialogResult).
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Rpc.MbusTasks;
using Task = System.Threading.Tasks.Task;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	static class MbusCommandImpl
	{
		/// <summary>
		/// Cached once when the class initialises; ImportMeter uses it to deep-copy prototype
		/// items.
		/// </summary>
		static Factory m_Factory = Factory.Current;

		/// <summary>
		/// Create-meter command on a channel item; it can execute only in the default editing mode,
		/// and only while an internal activity is active or no RoutedCommand keyed activity is
		/// running.
		/// </summary>
		[ItemDefinition]
		[Definition("channel")]
		static IDefinitionChunk m_CreateMbusDeviceCommandImplementation = ItemCommandDefinition.Create<Item, object>(MbusCommands.CreateMbusMeter, async (x, par) =>
		{
			ExploreMbusMeterResult result = new ExploreMbusMeterResult { Endpoint = x };
			// The stages run address entry, then probing, then the found-variables list, and all
			// of them share the same result, so the probe sees the address that was entered.
			DriverCommandCommissioningResult r = (await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Create meter"), result, (prev, res) =>
			{
				if (prev == null)
				{
					return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new ExploreMbusMeterAddressDialog(result));
				}
				else if (prev is ExploreMbusMeterAddressDialog)
				{
					return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new ExploreMbusMeterProgressDialog(result, false), true);
				}
				else if (prev is ExploreMbusMeterProgressDialog)
				{
					return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new ExploreMbusMeterFoundDialog(result), false, true, 2);
				}

				// Any other previous stage ends the wizard.
				return null;
			})).GetValueOrDefault();

			// Nothing is generated when the wizard yields no result or a result of another type.
			if (r != null)
			{
				if (r is ExploreMbusMeterResult resultMbus)
				{
					// Null when no explored variable is marked for import, in which case the
					// channel is left unchanged.
					var k = CreateMbusMeterFromDialogResult(resultMbus);
					if (k != null)
					{
						await ChannelHelpers.GenerateChannel(new GenerateChannelDevices()
						{
							Channel = resultMbus.ItemChannel,
							Devices = { k }
						});
					}
				}
			}
		}, delegate { return (InternalActivityContext.IsActive || !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()) && EditingModes.Default.IsCurrent(); });

		/// <summary>
		/// Builds a device by copying the prototype whose manufacturer, version and medium all
		/// equal the detected meter's, then writes that meter's addresses into the copy; any
		/// exception is caught and the method returns null.
		/// </summary>
		private static Item ImportMeter(DetectMbusMeterResult result, ExploreMbusMeterResult meter)
		{
			try
			{
				var prototypeItem = DevicePrototypeFactory.Current.GetDeviceWithVersion(MbusProtocol.Key, (proto) =>
				{
					var par = DeviceProperties.DeviceParameters.Get(proto) as MbusDeviceParameters;
					return MbusDeviceParameters.ManufacturerProperty.Get(par) == meter.Manufacturer &&
						   MbusDeviceParameters.VersionProperty.Get(par) == meter.Version &&
						   MbusDeviceParameters.MediumProperty.Get(par) == meter.Medium;
				}, uint.MaxValue);

				if (prototypeItem != null)
				{
					var importedItem = m_Factory.DeepCopyItem(prototypeItem);
					// Stores the source prototype's id on the copy so the device stays linked to
					// its prototype.
					DeviceProperties.PrototypeRef.Set(importedItem, DevicePrototypeProperties.PrototypeIdProperty.Get(prototypeItem));

					var p = (MbusDeviceParameters)DeviceProperties.DeviceParameters.Get(importedItem);
					// The addressing mode comes from the whole search's address type, not from the
					// individual meter.
					MbusDeviceParameters.UseSecondaryAddressProperty.Set(p, result.AddressType == MbusAddressType.Secondary);
					MbusDeviceParameters.PrimaryMeterAddressProperty.Set(p, meter.Address);
					MbusDeviceParameters.SecondaryMeterAddressProperty.Set(p, (uint)meter.IdentNr);

					return importedItem;
				}
				else
				{
					// With no matching prototype an error naming the meter's address is emitted
					// and null is returned.
					Tasks.CommonTaskHelpers.EmitError(
						GT._("M-Bus detect"),
						SH.Format(GT._("Device prototype for module {0} not found"), meter.Address));
				}
			}
			catch (Exception ex)
			{
			}

			return null;
		}

		/// <summary>
		/// Returns null when the meter has no explored variables or none is marked Import;
		/// otherwise the device is named from the primary address, so address 5 gives "Meter_5".
		/// </summary>
		static GeneratedDevice CreateMbusMeterFromDialogResult(ExploreMbusMeterResult result)
		{
			if (result.AvailableVariables != null)
			{
				// Stops at the first variable marked Import, since one is enough to generate.
				bool shouldGenerate = false;
				foreach (var v in result.AvailableVariables)
				{
					shouldGenerate |= v.Import;
					if (shouldGenerate) break;
				}

				if (shouldGenerate)
				{
					var generatedDevice = new GeneratedDevice("Meter_" + result.Address.ToString());
					var parameters = new MbusDeviceParameters();
					MbusDeviceParameters.PrimaryMeterAddressProperty.Set(parameters, result.Address);
					MbusDeviceParameters.SecondaryMeterAddressProperty.Set(parameters, (uint)result.IdentNr);
					MbusDeviceParameters.ManufacturerProperty.Set(parameters, result.Manufacturer);
					MbusDeviceParameters.VersionProperty.Set(parameters, result.Version);
					MbusDeviceParameters.MediumProperty.Set(parameters, result.Medium);
					MbusDeviceParameters.UseSecondaryAddressProperty.Set(parameters, result.AddressType == MbusAddressType.Secondary);

					// A new group starts whenever an imported variable's telegram number differs
					// from the previous imported one's, so telegram numbers 1,1,2,1 give three
					// groups: [1,1], [2], [1].
					GeneratedGroup grp = null;
					int lastTelegramNo = -1;
					int maxTelegramNo = 0;

					foreach (var r in result.AvailableVariables)
					{
						if (r.Import)
						{
							if (lastTelegramNo != r.TelegramNumber)
							{
								// Each group polls one telegram with a variable-structure
								// response, a 1500 ms timeout and no value offset.
								grp = new GeneratedGroup("Group");
								if (grp != null)
								{
									var p = new MbusGroupParameters();

									grp.Properties.AddRange(new object[] 
									{
										DataPointProperties.GroupParameters, p
									});

									MbusGroupParameters.ResponseStructureProperty.Set(p, RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mbus.MbusCommunicationType.VariableStructure);
									MbusGroupParameters.ResponseTimeoutProperty.Set(p, TimeSpan.FromMilliseconds(1500));
									MbusGroupParameters.TelegramNoProperty.Set(p, r.TelegramNumber);
									MbusGroupParameters.UseOffsetForValuesProperty.Set(p, false);

									DataPointProperties.GroupParameters.Set(grp, p);
									generatedDevice.Groups.Add(grp);
								}
							}

                            lastTelegramNo = r.TelegramNumber;
                            if (r.TelegramNumber > maxTelegramNo)
                            {
								maxTelegramNo = r.TelegramNumber;
							}
							// The data point name comes from the variable's "%v" template.
							GeneratedDatapoint dp = new GeneratedDatapoint(r.ToStringWithTemplate("%v"));
							if (dp != null)
							{
								var p = new MbusDataPointParameters();
                                // grp is never null here, because lastTelegramNo starts at -1 and
                                // the first imported variable therefore always creates a group.
                                grp.DataPoints.Add(dp);

								MbusDataPointParameters.DifVifProperty.Set(p, r.DifVifAsAstring);
								// The record offset is cast to byte, so only its low 8 bits are
								// kept.
								MbusDataPointParameters.OffsetProperty.Set(p, (byte)r.RecordOffset);
								MbusDataPointParameters.ParseVifProperty.Set(p, true);

								LibraryElementReference t = null;
								// Integer and BCD fields up to 8 digits map to DINT when the value
								// multiplier is whole within 1e-6, or to REAL otherwise;
								// multiplier 10 gives DINT and 0.01 gives REAL. BCD12 maps to LINT
								// or LREAL by the same test, Real32 maps to REAL, and NoData or
								// Special leave the type null.
								switch (r.DataType)
								{
									case Tasks.MbusDataField.Int8:
									case Tasks.MbusDataField.Int16:
									case Tasks.MbusDataField.Int24:
									case Tasks.MbusDataField.Int32:
									case Tasks.MbusDataField.Int48:
									case Tasks.MbusDataField.Int64:
									case Tasks.MbusDataField.BCD2:
									case Tasks.MbusDataField.BCD4:
									case Tasks.MbusDataField.BCD6:
									case Tasks.MbusDataField.BCD8:
										if (Math.Abs((int)r.ValueMultiplier - r.ValueMultiplier) < 1e-6)
										{
											t = LibraryElementReference.Create(ElementaryType.Dint);
										}
										else
										{
											t = LibraryElementReference.Create(ElementaryType.Real);
										}
										break;

									case Tasks.MbusDataField.BCD12:
										if (Math.Abs((int)r.ValueMultiplier - r.ValueMultiplier) < 1e-6)
										{
											t = LibraryElementReference.Create(ElementaryType.Lint);
										}
										else
										{
											t = LibraryElementReference.Create(ElementaryType.Lreal);
										}
										break;

									case Tasks.MbusDataField.Real32:
										t = LibraryElementReference.Create(ElementaryType.Real);
										break;

									case Tasks.MbusDataField.NoData:
										break;

									case Tasks.MbusDataField.Special:
										break;
								}

								// The note attached to each data point is built from the
								// variable's descriptive template.
								var doc = r.ToStringWithTemplate("%d(%F/%s/%t/%u) %e");
								dp.Properties.AddRange(new object[] 
								{
									DataPointProperties.DataPointParameters, p, ItemProperties.NoteProperty, doc,
									DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn, DataPointProperties.TypeProperty, t
								});
							}
						}
					}

					// Device parameters are attached only after every group and data point has
					// been built.
					generatedDevice.Properties.AddRange(new object[]
					{
						DeviceProperties.DeviceParameters, parameters
					});

					return generatedDevice;
				}
			}

			return null;
		}

		[ItemDefinition]
		[Definition("channel")]
		static IDefinitionChunk m_SearchForMetersCommandImplementation = ItemCommandDefinition.Create<Item, object>(MbusCommands.SearchForMeters, async (x, par) =>
		{
			DetectMbusMeterResult result = new DetectMbusMeterResult { Endpoint = x };
			// After the address, scan and found-list stages, IndexForCreatedMeter acts as a
			// cursor: first each meter marked Create is probed, then the explored meters are shown
			// one at a time.
			DriverCommandCommissioningResult r = (await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Search For M-Bus Meters"), result, (prev, res) =>
			{
				if (prev == null)
				{
					return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new DetectMbusMeterAddressDialog(result));
				}
				else if (prev is DetectMbusMeterAddressDialog)
				{
					return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new DetectMbusMeterProgressDialog(result), true);
				}
				else if (prev is DetectMbusMeterProgressDialog)
				{
					return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new DetectMbusMeterFoundDialog(result), false, true, 2);
				}
				else if (prev is DetectMbusMeterFoundDialog || prev is ExploreMbusMeterProgressDialog)
				{
					if (prev is DetectMbusMeterFoundDialog)
					{
						// Leaving the found list resets the cursor to -1, so the probe search
						// starts at index 0.
						result.IndexForCreatedMeter = -1;
					}

					bool shouldProbe = false;
					// Finds the next meter after the cursor marked Create; with Create flags
					// [F,T,T] the probes run for index 1, then index 2, and after that the show
					// phase begins.
					for (int i = result.IndexForCreatedMeter + 1; i < result.Meters.Length; i++)
					{
						if (result.Meters[i].Create)
						{
							shouldProbe = true;
							result.IndexForCreatedMeter = i;
							break;
						}
					}

					if (shouldProbe)
					{
						return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new ExploreMbusMeterProgressDialog(result.Meters[result.IndexForCreatedMeter], true), true);
					}
					else
					{
						var shouldShow = false;
						// Once every selected meter has been probed, the cursor rewinds and the
						// first created meter that has explored variables is shown.
						result.IndexForCreatedMeter = 0;
						for (int i = result.IndexForCreatedMeter; i < result.Meters.Length; i++)
						{
							if (result.Meters[i].Create && (result.Meters[i].AvailableVariables != null))
							{
								shouldShow = true;
								result.IndexForCreatedMeter = i;
								break;
							}
						}

						if (shouldShow)
						{
							return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new ExploreMbusMeterFoundDialog(result.Meters[result.IndexForCreatedMeter]));
						}
					}
				}
				else if (prev is ExploreMbusMeterFoundDialog)
				{
					// Moves on to the next created meter with explored variables; when none is
					// left, null ends the wizard.
					bool shouldShow = false;
					for (int i = result.IndexForCreatedMeter + 1; i < result.Meters.Length; i++)
					{
						if (result.Meters[i].Create && (result.Meters[i].AvailableVariables != null))
						{
							shouldShow = true;
							result.IndexForCreatedMeter = i;
							break;
						}
					}

					if (shouldShow)
					{
						return PrevNextDialogLogic.CreateStage<DriverCommandCommissioningResult>(new ExploreMbusMeterFoundDialog(result.Meters[result.IndexForCreatedMeter]));
					}
				}

				return null;
			})).GetValueOrDefault();

			if (r != null)
			{
				await ProcessFoundMeters(r as DetectMbusMeterResult);
			}

		}, delegate { return (InternalActivityContext.IsActive || !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()) && EditingModes.Default.IsCurrent(); });

		/// <summary>
		/// Turns the search result into channel devices inside one backing-store transaction:
		/// meters marked Import are copied from prototypes and named from medium and address, while
		/// meters marked only Create are built from their explored variables.
		/// </summary>
		static async Task ProcessFoundMeters(DetectMbusMeterResult result)
		{
			if (result.Meters != null)
			{
				var backingStore = PropertyBackingStore.Current;
				using (var tran = backingStore.CreateTransaction())
				{
					// Sets the configuration for the channel's link protocol while devices are
					// built, and keeps the previous one so it can be restored.
					var prevCfg = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, result.ItemChannel);

					GenerateChannelDevices generated = new GenerateChannelDevices();
					generated.Channel = result.ItemChannel;

					foreach (var r in result.Meters)
					{
						// Import takes precedence, so a meter marked both Import and Create is
						// only imported.
						if (r.Import)
						{
							var meter = ImportMeter(result, r);
							if (meter != null)
							{
								generated.CompleteDevicesToAdd.Add(new CompleteDevice(SH.Format("{0}_{1}", r.Medium.ToString(), r.Address), meter));
							}
						}
						else
						{
							if (r.Create)
							{
								var meter = CreateMbusMeterFromDialogResult(r);
								if (meter != null)
								{
									generated.Devices.Add(meter);
								}
							}
						}
					}

					await ChannelHelpers.GenerateChannel(generated);

					// The saved configuration is restored through the UI context after generation,
					// still inside the transaction scope.
					GlobalContext.UIContext.SendInContext((state) =>
					{
						ConfigurationHelpers.RestoreBackedUpConfiguration(prevCfg);
					}, null);
				}
			}
		}
	}
}

/*
 * Adds the uPLC internal bus to the setup image of Linux iCIO-205 controllers as a single Modbus
 * RTU serial channel. Deploy checks the channel's devices and groups, maps each data point to a
 * register range and records each group's first and last range in m_GroupRanges. It also stores
 * each device's initial configuration in m_DeviceDefinitions, which GetAnalogInputSettings then
 * merges. The CreateGroupAddress and CreateVariableAddress overrides read m_GroupRanges, so they
 * return addresses only for groups that Deploy recorded. Any error sets ContainsError, and Deploy
 * then returns null instead of a channel section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using GT=RALROVO.Core.Gettext.GT;
using Items=RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties;
using RALROVO.SharkPLC.IDE.HwTools;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	
	internal static class SetupImageIcio2xx {

	/// <summary>
	/// Runs in the setup-image step, which is declared to depend on the recompile step.
	/// </summary>
	[Task(Tasks.DeployTask.DeploySetupImage, pTaskDependsOn:Tasks.DeployTask.DeployRecompileCode)]
	private static void SetupUPLCInternalBus(DeployTaskParameters deployParams)
	{
		// Controllers on any other platform get no internal bus section at all.
		if(PlatformsManager.Current.Get(deployParams.Controller) != CaldelioPlatform.LinuxIcio205_Platform)
			return;
			try
			{
		Icio2xxInternalBusDeploy helper = new(deployParams);
                // Deploy can report problems through ContainsError as well as through exceptions,
                // so callers check both.
                deployParams.Image.RealTimePartitionCommunications.AddChannels(helper.Deploy());
			}
			catch (RealTimeChannelSetupImageException exc)
			{
				// Exceptions are turned into a trace message plus ContainsError, so the deploy
				// task itself keeps going.
				DeployTask.EmitTrace(deployParams.Controller,GT._("uPLCInternalBus deploy error: {0}"),exc.Message);
				deployParams.ContainsError = true;
			}
			catch (Exception exc)
			{
				DeployTask.EmitTrace(deployParams.Controller,GT._("uPLCInternalBus deploy unhandled exception: {0}"),exc.Message);
				deployParams.ContainsError = true;
			}
	}

		/// <summary>
		/// Where one variable sits in the module's register map: a register span, plus byte and bit
		/// position relative to that register.
		/// </summary>
		public struct ModbusRange 
		{
		    public UInt16 Register;
		    public byte RegisterCount;
		    // offset of this part of variable in [bytes]
		    public byte DataOffset;
		    // bit position of this part of variable inside a [byte]
		    public byte BitOffset;
		    // length of this part of variable in [bytes]
		    public byte Length;
		}
		/// <summary>
		/// The lowest-starting and highest-ending ranges among a group's data points; together they
		/// bound the registers the group transfers.
		/// </summary>
		public struct GroupRange
		{
		    public ModbusRange FirstRange;
		    public ModbusRange LastRange;
		}

	internal class Icio2xxInternalBusDeploy: RealTimeChannelDeployHelper {

		/// <summary>
		/// Modbus unit id of the internal module; used both for the device address and in every
		/// group address.
		/// </summary>
		private const int InternalModuleDeviceAddress = 1;
		private const int ModuleStatusRegister = 2;
		
		/// <summary>
		/// Not used by the code here.
		/// </summary>
		private const UInt16 EnableSWResetMask = 0x0002;   /* Bit in Module Status Register */
		private const UInt16 EnableEEPromWriteMask = 0x0001;   /* Bit in Module Status Register */

		/// <summary>
		/// Each of these registers packs four 4-bit analog input type settings.
		/// </summary>
		private const int AiRange1234Register = 4;/* Input config register for internal ai 1-4 */
		private const int AiRange5678Register = 5;/* Input config register for internal ai 5-8 */
	
		private const int DigitalInputCount = 8;
		private const int DigitalInputRegister = 16;

		private const int AnalogInputCount = 8;
		private const int AnalogInputStartRegister = 17;
		private const int DigitalOutputCount = 8;
		/// <summary>
		/// All eight digital outputs share this one register, one bit each; the same holds for the
		/// digital inputs in register 16.
		/// </summary>
		private const int DigitalOutputRegister	= 9;
		private const int AnalogOutputCount = 6;
		private const int AnalogOutputStartRegister = 10;

		private const int CounterCount = 8;
		/// <summary>
		/// Each counter takes two registers, so counter n starts at 25 + 2n.
		/// </summary>
		private const int CounterStartRegister = 25;
		
		private const int SwResetRegister = 1001;

		private const int MaxTelegramDurationMs	= 70;           /* max. time for one telegram with max. length */
		/// <summary>
		/// 5 × 70 ms, which gives 350 ms.
		/// </summary>
		private const int MaxCommisioningTelegramDurationMs	= MaxTelegramDurationMs * 5;           /* max. time for one telegram with max. length */
		private const int PauseBetweenTelegramsMs = 0;	/* min. time between telegrams */
	    private const bool IntegrationMode = false;	/* default value - not supported by iCIO-2xx*/
	    private const bool SyncMode = false;			/* not used - not supported by iCIO-2xx */

		/// <summary>
		/// Device → configuration address → sub-key → value; GetAnalogInputSettings reads address
		/// 0x0200+i, sub-key 0, for analog input i.
		/// </summary>
		private Dictionary<Items.Item, Dictionary<int, Dictionary<Byte, UInt16>>> m_DeviceDefinitions = new ();
		/// <summary>
		/// Filled only for groups with at least one resolvable data point; the address overrides
		/// return null for any group missing here.
		/// </summary>
		private Dictionary<Items.Item, GroupRange> m_GroupRanges = new ();

        public Icio2xxInternalBusDeploy(DeployTaskParameters deployParams) 
			: base(UPLCInternalBusLinkProtocol.Key,UPLCInternalBusProtocol.Key,deployParams)
        {}

		/// <summary>
		/// Example: group first=17 and last=24 with count 1; a counter at register 25 gives 25 &lt;
		/// 25, which is false, so no overlap, while an analog input at register 24 overlaps.
		/// </summary>
		private static bool IsOverlapped(GroupRange groupRange, ModbusRange range) {
		    // A range at or below the group's first register overlaps when its end passes that
		    // start; otherwise it overlaps when it starts before the group's last register ends.
		    // The end comparison is strict, so a range that ends exactly where the group begins
		    // does not count as overlapping.
		    return range.Register <= groupRange.FirstRange.Register ?
		        (range.Register + range.RegisterCount > groupRange.FirstRange.Register) :
		        (range.Register < groupRange.LastRange.Register + groupRange.LastRange.RegisterCount);
		}

		/// <summary>
		/// Fixed settings for the internal link; nothing here comes from the channel's project
		/// properties.
		/// </summary>
		private static SerialPortParameters CreateInternalBusParameters()
		{
			return new SerialPortParameters()
			{
				CommPortNumber = 2,
				BaudRate = 460800,
				DataBits = 8,
				Parity = Parity.None,
				StopBits = StopBits.One,
				Mode = SerialPortMode.Mode232,
				FlowControl = SerialPortFlowControl.None
			};
		}

		public override ChannelSection[] Deploy()
		{
			var activeChannels = m_StructuresContainer.Channels.Where(x => EnabledProperty.Get(x)).ToArray();
			
			// With more than one enabled channel nothing is built, and the error is reported once.
			if (activeChannels.Length > 1)
			{
				DeployTask.EmitError(m_DeployParams.Controller, new RALROVO.ApplicationModel.Infrastructure.Document.Item[0],
					GT._("Only one enabled uPLC Internal bus channel allowed for controller"));
				m_DeployParams.ContainsError = true;
				return null;
			}

			if (activeChannels.Length == 0)
			{
				return new ChannelSection[0];
			}

			List<ChannelSection> channelConfigs = new();
			// From here on, exactly one enabled channel is handled.
			var channel = activeChannels[0];

			if (!m_StructuresContainer.Devices.TryGetValue(channel, out var devices)) {
				return channelConfigs.ToArray();
			}
		
			List<Items.Item> writeGroups = new();

			foreach (var device in devices) 
			{
				// Built for every device, enabled or not, because the analog input merge reads all
				// of them. Dictionary.Add throws if the same device item shows up twice.
				Dictionary<int, Dictionary<Byte, UInt16>> settingsDict = InternalBusSetupImageHelpers.CreateModuleInitialConfiguration(m_DeployParams.Controller, channel, device);
				m_DeviceDefinitions.Add(device, settingsDict);
			
				// Disabled devices add no group ranges, so their groups later get no group or
				// variable addresses.
				if (EnabledProperty.Get(device) && m_StructuresContainer.Groups.TryGetValue(device, out var groups)) {
					foreach (var group in groups) {
						if (m_StructuresContainer.DataPoints.TryGetValue(group, out var datapoints)) {
							// Marks whether firstRange/lastRange hold real data; groups whose data
							// points all fail to resolve are never recorded.
							bool firstValue = false;
							ModbusRange firstRange, lastRange;
							firstRange = lastRange = new ModbusRange();

							foreach (var datapoint in datapoints) {
								var dp = (UPLCInternalBusDataPointParameters)DataPointProperties.DataPointParameters.Get(datapoint);
					
								if (!TryGetRegister(dp, out var range)) 
								{
									DeployTask.EmitError(m_DeployParams.Controller, new RALROVO.ApplicationModel.Infrastructure.Document.Item[]{device, datapoint},
										SH.Format(GT._("Unknown variable {0}[{1}]"),
										UPLCInternalBusDataPointParameters.DataTypeProperty.Get(dp).GetLocalized(),
										UPLCInternalBusDataPointParameters.ElementNumberProperty.Get(dp)));
									m_DeployParams.ContainsError = true;
									// An unresolvable data point is left out of the group's range,
									// but the error stops the deploy later.
									continue;
					            }

								if (!firstValue) {
									firstRange = lastRange = range;
									firstValue = true;
								} else {
									// Picks the lowest register; on an equal register the lower
									// bit wins. Two digital outputs in register 9 with bits 2 and
									// 5 keep bit 2 as first.
									if (range.Register <= firstRange.Register) 
									{
										if ((range.Register < firstRange.Register || range.BitOffset < firstRange.BitOffset)) {
											firstRange = range;
										}
									}
									// Picks the highest end register (Register + RegisterCount);
									// on an equal end the higher bit wins.
									if (range.Register + range.RegisterCount >= lastRange.Register + lastRange.RegisterCount) 
									{
										if ((range.Register + range.RegisterCount > lastRange.Register + lastRange.RegisterCount) || (range.BitOffset > lastRange.BitOffset)) {
											lastRange = range;
										}
									}
								}
								// A write-only data point must not share a register with an
								// earlier write-only group on this channel, across devices too,
								// since WriteMultipleRegisters writes whole registers. The current
								// group is added to writeGroups only after its loop ends, so it is
								// never checked against itself.
								if (GroupTypeProperty.Get(group) == GroupTypeEnum.WriteOnly) {
									foreach (var g in writeGroups) {
									    if (!m_GroupRanges.ContainsKey(g))
					                        continue;
                                        GroupRange groupRange = m_GroupRanges[g];
										if (IsOverlapped(groupRange, range)) {
											// Used to tell apart a clash with a group on this same
											// device from a clash with a group on another device.
											Items.Item parent = g.ParentsAndSelfFirstOrDefault("device");
											if (parent != device) {
												DeployTask.EmitError(m_DeployParams.Controller, new RALROVO.ApplicationModel.Infrastructure.Document.Item[]{channel, device, datapoint},
													SH.Format(GT._("'{0}' must be placed in write group '{1}' (on device '{2}')"),
													datapoint.GetName(),g.GetName(),parent?.GetName()));
											} else {
												DeployTask.EmitError(m_DeployParams.Controller, new RALROVO.ApplicationModel.Infrastructure.Document.Item[]{channel, device, datapoint},
													SH.Format(GT._("'{0}' must be placed in write group '{1}'"),
													datapoint.GetName(),g.GetName()));
											}
											m_DeployParams.ContainsError = true;
											// Only the first clashing group is reported for each
											// data point.
											break;
										}
									}
								}	
							}
							if (firstValue) {
								if (GroupTypeProperty.Get(group) == GroupTypeEnum.WriteOnly) {
									writeGroups.Add(group);
								}
								m_GroupRanges.Add(group, new GroupRange() {FirstRange=firstRange,LastRange=lastRange});
							}
						}
					}
				}
			}

			// Needs m_DeviceDefinitions to be complete, so it runs after the device loop. Running
			// it before the error check also reports conflicting analog settings in the same pass.
			byte[] analogInputSettings = GetAnalogInputSettings(channel);

			if (m_DeployParams.ContainsError)
				return null;

			_ = (UPLCInternalBusLinkProtocol)ChannelProperties.LinkProtocol.Get(channel);
			var serialPortParameters = CreateInternalBusParameters();

			var channelSection = new SerialChannelSection(m_DeployParams.Image, 4,
				serialPortParameters, GetStringFNV1Hash32(channel.GetName()));

			// Both the device turnaround timeout and each group's timeout use the 70 ms value.
			TimeSpan maxTelegramDuration = TimeSpan.FromMilliseconds(MaxTelegramDurationMs);
			TimeSpan maxCommisioningTelegramDurationMs = TimeSpan.FromMilliseconds(MaxCommisioningTelegramDurationMs);
			TimeSpan pauseBetweenTelegrams = TimeSpan.FromMilliseconds(PauseBetweenTelegramsMs);
			bool integrationMode = IntegrationMode;
			bool syncMode = SyncMode;
			
			// The RX and TX attribute names come from the channel's attributes; the indexer throws
			// if the channel has no entry there.
			var rxFqName = GetAttributeFqName(
				m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.RX);

			var txFqName = GetAttributeFqName(
				m_StructuresContainer.ChannelAttributes[channel], DataPointAttributeRole.TX);
			
			var modbusChannel = new ModbusRtuSection(m_DeployParams.Image, rxFqName, txFqName, 8,
				maxTelegramDuration, maxCommisioningTelegramDurationMs, pauseBetweenTelegrams, integrationMode, syncMode);
			
			channelSection.ClientDriverSection = modbusChannel;
			
			modbusChannel.ZeroAddressIsBroadcast = false;

			// Set before GetChannelVariableGroups so that the call sees it.
			m_DontRemoveEmptyGroups = true;
			var variableGroups = GetChannelVariableGroups(channel, modbusChannel);

			// With no variable groups, the channel section goes out with no device and no
			// initialization writes.
			if (variableGroups.Count > 0) {
				ModbusDeviceAddress deviceAddress = new ModbusDeviceAddress(modbusChannel)
				{
					Address = InternalModuleDeviceAddress,
					TurnAroundTimeout = maxTelegramDuration,
				};
				modbusChannel.AddDevices(new DeviceAddress[] { deviceAddress });

				// Each setting takes one nibble, input 0 in the lowest. Settings [1,2,3,4] pack to
				// 0x4321.
				UInt16 internal_AI_0_3 = (UInt16)(analogInputSettings[0] | (analogInputSettings[1] << 4) | (analogInputSettings[2] << 8) | (analogInputSettings[3] << 12));
				deviceAddress.Initialization.Add(new ModbusDeviceInitItem(m_DeployParams.Image) {
			        Activation = ModbusDeviceInitActivation.OutOfRealTime,
			        Target = ModbusDeviceInitTarget.SingleRegister16,
			        Address = AiRange1234Register,
			        Value = internal_AI_0_3
				});

				// This write to the module status register comes between the two analog range
				// writes, and the items are added in the order they are listed.
				deviceAddress.Initialization.Add(new ModbusDeviceInitItem(m_DeployParams.Image) {
			        Activation = ModbusDeviceInitActivation.OutOfRealTime,
			        Target = ModbusDeviceInitTarget.SingleRegister16,
			        Address = ModuleStatusRegister,
			        Value = EnableEEPromWriteMask,
				});

				UInt16 internal_AI_4_7 = (UInt16)(analogInputSettings[4] | (analogInputSettings[5] << 4) | (analogInputSettings[6] << 8) | (analogInputSettings[7] << 12));
				deviceAddress.Initialization.Add(new ModbusDeviceInitItem(m_DeployParams.Image) {
			        Activation = ModbusDeviceInitActivation.OutOfRealTime,
			        Target = ModbusDeviceInitTarget.SingleRegister16,
			        Address = AiRange5678Register,
			        Value = internal_AI_4_7
				});
				modbusChannel.AddVariableGroups(variableGroups);
			}

			channelConfigs.Add(channelSection);
			return channelConfigs.ToArray();
		}

		/// <summary>
		/// Merges the analog input type for each of the 8 inputs across all devices on the channel.
		/// A conflict is reported, and inputs set by no device default to AI_CONST.
		/// </summary>
		private byte[] GetAnalogInputSettings(Items.Item channel) {
			// -1 marks "not yet defined"; the stored values are UInt16, so -1 never clashes with a
			// real setting.
			int[] definedInputSettings = new int[AnalogInputCount];
			for (int i = 0; i < AnalogInputCount; i++) {
				definedInputSettings[i] = -1;
			}

			if (m_StructuresContainer.Devices.TryGetValue(channel, out var devices)) {
				for (int i = 0; i < AnalogInputCount; i++) {
					int testAddress = i + 0x0200;
					foreach (var device in devices) {
						if (m_DeviceDefinitions.TryGetValue(device, out var deviceDefinition)) {
							if (deviceDefinition.TryGetValue(testAddress, out var settingsForAddress)) {
								if (settingsForAddress.TryGetValue(0, out var valueForAddress)) {
									// The same value given again by another device is accepted;
									// only a different value is an error.
									if (definedInputSettings[i] == -1 || definedInputSettings[i] == valueForAddress) {
										definedInputSettings[i] = valueForAddress;
									} else {
										DeployTask.EmitError(m_DeployParams.Controller, new RALROVO.ApplicationModel.Infrastructure.Document.Item[]{channel, device},
											SH.Format(GT._("Setting for '{0}'[{1}] is being redefined from '{2}' to '{3}'"),
											(UPLCInternalBusDataType.AnalogIn).GetLocalized(), i, ((CaldelioVRCv2AnalogType)definedInputSettings[i]).GetLocalized(), ((CaldelioVRCv2AnalogType)valueForAddress).GetLocalized()));
										m_DeployParams.ContainsError = true;
									}
								}
							}
						}
					}
				}
			}

			byte[] ret = new byte[AnalogInputCount];
			for (int i = 0; i < AnalogInputCount; i++) {
				if (definedInputSettings[i] == -1) {
					ret[i] = (byte)CaldelioVRCv2AnalogType.AI_CONST; // In case this channel has not been initialized, set its client functionality to constant reading of analog input
				} else {
					// The value is cast to byte, which keeps only its low 8 bits; the nibble
					// packing in Deploy then uses it.
					ret[i] = (byte)definedInputSettings[i];
				}
			}

			return ret;
		}

		/// <summary>
		/// Maps a data point's type and element number to its register range. It returns false for
		/// an element number past that type's count or for an unknown type. Example: Counter 3
		/// gives register 31, count 2, length 4.
		/// </summary>
		public static bool TryGetRegister(UPLCInternalBusDataPointParameters ibdp, out ModbusRange range)
		{
		    // On a false return, range is left as this all-default value.
		    range = new ModbusRange();
			ushort number = UPLCInternalBusDataPointParameters.ElementNumberProperty.Get(ibdp);
			switch (UPLCInternalBusDataPointParameters.DataTypeProperty.Get(ibdp)) {
		        case UPLCInternalBusDataType.AnalogOut:
		            if (number >= AnalogOutputCount) 
						return false;
		            range.Register = (UInt16)(AnalogOutputStartRegister + number);
		            range.RegisterCount = 1;
		            range.DataOffset = 0;
		            range.BitOffset = 0;
		            range.Length = 2;
		            break;
		        case UPLCInternalBusDataType.DigitalOut:
		            if (number >= DigitalOutputCount) 
						return false;
		            range.Register = DigitalOutputRegister;
		            range.RegisterCount = 1;
		            // Registers are two bytes, high byte first, so offset 1 is the low byte, which
		            // holds the eight bits.
		            range.DataOffset = 1;
		            range.BitOffset = (byte)number;
		            range.Length = 1;
		            break;
				case UPLCInternalBusDataType.DigitalIn:
					if (number >= DigitalInputCount) 
						return false;
		            range.Register = DigitalInputRegister;
		            range.RegisterCount = 1;
		            range.DataOffset = 1;
		            range.BitOffset = (byte)number;
		            range.Length = 1;
		            break;
		        // DataOffset is left at its default of 0 from the initialisation above, as it is
		        // for counters.
		        case UPLCInternalBusDataType.AnalogIn:
					if (number >= AnalogInputCount) 
						return false;
		            range.Register = (UInt16)(AnalogInputStartRegister + number);
		            range.RegisterCount = 1;
		            range.BitOffset = 0;
		            range.Length = 2;
		            break;
				case UPLCInternalBusDataType.Counter:
		            if (number >= CounterCount) 
						return false;
		            range.Register = (UInt16)(CounterStartRegister + (number * 2));
		            range.RegisterCount = 2;
		            range.BitOffset = 0;
		            range.Length = 4;
		            break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Read-only groups use ReadHoldingRegisters and all others use WriteMultipleRegisters,
		/// always on unit 1, starting at the group's first register.
		/// </summary>
		protected override GroupAddress CreateGroupAddress(Items.Item group, Items.Item device, Items.Item channel, VariableGroup variableGroup, Items.Item[] mappedDatapoints) {
			if (m_GroupRanges.ContainsKey(group) == false)
			    return null;
			_ = (UPLCInternalBusGroupParameters)DataPointProperties.GroupParameters.Get(group);
			_ = (UPLCInternalBusDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
		    byte unitId = InternalModuleDeviceAddress;
		    ModbusFunctionCodeEnum functionCode = (GroupTypeProperty.Get(group) == GroupTypeEnum.ReadOnly) ? ModbusFunctionCodeEnum.ReadHoldingRegisters : ModbusFunctionCodeEnum.WriteMultipleRegisters;
		    // Equals end register minus start register. Analog inputs 0 and 7 give 24 − 17 + 1 = 8
		    // registers; analog input 0 together with counter 7 (register 39) gives 39 − 17 + 2 =
		    // 24.
		    UInt16 length = (UInt16)(m_GroupRanges[group].LastRange.Register - m_GroupRanges[group].FirstRange.Register + m_GroupRanges[group].LastRange.RegisterCount);

		    return new ModbusGroupAddress(variableGroup, unitId, (byte)functionCode, m_GroupRanges[group].FirstRange.Register, length, TimeSpan.FromMilliseconds(MaxTelegramDurationMs));
		}

		/// <summary>
		/// Two bytes per register from the group's start. Start 17 and register 20 give 6.
		/// </summary>
		static UInt16 GetDataOffset(UInt16 startingRegister, UInt16 register) {
		    return (UInt16)((register - startingRegister) * 2);
		}
		/// <summary>
		/// Places the variable inside its group's payload using the group's first register. It
		/// returns null when the group has no recorded range or the data point does not resolve.
		/// </summary>
		protected override VariableAddress CreateVariableAddress(Items.Item dataPoint, Items.Item group, Items.Item device, Items.Item channel, VariableGroup variableGroup) {
			if (m_GroupRanges.ContainsKey(group) == false)
				    return null;
			
		    var dp = (UPLCInternalBusDataPointParameters)(DataPointProperties.DataPointParameters.Get(dataPoint));
		    if (!(TryGetRegister(dp, out var range)))
		        return null;

	        // The group type is read from the data point item. Write-only uses the reverse
	        // mappings, read-only the forward ones, and any other type leaves
	        // mappedVariableFqNames null.
	        GroupTypeEnum groupType = GroupTypeProperty.Get(dataPoint);
	        string[] mappedVariableFqNames = null;
	        if (groupType == GroupTypeEnum.WriteOnly) {
	            mappedVariableFqNames = m_DeployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
	        }
	        if (groupType == GroupTypeEnum.ReadOnly) {
	            mappedVariableFqNames = m_DeployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
	        }

			FqNameAndOffset variableFqName = CreateVariableFqNameAndOffset(dataPoint, 0);
		    // Example: digital output 4 in a group starting at register 9 gives 0 + 1, which is
		    // byte 1, and bitOffset 4.
		    UInt16 dataOffset = (UInt16)(GetDataOffset(m_GroupRanges[group].FirstRange.Register, range.Register) + range.DataOffset);
		    byte bitOffset = range.BitOffset;
		    UInt16 length = range.Length;
		    // The byte just past the variable's end, passed on as the address's end offset.
		    UInt16 finalDataOffset = (UInt16)(dataOffset + length);

			LibraryElementReference tr = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties.TypeProperty.Get(dataPoint);
			// A missing or non-elementary ST type returns null and sets ContainsError.
			if (tr == null || !(tr.Element is ElementaryType et)) {
				DeployTask.EmitError(m_DeployParams.Controller, new RALROVO.ApplicationModel.Infrastructure.Document.Item[]{channel, device, dataPoint},
					GT._("Unknown or invalid assigned ST type"));
				m_DeployParams.ContainsError = true;
				return null;
			}
			bool isSigned = et.IsTypeSigned();
		    uint FwdSwapLength = 0;
		    IOBinaryParsingBaseParameters.VariableType CommValueType = RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties.CommValueTypeProperty.Get(dataPoint);
		    IOBinaryParsingBaseParameters IOParams = new IOBinaryParsingBaseParameters(CommValueType, dataOffset, bitOffset, length, FwdSwapLength, isSigned);
		    int outputOrder;
		    // The byte-order pattern depends only on the data type; counters, which span two
		    // registers, get their own pattern.
		    switch (UPLCInternalBusDataPointParameters.DataTypeProperty.Get(dp)) {
			    case UPLCInternalBusDataType.AnalogIn:
			    case UPLCInternalBusDataType.AnalogOut:
			        outputOrder = 12;
			        break;
			    case UPLCInternalBusDataType.Counter:
			        outputOrder = 3412;
			        break;
			    default:
			        outputOrder = 12345678;
			        break;
		    }

			// If TransformByteOrder rejects the pattern, this 8-byte zero array is kept. The
			// address is still returned, but ContainsError is set.
			byte[] swapBytes = new byte[8];
			try {
				swapBytes = TransformByteOrder(outputOrder, length);
			} catch (ArgumentException exc) {
				DeployTask.EmitError(m_DeployParams.Controller, new RALROVO.ApplicationModel.Infrastructure.Document.Item[]{channel, device, dataPoint},
					exc.Message);
				m_DeployParams.ContainsError = true;
			}
			return new ModbusVariableAddress(variableGroup, variableFqName, mappedVariableFqNames, IOParams, finalDataOffset, swapBytes);
		}
	}
	}
	
}

/*
 * Turns the configured KBUS controller into deploy-image sections. It checks the power-supply
 * chain and bus positions, gives each physical terminal a terminal description with its
 * process-data offsets and initial register contents, and turns each device group into a read-only
 * or write-only variable group. The task entry point `SetupKbus(DeployTaskParameters)` collects
 * channels, devices, groups and data points through `FillUpDeployContainer` and runs
 * `CheckPowerRequirements`. It then builds the channel sections and calls the per-channel
 * `SetupKbus`. That method calls `SetupKbusGroups`, which uses `CreateModuleInitialConfiguration`
 * and `CreateVariableAddress` for each terminal and data point. The static `m_Weights` table must
 * be filled before `SetupKbusGroups` runs. Errors are reported through `DeployTask` and recorded
 * in `deployParams.ContainsError`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class SetupImage
    {
        /// <summary>
        /// Used as a multiplier to build composite sort keys, so that a higher-order field always
        /// outweighs positions or registers below 64. Example: weight 1 with position 5 gives 69,
        /// which sorts before weight 2 with position 0, which gives 128.
        /// </summary>
        private const uint KbusMaxSlaves = 64;
        private const uint KbusMaxDataInAreaSize = 2048;
        private const uint KbusMaxDataOutAreaSize = 2048;

        /// <summary>
        /// Maps each device type to an ordering weight: analog and special terminals get 1, digital
        /// terminals get 2. The task entry point sets it before the channel loop and sets it to
        /// null after the try/catch. `SetupKbusGroups` reads it lazily while sorting, so it must be
        /// non-null at that point. A device type missing from the table throws
        /// `KeyNotFoundException` once the sorted sequence is enumerated.
        /// </summary>
        private static Dictionary<KbusDeviceType, int> m_Weights;

        #region SetupKbus

        /// <summary>
        /// Per-channel step. It returns `SetupKbusGroups`' result unchanged, and the caller stops
        /// the whole task on false. The protocol read here does not affect the outcome.
        /// </summary>
        private static bool SetupKbus(DeployTaskParameters deployParams, Item channel,
            ExecutableImage.KbusChannelSection channelSection,
            RealTimeChannelDeployStructuresContainer structuresContainer)
        {
            var protocol = (KbusProtocol) SolutionModel.ChannelProperties.CommunicationProtocol.Get(channel);

            if (!SetupKbusGroups(channel, channelSection, structuresContainer, deployParams))
                return false;
            return true;
        }

        /// <summary>
        /// Builds the initial register image for one device as slot → (register → 16-bit value). It
        /// walks the device and every descendant, takes each assigned hardware property, converts
        /// its value to an integer, shifts it, and ORs its bytes into the target register. Several
        /// properties can therefore share one register, each filling its own bits or bytes. It
        /// returns false if any assigned property has no metadata definition. It still processes
        /// the remaining properties so that every such error is reported.
        /// </summary>
        private static bool CreateModuleInitialConfiguration(Item controller, Item channel, Item device,
            out Dictionary<byte, Dictionary<ushort, ushort>> result)
        {
            var ok = true;
            result = new Dictionary<byte, Dictionary<ushort, ushort>>();
            // Flattens every (target item, assigned property) pair, then orders and groups them by
            // Register + Channel × 64. Example: channel 2, register 3 gives key 131. Properties
            // sharing a register and channel end up adjacent, so a register's contributions are
            // combined in a fixed order.
            foreach (var assignedPropsGroup in device
                .DescendantsAndSelf()
                .Select(x => new { Target = x, Prop = SolutionModel.AssignableProperties.AssignedHwProperties.Get(x) })
                .Where(x => x.Prop.Count() > 0)
                .SelectMany(x => x.Prop, (x, p) => new { Target = x.Target, Prop = p })
                .OrderBy(x => SolutionModel.KbusAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) + SolutionModel.KbusAssignablePropertyParameters.Channel.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) * KbusMaxSlaves)
                .GroupBy(x => SolutionModel.KbusAssignablePropertyParameters.Register.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) + SolutionModel.KbusAssignablePropertyParameters.Channel.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)) * KbusMaxSlaves)
                .ToArray())
            {
                foreach (var assignedProp in assignedPropsGroup.ToArray())
                {
                    // The `as` cast yields null for parameter objects of another kind. The getters
                    // below are then called with null.
                    var assignableParams = PrototypeAssignableProperty.AssignedParameters.Get(assignedProp.Prop) as
                        KbusAssignablePropertyParameters;
                    var propMetadataDef = PrototypeAssignableProperty.Property.Get(assignedProp.Prop);
                    if (propMetadataDef != null)
                    {
                        var value = propMetadataDef.Get(assignedProp.Target);
                        // Starts at zero, so a value type not matched below contributes nothing
                        // but is still written, leaving its bits unset.
                        ulong calculatedValue = 0;
                        var shiftVal = SolutionModel.KbusAssignablePropertyParameters.ShiftValue.Get(assignableParams);
                        if (value is bool)
                        {
                            // A bool becomes a single bit, 1 or 0, before shifting. Example: true
                            // with a shift value of 3 ends up as 8.
                            calculatedValue |= (ushort) (((bool) value) ? 1 : 0);
                        }
                        else if (value is TimeSpan)
                        {
                            // A `TimeSpan` is encoded from its total seconds. `originalVal` keeps
                            // the unclamped input for the accuracy check.
                            double enteredVal = ((TimeSpan) value).TotalSeconds;
                            var originalVal = enteredVal;
                            var limits = AssignableMetaProperties.Limits.Get(propMetadataDef);
                            if (limits != null)
                            {
                                // Clamps into [Minimal, Maximal]. Example: limits 0..100 and an
                                // input of 150 s give 100.
                                enteredVal = Math.Max(Math.Min(limits.Maximal, enteredVal), limits.Minimal);
                            }
                            var ranges =
                                AssignableMetaProperties.Ranges.Get(propMetadataDef);
                            ushort rangeNumber = 0;
                            if (ranges != null && ranges.Length > 0)
                            {
                                // The first range whose [Low, High] contains the value wins. Later
                                // ranges are ignored because of the break. If no range matches,
                                // the clamped seconds are used as they are and `rangeNumber` stays
                                // 0.
                                for (int i = 0; i < ranges.Length; i++)
                                {
                                    if (enteredVal >= ranges[i].Low && enteredVal <= ranges[i].High)
                                    {
                                        // Linear scaling into register units. Example: 2.5 s with
                                        // Multiplier 100 and Addition 0 gives 250.
                                        enteredVal = (ranges[i].Multiplier*enteredVal) + ranges[i].Addition;
                                        // A negative `RangeNumberShift` means the range index is
                                        // not encoded. Otherwise `RangeNumber` is placed at that
                                        // bit position. Example: RangeNumber 1 with shift 12 gives
                                        // 4096.
                                        if (ranges[i].RangeNumberShift > -1)
                                        {
                                            rangeNumber =
                                                (ushort)
                                                (ranges[i].RangeNumber << ranges[i].RangeNumberShift);
                                        }
                                        enteredVal = Math.Round(enteredVal);
                                        // Converts the rounded register value back to seconds to
                                        // measure the rounding loss. Example: 250 back to 2.5.
                                        var calcFromVal = ((int) enteredVal - ranges[i].Addition)/
                                                          ranges[i].Multiplier;
                                        // Only warns when the relative difference from the entered
                                        // value exceeds 1 %. The encoded value is still used.
                                        if (Math.Abs((calcFromVal - originalVal)/originalVal*100) > 1)
                                            DeployTask.EmitWarning(controller, new Item[] {channel, device}, SH.Format("Property '{0}' - Calculated value has error greater than 1 % (Entered: {1}, Calucalted: {2})", MetadataProperties.DisplayName.Get(propMetadataDef), originalVal, calcFromVal));
                                        break;
                                    }
                                }
                            }
                            // Combines the scaled value and the range-number bits within 16 bits.
                            // Example: 250 | 4096 gives 4346. Bits above 16 in the scaled value
                            // are lost by the ushort cast.
                            calculatedValue |= (ushort)((ushort)enteredVal | rangeNumber);
                        }
                        else if (value is ushort)
                        {
                            var intVal = (ushort) value;
                            calculatedValue |= intVal;
                        }
                        else
                        {
                            try
                            {
                                // Unboxing to int only succeeds for a boxed int. Any other type,
                                // such as an enum or byte, throws and is swallowed, leaving
                                // `calculatedValue` at 0.
                                calculatedValue |= (ushort) ((int) value);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // The shift is applied after encoding and before the bytes are split. Bits
                        // moved past the bytes copied below are not written.
                        calculatedValue <<= shiftVal;
                        // An extra range check for the 12-bit oscillation-period property only. An
                        // out-of-range value produces a warning but is still written unchanged,
                        // without clamping.
                        if (Kbus_Properties.PeriodOfOscilation_12b.Equals(propMetadataDef) && value is ushort)
                        {
                            var val = (ushort) value;
                            var limits = AssignableMetaProperties.Limits.Get(propMetadataDef);
                            if (limits != null)
                            {
                                if (val < limits.Minimal || val > limits.Maximal)
                                {
                                    DeployTask.EmitWarning(controller, new Item[]
                                    {
                                        channel,
                                        device,
                                        assignedProp.Target as Item
                                    }, SH.Format("{0} should be in range {1}..{2}",
                                        propMetadataDef.GetMetadataDisplayName(),
                                        limits.Minimal,
                                        limits.Maximal));
                                }
                            }
                        }

                        // Properties assigned on an item of kind "device" are replicated into
                        // every channel slot of the module. Properties on child items go only to
                        // the slot stored in their parameters.
                        bool isPhysicalModule = (assignedProp.Target).IsItem("device");
                        byte slotNumber = SolutionModel.KbusAssignablePropertyParameters.Channel.Get(assignableParams);
                        byte kRegister = SolutionModel.KbusAssignablePropertyParameters.Register.Get(assignableParams);
                        var offset = SolutionModel.KbusAssignablePropertyParameters.Offset.Get(assignableParams);
                        var rangeCnt = SolutionModel.KbusAssignablePropertyParameters.ByteCount.Get(assignableParams);

                        // At least one slot is written even when the channel count is 0. Example:
                        // a channel count of 4 writes slots 0–3, and 0 writes slot 0.
                        byte replicationCount = (byte) (isPhysicalModule
                            ? Math.Max((byte) 1, KbusDeviceParameters.ChannelCountProperty.Get(SolutionModel.DeviceProperties.DeviceParameters.Get(assignedProp.Target)))
                            : 1);
                        for (int slotIdx = 0; slotIdx < replicationCount; slotIdx++)
                        {
                            if (isPhysicalModule)
                            {
                                // For a device-level property the slot index overrides the stored
                                // channel number.
                                slotNumber = (byte) slotIdx;
                            }
                            // Creates the slot and register entries on first use with value 0, so
                            // the OR below can accumulate contributions from several properties.
                            if (!result.ContainsKey(slotNumber))
                            {
                                result.Add(slotNumber, new Dictionary<ushort, ushort>());
                            }
                            if (!result[slotNumber].ContainsKey(kRegister))
                            {
                                result[slotNumber].Add(kRegister, 0);
                            }
                            var byteOffset = offset;
                            // Copies `ByteCount` bytes of the value, lowest first, into
                            // consecutive byte positions of the 16-bit register, starting at
                            // `Offset`. Example: value 0x1234 with offset 0 and two bytes gives
                            // 0x1234. The same value with offset 1 and one byte gives 0x3400.
                            // Bytes that land at position 2 or above are cut off by the ushort
                            // cast.
                            for (int i = 0; i < rangeCnt; i++)
                            {
                                result[slotNumber][kRegister] |=
                                    (ushort) (((calculatedValue >> (i << 3)) & 0xFF) << (byteOffset * 8));
                                byteOffset++;
                            }
                        }
                    }
                    else
                    {
                        // An assigned property without a metadata definition cannot be encoded. It
                        // is reported and makes the method return false. Processing continues with
                        // the other properties.
                        DeployTask.EmitError(controller, new Item[] {channel, device},
                            SH.Format("Unknown assigned property '{0}' on '{1}'",
                                PrototypeAssignableProperty.PropertyName.Get(assignedProp.Prop),
                                assignedProp.Target.GetName()));
                        ok = false;
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Fills the channel's driver section. It first checks that the physical terminals occupy
        /// consecutive bus positions. Then, in weight order, it creates a terminal description with
        /// its process-data offsets and register contents for each terminal, followed by a variable
        /// group for each of its groups. It returns false on position errors, on an unsupported
        /// group type, or when the error flag is set while groups are processed.
        /// </summary>
        private static bool SetupKbusGroups(Item channel, ExecutableImage.KbusChannelSection channelSection,
            RealTimeChannelDeployStructuresContainer structuresContainer, DeployTaskParameters deployParams)
        {
            int inputDataOffset = 0, outputDataOffset = 0;
            var devices = structuresContainer.Devices[channel];
            // Virtual devices have no process data and are left out. The rest are sorted by weight
            // × 64 + bus position, so all analog and special terminals come before all digital
            // ones. Example: digital at position 0 has key 128, analog at position 3 has key 67,
            // so the analog terminal goes first. This is a lazy LINQ query, evaluated at the
            // foreach below, when `m_Weights` must already be set.
            var modulesArranged =
                devices.Where(x =>
                    KbusDeviceParameters.DeviceTypeProperty.Get(
                        SolutionModel.DeviceProperties.DeviceParameters.Get(x) as KbusDeviceParameters) !=
                    KbusDeviceType.Virtual).OrderBy(
                        x =>
                            m_Weights[
                                    KbusDeviceParameters.DeviceTypeProperty.Get(
                                        SolutionModel.DeviceProperties.DeviceParameters.Get(x) as KbusDeviceParameters)]*
                            KbusMaxSlaves +
                            KbusDeviceParameters.PositionOnBusProperty.Get(
                                SolutionModel.DeviceProperties.DeviceParameters.Get(x) as KbusDeviceParameters));
            
            Item lastModule = null;
            byte lastPosition = 0;
            // Checks positions in the order the container supplies devices. Each physical terminal
            // must be exactly one position after the previous physical one. Example: positions 0,
            // 1, 1 fail as duplicates, and 0, 1, 3 fail as missing. The first physical device may
            // start at any position.
            for (int i = 0; i < devices.Length; i++)
            {
                var devParams = SolutionModel.DeviceProperties.DeviceParameters.Get(devices[i]) as KbusDeviceParameters;
                if (KbusDeviceParameters.DeviceTypeProperty.Get(devParams) != KbusDeviceType.Virtual)
                {
                    byte position = (byte) KbusDeviceParameters.PositionOnBusProperty.Get(devParams);
                    if (lastModule != null)
                    {
                        if (position == lastPosition)
                        {
                            DeployTask.EmitError(deployParams.Controller, new[] {lastModule, devices[i]},
                                GT._("Found duplicit device positions on bus"));
                            deployParams.ContainsError = true;
                            return false;
                        }
                        if (position != lastPosition+1)
                        {
                            DeployTask.EmitError(deployParams.Controller, new[] {lastModule, devices[i]},
                                GT._("Missing device positions on bus"));
                            deployParams.ContainsError = true;
                            return false;
                        }
                    }
                    lastModule = devices[i];
                    lastPosition = position;
                }
            }

            // Process-data offsets are handed out in weight order, not bus order. Example: an
            // analog input with 8 input bytes followed by a digital input with 2 bytes gives input
            // offsets 0 and 8, whatever their bus positions.
            foreach (var device in modulesArranged)
            {
                var deviceParams = SolutionModel.DeviceProperties.DeviceParameters.Get(device) as KbusDeviceParameters;
                byte position = (byte) KbusDeviceParameters.PositionOnBusProperty.Get(deviceParams);

                KbusType type = new KbusType();
                type.TypeId = KbusDeviceParameters.DeviceTypeIdProperty.Get(deviceParams);
                type.Series = KbusDeviceParameters.DeviceSeriesProperty.Get(deviceParams);
                type.VariantExtended = KbusDeviceParameters.DeviceVariantProperty.Get(deviceParams);
                type.Variant = KbusDeviceParameters.DeviceVariant2Property.Get(deviceParams);

                byte slotCnt = KbusDeviceParameters.ChannelCountProperty.Get(deviceParams);
                // An out-of-range channel count only warns. The raw count is still passed to the
                // terminal description.
                if (slotCnt < 1 || slotCnt > 16)
                {
                    DeployTask.EmitWarning(deployParams.Controller, new[] {channel, device},
                        GT.@_("Invalid number of device's channel. Valid range is 1 to 16."));
                }
                var term = new KbusTerminalDescription(channelSection.ClientDriverSection,
                    position, type, (ushort)inputDataOffset,
                    KbusDeviceParameters.DataInAreaSizeProperty.Get(deviceParams),
                    (ushort)outputDataOffset,
                    KbusDeviceParameters.DataOutAreaSizeProperty.Get(deviceParams),
                    KbusDeviceParameters.DiagnosticsSourceProperty.Get(deviceParams),
                    KbusDeviceParameters.PasswordForRegisterCommunicationProperty.Get(deviceParams),
                    slotCnt,
                    (ExecutableImage.Communications.Drivers.Client.Kbus.KbusDataType) KbusDeviceParameters.PiFormatProperty.Get(deviceParams));

                var extension = SolutionModel.DeviceProperties.DeviceExtension.Get(device);
                // A serial-port extension must declare exactly one port. Otherwise an error is
                // recorded, but the extension's image section is still attached so the remaining
                // checks can run.
                if (extension != null && !(extension is DummyDeviceExtension))
                {
                    var extSerial = extension as Hw.SerialPortDeviceExtension;
                    if (extSerial != null)
                    {
                        if (Hw.SerialPortDeviceExtension.NumberOfPortsProperty.Get(extSerial) > 1 || Hw.SerialPortDeviceExtension.NumberOfPortsProperty.Get(extSerial) < 1)
                        {
                            DeployTask.EmitError(deployParams.Controller, new[] {channel, device},
                                GT._("Only one serial port is supported via extension on Kbus terminal"));
                            deployParams.ContainsError = true;
                        }
                    }
                    term.Extension = extension.GetCorrespondingImageSection(deployParams.Controller, channel, device);
                }
                Dictionary<byte, Dictionary<ushort, ushort>> initCfg;
                // Register contents are merged into the terminal only when every assigned property
                // was resolved. Otherwise the terminal is added without them and the error flag is
                // set.
                if (CreateModuleInitialConfiguration(deployParams.Controller, channel, device, out initCfg))
                {
                    foreach (var initReg in initCfg)
                    {
                        // `AddRange` appends each register/value pair of the slot.
                        term.RegisterContent[initReg.Key].AddRange(initReg.Value);
                    }
                }
                else
                {
                    deployParams.ContainsError = true;
                }

                (channelSection.ClientDriverSection as KbusSection).AddDevices(new[] { term });

                DeployTask.EmitTrace(deployParams.Controller,
                    SH.Format(
                        GT._("Device {0}, in: {1}({2}), out: {3}({4})"),
                        device.GetDisplayName(), inputDataOffset,
                        KbusDeviceParameters.DataInAreaSizeProperty.Get(deviceParams),
                        outputDataOffset,
                        KbusDeviceParameters.DataOutAreaSizeProperty.Get(deviceParams)));

                // Groups are handled after the terminal is added. They use the current offsets,
                // which are advanced only after all groups of this device are done.
                var groups = structuresContainer.Groups[device];

                for (int j = 0; j < groups.Length; j++)
                {
                    var group = groups[j];
                    var groupName = group.GetName();
                    var groupType = SolutionModel.DataPointProperties.GroupTypeProperty.Get(group);

                    // Only data-role points that pass the mapping check become variables. A group
                    // left with none produces no variable group.
                    var dataPoints = structuresContainer.DataPoints[group].Where(dataPoint =>
                            DataPointProperties.RoleProperty.Get(dataPoint) == DataPointRole.Data &&
                            DeployTask.CheckIsDataPointMapped(dataPoint, deployParams)).ToArray();
                    // Any error flagged so far, by this device's setup or earlier, stops the
                    // channel here. This happens only when the device has at least one group.
                    if (deployParams.ContainsError)
                        return false;
                    if (dataPoints.Length == 0)
                        continue;

                    var attributes = structuresContainer.GroupAttributes[group];
                    // The four attribute FQ names are fetched by role and passed by position to
                    // the group constructors below, in the order their parameters expect.
                    var valueFqName =
                        RealTimeChannelDeployHelper.GetAttributeFqName(attributes,
                            DataPointAttributeRole.Error);
                    var lowerLimitFqName =
                        RealTimeChannelDeployHelper.GetAttributeFqName(attributes,
                            DataPointAttributeRole.Timestamp);
                    var upperLimitFqName =
                        RealTimeChannelDeployHelper.GetAttributeFqName(attributes,
                            DataPointAttributeRole.CommunicationBlock);
                    var forceFqName =
                        RealTimeChannelDeployHelper.GetAttributeFqName(attributes,
                            DataPointAttributeRole.ForceComm);

                    var groupParams = SolutionModel.DataPointProperties.GroupParameters.Get(group) as KbusGroupParameters;
                    bool appendDiag = KbusGroupParameters.AppendTerminalDiagnosticsProperty.Get(groupParams);

                    var interval =
                        SolutionModel.DataPointProperties.IntervalProperty.Get(group);
                    ExecutableImage.VariableGroup variableGroup = null;
                    KbusGroupAddress groupAddress = null;
                    KbusDeviceParameters parentModuleProps =
                        SolutionModel.DeviceProperties.DeviceParameters.Get(
                            device) as KbusDeviceParameters;
                    var groupTypeEnum = SolutionModel.DataPointProperties.GroupTypeProperty.Get(group);

                    switch (groupTypeEnum)
                    {
                        case GroupTypeEnum.ReadOnly:
                            {
                                var readOnlyVariableGroup = new ExecutableImage.ReadOnlyVariableGroup(channelSection.ClientDriverSection,
                                    interval, valueFqName, lowerLimitFqName,
                                    upperLimitFqName, forceFqName);
                                variableGroup = readOnlyVariableGroup;
                                // A read-only group covers the terminal's whole input area at the
                                // current input offset. `AppendDiagnostics` is set when the group
                                // parameters ask for diagnostics.
                                groupAddress = new KbusGroupAddress(variableGroup,
                                    position, inputDataOffset,
                                    KbusDeviceParameters.DataInAreaSizeProperty.Get(deviceParams),
                                    appendDiag ? KbusGroupFlags.AppendDiagnostics : KbusGroupFlags.None);
                                break;
                            }

                        case GroupTypeEnum.WriteOnly:
                            {
                                // Diagnostics can only be appended to input data. The error is
                                // recorded, but the group is still built so later checks can run.
                                if (appendDiag)
                                {
                                    DeployTask.EmitError(deployParams.Controller, new[] {channel, device, group},
                                        GT._("Diagnostics data is not valid for write only group"));
                                    deployParams.ContainsError = true;
                                }
                                bool changesOnly = GroupParameters.ChangesOnlyProperty.Get(groupParams);
                                bool logicalOr = GroupParameters.DoLogicalOrOverlapped.Get(groupParams);
                                var writeOnlyVariableGroup = new ExecutableImage.WriteOnlyVariableGroup(channelSection.ClientDriverSection,
                                            interval, changesOnly, valueFqName, lowerLimitFqName,
                                            upperLimitFqName, forceFqName);
                                // A write-only group covers the terminal's whole output area at
                                // the current output offset.
                                groupAddress = new KbusGroupAddress(writeOnlyVariableGroup,
                                    position, outputDataOffset,
                                    KbusDeviceParameters.DataOutAreaSizeProperty.Get(deviceParams),
                                    KbusGroupFlags.None);
                                writeOnlyVariableGroup.DoLogicalOrOverlapped = logicalOr;
                                variableGroup = writeOnlyVariableGroup;
                                break;
                            }

                        // Only read-only (analog input) and write-only (digital output) groups are supported here. Any
                        // other type fails the channel without a message.
                        default:
                            deployParams.ContainsError = true;
                            return false;
                    }
                    variableGroup.GroupAddress = groupAddress;
                    // `CreateVariableAddress` returns null for data points without an elementary
                    // ST type. Those are dropped here after their error has been reported.
                    var variables = dataPoints.Select(x => CreateVariableAddress(x, group, device, channel, variableGroup, deployParams)).Where(itm => itm != null).ToArray();
                    variableGroup.AddVariables(variables);
                    channelSection.ClientDriverSection.AddVariableGroups(new[] { variableGroup });
                }
                // Advances by the device's full area sizes, whether or not any groups were
                // emitted. Later terminals therefore keep consistent offsets.
                inputDataOffset += KbusDeviceParameters.DataInAreaSizeProperty.Get(deviceParams);
                outputDataOffset += KbusDeviceParameters.DataOutAreaSizeProperty.Get(deviceParams);
            }
            return true;
        }

        /// <summary>
        /// Builds the driver address of one data point inside its group. It picks the user-mapped
        /// variable names for the data direction, validates the point's offset, bit offset and byte
        /// count against the terminal's data area, and derives the byte-order map. Errors are
        /// reported and flagged, but an address is still returned whenever the ST type is
        /// elementary, so the rest of the deploy keeps collecting messages.
        /// </summary>
        private static ExecutableImage.VariableAddress CreateVariableAddress(Item dataPoint, Item group, Item device,
            Item channel, ExecutableImage.VariableGroup variableGroup, DeployTaskParameters deployParams)
        {
            var fqNameAndOffset = RealTimeChannelDeployHelper.CreateVariableFqNameAndOffset(dataPoint);
            var dataPointProperties =
                SolutionModel.DataPointProperties.DataPointParameters.Get(dataPoint) as KbusDataPointParameters;

            var deviceParams = SolutionModel.DeviceProperties.DeviceParameters.Get(device) as KbusDeviceParameters;
            var groupTypeEnum = SolutionModel.DataPointProperties.GroupTypeProperty.Get(@group);

            string[] fqNames = null;
            // Write-only groups use the reverse mapping and read-only groups the forward one. For
            // any other group type `fqNames` stays null.
            if (groupTypeEnum == GroupTypeEnum.WriteOnly)
            {
                fqNames = deployParams.Bindings[dataPoint].RevUserMappedVariableFqNames;
            }
            if (groupTypeEnum == GroupTypeEnum.ReadOnly)
            {
                fqNames = deployParams.Bindings[dataPoint].FwdUserMappedVariableFqNames;
            }

            ushort dataOffset =
                KbusDataPointParameters.DataOffsetProperty.Get(dataPointProperties);

            byte bitOffset =
                KbusDataPointParameters.BitOffsetProperty.Get(dataPointProperties);

            ushort byteCount =
                KbusDataPointParameters.ByteCountProperty.Get(
                    dataPointProperties);

            uint commStructTypeArrayLength = SolutionModel.DataPointProperties.ArrayTypeLength.Get(dataPoint);

            var documentItems = new Item[] {channel, device, dataPoint};

            var stType = SolutionModel.DataPointProperties.TypeProperty.Get(dataPoint);
            // A missing or non-elementary type is reported here. The method then returns null
            // below.
            if (stType == null || !(stType.Element is ElementaryType))
            {
                DeployTask.EmitError(deployParams.Controller, new[] {dataPoint},
                    GT._("Unknown or invalid assigned ST type"));
                deployParams.ContainsError = true;
            }
            var elementaryType = stType?.Element as ElementaryType;
            if (elementaryType != null)
            {
                var isSigned = BackendHelpers.IsTypeSigned(elementaryType);
                // The type size is divided by 8, so a type smaller than a byte would give 0 and is
                // raised to one byte for validation.
                int commonTypeSize = (int)(BackendHelpers.GetTypeSize(elementaryType) / 8);
                if (commonTypeSize < 1)
                    commonTypeSize = 1;

                var groupParameters = SolutionModel.DataPointProperties.GroupParameters.Get(@group) as
                    KbusGroupParameters;

                // The area a read-only point may address is the input area plus one extra byte per
                // channel when diagnostics are appended. Example: 8 input bytes with 4 channels
                // and diagnostics gives 12. Write-only points are limited to the output area.
                uint maxSize =
                    groupTypeEnum == GroupTypeEnum.ReadOnly
                        ? (uint) (KbusDeviceParameters.DataInAreaSizeProperty.Get(deviceParams) +
                                 (KbusGroupParameters.AppendTerminalDiagnosticsProperty.Get(groupParameters)
                                     ? KbusDeviceParameters.ChannelCountProperty.Get(deviceParams)
                                     : 0))
                        : (uint) KbusDeviceParameters.DataOutAreaSizeProperty.Get(deviceParams);

                // Defaults to 8 bytes and is kept if the byte-order transform rejects the
                // configured order, so the address is still created after the error.
                var processValue =
                    new byte[8];
                try
                {
                    processValue = RealTimeChannelDeployHelper.TransformByteOrder(
                        KbusDataPointParameters.ByteOrderProperty.Get(dataPointProperties),
                        byteCount);
                }
                catch (ArgumentException ex)
                {
                    DeployTask.EmitError(deployParams.Controller, new[] {channel, device, dataPoint},
                        ex.Message);
                    deployParams.ContainsError = true;
                }
                var fromCommValueTypeConverter = SolutionModel.DataPointProperties.CommValueTypeProperty.Get(dataPoint);
                var parsingParameters =
                    new ExecutableImage.IOBinaryParsingBaseParameters(fromCommValueTypeConverter,
                        dataOffset, bitOffset, byteCount, commStructTypeArrayLength, isSigned);

                var message = "";
                // A validation failure is reported with the message from the validator and flags
                // the deploy, but the address is still returned.
                if (!parsingParameters.ValidateAgainstDataArea(maxSize,
                    (uint) commonTypeSize,
                    false, 0, out message))
                {
                    DeployTask.EmitError(deployParams.Controller, documentItems, message);
                    deployParams.ContainsError = true;
                }
                return new KbusVariableAddress(variableGroup, fqNameAndOffset, fqNames,
                        parsingParameters, processValue);
            }
            return null;
        }
        #endregion
        #region SetupImage
        /// <summary>
        /// Reports how much of a supply's current was used. `remaining` is the section's leftover
        /// current and goes negative on overload. Example: a 1000 mA supply with -100 mA remaining
        /// reports 1100 of 1000 mA, 110 %. The message is attached to the supply's grandparent
        /// item.
        /// </summary>
        private static void ReportPowerUsageForSupply(Item supply, int remaining)
        {
            var sup = SolutionModel.DeviceProperties.DeviceParameters.Get(supply) as KbusDeviceParameters;
            var total = -KbusDeviceParameters.PowerConsumptionInMaProperty.Get(sup);
            var percentage = 100d*(total - remaining)/total;
            DeployTask.EmitInfo(supply.Parent.Parent as Item, new[] {supply}, SH.Format(GT._("Power usage for terminal is {0:0.#} % ({1} of {2} mA)"), percentage, total - remaining, total));
        }

        /// <summary>
        /// Walks the devices in bus order. A negative power consumption marks a supply terminal
        /// providing that many mA and starts a new power section, and every following terminal
        /// draws from it. It also checks that neighbouring power contacts are compatible. Contact
        /// problems only produce warnings except for the incompatible orders, which, like an
        /// overload, make it return false. An empty list passes.
        /// </summary>
        private static bool CheckPowerRequirements(Item[] allDevices)
        {
            if (allDevices.Length == 0)
                return true;
            var ret = true;
            // If no device is a supply, this only warns. Every consuming terminal then fails the
            // current check below, because the remaining current starts at 0.
            if (!allDevices.Any(x => KbusDeviceParameters.PowerConsumptionInMaProperty.Get(SolutionModel.DeviceProperties.DeviceParameters.Get(x) as KbusDeviceParameters) < 0))
            {
                DeployTask.EmitWarning(allDevices[0].Parent.Parent as Item, new Item[] {},
                    GT._("Power supplies is missing on KBUS, please add some supply terminal"));
            }
            Item lastSupply = null;
            int lastSupplyRemaining = 0;
            for (int i = 0; i < allDevices.Length; i++)
            {
                var curDevice = SolutionModel.DeviceProperties.DeviceParameters.Get(allDevices[i]) as KbusDeviceParameters;
                // The first device has no left neighbour, so its contacts are not checked.
                if (i > 0)
                {
                    var prevContacts = KbusDeviceParameters.PowerContactsProperty.Get(curDevice);
                    // The switch is on the current device's contact kind. Kinds without a case are
                    // not checked.
                    switch (prevContacts)
                    {
                        case KbusPowerContacts.None:
                        {
                            // A device without power contacts is only flagged when a later device
                            // has contacts before any right-feeding device. Example: None,
                            // TwoPinBoth warns. None, TwoPinRight, TwoPinBoth does not, because
                            // the scan stops at TwoPinRight.
                            for (int j = i + 1; j < allDevices.Length; j++)
                            {
                                var contacts =
                                    KbusDeviceParameters.PowerContactsProperty.Get(
                                        SolutionModel.DeviceProperties.DeviceParameters.Get(allDevices[j]) as KbusDeviceParameters);
                                if (contacts == KbusPowerContacts.ThreePinRight || contacts == KbusPowerContacts.TwoPinRight)
                                {
                                    break;
                                }
                                if (contacts != KbusPowerContacts.None)
                                {
                                    DeployTask.EmitWarning(allDevices[i].Parent.Parent as Item, new[] {allDevices[i]},
                                        GT._("Terminal breaks power contacts connection"));
                                    break;
                                }
                            }
                            break;
                        }
                        case KbusPowerContacts.ThreePinBoth:
                        {
                            var prevDevice = SolutionModel.DeviceProperties.DeviceParameters.Get(allDevices[i-1]) as KbusDeviceParameters;
                            // A three-pin device needs a three-pin connection from its left
                            // neighbour. A two-pin or missing one on the left is an error, a
                            // neighbour without contacts is a warning, and other kinds pass.
                            switch (KbusDeviceParameters.PowerContactsProperty.Get(prevDevice))
                            {
                                case KbusPowerContacts.Missing:
                                case KbusPowerContacts.TwoPinBoth:
                                case KbusPowerContacts.TwoPinRight:
                                    DeployTask.EmitError(allDevices[i].Parent.Parent as Item, new[] {allDevices[i-1], allDevices[i]},
                                        GT._("Wrong order of modules - they cannot be connected because of power contacts, you have to insert power module"));
                                    ret = false;
                                    break;
                                case KbusPowerContacts.None:
                                    DeployTask.EmitWarning(allDevices[i].Parent.Parent as Item, new[] {allDevices[i-1], allDevices[i]},
                                        GT._("Terminal breaks connection of all power contact in series"));
                                    break;
                            }
                            break;
                        }
                        case KbusPowerContacts.TwoPinBoth:
                        {
                            var prevDevice = SolutionModel.DeviceProperties.DeviceParameters.Get(allDevices[i - 1]) as KbusDeviceParameters;
                            // A two-pin device after a three-pin one only loses the PE contact, so
                            // that is a warning. A missing contact on the left is an error.
                            switch (KbusDeviceParameters.PowerContactsProperty.Get(prevDevice))
                            {
                                case KbusPowerContacts.Missing:
                                    DeployTask.EmitError(allDevices[i].Parent.Parent as Item, new[] {allDevices[i-1], allDevices[i]},
                                        GT._("Wrong order of modules - they cannot be connected because of power contacts, you have to insert power module"));
                                    ret = false;
                                    break;
                                case KbusPowerContacts.None:
                                    DeployTask.EmitWarning(allDevices[i].Parent.Parent as Item, new[] {allDevices[i-1], allDevices[i]},
                                        GT._("Terminal breaks connection of all power contact in series"));
                                    break;
                                case KbusPowerContacts.ThreePinBoth:
                                case KbusPowerContacts.ThreePinRight:
                                    DeployTask.EmitWarning(allDevices[i].Parent.Parent as Item, new[] {allDevices[i]},
                                        GT._("Terminal breaks connection of PE power contact in series"));
                                    break;
                            }
                            break;
                        }
                    }
                }
                var powerNeed = KbusDeviceParameters.PowerConsumptionInMaProperty.Get(curDevice);
                if (powerNeed < 0)
                {
                    // Closes the previous supply section by reporting its usage before the new
                    // supply takes over.
                    if (lastSupply != null)
                    {
                        ReportPowerUsageForSupply(lastSupply, lastSupplyRemaining);
                    }
                    // Nova napajacia sekcia
                    lastSupply = allDevices[i];
                    lastSupplyRemaining = -powerNeed;
                }
                else
                {
                    if (lastSupplyRemaining >= powerNeed)
                    {
                        lastSupplyRemaining -= powerNeed;
                    }
                    else
                    {
                        DeployTask.EmitError(allDevices[i].Parent.Parent as Item, new Item[] {allDevices[i]},
                            SH.Format(GT._("Insufficient power for terminal (required {0} mA, available {1} mA)"),
                                powerNeed, lastSupplyRemaining));
                        // The shortfall is still subtracted, so the later usage report shows the
                        // overload above 100 %.
                        lastSupplyRemaining -= powerNeed;
                        ret = false;
                    }
                }
            }
            // The last section is never followed by another supply, so it is reported here.
            if (lastSupply != null)
            {
                ReportPowerUsageForSupply(lastSupply, lastSupplyRemaining);
            }
            return ret;
        }

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true,
            "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        private static void SetupKbus(DeployTaskParameters deployParams)
        {
            try
            {
                if (deployParams.ContainsError)
                    return;

                var protocolOfPhysical = KbusLinkProtocol.Key;
                var protocolOfVirtual = KbusProtocol.Key;
                // The sort key is 2 × bus position, plus 1 for non-virtual devices. Devices are
                // ordered by position, with a virtual device placed before a physical one at the
                // same position. Example: virtual at 3 gives 6, physical at 3 gives 7. Items
                // without KBUS parameters get 0 and come first.
                var structuresContainer = RealTimeChannelDeployStructuresContainer.FillUpDeployContainer(
                    protocolOfPhysical, protocolOfVirtual, deployParams.Controller,
                    x =>
                    {
                        var parameters = SolutionModel.DeviceProperties.DeviceParameters.Get(x) as KbusDeviceParameters;
                        if (parameters != null)
                            return 2L * KbusDeviceParameters.PositionOnBusProperty.Get(parameters) +
                                   (KbusDeviceParameters.DeviceTypeProperty.Get(parameters) != KbusDeviceType.Virtual ? 1 : 0);
                        return 0L;
                    }, null);

                if (structuresContainer.Channels.Length > 1)
                {
                    DeployTask.EmitError(deployParams.Controller, new Item[] { },
                        GT._("Only one enabled KBUS channel allowed for controller"));
                    deployParams.ContainsError = true;
                    return;
                }

                // Must be set before `SetupKbusGroups` enumerates its sorted terminals. Types not
                // listed here cannot be ordered there.
                m_Weights = new Dictionary<KbusDeviceType, int>()
                {
                    {KbusDeviceType.AnalogInput, 1},
                    {KbusDeviceType.AnalogOutput, 1},
                    {KbusDeviceType.Special, 1},
                    {KbusDeviceType.DigitalInput, 2},
                    {KbusDeviceType.DigitalOutput, 2},
                };

                foreach (var channel in structuresContainer.Channels)
                {

                    var devices = structuresContainer.Devices[channel];
                    // Channels without a device array are skipped and get no section in the image.
                    if (devices is null)
                        continue;

                    // A power failure flags the deploy but does not stop building the channel
                    // section, so group and position errors are reported too.
                    if (!CheckPowerRequirements(devices))
                    {
                        deployParams.ContainsError = true;
                    }

                    var linkProtocol =
                        (KbusLinkProtocol) SolutionModel.ChannelProperties.LinkProtocol.Get(channel);

                    var channelId =
                        SolutionModel.HwChannelIdGenerators.Current.Get(channel).ChannelId(channel);
                    var channelSection =
                        new ExecutableImage.KbusChannelSection(deployParams.Image,
                            1, channelId);

                    var channelAttributes = structuresContainer.ChannelAttributes[channel];

                    var cycleFq = RealTimeChannelDeployHelper.GetAttributeFqName(channelAttributes,
                            DataPointAttributeRole.Error);
                    var appCycleFq =
                        RealTimeChannelDeployHelper.GetAttributeFqName(channelAttributes,
                            DataPointAttributeRole.PriorityRefresh);

                    var kbusProtocol = SolutionModel.ChannelProperties.CommunicationProtocol.Get(channel) as KbusProtocol;
                    // The KBUS driver section is created with the channel's cycle attribute names
                    // and becomes the client driver of the channel section. `SetupKbusGroups` adds
                    // terminals and variable groups to it.
                    var kbusChannelSection = new KbusSection(deployParams.Image,
                        cycleFq, appCycleFq, 3, true);

                    kbusChannelSection.TerminalValidationMethod =
                        KbusProtocol.TerminalValidationMethodProperty.Get(kbusProtocol);
                    channelSection.ClientDriverSection = kbusChannelSection;
                    // On failure the task returns at once. The channel is not added, and no later
                    // channel would be processed.
                    if (!SetupKbus(deployParams, channel, channelSection, structuresContainer))
                    {
                        return;
                    }
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(new[] { channelSection });
                }
            }
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller,
                    SH.Format(GT._("KBUS deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
            // Runs after the try/catch completes, including after a caught exception. It does not
            // run when the task returns early from inside the try.
            m_Weights = null;
        }
        #endregion
    }
}

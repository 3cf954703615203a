/*
 * Lays out the memory image that configures a Piranha bus master and its slave devices.
 * ArrangeIoMemOffsets places each device's input or output area in 32-byte segments and fills one
 * offset dictionary per direction. ConfigureMaster reads those dictionaries, together with the
 * timer totals from CalculateTimeds, to fill the master block. CreateNewDevice uses the same
 * dictionaries for each slave's base addresses, so offsets must be arranged before either of them
 * runs. CreateModuleInitialConfiguration separately packs a device's assigned hardware property
 * values into its initial configuration bytes and reports inaccurate time encodings as deploy
 * warnings. Several bit fields are OR-ed in, so they build on whatever the memory and arrays
 * already hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Piranha;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static partial class SetupImage
    {
        /// <summary>
        /// Gives each device whose in area (inMem true) or out area has a nonzero size a start
        /// offset within that memory area, and writes the offsets to outOffsets. It returns false
        /// when the devices do not fit. Placement works downward from 2016: larger areas go first,
        /// and each pass places one device that passes the segment check below, lowering the
        /// running minimum by that device's size.
        /// </summary>
        internal static bool ArrangeIoMemOffsets(IEnumerable<Item> devices, bool inMem, Dictionary<Item, ushort> outOffsets)
        {
            // A null list returns true and leaves outOffsets untouched, because the Clear below is
            // never reached.
            if (devices == null)
            {
                return true;
            }

            const byte byteSize = 32;
            // Groups devices by area size. SortedList keeps its keys ascending, so the placement
            // loop walks it from the end to try the biggest areas first.
            var startOffsets = new SortedList<ushort, List<Item>>();
            // Both branches give 2048, so the downward allocation pointer starts at 2016 for input
            // and output areas alike.
            var minimum = (ushort)((inMem ? 2048 : 2048) - byteSize);

            outOffsets.Clear();
            for (var i = 0; i < devices.Count(); i++)
            {
                var device = devices.ElementAt(i);
                var devParam = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                var size = inMem ? PiranhaDeviceParameters.DataInAreaSizeProperty.Get(devParam) : PiranhaDeviceParameters.DataOutAreaSizeProperty.Get(devParam);
                // Devices with no area of this kind get no entry in outOffsets, so CreateNewDevice
                // writes no base address for them.
                if (size > 0)
                {
                    if (startOffsets.ContainsKey(size))
                    {
                        startOffsets[size].Add(device);
                    }
                    else
                    {
                        var lst = new List<Item> { device };
                        startOffsets.Add(size, lst);
                    }
                }
            }

            // offset tracks the room left in the current 32-byte segment and starts with a full
            // segment.
            var offset = byteSize;
            while (startOffsets.Count > 0)
            {
                var selection = false;
                // Sizes are scanned largest first, and the scan stops as soon as one device is
                // selected; within one size, later-added devices are tried first.
                for (var i = startOffsets.Count - 1; i >= 0 && !selection; i--)
                {
                    for (var j = startOffsets.Values[i].Count - 1; j >= 0; j--)
                    {
                        var device = startOffsets.Values[i][j];
                        var checkOffset = offset;
                        var checkEndOffset = offset;
                        var checkSize = minimum;
                        var conflict = false;

                        // devRegs is whichever list from CreateModuleInOutMap matches the area
                        // being arranged.
                        CreateModuleInOutMap(device, out var inputs, out var outputs);
                        var devRegs = inMem ? inputs : outputs;

                        selection = true;
                        // Walks devRegs from its last entry and subtracts each entry that fits in
                        // checkOffset; when checkOffset reaches exactly 0 the segment is full and
                        // a fresh 32 is used. An entry larger than the remaining room does one of
                        // two things. If the last entry is below checkEndOffset, the check retries
                        // with the segment end and checkSize each one lower. Otherwise the device
                        // is rejected for this pass. An empty devRegs keeps the device selected
                        // with offset unchanged.
                        do
                        {
                            conflict = false;
                            for (var k = devRegs.Count - 1; k >= 0; k--)
                            {
                                if (devRegs[k] > checkOffset)
                                {
                                    if (devRegs[devRegs.Count - 1] < checkEndOffset)
                                    {
                                        conflict = true;
                                        checkEndOffset--;
                                        checkOffset = checkEndOffset;
                                        checkSize--;
                                        break;
                                    }

                                    selection = false;
                                    conflict = false;
                                    break;
                                }
                                else
                                {
                                    checkOffset -= devRegs[k];
                                    if (checkOffset == 0)
                                    {
                                        checkOffset = byteSize;
                                    }
                                }
                            }
                        }
                        while (conflict);

                        // On selection the trial values become the new state, so a retry's lowered
                        // checkSize also lowers the allocation pointer.
                        if (selection)
                        {
                            offset = checkOffset;
                            minimum = checkSize;
                            // This arithmetic is done in int, so a size larger than the remaining
                            // space is caught before the ushort subtraction could wrap; minimum 6
                            // with size 8 gives −2 and fails.
                            if (minimum - startOffsets.Keys[i] < 0)
                            {
                                return false;
                            }

                            minimum -= startOffsets.Keys[i];
                            // The recorded offset is provisional, because every entry is shifted
                            // once all devices are placed.
                            outOffsets.Add(device, minimum);
                            startOffsets.Values[i].Remove(device);
                            if (startOffsets.Values[i].Count == 0)
                            {
                                // Emptied size groups are removed so the while loop ends once
                                // every device is placed. The break below also ends the i loop,
                                // since selection is true, so the next pass starts again from the
                                // largest remaining size.
                                startOffsets.RemoveAt(i);
                            }

                            break;
                        }
                    }
                }

                // No device fit in what remains of the current segment. If the segment was already
                // fresh (offset 32), nothing can ever fit and arranging fails. Otherwise the
                // leftover room is skipped by lowering minimum, and a new segment starts.
                if (!selection)
                {
                    if (offset == byteSize)
                    {
                        return false;
                    }

                    minimum -= offset;
                    offset = byteSize;
                }
            }

            // The keys are copied first because the loop writes to the dictionary. Subtracting the
            // final minimum makes the last-placed device start at 0 and puts the others relative
            // to it, and the unused rest of a partly filled segment is added back. Example: sizes
            // 8 and then 4, placed without conflicts, get 2008 and 2004; minus 2004 these become 4
            // and 0, plus offset if it is not 32.
            var placedDevices = new List<Item>(outOffsets.Keys);
            foreach (var device in placedDevices)
            {
                outOffsets[device] -= minimum;
                if (offset != byteSize)
                {
                    outOffsets[device] += offset;
                }
            }

            return true;
        }

        /// <summary>
        /// Sums per-device transfer times over devices whose ReplyForGroupRequest is set. The first
        /// pass uses DataInAreaSize + 3 (plus 2 for SlaveMaster or Full security) and leaves its
        /// running total in groupTimed. The second pass continues the same total with 3 (or 5) per
        /// device and ends in maxTimed, so maxTimed includes groupTimed. Both stay 0 if no device
        /// qualifies.
        /// </summary>
        private static void CalculateTimeds(IEnumerable<Item> devices, out uint groupTimed, out uint maxTimed)
        {
            ushort currentTimed = 1;
            uint longestProtocol = 0;
            groupTimed = 0;
            maxTimed = 0;

            for (var i = 0; i < devices.Count(); i++)
            {
                var device = devices.ElementAt(i);
                var devParam = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                if (!PiranhaDeviceParameters.ReplyForGroupRequestProperty.Get(devParam))
                {
                    continue;
                }

                longestProtocol = PiranhaDeviceParameters.DataInAreaSizeProperty.Get(devParam) + 3u;
                var security = PiranhaDeviceParameters.DeviceSecurityProperty.Get(devParam);
                if (security == Security.SlaveMaster || security == Security.Full)
                {
                    longestProtocol += 2;
                }

                var baudrate = (byte)PiranhaDeviceParameters.BaudrateProperty.Get(devParam);
                // Integer division drops fractions for each device. Example: in size 4, no
                // security, baudrate value 0 gives (450·7 + 400)/20 = 177, so groupTimed = 1 + 177
                // = 178; the second pass adds (450·3 + 400)/20 = 87, so maxTimed = 265.
                currentTimed += (ushort)((uint)(((450 + 90 * baudrate) * longestProtocol) + 400) / 20);
                groupTimed = currentTimed;
            }

            for (var i = 0; i < devices.Count(); i++)
            {
                var device = devices.ElementAt(i);
                var devParam = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(device);
                if (PiranhaDeviceParameters.ReplyForGroupRequestProperty.Get(devParam))
                {
                    longestProtocol = 3;
                    var security = PiranhaDeviceParameters.DeviceSecurityProperty.Get(devParam);
                    if (security == Security.SlaveMaster || security == Security.Full)
                    {
                        longestProtocol += 2;
                    }

                    var baudrate = (byte)PiranhaDeviceParameters.BaudrateProperty.Get(devParam);
                    currentTimed += (ushort)((uint)(((450 + 90 * baudrate) * longestProtocol) + 400) / 20);
                    maxTimed = currentTimed;
                }
            }
        }

        /// <summary>
        /// Builds the device's initial configuration bytes from the hardware properties assigned to
        /// it and its descendants, or returns null when the configured size is not above 0.
        /// </summary>
        private static byte[] CreateModuleInitialConfiguration(Item controller, Item channel, Item device)
        {
            var devParams = DeviceProperties.DeviceParameters.Get(device) as PiranhaDeviceParameters;
            var length = PiranhaDeviceParameters.InitialConfigurationSize.Get(devParams);
            if (length > 0)
            {
                var initialConfiguration = new byte[length];
                // Pairs every assigned property with the item that carries it, drops items that
                // have none, and orders the pairs by their byte offset.
                var useableAssignedProperties = device
                    .DescendantsAndSelf()
                    .Select(x => new
                    {
                        Target = x,
                        Prop = AssignableProperties.AssignedHwProperties.Get(x)
                    })
                    .Where(x => x.Prop.Count() > 0)
                    .SelectMany(x => x.Prop, (x, p) => new
                    {
                        Target = x.Target,
                        Prop = p
                    })
                    .OrderBy(x => PiranhaAssignablePropertyParameters.Offset.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop)));

                // Properties that share an offset are OR-ed into one value, each at its own bit
                // shift, and that value is written as a unit.
                foreach (var propGroup in useableAssignedProperties.GroupBy(x => PiranhaAssignablePropertyParameters.Offset.Get(PrototypeAssignableProperty.AssignedParameters.Get(x.Prop))).ToArray())
                {
                    var propGroupArray = propGroup.ToArray();
                    // Each contribution is cast to ushort before the OR, so only its low 16 bits
                    // after shifting survive.
                    var packedValue = (ulong)0;
                    for (var i = 0; i < propGroupArray.Length; i++)
                    {
                        var mapping = propGroupArray[i];

                        var prop = PrototypeAssignableProperty.Property.Get(mapping.Prop);
                        var propertyValue = prop.Get(mapping.Target);

                        var shiftAmount = PiranhaAssignablePropertyParameters.ShiftValue.Get(PrototypeAssignableProperty.AssignedParameters.Get(mapping.Prop));
                        if (propertyValue is bool boolean)
                        {
                            packedValue |= (ushort)((boolean ? (ushort)1 : (ushort)0) << shiftAmount);
                        }
                        else if (propertyValue is TimeSpan span)
                        {
                            // Time values are turned into seconds and clamped to the property's
                            // Limits. They are then encoded with the first range whose Low..High
                            // contains the value: value · Multiplier + Addition, rounded, with
                            // RangeNumber placed at RangeNumberShift when that shift is not
                            // negative. Example: 2 s with Multiplier 10, Addition 0, RangeNumber 1
                            // and shift 12 gives 20 | 0x1000 = 0x1014.
                            var calcValue = span.TotalSeconds;
                            var unlimitedCalcValue = calcValue;

                            // Check limits
                            var limitRange = AssignableMetaProperties.Limits.Get(prop);
                            if (limitRange != null)
                            {
                                calcValue = Math.Max(Math.Min(limitRange.Maximal, calcValue), limitRange.Minimal);
                            }

                            var ranges = AssignableMetaProperties.Ranges.Get(prop);
                            var rangesBytes = (ushort)0;
                            if (ranges != null)
                            {
                                for (var j = 0; j < ranges.Length; j++)
                                {
                                    if (calcValue >= ranges[j].Low && calcValue <= ranges[j].High)
                                    {
                                        calcValue = (ranges[j].Multiplier * calcValue) + ranges[j].Addition;
                                        if (ranges[j].RangeNumberShift > -1)
                                        {
                                            rangesBytes = (ushort)(ranges[j].RangeNumber << ranges[j].RangeNumberShift);
                                        }

                                        // Decodes the rounded value back to seconds and compares
                                        // it with the value entered before clamping. Both rounding
                                        // and a Limits clamp that moves the value by more than 1 %
                                        // therefore raise a deploy warning, and the encoded value
                                        // is still used.
                                        calcValue = Math.Round(calcValue);
                                        var correctedValue = (((int)calcValue) - ranges[j].Addition) / ranges[j].Multiplier;
                                        var errorValue = Math.Abs((((correctedValue - unlimitedCalcValue) / unlimitedCalcValue) * 100));
                                        if (errorValue > 1.0)
                                        {
                                            DeployTask.EmitWarning(
                                                controller,
                                                new Item[] { channel, device },
                                                SH.Format("Property '{0}' - Calculated value has error greater than 1 % (Entered: {1}, Calucalted: {2})", MetadataProperties.DisplayName.Get(prop), unlimitedCalcValue, correctedValue));
                                        }

                                        break;
                                    }
                                }
                            }

                            // If no range matched, the clamped seconds are truncated to ushort
                            // directly, without rounding.
                            packedValue |= (ushort)(((ushort)calcValue | rangesBytes) << shiftAmount);
                        }
                        else
                        {
                            // Other values are unboxed to int and shifted; a value that cannot be
                            // unboxed to int throws, is ignored, and contributes nothing.
                            try
                            {
                                packedValue |= (ushort)((int)propertyValue << shiftAmount);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Offset and byte count come from the group's first entry; the grouping
                    // guarantees that all entries share that offset.
                    var lastMapping = PrototypeAssignableProperty.AssignedParameters.Get(propGroupArray.First().Prop) as PiranhaAssignablePropertyParameters;
                    var offset = PiranhaAssignablePropertyParameters.Offset.Get(lastMapping);
                    var byteCount = PiranhaAssignablePropertyParameters.ByteCount.Get(lastMapping);
                    // Bytes are written low byte first and OR-ed into the array, and bits beyond
                    // the byte count are dropped. Example: 0x1014 with byte count 2 at offset 3
                    // sets byte 3 to 0x14 and byte 4 to 0x10.
                    for (var i = 0; i < byteCount; i++)
                    {
                        initialConfiguration[offset + i] |= (byte)((packedValue >> (i * 8)) & 0xFF);
                    }
                }

                return initialConfiguration;
            }

            return null;
        }

        /// <summary>
        /// Fills the master block: timeouts, address range, up to four request timers, and bitmaps
        /// of the bus positions each timer polls. inputOffsets and outputOffsets must already be
        /// arranged, since they feed GetUsedSegmentsCount.
        /// </summary>
        private static void ConfigureMaster(Item channel, IEnumerable<Item> deviceFlat, DeviceTreeItem deviceTree, PiranhaServiceMem memory, Dictionary<Item, ushort> inputOffsets, Dictionary<Item, ushort> outputOffsets)
        {
            var subnetInMem = GetUsedSegmentsCount(true, inputOffsets);
            var subnetOutMem = GetUsedSegmentsCount(false, outputOffsets);

            // Rows are the larger of the two segment counts, but at least 2. CopyAddrMax is rows ·
            // 8 / 2, so 3 rows give 12 and the minimum gives 8.
            var masterRows = Math.Max(2, subnetInMem > subnetOutMem ? subnetInMem : subnetOutMem);

            var protParam = (PiranhaProtocol)ChannelProperties.CommunicationProtocol.Get(channel);

            uint groupTimed = 0;
            uint maxTimed = 0;

            if (deviceFlat != null)
            {
                CalculateTimeds(deviceFlat, out groupTimed, out maxTimed);
            }

            // Times are stored in tenths of a millisecond as big-endian byte pairs; a 100 ms
            // timeout becomes 1000, hi 0x03 and lo 0xE8.
            var tmpVal = (ushort)((PiranhaProtocol.TimeoutProperty.Get(protParam)).TotalMilliseconds * 10);
            memory.Master.TimeoutHi = (byte)(tmpVal >> 8);
            memory.Master.TimeoutLo = (byte)(tmpVal & 0xFF);

            // The timer totals are cleared here and written only after the device loop, from the
            // CalculateTimeds results.
            memory.Master.TimerGOut2Hi = 0;
            memory.Master.TimerGOut2Lo = 0;
            memory.Master.TimerGOut1Hi = 0;
            memory.Master.TimerGOut1Lo = 0;

            memory.Master.AddrBaseMaxHi = 0;
            memory.Master.AddrBaseMaxLo = 0;
            memory.Master.CopyAddrMax = (byte)((masterRows * 8) >> 1);

            var pTmrs = PiranhaProtocol.TimersProperty.Get(protParam);
            // At most four timers are written, and fewer if fewer are configured.
            for (var i = 0; i < 4 && i < pTmrs.Length; i++)
            {
                var waitTime = (ushort)(pTmrs[i].WaitTime.TotalMilliseconds * 10);
                var initTime = (ushort)(pTmrs[i].InitValue.TotalMilliseconds * 10);
                memory.Master.TimeReq[i, 0] = (byte)(waitTime >> 8);
                memory.Master.TimeReq[i, 1] = (byte)(waitTime & 0xFF);
                memory.Master.InitTimeReq[i, 0] = (byte)(initTime >> 8);
                memory.Master.InitTimeReq[i, 1] = (byte)(initTime & 0xFF);

                // These flags are OR-ed into column 0 of the timer's Request row, so they add to
                // what the memory already holds.
                if (pTmrs[i].GroupRequest)
                {
                    memory.Master.Request[i, 0] |= 128; // set to 1st bit
                }

                if (pTmrs[i].Synchro)
                {
                    memory.Master.Request[i, 0] |= 64; // set to 2nd bit
                }
            }

            var devCount = deviceFlat != null ? deviceFlat.Count() : 0;
            // CtMes2 is the device count capped at 254; CtMes1 counts the devices that reply to
            // group requests.
            memory.Master.CtMes2 = devCount < 254 ? (byte)devCount : (byte)254;
            memory.Master.CtMes1 = 0;

            // byte representation of position on bus
            var bitShift = memory.Master.Request.GetLength(1) - 1;

            for (var i = 0; i < devCount; i++)
            {
                var device = deviceFlat.ElementAt(i);
                var hwParams = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

                // Bus positions are 1-based in the parameters and made 0-based here.
                var pos = PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Get(hwParams) - 1;
                var selectedTimers = PiranhaDeviceParameters.SelectedTimersProperty.Get(hwParams);
                for (var t = 0; t < selectedTimers.Length; t++)
                {
                    // Each position is one bit, stored from the last column backward: column
                    // bitShift − pos/8, bit pos % 8. With bitShift 8, position 10 (pos 9) sets bit
                    // 1 of column 7. SelectedTimers holds 1-based timer numbers, which pick the
                    // row.
                    memory.Master.Request[selectedTimers[t] - 1, bitShift - (pos / 8)] |= (byte)(1 << (int)(pos % 8));
                }

                // Change marks every configured position with the same bit layout, whatever timers
                // it uses.
                memory.Master.Change[bitShift - (pos / 8)] |= (byte)(1 << (int)(pos % 8));

                if (PiranhaDeviceParameters.ReplyForGroupRequestProperty.Get(hwParams))
                {
                    memory.Master.CtMes1 += 1;
                }
            }

            // Only the low 16 bits of each total are stored, high byte first.
            memory.Master.TimerGOut2Hi = (byte)(maxTimed >> 8);
            memory.Master.TimerGOut2Lo = (byte)(maxTimed & 0xFF);
            memory.Master.TimerGOut1Hi = (byte)(groupTimed >> 8);
            memory.Master.TimerGOut1Lo = (byte)(groupTimed & 0xFF);
        }

        /// <summary>
        /// Writes one slave record at the device's 0-based bus position. For positions above 255 it
        /// returns TooManySlaves without writing anything.
        /// </summary>
        private static NewSlaveError CreateNewDevice(Item channel, Item device, PiranhaServiceMem memory, Dictionary<Item, ushort> inputOffsets, Dictionary<Item, ushort> outputOffsets)
        {
            var protParam = (PiranhaProtocol)ChannelProperties.CommunicationProtocol.Get(channel);
            var devParam = (PiranhaDeviceParameters)DeviceProperties.DeviceParameters.Get(device);

            bool redLedDebugLocalSetting;
            // The channel's red LED mode overrides the device setting unless it is
            // AccordingModuleSetting; unknown modes count as off.
            switch (PiranhaProtocol.RedLedsDebugProperty.Get(protParam))
            {
                case PiranhaRedLedsMode.AccordingModuleSetting:
                    redLedDebugLocalSetting = PiranhaDeviceParameters.RedLedsDebugProperty.Get(devParam);
                    break;
                case PiranhaRedLedsMode.On:
                    redLedDebugLocalSetting = true;
                    break;
                case PiranhaRedLedsMode.Off:
                default:
                    redLedDebugLocalSetting = false;
                    break;
            }

            var pos = PiranhaDeviceParameters.CalculatedPositionOnBusProperty.Get(devParam) - 1;

            if (pos > 0xFF)
            {
                return NewSlaveError.TooManySlaves;
            }

            // AddrMo holds the 1-based position again.
            memory.Slaves[pos].AddrMo = (byte)(pos + 1);
            // Cma bit 7 is always set, bit 4 means the device replies to group requests, and bit 3
            // is set when red LED debug is off. The security switch below fills bits 0–1.
            memory.Slaves[pos].Cma = (byte)((1 << 7) | (PiranhaDeviceParameters.ReplyForGroupRequestProperty.Get(devParam) ? 1 : 0) << 4 | (redLedDebugLocalSetting ? 0 : 1) << 3);
            // Cmd sets bits 7, 6 and 5 and ORs the baudrate's numeric value into the low bits.
            memory.Slaves[pos].Cmd = (byte)((1 << 7) | (1 << 6) | (1 << 5) | (byte)PiranhaDeviceParameters.BaudrateProperty.Get(devParam));
            var hasOutput = PiranhaDeviceParameters.DataOutAreaSizeProperty.Get(devParam) > 0;
            // Etx bit 4 marks wait for synchro and bit 1 marks an output area; bit 0 is set below
            // for SlaveMaster and Full security.
            memory.Slaves[pos].Etx = (byte)((PiranhaDeviceParameters.WaitForSynchroProperty.Get(devParam) ? 1 : 0) << 4 | (hasOutput ? 1 : 0) << 1 | 0);

            // Security sets Cma bits 0–1 (MasterSlave 1, SlaveMaster 2, Full 3); any other value
            // leaves them clear.
            switch (PiranhaDeviceParameters.DeviceSecurityProperty.Get(devParam))
            {
                case Security.SlaveMaster:
                    memory.Slaves[pos].Cma |= 2;
                    memory.Slaves[pos].Etx |= 1;
                    break;
                case Security.MasterSlave:
                    memory.Slaves[pos].Cma |= 1;
                    break;
                case Security.Full:
                    memory.Slaves[pos].Cma |= 3;
                    memory.Slaves[pos].Etx |= 1;
                    break;
                default:
                    break;
            }

            memory.Slaves[pos].Inilin = (byte)PiranhaDeviceParameters.CalculatedIniLinContentProperty.Get(devParam);

            // The module id is stored big-endian in 16 bits.
            var typeHi = (ushort)(CaldelioDevice_Properties.ModuleId.Get(device));
            memory.Slaves[pos].TypeHi = (byte)(typeHi >> 8);
            memory.Slaves[pos].TypeLo = (byte)(typeHi & 0xFF);

            // Base addresses are written only for devices present in the offset dictionaries. The
            // offset is added to 0x4000 for inputs and 0x6000 for outputs, so input offset 0x20
            // gives bytes 0x40, 0x20.
            if (inputOffsets.ContainsKey(device))
            {
                var zAdrIn = (ushort)(inputOffsets[device] + 0x4000);
                memory.Slaves[pos].BaseIn[0] = (byte)(zAdrIn >> 8);
                memory.Slaves[pos].BaseIn[1] = (byte)(zAdrIn & 0xFF);
            }

            if (outputOffsets.ContainsKey(device))
            {
                var zAdrOut = (ushort)(outputOffsets[device] + 0x6000);
                memory.Slaves[pos].BaseOut[0] = (byte)(zAdrOut >> 8);
                memory.Slaves[pos].BaseOut[1] = (byte)(zAdrOut & 0xFF);
            }

            memory.Slaves[pos].In = (byte)(PiranhaDeviceParameters.DataInAreaSizeProperty.Get(devParam));
            memory.Slaves[pos].Out = (byte)(PiranhaDeviceParameters.DataOutAreaSizeProperty.Get(devParam));

            // TotalMilliseconds · 1e6 is nanoseconds, so timeD counts 20 ns steps and is stored as
            // three big-endian bytes; 1 ms gives 50000 = 0x00C350.
            var timeD = (uint)(PiranhaDeviceParameters.GroupResponseDelayProperty.Get(devParam).TotalMilliseconds * 1E6 / 20);
            memory.Slaves[pos].TimeD[0] = (byte)((timeD >> (2 * 8)) & 0xFF);
            memory.Slaves[pos].TimeD[1] = (byte)((timeD >> (1 * 8)) & 0xFF);
            memory.Slaves[pos].TimeD[2] = (byte)((timeD >> (0 * 8)) & 0xFF);

            // TimeL uses the same 20 ns steps but keeps only two bytes, so delays above 65535
            // steps (about 1.31 ms) lose their high bits.
            var timeL = (uint)(PiranhaDeviceParameters.SynchronizationDelayProperty.Get(devParam).TotalMilliseconds * 1E6 / 20);
            memory.Slaves[pos].TimeL[0] = (byte)((timeL >> 8) & 0xFF);
            memory.Slaves[pos].TimeL[1] = (byte)((timeL >> 0) & 0xFF);

            return NewSlaveError.NoError;
        }
    }
}

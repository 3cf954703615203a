/*
 * Loads a text file of "address;value" lines, optionally preceded by "#" headers that name a
 * Modbus read function, and writes the values to a device through driver commands. The process
 * bundle parses the file, groups consecutive addresses into runs and stores them on Parameters.
 * The upload bundle reads those runs back, so it depends on processing having already run on the
 * same Parameters instance. During upload, each run is split into batches whose size adapts to
 * failures and successes. Progress runs 0–80 for parsing and 80–100 for planning, then starts
 * again at 10 and goes to 100 during upload.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpClient;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using static RALROVO.Core.Gettext.GT;

// ReSharper disable once CheckNamespace

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks;

public sealed class UploadValueListTask
{
    private const string _processValueListBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.UploadValueListTask.Process";
    private const string _uploadValueListBundleKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.UploadValueListTask.Upload";

    /// <summary>
    /// Both bundles take the same Parameters; processing returns success as bool, while upload
    /// returns the driver error code.
    /// </summary>
    [TaskBundle]
    internal static readonly TaskBundleDefinition<TaskBundleParameters, bool,
        Tuple<Parameters>> ProcessBundle = new(_processValueListBundleKey, _processValueListBundleKey);

    [TaskBundle]
    internal static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes,
        Tuple<Parameters>> UploadBundle = new(_uploadValueListBundleKey, _uploadValueListBundleKey);

    /// <summary>
    /// Matches a header such as "# function = 0x03" in any letter case, with optional spaces; group
    /// 1 holds the code token, which is parsed later.
    /// </summary>
    private static readonly Regex s_HeaderRx = new(@"^#\s*function\s*=\s*(\S+)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Upper caps on values per write command; GetMaxBatchSize can lower them further for serial
    /// lines.
    /// </summary>
    internal const ushort MaxRegistersPerWrite = 123;
    internal const ushort MaxCoilsPerWrite = 2040;

    /// <summary>
    /// These two shares add up to 100, so the processing task's progress ends at 100.
    /// </summary>
    private const int ParseWeight = 80;
    private const int RunsWeight = 20;

    internal enum ModbusTable
    {
        Registers,
        Coils
    }

    public sealed class Parameters : DriverCommandCommissioningResult
    {
        public string Path { get; set; }
        /// <summary>
        /// The defaults apply only until ProcessFile finds values. It then sets 1-based bounds from
        /// the runs: for a first run starting at 100 and a last run at 200 with 2 values, the
        /// result is 101 and 202.
        /// </summary>
        public int StartingElement { get; set; } = 1;
        public int LastElement { get; set; } = 10;
        public ModbusFunctionCodeEnum Function { get; set; } = ModbusFunctionCodeEnum.ReadHoldingRegisters;
        /// <summary>
        /// Stays at Registers, the first enum member, unless a header maps to the coil table.
        /// </summary>
        internal ModbusTable Table { get; set; }
        internal List<WriteRun> Runs { get; set; }
        public DownloadValueListTask.ValueListFormat Format { get; set; }
    }

    /// <summary>
    /// Any exception raised while parsing is reported as one generic failure, cancellation
    /// included. An empty run list is reported separately, so the upload never starts with zero
    /// values.
    /// </summary>
    [Task(_processValueListBundleKey)]
    private static bool ProcessImpl(Parameters parameters)
    {
        TaskInstance.Current.OperationStatus = _("Processing file");
        TaskInstance.Current.CompletionStatus = 0;

        try {
            ProcessFile(parameters);

            if (parameters.Runs.Count == 0) {
                parameters.ErrorStatusText = _("File contains no valid values to write.");
                return TaskUtils.Failure(false);
            }

            return TaskUtils.Success(true);
        }
        catch (Exception) {
            parameters.ErrorStatusText = _("File could not be processed");
            return TaskUtils.Failure(false);
        }
    }

    /// <summary>
    /// Reuses the client from Parameters when one is set, with session 0. Otherwise it logs in with
    /// the item's connection parameters and returns the login error code if login fails.
    /// </summary>
    [Task(_uploadValueListBundleKey)]
    private static ErrorCodes UploadImpl(Parameters parameters)
    {
        var ctx = new UploadContext(parameters);
        var client = parameters.ClientInstance;
        byte sessionId = 0;

        if (client == null) {
            TaskInstance.Current.OperationStatus = _("Connecting");
            try {
                client = ConnectionParametersGroup.CreateClientAndLogin(parameters.ItemController, out sessionId);
            }
            catch (SscpErrorException cee) {
                return TaskUtils.Failure(cee.ErrorCode);
            }
        }

        // This is at least 1 after successful processing, because each run holds at least one
        // value; that keeps the later division safe.
        var totalValues = parameters.Runs.Sum(r => r.Values.Length);
        TaskInstance.Current.OperationStatus = SH.Format(_("Uploading: {0}/{1}"), 0, totalValues);
        TaskInstance.Current.CompletionStatus = 10;
        var processed = 0;

        foreach (var run in parameters.Runs) {
            var i = 0;

            while (i < run.Values.Length) {
                parameters.CancellationToken.ThrowIfCancellationRequested();

                // The last batch of a run can be smaller than BatchCurrent. For example, with 130
                // values and a batch of 123, it is 7.
                var count = (ushort)Math.Min(ctx.BatchCurrent, run.Values.Length - i);

                try {
                    var chunk = CreateWriteChunk(ref ctx, run, i, count);
                    // The call fails if the driver reports false. When an echo comes back, it must
                    // hold at least 6 bytes and repeat the 6-byte command header; a null echo is
                    // accepted.
                    if (!client.DriverCommand(sessionId, ctx.ChannelId, chunk, out var echo, parameters.CancellationToken) ||
                        echo is not null && (echo.Length < 6 || !chunk.AsSpan(0, 6).SequenceEqual(echo.AsSpan(0, 6)))) {
                        throw new SscpErrorException(ErrorCodes.UnknownDriverCommand);
                    }

                    // Offsets only advance here, so after a failure the same offset is sent again
                    // with a smaller batch.
                    ctx.OnSuccess(count);
                    i += count;
                    processed += count;
                    // For example, 50 of 200 values done gives 10 + 90 × 0.25 = 32.5.
                    var fraction = MathOperations.Clamp((double)processed / totalValues, 0, 1);
                    TaskInstance.Current.OperationStatus = SH.Format(_("Uploading: {0}/{1}"), processed, totalValues);
                    TaskInstance.Current.CompletionStatus = 10 + 90 * fraction;
                }
                catch (OperationCanceledException) when (parameters.CancellationToken.IsCancellationRequested) {
                    // Only a cancellation of this task's token becomes a Canceled result; other
                    // cancellations pass through.
                    return TaskUtils.Canceled(ErrorCodes.Cancelled);
                }
                catch (SscpErrorException cee) {
                    // The upload stops with the driver's error code once the retries have run out.
                    if (ctx.RetriesLeft == 0) {
                        return TaskUtils.Failure(cee.ErrorCode);
                    }

                    ctx.OnFailure();
                }
            }
        }

        return TaskUtils.Success(ErrorCodes.NoError);
    }

    /// <summary>
    /// Holds the write target and the adaptive batch state. It is passed by ref so that
    /// CreateWriteChunk and the loop share one copy.
    /// </summary>
    private ref struct UploadContext
    {
        public ModbusDriverCommand WriteCommand;
        public uint ChannelId;
        public byte DeviceAddress;
        public ushort BatchFloor;
        public ushort BatchCeiling;
        public ushort BatchCurrent;
        public int RetriesLeft;

        public UploadContext(Parameters parameters)
        {
            ChannelId = HwChannelIdGenerators.Current.Get(parameters.ItemChannel).ChannelId(parameters.Endpoint);
            var deviceParameters = DeviceProperties.DeviceParameters.Get(parameters.Endpoint);
            DeviceAddress = ModbusDeviceParameters.DeviceAddressProperty.Get(deviceParameters);
            WriteCommand = parameters.Table == ModbusTable.Coils
                ? ModbusDriverCommand.WriteMultipleCoils
                : ModbusDriverCommand.WriteMultipleRegisters;

            // The batch starts at the largest allowed size and has no known-good floor yet.
            var batchCeiling = GetMaxBatchSize(parameters.Table == ModbusTable.Coils, parameters);
            BatchCeiling = batchCeiling;
            BatchCurrent = batchCeiling;
            BatchFloor = 0;
            RetriesLeft = 3;
        }

        /// <summary>
        /// Records the failed size as the new ceiling and halves the batch. For example, with
        /// ceiling 123, a failure at 123 makes ceiling 123 and current 61, and retries drop from 3
        /// to 2.
        /// </summary>
        public void OnFailure()
        {
            BatchCeiling = BatchCurrent;

            // Never drops below the last size that succeeded. While the floor is still 0, repeated
            // failures can drive the size down to 1.
            BatchCurrent = (ushort)Math.Max(1, Math.Max(BatchFloor, BatchCurrent * 0.5));

            RetriesLeft--;
        }

        /// <summary>
        /// Growth happens only after a full-size batch. A short final batch counts neither as proof
        /// of the current size nor as a reason to reset retries.
        /// </summary>
        public void OnSuccess(ushort size)
        {
            if (size < BatchCurrent) return;

            BatchFloor = BatchCurrent;

            if (BatchCurrent < BatchCeiling) {
                var s = (ushort)(BatchCeiling - BatchCurrent);

                // Moves halfway toward the ceiling: with floor 61 and ceiling 123, the batch goes
                // to 61 + 31 = 92. When the gap is 1, the step rounds to 0 and the size stays the
                // same. Retries are reset only on this branch.
                BatchCurrent += (ushort)(s * 0.5);

                RetriesLeft = 3;
            }
        }

        /// <summary>
        /// Other link protocols get the fixed cap. On a serial line, the cap is how many 2-byte
        /// values fit in the configured maximum telegram duration.
        /// </summary>
        internal static ushort GetMaxBatchSize(bool isBit, Parameters parameters)
        {
            ushort maxPossibleResult = isBit ? MaxCoilsPerWrite : MaxRegistersPerWrite;
            var channel = parameters.Endpoint.ParentsFirstOrDefault("channel");
            var linkProtocol = ChannelProperties.LinkProtocol.Get(channel);

            if (linkProtocol.Name == SerialLineLinkProtocol.Key.Name) {
                var _ = ChannelProperties.CommunicationProtocol.Get(channel);
                var maxTelegramDurationMs =
                    (int)GenericProtocolProperties.MaxTelegramDurationCommissioningProperty
                        .Get(channel)
                        .Milliseconds;
                var baudRate = SerialLineLinkProtocol.BaudRateProperty.Get(linkProtocol);
                var parityBitCount =
                    SerialLineLinkProtocol.ParityProperty.Get(linkProtocol) != Parity.None ? 1d : 0;
                var stopBitCount = GetStopBitCount(linkProtocol);
                // Bits per character: one start bit, the data bits, an optional parity bit and 1,
                // 1.5 or 2 stop bits.
                var dataBits = 1 + SerialLineLinkProtocol.DataBitsProperty.Get(linkProtocol) + parityBitCount +
                               stopBitCount;
                // Example: 9600 baud, 100 ms and 8N1 give 10 bits per character, so 960 characters
                // divided by 20 is 48 registers. For coils this becomes 48 × 16 = 768, which stays
                // below the 2040 cap.
                var frames = (int)((int)baudRate * maxTelegramDurationMs / 1000.0 / (2.0 * dataBits));
                var maxRegistersSinceBit = Math.Max(1, frames);
                var maxRegisters = isBit ? maxRegistersSinceBit * 16 : maxRegistersSinceBit;

                return (ushort)Math.Min(maxPossibleResult, maxRegisters);
            }

            return maxPossibleResult;
        }

        /// <summary>
        /// Any setting other than 1.5 or 2, None included, counts as one stop bit.
        /// </summary>
        internal static double GetStopBitCount(Protocol serialProtocol)
        {
            return SerialLineLinkProtocol.StopBitsProperty.Get(serialProtocol) switch {
                StopBits.OnePointFive => 1.5,
                StopBits.Two => 2,
                _ => 1
            };
        }
    }

    /// <summary>
    /// Start is the 0-based address of Values[0], and the values follow in consecutive address
    /// order.
    /// </summary>
    internal sealed class WriteRun
    {
        public WriteRun(ushort start, short[] values)
        {
            Start = start;
            Values = values;
        }

        public ushort Start { get; }
        public short[] Values { get; }
    }

    /// <summary>
    /// Builds a 6-byte header: the command, the device address, then the start address and value
    /// count, each as two big-endian bytes. The payload follows the header.
    /// </summary>
    private static byte[] CreateWriteChunk(ref UploadContext context, WriteRun run, int offset, ushort count)
    {
        int start = run.Start + offset;
        byte[] command;

        switch (context.WriteCommand) {
            case ModbusDriverCommand.WriteMultipleRegisters: {
                // Each register takes two big-endian bytes; 3 values give 12 bytes plus the
                // header.
                command = new byte[6 + count * 2];
                command[0] = (byte)context.WriteCommand;
                command[1] = context.DeviceAddress;
                command[2] = (byte)(start >> 8);
                command[3] = (byte)(start & 0xFF);
                command[4] = (byte)(count >> 8);
                command[5] = (byte)(count & 0xFF);

                for (var i = 0; i < count; i++) {
                    var v = run.Values[offset + i];
                    BinaryPrimitives.WriteInt16BigEndian(command.AsSpan(6 + i * 2, 2), v);
                }

                break;
            }

            case ModbusDriverCommand.WriteMultipleCoils: {
                // Coils are packed eight per byte, rounded up: 10 coils need 2 bytes.
                var byteCount = (count + 7) / 8;
                command = new byte[6 + byteCount];
                command[0] = (byte)context.WriteCommand;
                command[1] = context.DeviceAddress;
                command[2] = (byte)(start >> 8);
                command[3] = (byte)(start & 0xFF);
                command[4] = (byte)(count >> 8);
                command[5] = (byte)(count & 0xFF);

                var di = 6;
                var s = 0;
                for (var i = 0; i < count; ++i) {
                    var v = run.Values[offset + i];
                    // Bits are filled from least significant upward, so a value of 1 at i = 9 sets
                    // bit 1 of the second payload byte.
                    command[di] |= (byte)(v << s++);

                    if (s == 8) {
                        di++;
                        s = 0;
                    }
                }

                break;
            }

            default:
                throw Exceptions.UnhandledEnumValue("WriteCommand", context.WriteCommand);
        }

        return command;
    }

    /// <summary>
    /// Header lines are only read before the first data line. Parsed values are collected by
    /// address, and then BuildRuns turns them into write runs.
    /// </summary>
    private static void ProcessFile(Parameters parameters)
    {
        var headerProcessing = false;
        var values = new Dictionary<ushort, short>();

        using (var fileSize = new FileStream(parameters.Path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096,
            FileOptions.SequentialScan))
        using (StreamReader stream = new(fileSize, Encoding.UTF8, detectEncodingFromByteOrderMarks: false)) {
            var totalBytes = Math.Max(1, fileSize.Length);
            string line;
            while ((line = stream.ReadLine()) != null) {
                parameters.CancellationToken.ThrowIfCancellationRequested();

                var s = line.Trim();
                if (s.Length == 0) continue;

                // Once data has begun, a later "#" line goes to the data branch, where its address
                // fails to parse and the line is skipped.
                if (s[0] == '#' && !headerProcessing) {
                    var headerMatch = s_HeaderRx.Match(s);
                    if (headerMatch.Success &&
                        TryParseValue(headerMatch.Groups[1].Value, out var code) &&
                        TryMapCode(code, out var table)) {
                        // A later valid header overrides an earlier one; an unmappable code leaves
                        // the previous function and table in place.
                        parameters.Function = (ModbusFunctionCodeEnum)(byte)code;
                        parameters.Table = table;
                    }
                }
                else {
                    headerProcessing = true;

                    var rowValues = s.Split(';');
                    // A line needs an address and a value field; any fields after those are
                    // ignored. Malformed lines are skipped, and for a repeated address the first
                    // value is kept.
                    if (rowValues.Length < 2 || !ushort.TryParse(rowValues[0], out var address) ||
                        !TryParseValue(rowValues[1], out var value) || values.ContainsKey(address)) {
                        continue;
                    }

                    values[address] = value;

                    // Progress follows the underlying stream position, which moves as the reader
                    // fills its buffer, so it advances in 4 KB steps.
                    TaskInstance.Current.CompletionStatus = ParseWeight * ((double)fileSize.Position / totalBytes);
                }
            }

            TaskInstance.Current.CompletionStatus = ParseWeight;
            TaskInstance.Current.OperationStatus = _("Planning writes");

            parameters.Runs = BuildRuns(values);

            if (parameters.Runs?.Count != 0) {
                parameters.StartingElement = parameters.Runs[0].Start + 1;
                var lastRun = parameters.Runs[parameters.Runs.Count - 1];
                parameters.LastElement = lastRun.Start + lastRun.Values.Length;
            }
        }
    }

    /// <summary>
    /// Walks the addresses in ascending order and starts a new run at every gap. For example,
    /// addresses 1, 2, 3, 7, 8 give a run at 1 with three values and a run at 7 with two.
    /// </summary>
    private static List<WriteRun> BuildRuns(Dictionary<ushort, short> values)
    {
        var runs = new List<WriteRun>();
        var runValues = new List<short>();
        int runStart = -1;
        // The first key never equals this sentinel plus 1, but because the run is empty at that
        // point, nothing gets flushed.
        int expectedNext = -2;

        var index = 0;
        foreach (var kv in values.OrderBy(k => k.Key)) {
            if (kv.Key != expectedNext + 1 && runValues.Count > 0) {
                var finishedRun = new WriteRun((ushort)runStart, runValues.ToArray());
                runs.Add(finishedRun);
                runValues.Clear();
            }

            if (runValues.Count == 0) {
                runStart = kv.Key;
            }

            runValues.Add(kv.Value);
            expectedNext = kv.Key;
            TaskInstance.Current.CompletionStatus = ParseWeight + RunsWeight * ((double)index / values.Count);
            index++;
        }

        if (runValues.Count > 0) {
            var finishedRun = new WriteRun((ushort)runStart, runValues.ToArray());
            runs.Add(finishedRun);
        }

        return runs;
    }

    /// <summary>
    /// Accepts signed decimal values from -32768 to 32767, or "0x" hex values of up to four digits.
    /// Hex is read as two's complement, so "0xFFFF" gives -1 and "0x8000" gives -32768.
    /// </summary>
    private static bool TryParseValue(string s, out short value)
    {
        s = s.Trim();

        if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
            return short.TryParse(s.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }

        return short.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Only the four read function codes are accepted: coil and discrete-input reads map to the
    /// coil table, and holding- and input-register reads map to the register table. Any other code
    /// returns false, with Registers as the out value.
    /// </summary>
    private static bool TryMapCode(int code, out ModbusTable table)
    {
        var fc = (ModbusFunctionCodeEnum)(byte)code;
        if (fc is ModbusFunctionCodeEnum.ReadCoils or ModbusFunctionCodeEnum.ReadDiscreteInputs) {
            table = ModbusTable.Coils;
            return true;
        }

        if (fc is ModbusFunctionCodeEnum.ReadHoldingRegisters or ModbusFunctionCodeEnum.ReadInputRegister) {
            table = ModbusTable.Registers;
            return true;
        }

        table = ModbusTable.Registers;
        return false;
    }
}

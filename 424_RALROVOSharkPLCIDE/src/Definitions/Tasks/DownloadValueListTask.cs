/*
 * Reads a range of Modbus registers or bit values from a device through the controller's driver
 * command channel and writes them to a text file, one line per element. DownloadRegistersImpl
 * builds a TaskContext from Parameters and reuses the caller's client, or creates and logs in a
 * new one. It then loops, sending six-byte requests whose offset and count are filled in by
 * SetOffset and SetCount. Between reads, TaskContext adapts the batch size: a failure halves it
 * and uses up a retry, while a success advances the offset and moves the size halfway back toward
 * the last size that failed.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks;

public sealed class DownloadValueListTask
{
    /// <summary>
    /// Gives the ValueListFormat values localized display labels: HEX for Hexadecimal and DEC for
    /// Decimal.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(Type))]
    private static readonly MetadataDefinition BacnetObjectEnum_Metadata =
        MetadataDefinition.Create(typeof(ValueListFormat), new object[]
        {
            MetadataBaseProperties.LocalizationDictionary, new Dictionary<object, string>
            {
                { ValueListFormat.Hexadecimal, GT._("HEX") },
                { ValueListFormat.Decimal, GT._("DEC") }
            }
        });

    public enum ValueListFormat
    {
        Hexadecimal = 0,
        Decimal = 1
    }
    /// <summary>
    /// Besides its own fields, the task reads ItemChannel, Endpoint, ItemController, ClientInstance
    /// and CancellationToken from the base class.
    /// </summary>
    public class Parameters : DriverCommandCommissioningResult
    {
        public string Filepath { get; set; }
        public int StartingAddress { get; set; }
        public int ElementCount { get; set; }
        public ModbusFunctionCodeEnum Function { get; set; }
        public ValueListFormat Format { get; set; }
    }

    /// <summary>
    /// These are the upper limits for a batch: 125 registers or 2040 bit values. CalcBatchSize may
    /// lower them further on serial links.
    /// </summary>
    public const ushort MaxRegistersPerRead = 125;
    public const ushort MaxCoilsPerRead = 2040;
    public const string DownloadRegistersTaskKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.DownloadRegistersTask";

    [TaskBundle]
    public static readonly TaskBundleDefinition<TaskBundleParameters, ErrorCodes, Tuple<Parameters>>
        Bundle = new(DownloadRegistersTaskKey, DownloadRegistersTaskKey);

    /// <summary>
    /// Mutable read state held as a local in DownloadRegistersImpl and changed in place. BatchFloor
    /// is the last size that succeeded, BatchCeiling is the last size that failed (at first the
    /// starting size), and BatchCurrent is the size of the next request.
    /// </summary>
    private ref struct TaskContext
    {
        public uint ChannelId;
        public byte DeviceAddress;
        public ushort Offset;
        public int Count;

        public ValueListFormat Format;
        public ModbusFunctionCodeEnum Function;

        public ushort BatchFloor;
        public ushort BatchCeiling;
        public ushort BatchCurrent;

        public bool IsBitValues;

        public int RetriesLeft;

        public TaskContext(Parameters parameters)
        {
            var channelId = HwChannelIdGenerators.Current.Get(parameters.ItemChannel)
                .ChannelId(parameters.Endpoint);

            var deviceParameters = DeviceProperties.DeviceParameters.Get(parameters.Endpoint);
            var deviceAddress = ModbusDeviceParameters.DeviceAddressProperty.Get(deviceParameters);

            // Only the discrete-input and coil functions return packed bits; every other function
            // is read as 16-bit registers.
            var isBit = parameters.Function == ModbusFunctionCodeEnum.ReadDiscreteInputs ||
                        parameters.Function == ModbusFunctionCodeEnum.ReadCoils;

            var batchSize = CalcBatchSize(parameters.Endpoint, isBit);

            Format = parameters.Format;
            Function = parameters.Function;

            ChannelId = channelId;
            DeviceAddress = deviceAddress;

            Offset = (ushort)parameters.StartingAddress;
            Count = parameters.ElementCount;

            BatchFloor = 0;
            BatchCeiling = batchSize;
            BatchCurrent = batchSize;

            IsBitValues = isBit;
            // Three retries allow four consecutive failures: the fourth one fails the task,
            // because the loop checks RetriesLeft before calling OnFailure.
            RetriesLeft = 3;
        }

        /// <summary>
        /// Example: with floor 0 and current 125, the ceiling becomes 125 and current becomes 62,
        /// because 62.5 is truncated. Current never drops below the floor.
        /// </summary>
        public void OnFailure()
        {
            BatchCeiling = BatchCurrent;
            BatchCurrent = (ushort)Math.Max(BatchFloor, BatchCurrent * 0.5);
            RetriesLeft -= 1;
        }

        /// <summary>
        /// Example: with floor 0, ceiling 125 and current 62, a success sets floor to 62 and
        /// current to 62 + 31 = 93, and resets retries. When current already equals the ceiling,
        /// neither the size nor the retry count changes.
        /// </summary>
        public void OnSuccess(ushort offset, ushort count)
        {
            Offset += count;
            Count -= count;

            BatchFloor = BatchCurrent;
            if (BatchCurrent < BatchCeiling)
            {
                var delta = (ushort)(BatchCeiling - BatchCurrent);
                BatchCurrent += (ushort)(delta * 0.5);
                RetriesLeft = 3;
            }
        }
        /// <summary>
        /// On a serial link, the limit is the number of characters that fit in half the maximum
        /// telegram duration. Bits per character are a start bit plus the data-bits value, plus
        /// parity and stop bits. Example: at 9600 baud with a data-bits value of 8, no parity, one
        /// stop bit and 100 ms, that is 9600 × 0.1 / 20 = 48 registers or 768 bit values. Other
        /// link protocols use the default.
        /// </summary>
        private static ushort CalcBatchSize(Item endpoint, bool isBit)
        {
            var defaultValue = isBit ? MaxCoilsPerRead : MaxRegistersPerRead;

            var channelItem = endpoint.ParentsFirstOrDefault("channel");
            var protocol = ChannelProperties.LinkProtocol.Get(channelItem);
            if (protocol.Name == SerialLineLinkProtocol.Key.Name)
            {
                var maxDuration = GenericProtocolProperties.MaxTelegramDurationCommissioningProperty
                    .Get(channelItem).Milliseconds;

                var serialProtocol = SerialLineLinkProtocol.BaudRateProperty.Get(protocol);
                var parity = SerialLineLinkProtocol.ParityProperty.Get(protocol) == RALROVO.SharkPLC.ExecutableImage.Parity.None ? 0 : 1;
                var stopBits = GetStopBitCount(protocol);
                var dataBits = 1 + (int)SerialLineLinkProtocol.DataBitsProperty.Get(protocol) + parity + stopBits;

                var serialCharacterCount = (int)((int)serialProtocol * maxDuration / 1000.0 / (2 * dataBits));
                var serialMaxb = Math.Max(1, serialCharacterCount);
                var serialMaxElements = isBit ? serialMaxb * 16 : serialMaxb;

                return (ushort)Math.Min(defaultValue, serialMaxElements);
            }

            return defaultValue;
        }
        /// <summary>
        /// Any stop-bit setting not listed here counts as one bit.
        /// </summary>
        private static double GetStopBitCount(Protocol serialProtocol)
        {
            return SerialLineLinkProtocol.StopBitsProperty.Get(serialProtocol) switch
            {
                StopBits.One => 1.0,
                StopBits.OnePointFive => 1.5,
                StopBits.Two => 2.0,
                _ => 1.0
            };
        }
    }

    //Poznámka: Zobrazit pouze co ma opravdu nahranou nulu, v ostatnich pripadech, kde dojde k chybe bude vratit chybovou hlasku.
    [Task(DownloadRegistersTaskKey)]
    private static ErrorCodes DownloadRegistersImpl(Parameters parameters)
    {
        // The request holds the function's driver-command byte and the device address, followed by
        // four bytes for offset and count that are filled in before each read.
        var taskData = new TaskContext(parameters);
        var request = new byte[] { (byte)taskData.Function.ToDriverCommand(), taskData.DeviceAddress, 0, 0, 0, 0 };

        var client = parameters.ClientInstance;
        // slaveAddress stays 0 when the caller supplies a client; otherwise CreateClientAndLogin
        // sets it.
        var slaveAddress = byte.MinValue;

        if (client == null)
        {
            TaskInstance.Current.OperationStatus = GT._("Connecting");
            try
            {
                client = ConnectionParametersGroup.CreateClientAndLogin(parameters.ItemController, out slaveAddress);
            }
            catch (Drivers.SscpParser.SscpErrorException ex)
            {
                return TaskUtils.Failure(ex.ErrorCode);
            }
        }

        TaskInstance.Current.OperationStatus = GT._("Downloading");
        TaskInstance.Current.CompletionStatus = 10;

        // FileMode.Create truncates any existing file. The header line shows the function code as
        // two digits, for example "#\tfunction=03" for a function whose value is 3.
        using (var stream = new FileStream(parameters.Filepath, FileMode.Create, FileAccess.Write, FileShare.Read))
        using (var output = new StreamWriter(stream, new UTF8Encoding()))
        {
            output.WriteLine($"#\tfunction={(byte)taskData.Function:D2}");

            TaskInstance.Current.OperationStatus = SH.Format(GT._("Downloaded: {0}/{1}"), 0, parameters.ElementCount);
            while (taskData.Count > 0 && !parameters.CancellationToken.IsCancellationRequested)
            {
                try
                {
                    // A throw here or from DriverCommand returns Canceled through the catch below.
                    // A cancellation seen first by the loop condition ends the loop and reaches
                    // the success return instead.
                    parameters.CancellationToken.ThrowIfCancellationRequested();

                    var offset = taskData.Offset;
                    var batch = (ushort)Math.Min(taskData.Count, taskData.BatchCurrent);

                    SetOffset(request, offset);
                    SetCount(request, batch);

                    // A false result or a null response is turned into an Unknown SSCP error, so
                    // it goes through the same retry path as a driver error.
                    if (!client.DriverCommand(slaveAddress, taskData.ChannelId, request,
                            out var response, parameters.CancellationToken) || response == null)
                    {
                        throw new Drivers.SscpParser.SscpErrorException(Drivers.SscpParser.ErrorCodes.Unknown);
                    }

                    // A line is written for each element only after its whole batch has arrived,
                    // so a failed batch leaves nothing in the file and is retried from the same
                    // offset.
                    for (int i = 0; i < batch; i++)
                    {
                        output.Write($"{offset + i};"); // POS
                        // Bits are packed least-significant first: element 10 is bit 2 of byte 1.
                        // Registers are two big-endian bytes at i*2, read as signed 16-bit values.
                        var valueBin = taskData.IsBitValues ? (short)((response[i / 8] >> (i % 8)) & 0x01) :
                            System.Buffers.Binary.BinaryPrimitives.ReadInt16BigEndian(response.AsSpan(i * 2, 2));

                        string valueDec, valueHex;
                        // Despite its name, valueDec holds the primary column in the chosen format
                        // and valueHex holds the other representation. A hex line for offset 5 and
                        // value 255 reads "5;", a tab, "0x00FF;", a tab, two backslashes and ";",
                        // a tab, then "255 (DEC - INFO ONLY)".
                        if (taskData.Format == ValueListFormat.Hexadecimal)
                        {
                            valueDec = $"0x{valueBin:X4}";
                            valueHex = $"{valueBin} (DEC - INFO ONLY)";
                        }
                        else
                        {
                            valueDec = $"{valueBin}";
                            valueHex = $"0x{valueBin:X4} (HEX - INFO ONLY)";
                        }

                        output.WriteLine("\t" + valueDec + ";\t\\\\;\t" + valueHex);
                    }

                    taskData.OnSuccess(offset, batch);

                    // Example: with ElementCount 200 and 80 elements left, progress is 120, which
                    // gives 0.6 and a CompletionStatus of 10 + 54 = 64.
                    var progress = parameters.ElementCount - taskData.Count;
                    //mapping from [0..elementCount] to [10..100]
                    var percentage = (double)progress / parameters.ElementCount;
                    percentage = MathOperations.Clamp(percentage, 0, 1);

                    TaskInstance.Current.OperationStatus = SH.Format(GT._("Downloaded: {0}/{1}"), progress, parameters.ElementCount);
                    TaskInstance.Current.CompletionStatus = 10 + (90 * percentage);
                }
                catch (Drivers.SscpParser.SscpErrorException ex)
                {
                    // Lines already written stay in the file when the task fails here.
                    if (taskData.RetriesLeft == 0)
                    {
                        return TaskUtils.Failure(ex.ErrorCode);
                    }

                    taskData.OnFailure();
                }
                catch (OperationCanceledException)
                {
                    return TaskUtils.Canceled(ErrorCodes.Cancelled);
                }
            }
        }

        return TaskUtils.Success(ErrorCodes.NoError);
    }

    /// <summary>
    /// The offset is stored big-endian in bytes 2 and 3; for example, 300 becomes 0x01 and 0x2C.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static void SetOffset(byte[] request, ushort offset)
    {
        request[2] = (byte)(offset >> 8);
        request[3] = (byte)(offset & 0xFF);
    }

    /// <summary>
    /// The count is stored big-endian in bytes 4 and 5, the same way as the offset.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static void SetCount(byte[] request, ushort count)
    {
        request[4] = (byte)(count >> 8);
        request[5] = (byte)(count & 0xFF);
    }
}

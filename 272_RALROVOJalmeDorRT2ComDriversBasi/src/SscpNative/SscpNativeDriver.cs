/*
 * Polls and writes devices over an asynchronous channel using a framed request/response protocol
 * built and parsed by a ProtocolParser. Every exchange follows one pattern: a Create* call fills
 * m_WriteBuffer, the channel sends it, ReceiveResponseAsync fills m_ReadBuffer, and the matching
 * Process* call parses it. Because both buffers are reused, each response must be processed before
 * the next request goes out. The driver addresses one device at a time by writing its SlaveId into
 * the one-byte header shared with the parser, and it keeps a single login flag for all devices.
 * Reads and writes log in lazily, retry once after a session rejection, and fall back to a chunked
 * file transfer when the server refuses direct access or the data is too long for one message.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    /// <summary>
    /// Reads are performed per read group, and writes come from a write queue; the serialization
    /// GUID ties persisted configuration to this type.
    /// </summary>
    [SerializationGuid("6C4A39EF-A319-4415-9A15-6468AE160047")]
    public class SscpNativeDriver : AsyncDriverWithAsyncChannel<SscpDevice, SscpReadGroup, SscpReadElement, SscpWriteElement>
    {
        /// <summary>
        /// Delay applied before every read request in ReadFromDevice; TimeSpan.Zero disables it,
        /// and it is persisted as the reqPause attribute.
        /// </summary>
        private TimeSpan
          m_PauseBetweenRequests;

        public TimeSpan PauseBetweenRequests
        {
            get
            {
                return this.m_PauseBetweenRequests;
            }
            set
            {
                this.m_PauseBetweenRequests = value;
            }
        }

        /// <summary>
        /// The parser is told the client can handle this many data bytes, while the two buffers
        /// below are allocated with the literal 2048, so these three sizes have to be kept equal.
        /// </summary>
        public const int MaxClientDataSize = 2048;

        /// <summary>
        /// ReceiveResponseAsync writes each response here from offset 0, header first and payload
        /// after it, and every Process* call parses from offset 0.
        /// </summary>
        private byte[] m_ReadBuffer = new byte[2048];

        /// <summary>
        /// Each Create*Message call fills this from offset 0 and returns the number of bytes to
        /// send.
        /// </summary>
        private byte[] m_WriteBuffer = new byte[2048];

        /// <summary>
        /// This array is passed to the parser at construction; its single byte is overwritten in
        /// place with the target SlaveId before each read or write, and OnDisconnect uses it to
        /// find the device addressed last.
        /// </summary>
        private byte[] m_SscpHeader = new byte[1];

        private ProtocolParser m_Parser;

        /// <summary>
        /// Login state is shared by all devices rather than tracked per device; it is cleared by
        /// InitRuntime, by socket errors and by session rejections, and set from the result of
        /// LoginAsync.
        /// </summary>
        private bool m_Logged;

        public SscpNativeDriver()
          : base(null)
        {
        }

        public SscpNativeDriver(IAsyncCommunicationChannel channel)
          : base(channel)
        {
        }

        /// <summary>
        /// The base initialisation runs first, then a fresh parser is created and the login flag is
        /// reset, so the first request after Init logs in again.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            this.InitRuntime();
        }

        protected override void Destroy()
        {
        }

        public override void ReadFrom(IReader reader)
        {
            // When the attribute is absent, TimeSpan.Zero is used; WriteTo passes the same
            // default.
            this.m_PauseBetweenRequests = reader.ReadValueAsAttribute<TimeSpan>("http://dev.jalmedor.eu/rt2com", "reqPause", TimeSpan.Zero);
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "reqPause", this.m_PauseBetweenRequests, TimeSpan.Zero);
            base.WriteTo(writer);
        }

        private void InitRuntime()
        {
            this.m_Logged = false;
            // The parser frames messages with the shared header array and a Modbus CRC16 checksum.
            this.m_Parser = new ProtocolParser((ushort)MaxClientDataSize, this.m_SscpHeader, ProtocolParser.ChecksumType.ModbusCrc16);
        }

        /// <summary>
        /// Every device whose SlaveId equals the header byte is matched, so devices sharing that id
        /// are all handled; each of their read elements gets LaunchUpdateCallback(true), and each
        /// group is scheduled for an immediate update.
        /// </summary>
        public override void OnDisconnect()
        {
            for (int i = 0; i < this.m_Devices.Length; i++)
            {
                if (this.m_Devices[i].SlaveId == this.m_SscpHeader[0])
                {
                    for (int j = 0; j < this.m_Devices[i].ReadGroupsCount; j++)
                    {
                        SscpReadGroup readGroupsEnumerator = this.m_Devices[i].GetReadGroupByIndex(j);
                        for (int k = 0; k < readGroupsEnumerator.ReadElements.Count; k++)
                        {
                            readGroupsEnumerator.ReadElements[k].LaunchUpdateCallback(true);
                        }

                        readGroupsEnumerator.ScheduleUpdateNow();
                    }
                }
            }
        }

        /// <summary>
        /// RTC groups are read with a single time-setup exchange, while other groups are read
        /// segment by segment with direct variable reads and a file-transfer fallback; any
        /// exception propagates to ReadFromDevice.
        /// </summary>
        private async Task DoRead(SscpDevice device, SscpReadGroup readGroup)
        {
            DateTime timeStamp;
            TimeSpan timeZoneOffset;
            if (readGroup.IsSystemRTCGroup())
            {
                int length;
                // Servers below protocol version 7 get the plain time-setup message, and version 7
                // and above get the extended GetUTC form; the same threshold selects the matching
                // parser below.
                if (this.m_Parser.ServerProtocolVersion < (byte)7)
                    length = this.m_Parser.CreateTimeSetupMessage(this.m_WriteBuffer, 0, new DateTime?());
                else
                    length = this.m_Parser.CreateTimeSetupExtendedMessage(this.m_WriteBuffer, 0, TimeSetupCommand.GetUTC, (byte)0, new DateTime?());
                await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                await this.ReceiveResponseAsync();
                if (this.m_Parser.ServerProtocolVersion < (byte)7)
                {
                    // A response that fails to parse is turned into an Unknown error, so the
                    // caller marks the whole group as a communication error.
                    if (!this.m_Parser.ProcessTimeSetupMessage(this.m_ReadBuffer, 0, out timeStamp))
                        throw new SscpErrorException(ErrorCodes.Unknown);
                }
                else if (!this.m_Parser.ProcessTimeSetupExtendedMessage(this.m_ReadBuffer, 0, TimeSetupCommand.GetUTC, out timeStamp, out timeZoneOffset))
                    throw new SscpErrorException(ErrorCodes.Unknown);
                // Only the timestamp is stored; the time-zone offset returned by the extended form
                // is not used.
                readGroup.UpdateRTCTimeElement(timeStamp);
            }
            else
            {
                SscpReadGroupSegment segment;
                // Segments are sized to the server's maximum data size, and the loop ends when
                // GetNextSegment returns null.
                for (segment = readGroup.GetNextSegment((int)this.m_Parser.MaxServerDataSize); segment != null; segment = readGroup.GetNextSegment((int)this.m_Parser.MaxServerDataSize))
                {
                    bool readViaFile = false;
                    IEnumerable<RawHiLoValue> values = null;
                    List<VariableDefinition> vardefinition;
                    // The request is re-sent while GetVardefinition returns a non-empty list; the
                    // list can change after a missing-variable error sets the mask. The loop stops
                    // early once the segment reports the error solved or a file fallback is
                    // chosen.
                    while ((vardefinition = segment.GetVardefinition()).Count != 0)
                    {
                        int length = this.m_Parser.CreateReadVariablesDirectlyMessage(this.m_WriteBuffer, 0, readGroup.TransferFlags, (byte)0, vardefinition);
                        await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                        await this.ReceiveResponseAsync();
                        try
                        {
                            this.m_Parser.ProcessReadVariablesDirectly(this.m_ReadBuffer, 0, readGroup.TransferFlags, vardefinition, out timeStamp, out values);
                        }
                        catch (SscpNoSuchVariable ex)
                        {
                            // This records which variables the server reported as missing; values
                            // is left unchanged, so it stays null if no attempt succeeded.
                            segment.CurrentErrorMask = ex.VariableMask;
                        }
                        catch (SscpErrorException ex)
                        {
                            // Only the no-direct-RAM error switches to file transfer; every other
                            // protocol error aborts the read.
                            if (ex.ErrorCode == ErrorCodes.NoDirectRamAccess)
                                readViaFile = true;
                            else
                                throw;
                        }

                        if (segment.IsNoSuchVariableErrorSolved() || readViaFile)
                            break;
                    }

                    if (readViaFile)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The whole "/var/direct" data is fetched from offset 0, then parsed
                            // against the segment's current variable list.
                            await this.ReceiveDataViaFileTransferAsync("/var/direct", (Stream)ms, 0);
                            this.m_Parser.RetrieveData(ms.ToArray(), 0, segment.GetVardefinition(), readGroup.TransferFlags, out timeStamp, out values);
                        }
                    }

                    // When values is still null, for example because every direct attempt ended in
                    // a missing-variable error, the segment's elements are not updated.
                    if (values != null)
                        segment.UpdateElements(new List<RawHiLoValue>(values));
                }
            }
        }

        /// <summary>
        /// Before each attempt the target's SlaveId is written to the header. A WrongLogin or
        /// NotLogged error while the driver believes it is logged in clears the flag and repeats
        /// immediately. Because the flag is then false, a second rejection during the fresh login
        /// goes to the error path instead of looping.
        /// </summary>
        protected override async Task ReadFromDevice(SscpDevice device, SscpReadGroup readGroup)
        {
            if (this.m_PauseBetweenRequests != TimeSpan.Zero)
                await AsyncDriverBase.AsyncSleepTimeBase50ms.Sleep(this.m_Sleeper, this.m_PauseBetweenRequests);
            bool doNext = false;
            bool retry;
            while (true)
            {
                retry = false;
                this.m_SscpHeader[0] = device.SlaveId;
                try
                {
                    if (!this.m_Logged)
                        this.m_Logged = await this.LoginAsync(device);
                    await this.DoRead(device, readGroup);
                }
                catch (Exception ex)
                {
                    SscpErrorException errorException = ex as SscpErrorException;
                    if (errorException != null)
                    {
                        ErrorCodes errorCode = errorException.ErrorCode;
                        if ((errorCode == ErrorCodes.WrongLogin || errorCode == ErrorCodes.NotLogged) && this.m_Logged)
                        {
                            this.m_Logged = false;
                            retry = true;
                            // Continuing skips the sleep below and restarts the loop, which logs
                            // in again before reading.
                            continue;
                        }
                    }

                    // After a socket error, the next request on this driver logs in again.
                    if (ex is SocketException)
                        this.m_Logged = false;
                    // The device is checked for null only here in the message formatting.
                    Rt2TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SSCP: pId: {0} u: {1} Reading from device error: {2}", device == null ? "null" : (object)device.ProxyId, device == null ? "null" : (object)device.User, (object)ex.Message);
                    for (int i = 0; i < readGroup.ElementsCount; i++)
                        readGroup.GetElement(i).m_ValueFromDriver.CommError = true;
                    doNext = true;
                }

                if (doNext)
                {
                    // The failed attempt waits through the sleeper once before returning, so the
                    // same group is not retried at once.
                    await AsyncDriverBase.AsyncSleepTimeBase50ms.Sleep(this.m_Sleeper, 1000);
                    doNext = false;
                }

                if (!retry)
                    break;
            }
        }

        /// <summary>
        /// There are three cases: alarm points send an alarm command, the system RTC address sends
        /// a time-setup SetUTC, and all other addresses build raw values for WriteSscpValues.
        /// </summary>
        private async Task DoWrite(WriteQueueItem<SscpReadGroup, SscpReadElement, SscpWriteElement> elementToWrite)
        {
            SscpElementAddr addr = elementToWrite.WriteElement.Addr;
            if (addr.ElementType == ElementType.ALARM_POINT)
            {
                // The queued value must be an AlarmPointValue; Ack maps to Acknowledge and any
                // other action maps to Reset.
                AlarmPointValue alarmPointElement = (AlarmPointValue)elementToWrite.Value;
                AlarmCommandAction action = alarmPointElement.CommandParams.Action;
                AlarmCommandDefinition definition = new AlarmCommandDefinition()
                {
                    Command = action == AlarmCommandAction.Ack ? AlarmCommand.Acknowledge : AlarmCommand.Reset,
                    Offset = addr.Offset,
                    Uid = addr.CommId
                };
                // The command is sent with the fixed origin "SCADA" and the user taken from the
                // alarm value.
                int length = this.m_Parser.CreateAlarmCommandMessage(this.m_WriteBuffer, 0, ValueTransferFlags.None, new List<AlarmCommandDefinition>()
        {
          definition
        }, "SCADA", alarmPointElement.AlarmCommandUser);
                await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                await this.ReceiveResponseAsync();
                this.m_Parser.ProcessAlarmCommand(this.m_ReadBuffer, 0);
            }
            else
            {
                // The value must be a DateTime; the returned timestamp is only used to validate
                // the response, and the method returns without a variable write.
                if (addr.TimeIsSystemRTC)
                {
                    int length;
                    if (this.m_Parser.ServerProtocolVersion < (byte)7)
                        length = this.m_Parser.CreateTimeSetupMessage(this.m_WriteBuffer, 0, new DateTime?((DateTime)elementToWrite.Value));
                    else
                        length = this.m_Parser.CreateTimeSetupExtendedMessage(this.m_WriteBuffer, 0, TimeSetupCommand.SetUTC, (byte)0, new DateTime?((DateTime)elementToWrite.Value));
                    
                    await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                    await this.ReceiveResponseAsync();
                    DateTime timeStamp;
                    if (this.m_Parser.ServerProtocolVersion < (byte)7)
                    {
                        if (!this.m_Parser.ProcessTimeSetupMessage(this.m_ReadBuffer, 0, out timeStamp))
                            throw new SscpErrorException(ErrorCodes.Unknown);
                    }
                    else if (!this.m_Parser.ProcessTimeSetupExtendedMessage(this.m_ReadBuffer, 0, TimeSetupCommand.SetUTC, out timeStamp, out TimeSpan _))
                        throw new SscpErrorException(ErrorCodes.Unknown);
                    return;
                }

                RawHiLoValue[] sscpValues;
                // Tpg encoding produces two byte arrays; the second is sent as a separate value
                // for the exception-part definition only when HasExceptions is true.
                if (addr.Tpg != null)
                {
                    byte[] dest1 = (byte[])null;
                    byte[] dest2 = (byte[])null;
                    addr.Tpg.GetRawData((BasicTpgValue)elementToWrite.Value, addr.Length, out dest1, out dest2);
                    sscpValues = !addr.Tpg.HasExceptions ? new RawHiLoValue[1]
                    {
            new RawHiLoValue(addr.VarDefinitionForParser, dest1)
                    } : new RawHiLoValue[2]
                    {
            new RawHiLoValue(addr.VarDefinitionForParser, dest1),
            new RawHiLoValue(addr.VarDefinitionOfTPGExceptionPartForParser, dest2)
                    };
                }
                else
                {
                    // The buffer is exactly addr.Length bytes, filled by the helper according to
                    // the element type.
                    byte[] rawData = new byte[(int)addr.Length];
                    SscpHelpers.GetRawDataFromAlvotixValue(rawData, 0, elementToWrite.Value, addr.ElementType);
                    sscpValues = new RawHiLoValue[1]
                    {
            new RawHiLoValue(addr.VarDefinitionForParser, rawData)
                    };
                }

                await this.WriteSscpValues(sscpValues);
            }
        }

        /// <summary>
        /// A direct write message is tried first. If building it fails with DataTooLong, the data
        /// is uploaded as "/var/direct" and a second message with WriteLargeData is built. In both
        /// cases that message is then sent and its response processed.
        /// </summary>
        private async Task WriteSscpValues(RawHiLoValue[] sscpValues)
        {
            bool useFileTransfer = false;
            int messageLength = 0;
            try
            {
                messageLength = this.m_Parser.CreateWriteVariablesDirectlyMessage(this.m_WriteBuffer, 0, ValueTransferFlags.UseOffsetAndLength, (byte)0, (IEnumerable<RawHiLoValue>)sscpValues);
            }
            catch (SscpErrorException ex)
            {
                if (ex.ErrorCode == ErrorCodes.DataTooLong)
                    useFileTransfer = true;
                else
                    throw;
            }

            if (useFileTransfer)
            {
                byte[] data;
                if (sscpValues.Length == 1)
                {
                    data = sscpValues[0].Data;
                }
                else
                {
                    // Multiple values are concatenated in order; for example, data of 3 and 5
                    // bytes becomes an 8-byte array with the second copied at index 3.
                    int length1 = 0;
                    for (int index = 0; index < sscpValues.Length; ++index)
                        length1 += sscpValues[index].Data.Length;
                    data = new byte[length1];
                    int destinationIndex = 0;
                    for (int index = 0; index < sscpValues.Length; ++index)
                    {
                        Array.Copy((Array)sscpValues[index].Data, 0, (Array)data, destinationIndex, sscpValues[index].Data.Length);
                        destinationIndex += sscpValues[index].Data.Length;
                    }
                }

                // The stream wraps the data array; the upload is stamped with the current UTC time
                // and declares data.Length as its size.
                using (MemoryStream memoryStream = new MemoryStream(data, 0, data.Length))
                    await this.SendDataViaFileTransferAsync((Stream)memoryStream, "/var/direct", (uint)data.Length, DateTime.UtcNow);
                // The same values are described again, now flagged so the server takes their data
                // from the uploaded file.
                messageLength = this.m_Parser.CreateWriteVariablesDirectlyMessage(this.m_WriteBuffer, 0, ValueTransferFlags.UseOffsetAndLength | ValueTransferFlags.WriteLargeData, (byte)0, (IEnumerable<RawHiLoValue>)sscpValues);
            }

            await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, messageLength);
            await this.ReceiveResponseAsync();
            this.m_Parser.ProcessWriteVariablesDirectly(this.m_ReadBuffer, 0);
        }

        /// <summary>
        /// This follows the same pattern as ReadFromDevice, but only NotLogged triggers a re-login
        /// retry. A Device that is not an SscpDevice leaves targetDevice null, so the header
        /// assignment throws and the write is handled as a failure.
        /// </summary>
        protected override async Task WriteToDevice(WriteQueueItem<SscpReadGroup, SscpReadElement, SscpWriteElement> elementToWrite)
        {
            bool doSleep = false;
            bool retry;
            do
            {
                retry = false;
                try
                {
                    SscpDevice targetDevice = elementToWrite.Device as SscpDevice;
                    this.m_SscpHeader[0] = targetDevice.SlaveId;
                    if (!this.m_Logged)
                        this.m_Logged = await this.LoginAsync(targetDevice);
                    await this.DoWrite(elementToWrite);
                }
                catch (Exception ex)
                {
                    if (ex is SscpErrorException && ((SscpErrorException)ex).ErrorCode == ErrorCodes.NotLogged && this.m_Logged)
                    {
                        this.m_Logged = false;
                        retry = true;
                        // Inside the do-while, continue jumps to the while(retry) test, so the
                        // write is repeated with no sleep.
                        continue;
                    }

                    if (ex is SocketException)
                        this.m_Logged = false;
                    // The detailed message is logged first; if building it throws, a shorter
                    // message is logged at Information level instead.
                    try
                    {
                        SscpDevice device = elementToWrite.Device as SscpDevice;
                        Rt2TraceSource.TraceEvent(TraceEventType.Verbose, 0, "SSCP: pId: {0} u: {1} Writing to device error: {2}", device == null ? "null" : (object)device.ProxyId, device == null ? "null" : (object)device.User, (object)ex.Message);
                    }
                    catch
                    {
                        Rt2TraceSource.TraceEvent(TraceEventType.Information, 0, "SSCP: Writing to device error: {0}", (object)ex.Message);
                    }

                    // The flag is never reset, but a failure also leaves retry false, so the loop
                    // sleeps once and exits.
                    doSleep = true;
                }

                if (doSleep)
                    await AsyncDriverBase.AsyncSleepTimeBase50ms.Sleep(this.m_Sleeper, 1000);
            }
            while (retry);
        }

        /// <summary>
        /// Login starts at protocol version 22 and steps down by one on each InvalidVersion error;
        /// a server accepting 20 is tried with 22, 21, then 20. InvalidVersion at version 1, or any
        /// other error, is rethrown.
        /// </summary>
        private async Task<bool> LoginAsync(SscpDevice device)
        {
            byte version = (byte)22;
            while (version > (byte)0)
            {
                try
                {
                    int length = this.m_Parser.CreateLoginMessage(this.m_WriteBuffer, 0, device.User, device.Password, device.ProxyId, version);
                    await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                    await this.ReceiveResponseAsync();
                    return this.m_Parser.ProcessLoginResponse(this.m_ReadBuffer, 0);
                }
                catch (SscpErrorException ex)
                {
                    if (ex.ErrorCode == ErrorCodes.InvalidVersion && version > (byte)1)
                    {
                        version--;
                    }
                    else
                        throw;
                }
            }

            return false;
        }

        /// <summary>
        /// The fixed part, header plus 4 bytes, is read first with a 30-second timeout, and the
        /// payload length is the big-endian 16-bit value at header length + 2. With a 1-byte
        /// header, 5 bytes are read first, the length sits at offsets 3–4, and at most 2043 payload
        /// bytes fit.
        /// </summary>
        private async Task ReceiveResponseAsync()
        {
            int totalHeaderLength = this.m_Parser.Header.Length + 4;
            await this.m_Channel.ReadBlockAsync(this.m_ReadBuffer, 0, totalHeaderLength, TimeSpan.FromSeconds(30.0));
            int len = BEConverter.GetUint16FromBuffer(this.m_ReadBuffer, this.m_Parser.Header.Length + 2);
            // A zero length means the response has no payload, so nothing more is read.
            if (len <= 0)
                return;
            if (len > this.m_ReadBuffer.Length - totalHeaderLength)
                throw new InvalidDataException("SSCP response length exceeds receive buffer size");
            await this.m_Channel.ReadBlockAsync(this.m_ReadBuffer, totalHeaderLength, len, TimeSpan.FromSeconds(30.0));
        }

        /// <summary>
        /// After initiating the transfer, the parser reports the size and CRC, and chunks are
        /// requested from indexToRead until the parser signals completion. The parser advances the
        /// index and appends each chunk to destinationStream.
        /// </summary>
        private async Task ReceiveDataViaFileTransferAsync(
          string dataIdentification,
          Stream destinationStream,
          int offset)
        {
            int length = this.m_Parser.CreateInitiateReceiveDataMessage(this.m_WriteBuffer, 0, dataIdentification);
            await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
            await this.ReceiveResponseAsync();
            DataTransferProperties info = new DataTransferProperties();
            this.m_Parser.ProcessInitiateReceiveData(this.m_ReadBuffer, 0, out info);
            uint indexToRead = 0;
            bool cont = false;
            // A positive offset is used as the start index. A negative one counts back from the
            // end: size 100 with offset -10 starts at 89. When size + offset - 1 is not positive,
            // or the offset is zero, reading starts at 0.
            if (offset > 0)
                indexToRead = (uint)offset;
            else if (offset < 0 && (long)info.Size + (long)offset - 1L > 0L)
                indexToRead = (uint)((long)info.Size + (long)offset - 1L);
            bool retryWithFileTransfer = false;
            do
            {
                length = this.m_Parser.CreateReceiveDataChunkMessage(this.m_WriteBuffer, 0, indexToRead);
                await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                await this.ReceiveResponseAsync();
                if (!this.m_Parser.ProcessReceiveDataChunk(this.m_ReadBuffer, 0, ref indexToRead, destinationStream, out cont, ref info))
                    retryWithFileTransfer = true;
            }
            while (!cont && !retryWithFileTransfer);
            // A chunk the parser rejects ends the loop and surfaces as an Unknown error.
            if (retryWithFileTransfer)
                throw new SscpErrorException(ErrorCodes.Unknown);
            // The CRC computed over the received chunks must equal the one the server announced.
            if ((int)info.CalculatedCrc != (int)info.Crc)
                throw new SscpErrorException(ErrorCodes.InvalidDataFormat, "Invalid CRC");
        }

        /// <summary>
        /// The CRC is computed over the source stream before the transfer is announced with its
        /// size, timestamp and CRC. Chunks are then sent in order, and after the chunk that reaches
        /// the end of the stream a finish message repeats the CRC.
        /// </summary>
        private async Task SendDataViaFileTransferAsync(
          Stream sourceData,
          string dataIdentification,
          uint dataSize,
          DateTime timeStamp)
        {
            ushort calculatedCrc = ModbusCrc.CalculateCrcStream(sourceData);
            int length = this.m_Parser.CreateInitiateSendDataMessage(this.m_WriteBuffer, 0, dataIdentification, new DataTransferProperties(dataSize, timeStamp, calculatedCrc));
            await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
            await this.ReceiveResponseAsync();
            this.m_Parser.ProcessInitiateSendData(this.m_ReadBuffer, 0);
            uint seek = 0;
            bool endOfStream = false;
            int maxRetries = 3;
            while (true)
            {
                uint indexToWrite = seek;
                bool writeOk = false;
                // Each chunk gets up to three attempts; on a Timeout error, seek is rewound to the
                // chunk's start so the same bytes are re-sent, and any other error aborts the
                // transfer.
                for (int retries = 0; retries < maxRetries && !writeOk; ++retries)
                {
                    try
                    {
                        length = this.m_Parser.CreateSendDataChunkMessage(this.m_WriteBuffer, 0, sourceData, ref seek, out endOfStream);
                        await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                        await this.ReceiveResponseAsync();
                        this.m_Parser.ProcessSendDataChunk(this.m_ReadBuffer, 0, out uint _);
                        writeOk = true;
                    }
                    catch (SscpErrorException ex)
                    {
                        if (ex.ErrorCode == ErrorCodes.Timeout)
                            seek = indexToWrite;
                        else
                            throw;
                    }
                }

                // Three timeouts on the same chunk abort the whole transfer with a Timeout error.
                if (!writeOk)
                    throw new SscpErrorException(ErrorCodes.Timeout);
                if (endOfStream)
                {
                    length = this.m_Parser.CreateFinishSendDataMessage(this.m_WriteBuffer, 0, calculatedCrc);
                    await this.m_Channel.WriteAsync(this.m_WriteBuffer, 0, length);
                    await this.ReceiveResponseAsync();
                    this.m_Parser.ProcessFinishSendData(this.m_ReadBuffer, 0);
                    break;
                }
            }
        }
    }
}

/*
 * Drives SSCP devices over an asynchronous channel. Each read group or queued write becomes a
 * request built by a ProtocolParser into a shared write buffer, a response read into a shared read
 * buffer, and a parser call that decodes it, so the buffers hold one exchange at a time. Before
 * each exchange the device's SlaveId is written into the one-byte header array that was given to
 * the parser, and a login runs first whenever m_Logged is false. System clock reads and writes use
 * the basic or extended time setup message depending on the protocol version from login. Other
 * values go through direct variable messages, falling back to a chunked file transfer on
 * "/var/direct" when the parser raises DataTransferRequired or FeatureUnavailable. Failures are
 * traced, clear the login state for some authentication and socket errors, and are followed by a
 * pause.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.License;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.SscpNative
{
    [SerializationGuid("6C4A39EF-A319-4415-9A15-6468AE160047")]
    public class SscpNativeDriver : AsyncDriverWithAsyncChannel<SscpDevice, SscpReadGroup, SscpReadElement, SscpWriteElement>
    {
        /// <summary>
        /// The static constructor runs the module license check once, before the first instance is
        /// created or any static member is used.
        /// </summary>
        static SscpNativeDriver()
        {
            ProductLicense.CheckModuleLicense(null, true, true);
        }

        /// <summary>
        /// Delay awaited before each read group; TimeSpan.Zero, the default, skips the wait
        /// entirely.
        /// </summary>
        public TimeSpan PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }
        private TimeSpan m_PauseBetweenRequests = TimeSpan.Zero;
        public const int MaxClientDataSize = 2048; // limit for SSCP rt driver
        private ProtocolParser m_Parser;
        /// <summary>
        /// Receive buffer for every response. ReceiveResponseAsync rejects any payload that would
        /// not fit after the header.
        /// </summary>
        private byte[] m_ReadBuffer = new byte[MaxClientDataSize];
        private byte[] m_WriteBuffer = new byte[MaxClientDataSize];
        /// <summary>
        /// The same array instance is handed to the parser in InitRuntime, and its single byte is
        /// overwritten with the device's SlaveId at the start of every read and write.
        /// </summary>
        private byte[] m_SscpHeader = new byte[1];
        /// <summary>
        /// Cleared on init and after login or socket failures, so the next read or write logs in
        /// again before sending anything else.
        /// </summary>
        private bool m_Logged = false;


        public SscpNativeDriver()
            : base(null)
        {
        }
        public SscpNativeDriver(IAsyncCommunicationChannel channel)
            : base(channel)
        {

        }
        
        /// <summary>
        /// Calls base.Init first, then replaces the parser and clears the login flag, so a fresh
        /// login renegotiates the protocol version.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            InitRuntime();
        }
        protected override void Destroy()
        {
        }

        public override void ReadFrom(IReader reader)
        {
            // The pause is read from the "reqPause" attribute with TimeSpan.Zero as its default,
            // before the base settings are read. WriteTo uses the same namespace, name and
            // default.
            PauseBetweenRequests = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "reqPause", TimeSpan.Zero);
            base.ReadFrom(reader);
        }
        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "reqPause", PauseBetweenRequests, TimeSpan.Zero);
            base.WriteTo(writer);
        }

        private void InitRuntime()
        {
            m_Logged = false;
            // The parser gets the shared header array and the 2048-byte limit, with no checksum.
            // ServerProtocolVersion and MaxServerDataSize are read from this instance after login.
            m_Parser = new ProtocolParser(MaxClientDataSize, m_SscpHeader, ProtocolParser.ChecksumType.NoChecksum);
        }

    
        /// <summary>
        /// Reads one group: the system clock group gets a single time setup exchange, and any other
        /// group is read segment by segment. Any exception is caught here and does not propagate;
        /// every element of the group is flagged with CommError instead.
        /// </summary>
        protected override async Task ReadFromDevice(SscpDevice device, SscpReadGroup readGroup)
        {
            if (this.PauseBetweenRequests != TimeSpan.Zero)
            {
                await AsyncSleepTimeBase50ms.Sleep(this.m_Sleeper, this.PauseBetweenRequests);
            }

            bool readFailed = false;
            try
            {
                m_SscpHeader[0] = device.SlaveId;
                if (!m_Logged)
                    await LoginAsync(device);

                if (readGroup.IsSystemRTCGroup())
                {
                    DateTime readTime = DateTime.MinValue;
                    int bytesToSend;
                    // Below version 7 the basic time setup message is sent with a null time, as a
                    // read. From version 7 on, the extended ReadClockAbsoluteUtc command is used
                    // and the returned UTC offset is discarded.
                    if (m_Parser.ServerProtocolVersion < 7)
                    {
                        bytesToSend = m_Parser.CreateTimeSetupMessage(m_WriteBuffer, 0, null);
                        await this.m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                        await ReceiveResponseAsync();
                        if (!m_Parser.ProcessTimeSetupMessage(m_ReadBuffer, 0, out readTime))
                            throw new SscpErrorException(ErrorCodes.UndefinedError);
                    }
                    else
                    {
                        TimeSpan utcOffset = TimeSpan.Zero;
                        bytesToSend = m_Parser.CreateTimeSetupExtendedMessage(m_WriteBuffer, 0, TimeSetupCommand.ReadClockAbsoluteUtc, 0, null);
                        await this.m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                        await ReceiveResponseAsync();
                        if (!m_Parser.ProcessTimeSetupExtendedMessage(m_ReadBuffer, 0, TimeSetupCommand.ReadClockAbsoluteUtc,
                            out readTime, out utcOffset
                            ))
                            throw new SscpErrorException(ErrorCodes.UndefinedError);
                    }

                    readGroup.UpdateRTCTimeElement(readTime);
                }
                else
                {
                    // Segments are sized to the server's MaxServerDataSize; GetNextSegment returns
                    // null once the group is exhausted, which ends the loop.
                    SscpReadGroupSegment currentSegment = readGroup.GetNextSegment(m_Parser.MaxServerDataSize);
                    while (currentSegment != null)
                    {
                        bool noSuchVarErrorReceived = false;
                        IEnumerable<RawHiLoValue> values = null;

                        // Repeats the same segment request. On SscpNoSuchVariable the error mask
                        // is stored on the segment and the request is rebuilt from
                        // GetVardefinition. The loop ends when that list is empty, when the
                        // segment reports the error solved, or when a file transfer is required.
                        while (true)
                        {
                            List<VariableDefinition> vardefs = currentSegment.GetVardefinition();
                            if (vardefs.Count == 0)
                                break;
                            int bytesToSend = m_Parser.CreateReadVariablesDirectlyMessage(m_WriteBuffer, 0, readGroup.TransferFlags, 0, vardefs);
                            await this.m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                            await ReceiveResponseAsync();
                            try
                            {
                                DateTime timestamp;
                                m_Parser.ProcessReadVariablesDirectly(m_ReadBuffer, 0, readGroup.TransferFlags,
                                    vardefs,
                                    out timestamp, out values);
                            }
                            catch (SscpNoSuchVariable ex)
                            {
                                currentSegment.CurrentErrorMask = ex.VariableMask;
                            }
                            catch (SscpErrorException ex)
                            {
                                // DataTransferRequired is not an error here: it switches this
                                // segment to the file transfer path below. Any other SSCP error
                                // leaves the method through the outer catch.
                                if (ex.ErrorCode == ErrorCodes.DataTransferRequired)
                                    noSuchVarErrorReceived = true;
                                else
                                    throw ex;
                            }


                            if (currentSegment.IsNoSuchVariableErrorSolved() || noSuchVarErrorReceived)
                                break;
                        }

                        // The fallback downloads "/var/direct" into memory and decodes it with the
                        // segment's current variable definitions and the group's transfer flags.
                        if (noSuchVarErrorReceived)
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                await ReceiveDataViaFileTransferAsync("/var/direct", ms);
                                DateTime ts;
                                m_Parser.RetrieveData(ms.ToArray(), 0, currentSegment.GetVardefinition(),
                                    readGroup.TransferFlags, out ts, out values);
                            }
                        }
                        
                        // Values stay null if no request succeeded, for example when the
                        // definition list was empty, so the segment's elements are left untouched.
                        if (values != null)
                        {
                            currentSegment.UpdateElements(new List<RawHiLoValue>(values));
                        }

                        currentSegment = readGroup.GetNextSegment(m_Parser.MaxServerDataSize);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is SscpErrorException)
                {
                    ErrorCodes errCode = (ex as SscpErrorException).ErrorCode;
                    // Only these two login errors and socket errors clear m_Logged. Other errors
                    // keep the session, and the next read continues without logging in again.
                    if (errCode == ErrorCodes.UnknownOrUnallowedHelloClient ||
                        errCode == ErrorCodes.UnknownUserNameOrPassword)
                    {
                        m_Logged = false;
                    }
                }
                if (ex is System.Net.Sockets.SocketException)
                {
                    m_Logged = false;

                }


                // Socket and InvalidOperation errors are traced by message only; anything else is
                // traced as the whole exception object.
                object exceptionMessage = (ex is System.Net.Sockets.SocketException || ex is InvalidOperationException) ? (object)ex.Message : (object)ex;
                Rt2TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Reading from device error: {0}", exceptionMessage);
                for (int i = 0; i < readGroup.ElementsCount; i++)
                    readGroup.GetElement(i).m_ValueFromDriver.CommError = true;
                readFailed = true;
            }

            // After a failure the driver waits via AsyncSleepTimeBase50ms with a value of 1000
            // before the next request.
            if (readFailed)
            {
                await AsyncSleepTimeBase50ms.Sleep(this.m_Sleeper, 1000);
            }
        }

        /// <summary>
        /// Writes one queued element: either the system clock or a variable built from the
        /// element's address. Errors are caught, traced in full, and followed by the same pause as
        /// reads.
        /// </summary>
        protected override async Task WriteToDevice(WriteQueueItem<SscpReadGroup, SscpReadElement, SscpWriteElement> elementToWrite)
        {
            bool writeFailed = false;
            try
            {
                SscpDevice device = elementToWrite.Device as SscpDevice;
                SscpElementAddr addr = elementToWrite.WriteElement.Addr;
                m_SscpHeader[0] = device.SlaveId;

                if (!m_Logged)
                    await LoginAsync(device);

                if (elementToWrite.WriteElement.Addr.TimeIsSystemRTC)
                {
                    DateTime readTime = DateTime.MinValue;

                    int bytesToSend;
                    // Same version split as the clock read, but with the value to write. The clock
                    // time and offset returned in the response are not used.
                    if (m_Parser.ServerProtocolVersion < 7)
                    {
                        bytesToSend = m_Parser.CreateTimeSetupMessage(m_WriteBuffer, 0, (DateTime)elementToWrite.Value);
                        await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                        await ReceiveResponseAsync();
                        if (!m_Parser.ProcessTimeSetupMessage(m_ReadBuffer, 0, out readTime))
                            throw new SscpErrorException(ErrorCodes.UndefinedError);
                    }
                    else
                    {
                        TimeSpan utcOffset = TimeSpan.Zero;
                        bytesToSend = m_Parser.CreateTimeSetupExtendedMessage(m_WriteBuffer, 0, TimeSetupCommand.WriteClockAbsoluteUtc, 0, (DateTime)elementToWrite.Value);
                        await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                        await ReceiveResponseAsync();
                        if (!m_Parser.ProcessTimeSetupExtendedMessage(m_ReadBuffer, 0, TimeSetupCommand.WriteClockAbsoluteUtc,
                            out readTime, out utcOffset
                            ))
                            throw new SscpErrorException(ErrorCodes.UndefinedError);
                    }
                }
                else
                {

                    RawHiLoValue[] valuesToWrite;
                    // For Tpg addresses, the value is split into a data part and an exception
                    // part. The exception part is sent as a second variable only when the Tpg has
                    // exceptions.
                    if (addr.Tpg != null)
                    {
                        byte[] dataValue = null;
                        byte[] dataException = null;
                        addr.Tpg.GetRawData((BasicTpgValue)elementToWrite.Value, addr.Length, out dataValue, out dataException);
                        if (addr.Tpg.HasExceptions)
                        {
                            valuesToWrite = new RawHiLoValue[] {
                            new RawHiLoValue (addr.VarDefinitionForParser, dataValue),
                            new RawHiLoValue (addr.VarDefinitionOfTPGExceptionPartForParser, dataException)
                            };
                        }
                        else
                        {
                            valuesToWrite = new RawHiLoValue[] {
                            new RawHiLoValue (addr.VarDefinitionForParser, dataValue)
                            };
                        }
                    }
                    else
                    {
                        // Non-Tpg values are encoded by SscpHelpers into a buffer of exactly
                        // addr.Length bytes, according to the element type.
                        byte[] data = new byte[addr.Length];
                        SscpHelpers.GetRawDataFromAlvotixValue(data, 0, elementToWrite.Value, addr.ElementType);

                        valuesToWrite = new RawHiLoValue[] { new RawHiLoValue(addr.VarDefinitionForParser, data) };

                    }

                    await WriteSscpValues(valuesToWrite);

                }
            }
            catch (Exception ex)
            {
                // Unlike the read path, only UnknownOrUnallowedHelloClient and socket errors clear
                // m_Logged here.
                if (ex is SscpErrorException && (ex as SscpErrorException).ErrorCode == ErrorCodes.UnknownOrUnallowedHelloClient)
                {
                    m_Logged = false;
                }
                if (ex is System.Net.Sockets.SocketException)
                {
                    m_Logged = false;
                }

                Rt2TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Writing to device error: {0}", ex.ToString());
                writeFailed = true;
            }

            if (writeFailed)
            {
                await AsyncSleepTimeBase50ms.Sleep(m_Sleeper, 1000);
            }
        }

        #region Writing data to devices helper functions
        /// <summary>
        /// Builds a direct write request with SVSetVarRequests. If the parser raises
        /// FeatureUnavailable while building it, nothing has been sent yet; the data is uploaded to
        /// "/var/direct" instead, and a SVSetVarFromFile request for the same variables is built.
        /// Either request is then sent, and the response is checked.
        /// </summary>
        private async Task WriteSscpValues(RawHiLoValue[] sscpValues)
        {
            bool fallbackToDataTransfer = false;
            int bytesToSend = 0;
            try
            {
                bytesToSend = m_Parser.CreateWriteVariablesDirectlyMessage(m_WriteBuffer, 0, 
                    (ValueTransferFlags)(ValueTransferFlags.SVFF4 | ValueTransferFlags.SVHighLow | ValueTransferFlags.SVSetVarRequests), 0, 
                    sscpValues
                    );
                    
            }
            catch (SscpErrorException ex)
            {
                if (ex.ErrorCode == ErrorCodes.FeatureUnavailable)
                {
                    fallbackToDataTransfer = true;
                }
                else
                    throw ex;
            }

            if (fallbackToDataTransfer)
            {
                byte[] bytes = null;
                // A single value is uploaded as is. Several values are concatenated in array
                // order; for example, values of 4 and 2 bytes form a 6-byte upload, with the first
                // at offsets 0 to 3 and the second at 4 and 5.
                if (sscpValues.Length == 1)
                {
                    bytes = sscpValues[0].Data;
                }
                else
                {
                    int length = 0;
                    for (int i = 0; i < sscpValues.Length; i++)
                        length += sscpValues[i].Data.Length;

                    bytes = new byte[length];
                    int index = 0;
                    for (int i = 0; i < sscpValues.Length; i++)
                    {
                        Array.Copy(sscpValues[i].Data, 0, bytes, index, sscpValues[i].Data.Length);
                        index += sscpValues[i].Data.Length;
                    }
                }
                using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
                {
                    await SendDataViaFileTransferAsync(ms, "/var/direct", (uint)bytes.Length, DateTime.UtcNow);
                }

                bytesToSend = m_Parser.CreateWriteVariablesDirectlyMessage(m_WriteBuffer, 0, 
                    (ValueTransferFlags)(ValueTransferFlags.SVFF4 | ValueTransferFlags.SVHighLow | ValueTransferFlags.SVSetVarFromFile), 0, 
                    sscpValues
                    );
            }

            await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
            await ReceiveResponseAsync();
            // Errors reported in the response surface from this call and are handled by
            // WriteToDevice's catch.
            m_Parser.ProcessWriteVariablesDirectly(m_ReadBuffer, 0);

        }

        #endregion

        #region Basic operations with device
        /// <summary>
        /// Tries protocol versions from 12 downward. Each ProtocolVersionNotSupported retries one
        /// version lower, so there are at most 12 attempts. At version 1, or on any other error,
        /// the exception propagates and m_Logged stays false.
        /// </summary>
        private async Task LoginAsync(SscpDevice device)
        {
            byte protocolVersion = 12;
            while (protocolVersion > 0)
            {
                try
                {
                    int bytesToSend = m_Parser.CreateLoginMessage(m_WriteBuffer, 0, device.User, device.Password, device.ProxyId, protocolVersion);
                    await this.m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                    await ReceiveResponseAsync();

                    // A login response that parses as false without an exception ends the login
                    // with an error. Only a true result sets m_Logged.
                    if (m_Parser.ProcessLoginResponse(m_ReadBuffer, 0))
                    {
                        m_Logged = true;
                        break;
                    }
                    throw new SscpErrorException(ErrorCodes.UndefinedError);
                }
                catch (SscpErrorException ex)
                {
                    if (ex.ErrorCode == ErrorCodes.ProtocolVersionNotSupported && protocolVersion > 1)
                    {
                        protocolVersion--;
                        continue;
                    }
                    else
                        throw ex;
                }
            }
        }

        /// <summary>
        /// Reads a response in two blocks, each with a 30-second limit. First it reads the header
        /// plus 4 bytes, whose last two bytes give the payload length; then it reads that payload
        /// right after them. With a one-byte header, 5 bytes are read first, the length comes from
        /// offsets 3 and 4, and a length of 100 fills offsets 5 to 104.
        /// </summary>
        private async Task ReceiveResponseAsync()
        {
            int totalHeaderLength = m_Parser.Header.Length + 4;
            await this.m_Channel.ReadBlockAsync(m_ReadBuffer, 0, totalHeaderLength, TimeSpan.FromSeconds(30));
            int sizeOfFollowingData = BEConverter.GetUint16FromBuffer(m_ReadBuffer, m_Parser.Header.Length + 2);
            // The payload must fit in the rest of the 2048-byte buffer. With a one-byte header,
            // anything over 2043 is rejected before the second read.
            if (sizeOfFollowingData > m_ReadBuffer.Length - totalHeaderLength)
                throw new SscpErrorException(ErrorCodes.UndefinedError);
            if (sizeOfFollowingData > 0)
                await this.m_Channel.ReadBlockAsync(m_ReadBuffer, totalHeaderLength, sizeOfFollowingData, TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Downloads a named data object chunk by chunk into the stream. After the initiate
        /// exchange, each response gives the next chunk offset and the completion flag. The method
        /// fails if any chunk does not parse or if the calculated CRC differs from the reported
        /// one.
        /// </summary>
        private async Task ReceiveDataViaFileTransferAsync(string dataIdentification, Stream destinationStream, int offset = 0)
        {
            int bytesToSend = m_Parser.CreateInitiateReceiveDataMessage(m_WriteBuffer, 0, dataIdentification);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
            await ReceiveResponseAsync();
            DataTransferProperties dataProperties = new DataTransferProperties();
            m_Parser.ProcessInitiateReceiveData(m_ReadBuffer, 0, out dataProperties);

            uint chunkOffset = 0;
            bool receiveCompleted = false;
            // A positive offset starts the download there. A negative offset counts back from the
            // end: with Size 100 and offset -10, the first chunk is at 89. Zero, or a negative
            // offset that reaches the start, begins at 0.
            if (offset > 0)
                chunkOffset = (uint)offset;
            else if (offset < 0 && (int)dataProperties.Size + offset-1 > 0)
                chunkOffset = (uint)(dataProperties.Size + offset-1);

            bool error = false;
            while (true)
            {
                bytesToSend = m_Parser.CreateReceiveDataChunkMessage(m_WriteBuffer, 0, chunkOffset);
                await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                await ReceiveResponseAsync();
                if(!m_Parser.ProcessReceiveDataChunk(m_ReadBuffer, 0, out chunkOffset, destinationStream, out receiveCompleted, out dataProperties))
                    error = true;
                if (receiveCompleted || error)
                    break;
            }


            if (error)
                throw new SscpErrorException(ErrorCodes.UndefinedError);

            if (dataProperties.CalculatedCrc != dataProperties.Crc)
                throw new SscpErrorException(ErrorCodes.SystemCheckFailed, "Invalid CRC");

        }


        /// <summary>
        /// Uploads the stream in chunks after announcing its size, timestamp and CRC. The CRC is
        /// computed over the stream before the initiate message and is sent again in the finish
        /// message after the last chunk.
        /// </summary>
        private async Task SendDataViaFileTransferAsync(Stream sourceData, string dataIdentification, uint dataSize, DateTime timeStamp)
        {
            ushort crc = ModbusCrc.CalculateCrcStream(sourceData);
            int bytesToSend = m_Parser.CreateInitiateSendDataMessage(m_WriteBuffer, 0, dataIdentification,
                new DataTransferProperties(dataSize, timeStamp, crc));
            await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
            await ReceiveResponseAsync();

            m_Parser.ProcessInitiateSendData(m_ReadBuffer, 0);
            uint chunkOffset = 0;


            // Server may ask to client for send it's data several times.
            // Typically, our server always receive data during one attempt, 
            // so default value for number of attempts is 3.
            int currentAttempt = 0;
            int chunkAttempts = 3;

            bool sendCompleted = false;
            while (true)
            {
                bool chunkSendCompleted = false;
                uint currentChunkOffset = chunkOffset;
                currentAttempt = 0;
                // Each chunk gets up to chunkAttempts tries. ResendRequested rewinds both the
                // offset and the stream to the start of that chunk, while any other SSCP error
                // aborts the whole transfer.
                while (currentAttempt < chunkAttempts && !chunkSendCompleted)
                {
                    try
                    {
                        bytesToSend = m_Parser.CreateSendDataChunkMessage(m_WriteBuffer, 0, sourceData, out chunkOffset, out sendCompleted);
                        await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
                        await ReceiveResponseAsync();
                        uint confirmedChunkOffset;
                        m_Parser.ProcessSendDataChunk(m_ReadBuffer, 0, out confirmedChunkOffset);
                        chunkSendCompleted = true;
                    }
                    catch (SscpErrorException ex)
                    {
                        if (ex.ErrorCode != ErrorCodes.ResendRequested)
                            throw ex;

                        // return back chunk offset - resend requested data
                        chunkOffset = currentChunkOffset;
                        sourceData.Position = currentChunkOffset;
                    }
                    currentAttempt++;
                }

                // After three resend requests for the same chunk, the transfer gives up with
                // ResendRequested.
                if (!chunkSendCompleted)
                    throw new SscpErrorException(ErrorCodes.ResendRequested);

                // sendCompleted is set by the parser when it builds the last chunk, so the loop
                // ends only after that chunk is confirmed.
                if (sendCompleted)
                    break;
            }

            bytesToSend = m_Parser.CreateFinishSendDataMessage(m_WriteBuffer, 0, crc);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, bytesToSend);
            await ReceiveResponseAsync();
            m_Parser.ProcessFinishSendData(m_ReadBuffer, 0);
        }
        #endregion

    }

}

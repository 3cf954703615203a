/*
 * Talks a binary request and acknowledge protocol to a remote peer over an asynchronous channel:
 * it logs in on demand, polls changed data point values and writes values. Requests are built into
 * m_WriteBuffer behind a 16-byte header and sent. Replies are read through WaitForResponse, which
 * fills m_ReadBuffer with the reply header and body and checks the command and the CRC. Login must
 * succeed first, because it stores the session id that later headers carry; m_Logged records that
 * state. ReadNewValues reassembles multi-block replies in m_ValueBuffer and sends each record, by
 * its address, to a read element through ParseDPValue, while ReadFromDevice and WriteToDevice turn
 * RcLinkException codes into a new login, comm error flags or closing the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;

using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    [SerializationGuidAttribute("D7CD75D2-F262-4EB8-80DC-33E189751182")]
    public partial class RcLinkDriver : AsyncDriverWithAsyncChannel<RcLinkDevice, RcLinkReadGroup, RcLinkReadElement, RcLinkWriteElement>
    {
        string m_ChannelName;        
        string m_ConnectionName;
        string m_RemoteUser;
        string m_RemotePassword;
        /// <summary>
        /// False until Login completes; InitRuntime and the error paths of ReadFromDevice and
        /// WriteToDevice clear it, so the next poll or write logs in again.
        /// </summary>
        bool m_Logged;
        Dictionary<RcInterfaceType, int> m_TypeLengthRecord = new Dictionary<RcInterfaceType, int>();
        /// <summary>
        /// Maps each data point address to its read element across all devices; ReadNewValues uses
        /// it to route incoming records, and records whose address is absent are ignored.
        /// </summary>
        Dictionary<RcLinkDPAddress, RcLinkReadElement> m_ReadElementIndexer;
        List<RcLinkDPAddress> m_UnknownElements = new List<RcLinkDPAddress>();        
        /// <summary>
        /// Session id put into outgoing headers. 0xFFFF is used before login, and Login replaces it
        /// with the Id of the login ACK.
        /// </summary>
        ushort m_CurrentID = 0xFFFF;
        /// <summary>
        /// Outgoing packet buffer shared by the request builders and the ACK senders; each one
        /// overwrites it from offset 0, so a request must be fully sent before the next is built.
        /// </summary>
        Byte[] m_WriteBuffer = new Byte[4096];
        /// <summary>
        /// WaitForResponse puts each reply header at offset 0 and its body at offset 16, so a reply
        /// must be consumed before the next WaitForResponse call; ReceiveDataPart limits bodies to
        /// 4080 bytes.
        /// </summary>
        Byte[] m_ReadBuffer = new Byte[4096];
        /// <summary>
        /// Reassembly area for ReadNewValues, larger than one block so that a record split across
        /// blocks can be carried over and completed.
        /// </summary>
        Byte[] m_ValueBuffer = new Byte[65536];


        public RcLinkDriver()
            : base(null)
        { }

        /// <summary>
        /// Stores the connection settings, which are also what ReadFrom and WriteTo persist.
        /// </summary>
        public RcLinkDriver(IAsyncCommunicationChannel channel, string channelName, string remoteUser, string remotePassword, string connectionName)
            : base(channel)
        {
            m_ChannelName = channelName;           
            m_RemoteUser = remoteUser;
            m_RemotePassword = remotePassword;
            m_ConnectionName = connectionName;            
        }

        /// <summary>
        /// Resets the login state and rebuilds the address index after the base initialisation, so
        /// a restarted driver logs in again.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            InitRuntime();
        }

        protected override void Destroy()
        { }

        //-------------------------------------
        // 'SERIALIZATION' OVERRIDE
        //-------------------------------------
        public override void ReadFrom(IReader reader)
        {
            // Each setting falls back to an empty string when its attribute is absent; these
            // attributes are read before the base part, in the same order WriteTo writes them.
            m_ChannelName = reader.ReadValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "chnlName", String.Empty);            
            m_ConnectionName = reader.ReadValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "cName", String.Empty);
            m_RemoteUser = reader.ReadValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "rUsr", String.Empty);
            m_RemotePassword = reader.ReadValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "rPsw", String.Empty);
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "chnlName", m_ChannelName);            
            writer.WriteValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "cName", m_ConnectionName);
            writer.WriteValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "rUsr", m_RemoteUser);
            writer.WriteValueAsAttribute<string>(ReadWriteHelper.RT2ComNamespaceUri, "rPsw", m_RemotePassword);
            base.WriteTo(writer);
        }


        //-------------------------------------
        // PRIVATE METHODS
        //-------------------------------------
        private void InitRuntime()
        {
            m_Logged = false;
            InitReadElementIndexer();
        }

        private void InitReadElementIndexer()
        {
            m_ReadElementIndexer = new Dictionary<RcLinkDPAddress, RcLinkReadElement>();
            foreach (var d in Devices)
            {
                foreach (var e in (d as RcLinkDevice).ReadElements)
                {
                    var re = e as RcLinkReadElement;
                    // Dictionary.Add throws on a duplicate key, so two read elements with the same
                    // DPAddress, even on different devices, make initialisation fail.
                    m_ReadElementIndexer.Add(re.Addr.DPAddress, re);
                }
            }
        }

        //----------------------------------------------
        // LOGIN ON RC1000 SLAVE
        //----------------------------------------------
        private async Task Login()
        {            
            // The login request goes out with id 0xFFFF; the ACK's Id becomes the session id for
            // all later headers, so it is stored before the status request is built.
            int l = BuildLoginRequest();
            await m_Channel.WriteAsync(m_WriteBuffer, 0, l);
            RcLinkPacketHeader ack = await WaitForResponse(RcCommands.RCCM_ACK);            
            m_CurrentID = ack.Id;
            // Status exchange: an ACK to the request, then a STATUS reply that is acknowledged in
            // turn. Any failure throws before m_Logged is set, so the session stays not logged in.
            l = BuildStatusRequest();
            await m_Channel.WriteAsync(m_WriteBuffer, 0, l);
            await WaitForResponse(RcCommands.RCCM_ACK);
            await WaitForResponse(RcCommands.RCCM_STATUS);
            await SendACKResponse();
            m_Logged = true;
        }

        //-----------------------------------------
        // READ DATA POINTS
        //-----------------------------------------
        private async Task ReadNewValues()
        {            
            int l = BuildGetNewValues();
            await m_Channel.WriteAsync(m_WriteBuffer, 0, l);
            await WaitForResponse(RcCommands.RCCM_ACK);
            // vbEndOffset survives across blocks: it counts the filled bytes of m_ValueBuffer,
            // including an incomplete record carried over from the previous block.
            int vbEndOffset = 0;
            int series = -1;
            RcLinkPacketHeader blockHeader;
            do
            {
                // Parsing restarts at offset 0 in every block, because any leftover was moved to
                // the buffer start at the end of the previous block.
                int vbStartOffset = 0;
                blockHeader = await WaitForResponse(RcCommands.RCCM_NEW_VALUES);
                // A block whose Series equals the previous block's is treated as a repeat: it is
                // neither acknowledged nor copied. The start value -1 makes the first block always
                // count.
                if (series != blockHeader.Series)
                {
                    await SendBlockACKResponse(blockHeader);
                    series = blockHeader.Series;
                    // The first block of a transfer, or a single-block transfer (Series 0 with
                    // Last set), starts with the connection name and one terminating byte, which
                    // are stripped. Example: with name "ABC" and DataLength 100, 96 value bytes
                    // are copied from offset 16 + 4 = 20.
                    if ((blockHeader.Flags & HeaderFlags.First) == HeaderFlags.First || (series == 0 && (blockHeader.Flags & HeaderFlags.Last) == HeaderFlags.Last))
                    {
                        if (blockHeader.DataLength < m_ConnectionName.Length + 1)
                        {
                            throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, "ReadNewValues error: Unexpected length of data block.");
                        }
                        blockHeader.DataLength -= (ushort)(m_ConnectionName.Length + 1);
                        // Value bytes are appended after any carried-over record; a block that
                        // would overflow m_ValueBuffer is a protocol fault.
                        if (blockHeader.DataLength > m_ValueBuffer.Length - vbEndOffset)
                        {
                            throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, "ReadNewValues error: Unexpected length of data block.");
                        }
                        Array.Copy(m_ReadBuffer, 16 + m_ConnectionName.Length + 1, m_ValueBuffer, vbEndOffset, blockHeader.DataLength);
                    }
                    else
                    {
                        if (blockHeader.DataLength > m_ValueBuffer.Length - vbEndOffset)
                        {
                            throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, "ReadNewValues error: Unexpected length of data block.");
                        }
                        Array.Copy(m_ReadBuffer, RcLinkPacketHeader.HeaderLength, m_ValueBuffer, vbEndOffset, blockHeader.DataLength);
                    }
                    vbEndOffset += blockHeader.DataLength;
                    // Each record is a 4-byte length that counts the bytes after it, then
                    // equipment, group and number as 32-bit values, then value data at record
                    // offset 16. The loop needs those 16 bytes present before it reads the length.
                    while (vbEndOffset - vbStartOffset >= 16)
                    {
                        int len = ParsingHelpers.GetInt32FromBuffer(m_ValueBuffer, vbStartOffset, false);
                        if (len < 0 || len > m_ValueBuffer.Length)
                        {
                            throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, "ReadNewValues error: Unexpected length of datapoint.");                            
                        }
                        // Only complete records are parsed. Example: len 40 makes a 44-byte
                        // record; with 30 bytes left the loop breaks and those bytes wait for the
                        // next block.
                        if (vbEndOffset - vbStartOffset >= (len + 4))
                        {
                            UInt32 eqNo = ParsingHelpers.GetUInt32FromBuffer(m_ValueBuffer, vbStartOffset + 4, false);
                            UInt32 grNo = ParsingHelpers.GetUInt32FromBuffer(m_ValueBuffer, vbStartOffset + 8, false);
                            UInt32 elNo = ParsingHelpers.GetUInt32FromBuffer(m_ValueBuffer, vbStartOffset + 12, false);
                            RcLinkReadElement readElement;
                            // Records for addresses without a read element are skipped but still
                            // consumed.
                            if (m_ReadElementIndexer.TryGetValue(new RcLinkDPAddress { Equipment = eqNo, Group = grNo, Number = elNo}, out readElement))
                            {
                                ParseDPValue(readElement, m_ValueBuffer, vbStartOffset + 16);
                            }
                        }
                        else
                        {
                            break;
                        }
                        vbStartOffset += len + 4;
                    }
                    // A leftover partial record moves to the buffer start and vbEndOffset shrinks
                    // to its size; if nothing was consumed the bytes are already at offset 0. When
                    // every byte was consumed, the buffer is simply reset.
                    if (vbEndOffset != vbStartOffset)
                    {
                        if (vbStartOffset > 0)
                        {
                            int partialSize = vbEndOffset - vbStartOffset;
                            Array.Copy(m_ValueBuffer, vbStartOffset, m_ValueBuffer, 0, partialSize);
                            vbEndOffset = partialSize;
                        }
                    }
                    else
                    {
                        vbEndOffset = 0;
                    }
                }                
            }
            while ((blockHeader.Flags & HeaderFlags.Last) != HeaderFlags.Last);
        }

        /// <summary>
        /// The request names the point as connection name, a space and the address, and the DP_ACT
        /// reply echoes that string as a null-terminated prefix before the value data.
        /// </summary>
        private async Task ReadDP(RcLinkReadElement element)
        {
            string requestAddress = String.Format("{0} {1}", m_ConnectionName, element.Addr.DPAddress);
            int l = BuildGetDPRequest(requestAddress);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, l);
            await WaitForResponse(RcCommands.RCCM_ACK);
            await WaitForResponse(RcCommands.RCCM_DP_ACT);            
            // The reply is acknowledged before its address is checked, so a mismatch still
            // completes the exchange; sending the ACK writes only m_WriteBuffer, leaving the reply
            // in m_ReadBuffer intact.
            await SendACKResponse();            
            int offset = RcLinkPacketHeader.HeaderLength;
            // offset receives the position just past the echoed address's terminating byte, where
            // the value data begins.
            string ADR = ParsingHelpers.GetNullTerminatedStringFromBuffer(m_ReadBuffer, RcLinkPacketHeader.HeaderLength, out offset, "windows-1250");
            if(requestAddress != ADR)
                throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, String.Format("Protocol fault. DP address mismatch. Expected {0}. Got {1}.", requestAddress, ADR));            
            ParseDPValue(element, m_ReadBuffer, offset);
        }

        /// <summary>
        /// A write waits only for the ACK; a NAK surfaces from WaitForResponse as BadResponse.
        /// </summary>
        private async Task WriteDP(RcLinkWriteElement element, object value)
        {   
            int l = BuildWriteInterfaceRequest(element.Addr, value);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, l);
            await WaitForResponse(RcCommands.RCCM_ACK);                    
        }      

        /// <summary>
        /// Value layout at offset: 32-bit flags, 32-bit timestamp, two optional 2-byte fields
        /// chosen by flag bits, then the element's value at its ValueOffset. Failures are logged
        /// and swallowed, so one bad record does not stop ReadNewValues.
        /// </summary>
        private void ParseDPValue(RcLinkReadElement readElement, Byte[] buffer, int offset)
        {            
            try
            {
                UInt32 DP_FLAGS = ParsingHelpers.GetUInt32FromBuffer(buffer, offset, false);
                UInt64 rcEpoch = ParsingHelpers.GetUInt32FromBuffer(buffer, offset + 4, false);
                DateTime dateTime = DateTime.UtcNow;
                try
                {
                    // A timestamp that cannot be converted is logged and replaced by the current
                    // UTC time, and the value is still read.
                    dateTime = RcLinkHelpers.ConvertRcEpochTimeToUtcDateTime(rcEpoch);
                }
                catch
                {
                    Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "Error: Incorrect DP timestamp DUMP: \r\n " + ParsingHelpers.HexDump(buffer, 16, 256, 16));
                }

                offset += 8;
                // Example: with both bits 0x100000 and 0x200000 set, the value area starts 12
                // bytes after offset instead of 8.
                if ((DP_FLAGS & 0x100000) > 0)
                    offset += 2;
                if ((DP_FLAGS & 0x200000) > 0)
                    offset += 2;

                // CommError stays true unless the value below is read successfully; on any
                // exception the element keeps the error flag and its update callback is not
                // launched.
                readElement.m_ValueFromDriver.CommError = true;
                readElement.m_ValueFromDriver.Timestamp = dateTime;
                int valueIndex = offset + readElement.ValueOffset;
                switch (readElement.Addr.InterfaceType)
                {
                    case RcInterfaceType.Analog:
                        readElement.m_ValueFromDriver.Value = BitConverter.ToDouble(buffer, valueIndex);
                        break;
                    case RcInterfaceType.Digital:
                        // Digital values are stored as long from an unsigned 32-bit read, so they
                        // are never negative.
                        readElement.m_ValueFromDriver.Value = (long)ParsingHelpers.GetUInt32FromBuffer(buffer, valueIndex, false);
                        break;
                    case RcInterfaceType.TPG:
                        readElement.m_ValueFromDriver.Value = RcLinkHelpers.ParseRcTpg(buffer, valueIndex, readElement.Addr.DriverDllId, readElement.Addr.MaxTpgItemsInDay);
                        break;
                    case RcInterfaceType.RegTime:
                        UInt64 regTimeValue = ParsingHelpers.GetUInt64FromBuffer(buffer, valueIndex, false);
                        // RegTime values are read as a 64-bit epoch, unlike the 32-bit timestamp
                        // above.
                        readElement.m_ValueFromDriver.Value = RcLinkHelpers.ConvertRcEpochTimeToUtcDateTime(regTimeValue);
                        break;
                    default:
                        throw new RcLinkException(RcLinkErrorCodes.UnsupportedInterfaceType, "Unsupported interface type");
                }
                readElement.m_ValueFromDriver.CommError = false;
                readElement.LaunchUpdateCallback(false);
            }
            catch (RcLinkException rcex)
            {
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "Parsing error: Addr{0} {1} {2}", readElement.Addr.DPAddress, rcex.ErrorCode.ToString(), rcex.Message);
            }
            catch (Exception ex)
            {
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "Unknown parsing error: Addr{0} {1}", readElement.Addr.DPAddress, ex.ToString());
            }
        }

        /// <summary>
        /// An ACK carries only a header: DataLength is 0 because the packet length passed equals
        /// HeaderLength.
        /// </summary>
        private async Task SendACKResponse()
        {
            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_ACK, RcLinkPacketHeader.HeaderLength);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, RcLinkPacketHeader.HeaderLength);
        }

        /// <summary>
        /// Echoes the series, progress and flags of the received block in a header-only ACK.
        /// </summary>
        private async Task SendBlockACKResponse(RcLinkPacketHeader receivedBlockHeader)
        {
            RcLinkPacketHeader.CreateHeaderForBlockACK(m_WriteBuffer, m_CurrentID, receivedBlockHeader.Series, receivedBlockHeader.TransferProgress, receivedBlockHeader.Flags);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, RcLinkPacketHeader.HeaderLength);
        }

        /// <summary>
        /// Login body: one zero byte, then five strings placed in windows-1250; the returned offset
        /// is the total packet length.
        /// </summary>
        private int BuildLoginRequest()
        {
            m_WriteBuffer[RcLinkPacketHeader.HeaderLength] = 0x00;
            int offset = RcLinkPacketHeader.HeaderLength + 1;            
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, m_RemoteUser, true, "windows-1250");
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, m_RemotePassword, true, "windows-1250");
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, "rc_admin", true, "windows-1250");
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, "SCADA2", true, "windows-1250");
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, m_ConnectionName, true, "windows-1250");
            // The header is written last because its checksum covers the body bytes already in the
            // buffer; the fixed id 0xFFFF is used because no session exists yet.
            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, 0xFFFF, RcCommands.RCCM_ESTABILISH, (ushort)offset);
            return offset;
        }

        /// <summary>
        /// Builders return the total packet length, header included, and
        /// CreateHeaderForSingleRequest subtracts HeaderLength to get DataLength.
        /// </summary>
        private int BuildStatusRequest()
        {
            int offset = RcLinkPacketHeader.HeaderLength;
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, m_ConnectionName, true, "windows-1250");
            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_GET_STATUS, (ushort)offset);
            return offset;
        }

        private int BuildGetDPRequest(string address)
        {
            int offset = RcLinkPacketHeader.HeaderLength;
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, address + ";X", true, "windows-1250");
            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_GET_ACT_DP, (ushort)offset);
            return offset;
        }

        /// <summary>
        /// Ten zero bytes come before the connection name in the request body.
        /// </summary>
        private int BuildGetNewValues()
        {
            for (int i = RcLinkPacketHeader.HeaderLength; i < RcLinkPacketHeader.HeaderLength + 10; i++)
            {
                m_WriteBuffer[i] = 0x00;
            }
            int offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, RcLinkPacketHeader.HeaderLength + 10, m_ConnectionName, true, "windows-1250");
            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_GET_NEW_VALUES, (ushort)offset);
            return offset;
        }

        private int BuildWriteDPRequest(string rcAddr, int interfaceNo, RcInterfaceType interfaceType, object value)
        {
            int offset = RcLinkPacketHeader.HeaderLength;
            offset = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, offset, String.Format("{0} {1},{2}", m_ConnectionName, rcAddr, interfaceNo), true, "windows-1250");

            switch (interfaceType)
            {
                case RcInterfaceType.Analog:
                    offset = ParsingHelpers.PlaceUInt32ToBuffer(m_WriteBuffer, offset, false, 8);
                    offset = ParsingHelpers.PlaceDoubleToBuffer(m_WriteBuffer, offset, false, (double)value);
                    break;
                default:
                    break;
            }

            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_PRESS_BUTTON, (ushort)offset);
            return offset;
        }

        /// <summary>
        /// Reads exactly the 16 header bytes into the start of m_ReadBuffer; any channel failure,
        /// of any kind, becomes NoResponse.
        /// </summary>
        private async Task<RcLinkPacketHeader> ReceiveHeaderPart()
        {
            try
            {
                await m_Channel.ReadBlockAsync(m_ReadBuffer, 0, RcLinkPacketHeader.HeaderLength, TimeSpan.Zero);
            }
            catch
            {
                throw new RcLinkException(RcLinkErrorCodes.NoResponse, String.Format("No response: Data header receive error. Expected {0} bytes.", RcLinkPacketHeader.HeaderLength));
            }            
            return RcLinkPacketHeader.ParseFromBuffer(m_ReadBuffer);
        }

        private async Task ReceiveDataPart(RcLinkPacketHeader header)
        {
            // Rejects bodies longer than the 4080 bytes left after the header in m_ReadBuffer
            // before anything is read.
            if (header.DataLength > m_ReadBuffer.Length - RcLinkPacketHeader.HeaderLength)
            {
                throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, String.Format("Protocol fault. Data length {0} exceeds receive buffer.", header.DataLength));
            }
            try
            {
                await m_Channel.ReadBlockAsync(m_ReadBuffer, RcLinkPacketHeader.HeaderLength, header.DataLength, TimeSpan.Zero);
            }
            catch
            {
                throw new RcLinkException(RcLinkErrorCodes.NoResponse, String.Format("No response: Data body receive error. Expected {0} bytes.", header.DataLength));
            }            
            // The CRC is checked over header and body together, using the DataLength of the parsed
            // header.
            if (!header.CheckCrc(m_ReadBuffer))
            {
                throw new RcLinkException(RcLinkErrorCodes.BadResponse, "Bad crc.");                
            }
        }

        /// <summary>
        /// Reads one reply and checks that it is the expected command; the body is read only when
        /// DataLength is non-zero, so a header-only reply such as an ACK takes one read.
        /// </summary>
        private async Task<RcLinkPacketHeader> WaitForResponse(RcCommands command)
        {
            var header = await ReceiveHeaderPart();
            if (command != header.Command)
            {
                // A NAK where an ACK was expected becomes BadResponse, which the callers treat as
                // recoverable; any other unexpected command is a ProtocolFault.
                if (command == RcCommands.RCCM_ACK && header.Command == RcCommands.RCCM_NAK)
                {    
                    throw new RcLinkException(RcLinkErrorCodes.BadResponse, String.Format("Bad response. NAK received from RC slave. Expected {0}. Get {1}.", command, header.Command));
                }
                else
                {
                    throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, String.Format("Protocol fault. Unknown response from RC slave. Expected {0}. Get {1}.", command, header.Command));
                }                
            }
            if (header.DataLength > 0)
            {
                await ReceiveDataPart(header);
            }
            return header; 
        }

        /// <summary>
        /// Sets the communication error flag on every element of the group without launching
        /// callbacks.
        /// </summary>
        private void SetCommErrors(RcLinkReadGroup readGroup)
        {
            for (int i = 0; i < readGroup.ElementsCount; i++)
            {
                readGroup.GetElement(i).m_ValueFromDriver.CommError = true;
            }
        }


        //----------------------------------------------
        // ASYNC DRIVER SERVICES IMPLEMENTATION
        //----------------------------------------------
        protected override async Task ReadFromDevice(RcLinkDevice device, RcLinkReadGroup readGroup)
        {
            // ReadNewValues updates elements of all devices by address, not only those in
            // readGroup; readGroup is used only to flag errors on failure.
            bool forceDisconnect = false;
            try
            {
                if (!m_Logged)
                {
                    await Login();
                }
                await ReadNewValues();
            }
            catch (RcLinkException rcex)
            {
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "{0}", rcex.ToString());
                if (rcex.ErrorCode != RcLinkErrorCodes.BadResponse)
                {
                    // A NAK or bad CRC keeps the session and the next poll goes on; values that do
                    // not change would never clear the flag.
                    SetCommErrors(readGroup);
                    // Any other coded error drops the session so the next call logs in again, and
                    // a ProtocolFault also closes the channel.
                    m_Logged = false;
                    if (rcex.ErrorCode == RcLinkErrorCodes.ProtocolFault)
                        forceDisconnect = true;
                }                
            }
            catch (Exception ex)
            {
                // Unexpected exceptions force a new login and flag the group but leave the channel
                // open.
                m_Logged = false;                
                SetCommErrors(readGroup);
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "Reading from device error: {0}", ex.ToString());
            }            

            // The channel is closed after the catch blocks have run, outside the exception
            // handling.
            if (forceDisconnect)
                m_Channel.Close(false);
        }

        protected override async Task WriteToDevice(WriteQueueItem<RcLinkReadGroup, RcLinkReadElement, RcLinkWriteElement> elementToWrite)
        {
            // Same session handling as ReadFromDevice, but a failed write sets no comm error
            // flags.
            bool forceDisconnect = false;
            try
            {
                if (!m_Logged)
                {
                    await Login();
                }
                await WriteDP(elementToWrite.WriteElement, elementToWrite.Value);
            }
            catch (RcLinkException rcex)
            {
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "{0}", rcex.ToString());
                if (rcex.ErrorCode != RcLinkErrorCodes.BadResponse)
                {
                    m_Logged = false;
                    if (rcex.ErrorCode == RcLinkErrorCodes.ProtocolFault)
                        forceDisconnect = true;
                }                
            }
            catch (Exception ex)
            {
                m_Logged = false;
                // Socket and invalid-operation errors are logged by message only; other exceptions
                // are logged in full.
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "Write to device error: {0}", ((ex is System.Net.Sockets.SocketException || ex is System.InvalidOperationException) ? ex.Message : (object)ex));
            }

            if (forceDisconnect)
                m_Channel.Close(false);
        }

    }
}

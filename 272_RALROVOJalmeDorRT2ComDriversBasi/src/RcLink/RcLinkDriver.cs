/*
 * Polls and writes data points of an RC link peer over an asynchronous channel, using packets with
 * a 16-byte header that are built in a shared write buffer and received into a shared read buffer.
 * ReadFromDevice and WriteToDevice log in on demand, and Login obtains the session ID that every
 * later header carries. A read then pulls all changed values in a multi-block transfer, while a
 * write sends a single interface value. Incoming values are matched to read elements through an
 * address-keyed index built in Init, decoded by ParseDPValue and pushed out through each element's
 * update callback. The buffers and m_CurrentID are shared instance state, so one request and its
 * responses must finish before the next begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.RcLink
{
    [SerializationGuid("D7CD75D2-F262-4EB8-80DC-33E189751182")]
    public partial class RcLinkDriver : AsyncDriverWithAsyncChannel<RcLinkDevice, RcLinkReadGroup, RcLinkReadElement, RcLinkWriteElement>
    {
        /// <summary>
        /// Connection settings persisted by ReadFrom/WriteTo; m_ConnectionName is also the prefix
        /// of every data point address sent and is stripped from the first new-values block.
        /// </summary>
        string m_ChannelName;
        string m_ConnectionName;
        string m_RemoteUser;
        string m_RemotePassword;
        /// <summary>
        /// Set only at the end of a successful Login and cleared by InitRuntime and by any failure
        /// other than BadResponse, so the next read or write logs in again.
        /// </summary>
        bool m_Logged = false;

        /// <summary>
        /// Maps equipment/group/number addresses to read elements so incoming new-values records
        /// can find their element; records with no entry are skipped.
        /// </summary>
        Dictionary<RcLinkDPAddress, RcLinkReadElement> m_ReadElementIndexer;
        Dictionary<RcInterfaceType, int> m_TypeLengthRecord = new Dictionary<RcInterfaceType, int>();
        List<RcLinkDPAddress> m_UnknownElements = new List<RcLinkDPAddress>();

        /// <summary>
        /// Session ID placed in every request header; it stays 0xFFFF until Login takes the ID from
        /// the first ACK, and the login request itself is always sent with 0xFFFF.
        /// </summary>
        ushort m_CurrentID = 0xFFFF;
        /// <summary>
        /// Requests and ACKs are assembled here from offset 0, with the 16-byte header followed by
        /// the body; each builder returns the total length to send.
        /// </summary>
        byte[] m_WriteBuffer = new byte[4096];
        /// <summary>
        /// Holds the most recent received packet, with the header at 0 and the body from 16; each
        /// WaitForResponse overwrites it, so callers copy or parse the body before the next
        /// receive.
        /// </summary>
        byte[] m_ReadBuffer = new byte[4096];
        /// <summary>
        /// Reassembly buffer for new-values data points that can span several blocks; unparsed tail
        /// bytes are carried over between blocks.
        /// </summary>
        byte[] m_ValueBuffer = new byte[1024 * 64];

        #region ctors and initialization

        /// <summary>
        /// Leaves the channel and all settings unset; ReadFrom can supply the settings.
        /// </summary>
        public RcLinkDriver()
            : base(null)
        {

        }

        public RcLinkDriver(IAsyncCommunicationChannel channel, string channelName, string remoteUser, string remotePassword, string connectionName)
            : base(channel)
        {
            m_ChannelName = channelName;
            m_RemoteUser = remoteUser;
            m_RemotePassword = remotePassword;
            m_ConnectionName = connectionName;
        }


        protected override void Init()
        {
            // base.Init runs first, then the runtime state is reset and the index is rebuilt from
            // the current Devices.
            base.Init();

            InitRuntime();
        }

        protected override void Destroy()
        {

        }

        public override void ReadFrom(IReader reader)
        {
            // Missing attributes read as empty strings; an empty connection name still gives a
            // one-byte prefix in ReadNewValues.
            m_ChannelName = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "chnlName", string.Empty);
            m_ConnectionName = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "cName", string.Empty);
            m_RemoteUser = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "rUsr", string.Empty);
            m_RemotePassword = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "rPsw", string.Empty);
            
            // The driver's own attributes come before the base data, and WriteTo keeps the same
            // order.
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "chnlName", m_ChannelName);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "cName", m_ConnectionName);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "rUsr", m_RemoteUser);
            writer.WriteValueAsAttribute<string>("http://dev.jalmedor.eu/rt2com", "rPsw", m_RemotePassword);

            base.WriteTo(writer);
        }

        private void InitRuntime()
        {
            // Forces a fresh Login on the first poll after initialisation.
            m_Logged = false;

            InitReadElementIndexer();
        }

        private void InitReadElementIndexer()
        {
            m_ReadElementIndexer = new Dictionary<RcLinkDPAddress, RcLinkReadElement>();

            foreach (var device in Devices)
            {
                foreach (ReadElement readElement in (device as RcLinkDevice).ReadElements)
                {
                    RcLinkReadElement rcLinkReadElement = readElement as RcLinkReadElement;

                    // Dictionary.Add throws ArgumentException if two read elements share a DP
                    // address, so Init fails on duplicates.
                    m_ReadElementIndexer.Add(rcLinkReadElement.Addr.DPAddress, rcLinkReadElement);
                }
            }
        }

        #endregion


        async Task Login()
        {
            // Login sequence: an RCCM_ESTABILISH request, an ACK carrying the session ID, a status
            // request, an ACK plus a STATUS reply, then the driver's own ACK for the STATUS
            // packet.
            int requestLength = BuildLoginRequest();
            await m_Channel.WriteAsync(m_WriteBuffer, 0, requestLength);

            RcLinkPacketHeader responseHeader = await WaitForResponse(RcCommands.RCCM_ACK);
            // The ACK header's Id becomes the session ID, and every request built after this uses
            // it.
            m_CurrentID = responseHeader.Id;

            requestLength = BuildStatusRequest();
            await m_Channel.WriteAsync(m_WriteBuffer, 0, requestLength);

            await WaitForResponse(RcCommands.RCCM_ACK);
            await WaitForResponse(RcCommands.RCCM_STATUS);
            await SendACKResponse();

            // Reached only if every step above completed; any exception leaves m_Logged false.
            m_Logged = true;
        }

        /// <summary>
        /// Requests the changed values, then receives RCCM_NEW_VALUES blocks until one carries the
        /// Last flag, acknowledging and parsing each new series number once.
        /// </summary>
        async Task ReadNewValues()
        {
            // I need to get New DP Values
            int requestLength = BuildGetNewValues();
            await m_Channel.WriteAsync(m_WriteBuffer, 0, requestLength);

            await WaitForResponse(RcCommands.RCCM_ACK);

            // vbEndOffset counts the valid bytes in m_ValueBuffer across blocks; vbStartOffset
            // restarts at 0 for each block because leftovers are moved to the front.
            int vbEndOffset = 0;
            // Starts at -1 so the first block, whatever its series, is treated as new.
            int series = -1;
            RcLinkPacketHeader blockHeader;

            do
            {
                int vbStartOffset = 0;
                blockHeader = await WaitForResponse(RcCommands.RCCM_NEW_VALUES);
                // A block with the same series as the previous one is neither acknowledged nor
                // parsed, but its Last flag still ends the loop.
                if (series != blockHeader.Series)
                {
                    await SendBlockACKResponse(blockHeader);
                    series = blockHeader.Series;

                    if (((blockHeader.Flags & HeaderFlags.First) == HeaderFlags.First) ||            // For old RC version the "First" flag is incorrect and the "Last" flag is correct
                        ((series == 0) && ((blockHeader.Flags & HeaderFlags.Last) == HeaderFlags.Last))
                        )
                    {
                        // The first block's body starts with the connection name and one more
                        // byte; that prefix is removed from the length and skipped in the copy.
                        // Example: name "ABC" and DataLength 50 give 46 value bytes copied from
                        // offset 16 + 4 = 20.
                        if (blockHeader.DataLength < m_ConnectionName.Length + 1)
                        {
                            throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, "ReadNewValues error: Unexpected length of data block.");
                        }
                        blockHeader.DataLength -= (UInt16)(m_ConnectionName.Length + 1);
                        // Rejects data that would not fit after the bytes already carried over
                        // from earlier blocks.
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
                        Array.Copy(m_ReadBuffer, 16, m_ValueBuffer, vbEndOffset, blockHeader.DataLength);
                    }

                    vbEndOffset += blockHeader.DataLength;

                    // Each record is a 4-byte length L followed by L bytes: equipment, group and
                    // number (4 bytes each), then the value data from record offset 16, so a whole
                    // record spans L + 4 bytes.
                    while (vbEndOffset - vbStartOffset >= 16)    // parse while complete data point exists in buffer
                    {
                        int dpValueLength = ParsingHelpers.GetInt32FromBuffer(m_ValueBuffer, vbStartOffset);

                        // dpValueLength comes from the peer; a negative value or one larger than
                        // the whole value buffer is treated as a protocol fault.
                        if (dpValueLength < 0 || dpValueLength > m_ValueBuffer.Length)
                        {
                            throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, "ReadNewValues error: Unexpected length of datapoint.");
                        }
                        else if (vbEndOffset - vbStartOffset < dpValueLength + 4)
                        {
                            break;      // datapoint is not complete in buffer. Break and wait for another block
                        }
                        else
                        {
                            // Unknown addresses are skipped, but their length still advances
                            // vbStartOffset.
                            UInt32 aEquipment = ParsingHelpers.GetUInt32FromBuffer(m_ValueBuffer, vbStartOffset + 4);
                            UInt32 aGroup = ParsingHelpers.GetUInt32FromBuffer(m_ValueBuffer, vbStartOffset + 8);
                            UInt32 aNumber = ParsingHelpers.GetUInt32FromBuffer(m_ValueBuffer, vbStartOffset + 12);

                            if (m_ReadElementIndexer.TryGetValue(new RcLinkDPAddress() { Equipment = aEquipment, Group = aGroup, Number = aNumber }, out RcLinkReadElement element))
                            {
                                // ParseDPValue catches its own errors, so a bad record is logged
                                // without ending the transfer.
                                ParseDPValue(element, m_ValueBuffer, vbStartOffset + 16);
                            }
                        }

                        // Example: L = 20 moves the start by 24 bytes; with 40 bytes buffered and
                        // the next length reading 30, only 16 remain, fewer than 34, so the loop
                        // breaks and those 16 bytes are kept.
                        vbStartOffset += dpValueLength + 4;
                    }

                    // If bytes remain and some were consumed, the tail is shifted to offset 0; if
                    // nothing was consumed, the tail already starts at 0. When everything was
                    // consumed, the buffer is simply marked empty.
                    if (vbEndOffset != vbStartOffset)
                    {
                        if(vbStartOffset > 0)
                        {
                            // Remove processed data from buffer
                            int remainderLength = vbEndOffset - vbStartOffset;
                            Array.Copy(m_ValueBuffer, vbStartOffset, m_ValueBuffer, 0, remainderLength);
                            vbEndOffset = remainderLength;
                            // wait for another block
                        }
                    }
                    else
                    {
                        vbEndOffset = 0;
                    }
                }

            } while ((blockHeader.Flags & HeaderFlags.Last) != HeaderFlags.Last);
        }

        /// <summary>
        /// Requests the current value of one data point as "connection address" plus ";X", ACKs the
        /// RCCM_DP_ACT reply, and checks that the echoed address matches before decoding the value
        /// after it.
        /// </summary>
        async Task ReadDP(RcLinkReadElement element)
        {
            // I need to receive Act DP values
            string address = string.Format("{0} {1}", m_ConnectionName, element.Addr.DPAddress);

            int requestLength = BuildGetDPRequest(address);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, requestLength);

            await WaitForResponse(RcCommands.RCCM_ACK);

            await WaitForResponse(RcCommands.RCCM_DP_ACT);
            await SendACKResponse();

            // analyze response
            int responseOffset = 16;

            // The reply body begins with the address as a null-terminated windows-1250 string;
            // responseOffset is moved past it to the value data.
            string sAddr = ParsingHelpers.GetNullTerminatedStringFromBuffer(m_ReadBuffer, responseOffset, out responseOffset, "windows-1250");

            if (address != sAddr)
            {
                throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, string.Format("Protocol fault. DP address mismatch. Expected {0}. Got {1}.", address, sAddr));
            }

            ParseDPValue(element, m_ReadBuffer, responseOffset);

        }

        /// <summary>
        /// Only the ACK is awaited; a NAK becomes a BadResponse exception through WaitForResponse.
        /// </summary>
        async Task WriteDP(RcLinkWriteElement element, object value)
        {
            int requestLength = BuildWriteInterfaceRequest(element.Addr, value);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, requestLength);

            await WaitForResponse(RcCommands.RCCM_ACK);
        }

        /// <summary>
        /// Decodes one value: a flags word, a 4-byte timestamp, optional fields selected by flag
        /// bits, then the value at the element's ValueOffset read according to its interface type.
        /// It fills the element's driver value and fires its update callback.
        /// </summary>
        private void ParseDPValue(RcLinkReadElement readElement, byte[] buffer, int offset)
        {
            try
            {
                UInt32 flags = ParsingHelpers.GetUInt32FromBuffer(buffer, offset);
                UInt64 timestamp = ParsingHelpers.GetUInt32FromBuffer(buffer, offset + 4);
                // If timestamp conversion throws, the error and a hex dump are traced and the
                // current UTC time is used instead.
                DateTime ts = DateTime.UtcNow;
                try
                {
                    ts = RcLinkHelpers.ConvertRcEpochTimeToUtcDateTime(timestamp);
                }
                catch
                {
                    Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error: Incorrect DP timestamp DUMP: \r\n " + ParsingHelpers.HexDump(buffer, 16, 16 * 16, 16));
                }
                offset += 8;

                // Flag bits 20 and 21 each mark a 2-byte field before the values; for example,
                // flags 0x00300000 move the offset 4 bytes beyond the first 8.
                if (((flags >> 20) & 0x01) > 0)
                {
                    offset += 2;
                }
                if (((flags >> 21) & 0x01) > 0)
                {
                    offset += 2;
                }
                readElement.m_ValueFromDriver.CommError = true; // let's mark as error before reading - to not lost errors
                readElement.m_ValueFromDriver.Timestamp = ts;

                int valueOffset = offset + readElement.ValueOffset;
                switch (readElement.Addr.InterfaceType)
                {
                    case RcInterfaceType.Analog:
                        readElement.m_ValueFromDriver.Value = BitConverter.ToDouble(buffer, valueOffset);
                        break;
                    case RcInterfaceType.Digital:
                        readElement.m_ValueFromDriver.Value = (long)ParsingHelpers.GetUInt32FromBuffer(buffer, valueOffset);
                        break;
                    case RcInterfaceType.TPG:
                        readElement.m_ValueFromDriver.Value = RcLinkHelpers.ParseRcTpg(buffer, valueOffset, readElement.Addr.DriverDllId, readElement.Addr.MaxTpgItemsInDay);     // Requires important item in RcLinkAddr!
                        break;
                    case RcInterfaceType.RegTime:
                        UInt64 regTime = ParsingHelpers.GetUInt64FromBuffer(buffer, valueOffset);
                        readElement.m_ValueFromDriver.Value = RcLinkHelpers.ConvertRcEpochTimeToUtcDateTime(regTime);
                        break;
                    default:
                        // An unsupported type throws into the RcLinkException catch below, leaving
                        // CommError set.
                        throw new RcLinkException(RcLinkErrorCodes.UnsupportedInterfaceType, "Unsupported interface type");
                }

                // CommError is cleared and the callback launched only after the value was decoded;
                // on any exception the element keeps CommError true and only a trace is written.
                readElement.m_ValueFromDriver.CommError = false;

                readElement.LaunchUpdateCallback(false);
            }
            catch (RcLinkException rcex)
            {
                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Parsing error: Addr{0} {1} {2}", readElement.Addr.DPAddress, rcex.ErrorCode.ToString(), rcex.Message);
            }
            catch (Exception ex)
            {
                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unknown parsing error: Addr{0} {1}", readElement.Addr.DPAddress, ex.ToString());
            }
        }

        #region RC packet build methods

        private async Task SendACKResponse()
        {
            // The ACK is a header-only packet (16 bytes, data length 0) built in m_WriteBuffer,
            // overwriting the start of any request held there.
            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_ACK, (ushort)RcLinkPacketHeader.HeaderLength);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, RcLinkPacketHeader.HeaderLength);
        }

        private async Task SendBlockACKResponse(RcLinkPacketHeader receivedBlockHeader)
        {
            // The block ACK echoes the received series, progress and flags with no body.
            RcLinkPacketHeader.CreateHeaderForBlockACK(m_WriteBuffer, m_CurrentID, receivedBlockHeader.Series, receivedBlockHeader.TransferProgress, receivedBlockHeader.Flags);
            await m_Channel.WriteAsync(m_WriteBuffer, 0, RcLinkPacketHeader.HeaderLength);
        }

        private int BuildLoginRequest()
        {
            // Header
            // int Status[1]
            // string RemoteUser
            // string RemotePassword
            // string Application
            // string Service
            // string ConnectionName
            for (int i = 16; i < 17; i++) m_WriteBuffer[i] = 0;

            // Byte 16 is the single status byte zeroed above; the strings follow from 17, and each
            // PlaceStringToBuffer call returns the position after what it wrote.
            int pos = 17;
            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, m_RemoteUser);
            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, m_RemotePassword);
            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, "rc_admin");
            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, "SCADA2");
            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, m_ConnectionName);

            // The header is written last because its data length comes from pos and its checksum
            // covers the finished body; ID 0xFFFF is used because no session exists yet.
            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, 0xFFFF, RcCommands.RCCM_ESTABILISH, (ushort)pos);

            return pos;
        }

        private int BuildStatusRequest()
        {
            // Header
            // string ConnectionName
            int pos = 16;

            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, m_ConnectionName);

            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_GET_STATUS, (ushort)pos);

            return pos;
        }

        private int BuildGetDPRequest(string address)
        {
            // Header
            // string addrress{Connectionname Equipment Group Number};[X]
            int pos = 16;

            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, address + ";X");

            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_GET_ACT_DP, (ushort)pos);

            return pos;
        }

        private int BuildGetNewValues()
        {
            // Header
            // Unknown[10]
            // string ConnectionName
            for (int i = 16; i < 26; i++) m_WriteBuffer[i] = 0;

            // Bytes 16-25 are zeroed above, and the connection name starts at 26.
            int pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, 26, m_ConnectionName);

            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_GET_NEW_VALUES, (ushort)pos);

            return pos;
        }

        /// <summary>
        /// Builds an RCCM_PRESS_BUTTON request from the "connection address,interface" string; only
        /// Analog adds an 8-byte length and the double, and other types send the address alone.
        /// </summary>
        private int BuildWriteDPRequest(string rcAddr, int interfaceNo, RcInterfaceType interfaceType, object value)
        {
            int pos = 16;
            // header
            // rcAddr,ifNo value[0][1]
            pos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, pos, $"{m_ConnectionName} {rcAddr},{interfaceNo}", true);

            if (interfaceType == RcInterfaceType.Analog)
            {
                pos = ParsingHelpers.PlaceUInt32ToBuffer(m_WriteBuffer, pos, false, 8);                // Datapoint value length (8 byte double)
                pos = ParsingHelpers.PlaceDoubleToBuffer(m_WriteBuffer, pos, false, (double)value);    // Datapoint value
            }

            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_PRESS_BUTTON, (ushort)pos);

            return pos;
        }

        /// <summary>
        /// The write half of the data point exchange (RCCM_WRITE_VALUE_TO_INTERFACE): the address
        /// "connection equipment,group,number,interface", the value length (UInt32) and the value
        /// laid out as ParseDPValue reads it (analog double, digital UInt32, TPG in the format of
        /// the address's driver DLL).
        /// </summary>
        private int BuildWriteInterfaceRequest(RcLinkElementAddr addr, object value)
        {
            // Four bytes after the address string are reserved for the value length, which is
            // filled in once the value's size is known.
            int valuePos = ParsingHelpers.PlaceStringToBuffer(m_WriteBuffer, 16, $"{m_ConnectionName} {addr.DPAddress},{addr.InterfaceNo}", true) + 4;
            int pos;
            switch (addr.InterfaceType)
            {
                case RcInterfaceType.Analog:
                    pos = ParsingHelpers.PlaceDoubleToBuffer(m_WriteBuffer, valuePos, false, Convert.ToDouble(value));
                    break;
                case RcInterfaceType.Digital:
                    pos = ParsingHelpers.PlaceUInt32ToBuffer(m_WriteBuffer, valuePos, false, Convert.ToUInt32(value));
                    break;
                case RcInterfaceType.TPG:
                    // A non-BasicTpgValue here, or a value that Convert rejects above, throws a
                    // plain exception rather than RcLinkException, so WriteToDevice only clears
                    // m_Logged.
                    pos = RcLinkHelpers.BuildRcTpg(m_WriteBuffer, valuePos, (LegacyDriverDllId)addr.DriverDllId, ((BasicTpgValue)value).WeekItems, addr.MaxTpgItemsInDay);
                    break;
                default:
                    throw new RcLinkException(RcLinkErrorCodes.UnsupportedInterfaceType, "Unsupported interface type");
            }
            // Back-fills the length: an Analog double gives pos - valuePos = 8, a Digital value
            // gives 4, and TPG gives whatever BuildRcTpg wrote.
            ParsingHelpers.PlaceUInt32ToBuffer(m_WriteBuffer, valuePos - 4, false, (uint)(pos - valuePos));

            RcLinkPacketHeader.CreateHeaderForSingleRequest(m_WriteBuffer, m_CurrentID, RcCommands.RCCM_WRITE_VALUE_TO_INTERFACE, (ushort)pos);

            return pos;
        }

        private async Task<RcLinkPacketHeader> ReceiveHeaderPart()
        {
            try
            {
                // Reads exactly the 16 header bytes to the start of m_ReadBuffer; any exception
                // from the channel is rethrown as NoResponse.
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
            // Limits the body to 4096 - 16 = 4080 bytes so it fits after the header in
            // m_ReadBuffer.
            if (header.DataLength > m_ReadBuffer.Length - RcLinkPacketHeader.HeaderLength)
            {
                throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, String.Format("Protocol fault. Data length {0} exceeds receive buffer.", header.DataLength));
            }

            try
            {
                // The body is placed directly after the header so the whole packet is contiguous
                // for the checksum.
                await m_Channel.ReadBlockAsync(m_ReadBuffer, RcLinkPacketHeader.HeaderLength, (int)header.DataLength, TimeSpan.Zero);
            }
            catch
            {
                throw new RcLinkException(RcLinkErrorCodes.NoResponse, String.Format("No response: Data body receive error. Expected {0} bytes.", header.DataLength));
            }

            // A checksum failure is BadResponse, which ReadFromDevice and WriteToDevice treat as
            // keeping the session.
            if (!header.CheckCrc(m_ReadBuffer))
            {
                throw new RcLinkException(RcLinkErrorCodes.BadResponse, "Bad crc.");
            }
        }

        /// <summary>
        /// Receives one packet and requires the expected command; a NAK where an ACK was expected
        /// is BadResponse, and any other mismatch is ProtocolFault. The body is read only when
        /// DataLength &gt; 0.
        /// </summary>
        private async Task<RcLinkPacketHeader> WaitForResponse(RcCommands command)
        {
            RcLinkPacketHeader responseHeader = await ReceiveHeaderPart();

            if (command != responseHeader.Command)
            {
                if (command == RcCommands.RCCM_ACK && responseHeader.Command == RcCommands.RCCM_NAK)
                {
                    throw new RcLinkException(RcLinkErrorCodes.BadResponse, string.Format("Bad response. NAK received from RC slave. Expected {0}. Get {1}.", command, responseHeader.Command));
                }
                else
                {
                    throw new RcLinkException(RcLinkErrorCodes.ProtocolFault, string.Format("Protocol fault. Unknown response from RC slave. Expected {0}. Get {1}.", command, responseHeader.Command));
                }
            }

            if (responseHeader.DataLength > 0)
            {
                await ReceiveDataPart(responseHeader);
            }

            return responseHeader;
        }

        /// <summary>
        /// Flags every element of the group as in communication error; ParseDPValue clears the flag
        /// for an element when it next decodes that element's value.
        /// </summary>
        void SetCommErrors(RcLinkReadGroup readGroup)
        {
            for (int count = 0; count < readGroup.ElementsCount; count++)
            {
                readGroup.GetElement(count).m_ValueFromDriver.CommError = true;
            }
        }

        #endregion

        #region Comm 

        /// <summary>
        /// Each poll logs in if needed and pulls all changed values for the connection;
        /// ReadNewValues updates any indexed element, so readGroup only receives the error marks.
        /// </summary>
        protected override async Task ReadFromDevice(RcLinkDevice device, RcLinkReadGroup readGroup)
        {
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
                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0}", rcex.ToString());

                // BadResponse is only traced. Other RcLinkException codes mark errors and force a
                // new Login, and ProtocolFault also closes the channel. Any other exception marks
                // errors and forces Login with a Verbose trace, but leaves the channel open.
                if (rcex.ErrorCode != RcLinkErrorCodes.BadResponse)
                {
                    // A NAK or bad CRC keeps the session and the next poll goes on; values that do
                    // not change would never clear the flag.
                    SetCommErrors(readGroup);
                    m_Logged = false;

                    if (rcex.ErrorCode == RcLinkErrorCodes.ProtocolFault)
                    {
                        forceDisconnect = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logged = false;
                SetCommErrors(readGroup);
                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Reading from device error: {0}", ex.Message);
            }

            // The channel is closed after the catch blocks, once the exception has been logged.
            if (forceDisconnect)
            {
                m_Channel.Close(false);
            }
        }

        /// <summary>
        /// Handles errors the same way as ReadFromDevice, except that no elements are marked.
        /// </summary>
        protected override async Task WriteToDevice(WriteQueueItem<RcLinkReadGroup, RcLinkReadElement, RcLinkWriteElement> elementToWrite)
        {
            bool forceDisconnect = false;
            try
            {
                if (!m_Logged)
                {
                    await Login();
                }
                await WriteDP(elementToWrite.WriteElement as RcLinkWriteElement, elementToWrite.Value);
            }
            catch (RcLinkException rcex)
            {
                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0}", rcex.ToString());

                if (rcex.ErrorCode != RcLinkErrorCodes.BadResponse)
                {
                    m_Logged = false;

                    if (rcex.ErrorCode == RcLinkErrorCodes.ProtocolFault)
                    {
                        forceDisconnect = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logged = false;
                Rt2TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Write to device error: {0}", ex.Message);
            }

            if (forceDisconnect)
            {
                m_Channel.Close(false);
            }
        }

        #endregion
    }

}

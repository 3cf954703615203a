/*
 * Polls and writes values of a DomiLine bus over a client port channel, using short telegrams
 * whose header byte is 0xC0 ORed with a length and whose last byte is a 7-bit XOR checksum.
 * UpdateItem picks a batch of registered variables, BuildShortRequestMessage encodes them,
 * WriteRequestAndWaitForResponse sends the frame and fills the read buffer, and ParseResponse or
 * ParseDateTimeRequest stores the returned bytes into the variables. Each variable's
 * DomiLineHWAddress carries an UpdateFlag that flips when a reply for its batch is parsed, so
 * successive polls move through the registered list in groups of at most 20. RegisterData and
 * AssociatedChannel must be set before InitDriver and any update, and the two shared buffers mean
 * one exchange must finish before the next begins.
 */
using System;
using System.Xml;

using System.Collections;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.DomiLine
{
	public class DomiLineDriver:IClientUpdatesDriver
	{		
		public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
		public void CancelAllAsyncOperations() { }
		/// <summary>
		/// SupportsAsync is false, so both async members run the synchronous exchange to completion
		/// on the caller's thread and return an already finished task.
		/// </summary>
		public bool SupportsAsync => false;
		public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
		public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
		public string DefaultName => "domiLineDriver";
		/// <summary>
		/// Driver-level persistence goes through the legacy XML adapter into LoadFromXML and
		/// SaveToXML, which read and write no driver settings; per-variable addresses are stored by
		/// DomiLineHWAddress.
		/// </summary>
		public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
		public System.Guid TypeId => DriverGUID;
		public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
		/// <summary>
		/// TypeId, DriverGuid and every DomiLineHWAddress.DriverGuid return this value, which ties
		/// the addresses to this driver.
		/// </summary>
		public static readonly Guid DriverGUID = new Guid("7DEE3160-FC6F-45c0-8CB2-7464D09817DA");

        /// <summary>
        /// With 20 entries a polling telegram holds 20*3+1 = 61 bytes before the checksum, which
        /// still fits the 6-bit length field (at most 63) and the 70-byte buffers.
        /// </summary>
        public const int MaxMessagesPerPacket = 20;

        /// <summary>
        /// Inclusive ranges of the first byte of a reply entry, used by GetRequestTypeFromMessageID
        /// to map that byte back to SensorRequest or SubSystemRequest.
        /// </summary>
        public int[] SensorMessageIdInterval = new int[] { 1, 10 };
        public int[] SubSystemMessageIdInterval = new int[] { 11, 16 };
       
        private IClientDataUpdateChannel m_ClientChannel;
        private UpdaterItemsList m_RegisteredItems;		
        /// <summary>
        /// Every exchange reuses both buffers: requests are built into m_WriteBuffer and each reply
        /// overwrites m_ReadBuffer, which the parse methods then read, so a second call must not
        /// start before the first is parsed.
        /// </summary>
        private byte[] m_WriteBuffer;
        private byte[] m_ReadBuffer;

        public DomiLineDriver()
        {
            m_ReadBuffer = new byte[70];
            m_WriteBuffer = new byte[70];
        }

        #region IDataUpdatingDriver Members
        // we don't need to ConvertValues in this driver, as all analog data 
        // are communicated as 1 byte unsigned integer
        public void UpdateItem(UpdaterItem item_to_update)
        {
            DomiLineHWAddress address = item_to_update.CommVariable.CommunicationParameters as DomiLineHWAddress;
            // The message type of the triggering variable selects the exchange; a type matching
            // none of the three cases causes no traffic.
            switch (address.MessageType)
            {
                case (byte)DomiLineHWAddress.MessageID.SensorRequest:
                case (byte)DomiLineHWAddress.MessageID.SubSystemRequest:
                    // Both polling types share one telegram: the batch is every registered
                    // non-date-time variable whose UpdateFlag equals this one's, so sensor and
                    // subsystem entries can be mixed in one request.
                    UpdaterItem[] items = GetItemsToUpdate(item_to_update);
                    int writeTelegramLength = BuildShortRequestMessage(items);
                    // The trigger's current flag is the value every batched item had before
                    // parsing, so ParseResponse can use it to spot items that no reply entry
                    // flipped.
                    if (WriteRequestAndWaitForResponse(writeTelegramLength))
                        ParseResponse(items, address.UpdateFlag);
                    else
                        OnCommunicationError(this, item_to_update);
                    break;
                case (byte)DomiLineHWAddress.MessageID.DateTimeRequest:
                    BuildDateTimeRequestMessage();
                    // The date-time frame is 7 bytes plus the checksum, hence the fixed length 8.
                    if (WriteRequestAndWaitForResponse(8))
                        ParseDateTimeRequest(item_to_update);
                    else
                        OnCommunicationError(this, item_to_update);
                    break;
            }
        }

        public bool WriteItem(UpdaterItem item_to_write)
        {
            int writeTelegramLength;
            CommunicationVariable cv = item_to_write.CommVariable;
            if (cv != null)
            {
                DomiLineHWAddress address = item_to_write.CommVariable.CommunicationParameters as DomiLineHWAddress;
                RuntimeValueAttributes attributes;
                // Write frame: header 0xC4 (0xC0 plus length 4), the output value as a single
                // byte, parameter byte 1, parameter byte 0, then the checksum over the first four
                // bytes.
                m_WriteBuffer[0] = 0xc4;
                m_WriteBuffer[1] = (byte)cv.GetDouble(ValueSelection.Output, out attributes, ValueTransformation.None);
                m_WriteBuffer[2] = address.MessageParameters[1];
                m_WriteBuffer[3] = address.MessageParameters[0];
                m_WriteBuffer[4] = CalculateCRC(m_WriteBuffer, 4);
                writeTelegramLength = 5;
                // The reply is treated as an echo: only when it carries the same parameter bytes
                // and a first byte in the range of this variable's message type is that byte
                // stored as the input value, yet the method returns true whenever the exchange
                // itself succeeded.
                if (WriteRequestAndWaitForResponse(writeTelegramLength))
                {
                    // second After you write you've got output to true value     
                    if (m_ReadBuffer[2] == address.MessageParameters[1] &&
                        m_ReadBuffer[3] == address.MessageParameters[0] &&
                        GetRequestTypeFromMessageID(m_ReadBuffer[1]) == address.MessageType)
                        cv.SetDoubleValue(ValueSelection.Input, m_ReadBuffer[1], RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                    return true;
                }
                else
                    OnCommunicationError(this, item_to_write);                    
            }
            // False when the item has no communication variable or the exchange failed.
            return false;
        }

        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                // Opens the channel set through AssociatedChannel; a
                // ClientDataUpdateChannelException is reported through OnCommunicationError with a
                // null item instead of being thrown.
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
            }
        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            return null;
        }

        public bool SupportsChannel(System.Guid channel_type_guid)
        {
            return channel_type_guid == new System.Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"); // type of PortChannel driver
        }

        public void RegisterData(UpdaterItemsList items_list)
        {
            // Only the reference is kept; GetItemsToUpdate scans this list on every poll, so it
            // must be registered before the first UpdateItem call.
            m_RegisteredItems = items_list;
        }

        public void StopDriver()
        {
            if (m_ClientChannel != null)
                m_ClientChannel.Close();
        }

        public event CommunicationErrorDelegate OnCommunicationError;

        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
                variable.CommunicationParameters = new DomiLineHWAddress();
        }

        public void SaveToXML(XmlWriter writer)
        {
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get { return m_ClientChannel; }
            set
            {
                // A null value also fails the is-check and is rejected.
                if (!(value is IClientDataUpdateChannel))
                    throw new ArgumentException("DomiLine driver: Channel must implement IClientDataUpdateChannel");
                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }
        #endregion

        #region IDriver Members

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        public string DriverDescription
        {
            get { return "DomiLine EPS/EZS"; }
        }

        public IDriverParameters DriverParameters
        {
            get
            {
                return null;
            }
            set{ ;}
        }

        public void LoadFromXML(XmlReader reader)
        {
            
        }

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
        {
            // A fresh address is filled and then assigned, replacing whatever parameters the
            // variable had.
            DomiLineHWAddress hwAddress = new DomiLineHWAddress();
            hwAddress.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = hwAddress;
        }
        #endregion
        
        /// <summary>
        /// Encodes one 3-byte entry per distinct address (message type, parameter byte 1, parameter
        /// byte 0), then the checksum, and returns the total byte count to send.
        /// </summary>
        public int BuildShortRequestMessage(UpdaterItem[] items)
        {
            // Top two bits 0xC0 mark the header and the low 6 bits hold the length. For 3 items:
            // 3*3+1 = 10, giving 0xCA. The length counts only the entries actually written, so it
            // is set again after the loop.
            m_WriteBuffer[0] = (byte)((items.Length * 3) + 1) ;
            m_WriteBuffer[0] = (byte)(m_WriteBuffer[0] | 0xC0);
            int iWrite = 1;
            // Addresses already encoded; duplicates are detected by the two parameter bytes only,
            // not by message type.
            ArrayList messageIds = new ArrayList();
            foreach  (UpdaterItem item in items)
            {
                DomiLineHWAddress address =  item.CommVariable.CommunicationParameters as DomiLineHWAddress;
                // isInArray stays true when no earlier entry has the same parameter bytes;
                // otherwise the item is not encoded again, though ParseResponse still updates it
                // from the shared entry.
                bool isInArray = true;
                foreach (DomiLineHWAddress addr in messageIds)
                    if ( addr.MessageParameters[0] == address.MessageParameters[0] && addr.MessageParameters[1] == address.MessageParameters[1])
                    {
                        isInArray = false;
                        break;
                    }
                if (isInArray)
                {
                    m_WriteBuffer[iWrite++] = address.MessageType;
                    m_WriteBuffer[iWrite++] = address.MessageParameters[1];
                    m_WriteBuffer[iWrite++] = address.MessageParameters[0];
                    messageIds.Add(address);
                }
            }
            // Example: 3 items of which two share parameter bytes leave iWrite = 7, so the header
            // becomes 0xC7, the checksum goes to index 7 and 8 bytes are sent.
            m_WriteBuffer[0] = (byte)(iWrite | 0xC0);
            m_WriteBuffer[iWrite] = CalculateCRC(m_WriteBuffer, iWrite);
            return iWrite + 1;
        }

        /// <summary>
        /// Reads the reply as 3-byte entries after the header, in the request's order: a first byte
        /// that is both the stored value and, through its range, the message type, then parameter
        /// byte 1 and parameter byte 0.
        /// </summary>
        public void ParseResponse(UpdaterItem[] items, byte flagBeforeUpdate)
        {
            int iRead = 1;
            // Length is the byte count before the checksum; with 10, entries start at 1, 4 and 7
            // and the loop ends at 10. The do-while still examines index 1 once when the length is
            // 1 or less.
            int length = (m_ReadBuffer[0] & 0x3f);
            do
            {
                foreach (UpdaterItem item in items)
                {
                    DomiLineHWAddress hwAddress = item.CommVariable.CommunicationParameters as DomiLineHWAddress;
                    // Every batched item is compared with every entry, so items sharing parameter
                    // bytes all take the same value.
                    if (m_ReadBuffer[iRead + 1] == hwAddress.MessageParameters[1] &&
                        m_ReadBuffer[iRead + 2] == hwAddress.MessageParameters[0] &&
                        GetRequestTypeFromMessageID(m_ReadBuffer[iRead]) == hwAddress.MessageType)
                    {
                        item.CommVariable.SetDoubleValue(ValueSelection.Input, m_ReadBuffer[iRead],
                            RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                        // XOR with 0xff flips the flag between two values (0 and 255 from the
                        // default), which moves the item out of the group GetItemsToUpdate selects
                        // for this flag.
                        hwAddress.UpdateFlag = (byte)(hwAddress.UpdateFlag ^ 0xff);
                    }

                }
                iRead += 3;
            } while (iRead < length);
            
            foreach (UpdaterItem item in items)
            {
                DomiLineHWAddress hwAddress = item.CommVariable.CommunicationParameters as DomiLineHWAddress;
                // Still holding the pre-parse value means no entry matched; the item is reported
                // and flipped anyway, so it too leaves the current group.
                if (hwAddress.UpdateFlag == flagBeforeUpdate)
                {
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, item);
                    hwAddress.UpdateFlag = (byte)(hwAddress.UpdateFlag ^ 0xff);
                }
            }  
        }

        public bool CheckCRC()
        {
            // The checksum sits right after the counted bytes, at index length, and covers the
            // header as well.
            int length = (m_ReadBuffer[0] & 0x3f);
            byte CRC = CalculateCRC(m_ReadBuffer, length);
            if (CRC == m_ReadBuffer[length])
                return true;
            return false;
        }

        /// <summary>
        /// XOR of the first length bytes with bit 7 cleared; for example 0xC4, 0x05, 0x02, 0x01 XOR
        /// to 0xC2, which masks to 0x42.
        /// </summary>
        public byte CalculateCRC(byte[] buffer, int length)
        {
            byte crc = 0;
            for (int i = 0; i < length; ++i)
            {
                crc = (byte)(buffer[i] ^ crc);
            }
            crc = (byte)(crc & 0x7f);
            return crc;
        }

        public void BuildDateTimeRequestMessage()
        {
            // Fixed request: header 0xC7 (length 7), two DateTimeRequest entries with constant
            // parameter bytes, checksum at index 7.
            m_WriteBuffer[0] = 0xc7;
            m_WriteBuffer[1] = (byte)DomiLineHWAddress.MessageID.DateTimeRequest;
            m_WriteBuffer[2] = 1;
            m_WriteBuffer[3] = 100;

            m_WriteBuffer[4] = (byte)DomiLineHWAddress.MessageID.DateTimeRequest;
            m_WriteBuffer[5] = 1;
            m_WriteBuffer[6] = 116;           
            m_WriteBuffer[7] = CalculateCRC(m_WriteBuffer, 7);
        }

        public void ParseDateTimeRequest(UpdaterItem item)
        {
            // Fixed reply offsets: year as an offset from 1900 (124 gives 2024), month and day at
            // 4 to 6, hour, minute and second at 10 to 12; the DateTime constructor throws
            // ArgumentOutOfRangeException on invalid values, and the result is stored as its tick
            // count.
            int Year = m_ReadBuffer[4];
            int Month = m_ReadBuffer[5];
            int Day = m_ReadBuffer[6];
            int Hour = m_ReadBuffer[10];
            int Minute = m_ReadBuffer[11];
            int Second = m_ReadBuffer[12];
            DateTime dateTime = new DateTime(Year + 1900, Month, Day, Hour, Minute, Second);
            item.CommVariable.SetDoubleValue(ValueSelection.Input, dateTime.Ticks, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
        }

        /// <summary>
        /// Scans the registered list in order, taking items whose UpdateFlag equals the trigger's
        /// and skipping date-time items, until MaxMessagesPerPacket are found; the triggering item
        /// is left for a later poll if it falls beyond those first matches.
        /// </summary>
        public UpdaterItem[] GetItemsToUpdate(UpdaterItem item)
        {
            DomiLineHWAddress hwAddress = item.CommVariable.CommunicationParameters as DomiLineHWAddress;
            byte updateFlag = hwAddress.UpdateFlag;
            ArrayList items = new ArrayList();
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                UpdaterItem curItem = m_RegisteredItems[i];
                DomiLineHWAddress comparingHWAddress = curItem.CommVariable.CommunicationParameters as DomiLineHWAddress;
                if (comparingHWAddress.UpdateFlag == updateFlag && comparingHWAddress.MessageType != (byte)DomiLineHWAddress.MessageID.DateTimeRequest)
                {
                    items.Add(curItem);
                    if (items.Count == MaxMessagesPerPacket)
                        break;
                }
            }
            UpdaterItem[] result = new UpdaterItem[items.Count];
            items.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Example mappings: 5 gives SensorRequest (9), 12 gives SubSystemRequest (15), and 0 or 20
        /// gives DateTimeRequest (119), a type no item in a polling batch has.
        /// </summary>
        public byte GetRequestTypeFromMessageID(byte messageID)
        {
            if (SensorMessageIdInterval[0] <= messageID && SensorMessageIdInterval[1] >= messageID)
                return (byte)DomiLineHWAddress.MessageID.SensorRequest;
            if (SubSystemMessageIdInterval[0] <= messageID && SubSystemMessageIdInterval[1] >= messageID)
                return (byte)DomiLineHWAddress.MessageID.SubSystemRequest;

            return (byte)DomiLineHWAddress.MessageID.DateTimeRequest;
        }

        public bool WriteRequestAndWaitForResponse(int writeTelegramLength)
        {
            bool received = false;

            // Stale input is cleared first so the following read sees only this reply.
            m_ClientChannel.ClearInput();
            m_ClientChannel.Write(m_WriteBuffer, 0, writeTelegramLength);

            received = m_ClientChannel.WaitForData(TimeSpan.FromSeconds(10));
            if (received)
            {
                // After up to 10 seconds of waiting for data, a 200 ms pause lets the rest of the
                // frame arrive before one read of up to 70 bytes; the result is true only if the
                // reply's checksum matches.
                Thread.Sleep(200);
                m_ClientChannel.Read(m_ReadBuffer, 0, 70);
                if (CheckCRC())
                    return true;
            }
            return false;
        }
     
    }     
}

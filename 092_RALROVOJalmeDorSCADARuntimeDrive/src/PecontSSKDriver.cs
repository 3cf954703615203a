/*
 * Polls a device over a client channel with an ASCII-hex framed request and reply, and stores the
 * decoded values in registered SCADA variables. UpdateItem opens the channel if needed and waits
 * the configured pause. It then makes up to three attempts: BuildReadRequest builds a request, the
 * request is written, a block is read, and CheckAndProcessResponse validates the reply and
 * converts it in place to binary. After a valid reply, ParseValue reads values out of that binary
 * buffer. The shared read and write buffers, the item list set by RegisterData and the channel set
 * through AssociatedChannel are the state every step relies on, so the channel must be assigned
 * before InitDriver or UpdateItem runs.
 */
using System;
using CommunicationBlockingOptions = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationBlockStatus;
using System.Text;
using System.IO.Ports;
using System.Collections;
using System.Threading;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.PecontSSK
{
    /// <summary>
    /// Function codes sent in the request and expected back in byte 2 of the decoded reply; each
    /// value goes on the wire as two uppercase hex characters, e.g. 0x30 as '3','0'.
    /// </summary>
    public enum SSK_Function
    {
        SSK_Status = 0x30,
        SSK_Instantaneous = 0x24,
        SSK_Average = 0x21
    }

    public class PecontSSKDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the blocking UpdateItem on the calling thread and returns an already completed
        /// task, in line with SupportsAsync being false.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new PecontSSKDriverParameters();
        public string DefaultName => "pecontSSKDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Identifies this driver; PecontSSKHWAddress.DriverGuid returns the same value, which ties
        /// address objects to it.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("43a9eaa1-3a1e-4a9e-84b8-06dff094d7cc");

        private PecontSSKDriverParameters m_DriverParameters;

        private IClientDataUpdateChannel m_ClientChannel;

        /// <summary>
        /// Both buffers are reused by every request, so one driver instance expects only one
        /// UpdateItem at a time; replies are read into up to 300 bytes and decoded in place, while
        /// requests use only the first 10 bytes of the write buffer.
        /// </summary>
        public byte[] m_ReadBuffer = new byte[300];
        public byte[] m_WriteBuffer = new byte[300];

        /// <summary>
        /// Set by RegisterData; GetRelatedItems and ParseValue index it directly, so RegisterData
        /// has to be called before them.
        /// </summary>
        private UpdaterItemsList m_RegisteredItems = null;

        public PecontSSKDriver()
        {
            m_DriverParameters = new PecontSSKDriverParameters();
        }

        #region IClientUpdatesDriver Members

        /// <summary>
        /// Any exception thrown while polling ends in the outer catch, which clears input, logs the
        /// message and raises CommunicationError for the item. This includes a null address when
        /// the variable's parameters are not a PecontSSKHWAddress, or a null item list.
        /// </summary>
        public void UpdateItem(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem itemToUpdate)
        {
            try
            {
                // first open the channel (if not opened)
                try
                {
                    // Reopening here lets polling resume after the channel was closed; a failure
                    // to open is only logged, and the method returns without raising
                    // CommunicationError.
                    if (m_ClientChannel.Opened == false)
                    {
                        ((IDataUpdateChannel)m_ClientChannel).Open();
                        // clear the input buffer
                        m_ClientChannel.ClearInput();
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Channel reopened.")));
                    }
                }
                catch (ClientDataUpdateChannelException cee)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Channel open error. {0}", cee.Message)));
                    return;
                }

                // give the SSK chance to breath
                System.Threading.Thread.Sleep(m_DriverParameters.PauseBetweenRequests);

                // read data here
                PecontSSKHWAddress address = itemToUpdate.CommVariable.CommunicationParameters as PecontSSKHWAddress;
                // read item data
                int try_count = 0;
                // Each attempt rebuilds the request; a reply that fails any check in
                // CheckAndProcessResponse just moves on to the next attempt, without clearing
                // input in between.
                while (try_count < 3)
                {
                    try_count++;
                    int request_length = BuildReadRequest(address.Function, address.Address);

                    m_ClientChannel.Write(m_WriteBuffer, 0, request_length);

                    // The count returned here is the raw character length that
                    // CheckAndProcessResponse checks.
                    int received = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, m_ReadBuffer.Length, TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

                    // received is passed by reference; after success it holds the binary length, 5
                    // for a status reply or 20 for an average or instantaneous reply.
                    if (CheckAndProcessResponse(address.Address, address.Function, ref received) == true)
                    {
                        // 2. parse value
                        ParseValue(received, itemToUpdate.CommVariable);
                        return;
                    }
                }

                // one or all requests have failed
                // report communication error

                // clear any invalid or unhandled input
                if (CommunicationError != null)
                {
                    // Input is cleared only when a handler is attached, right before the error is
                    // raised for this item.
                    m_ClientChannel.ClearInput();
                    CommunicationError(this, itemToUpdate);
                }
            }
            catch (Exception ex)
            {
                m_ClientChannel.ClearInput();
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem : Unhandled exception {0}", ex.Message)));
                if (CommunicationError != null)
                {
                    CommunicationError(this, itemToUpdate);
                }
            }
        }

        public bool WriteItem(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem itemToWrite)
        {
            return true;
        }

        /// <summary>
        /// Needs AssociatedChannel set beforehand; an open failure is reported to handlers with a
        /// null item instead of being thrown.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                m_ClientChannel.Open();
                m_ClientChannel.ClearInput();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (CommunicationError != null)
                {
                    CommunicationError(this, null);
                }
            }
        }

        public Guid DriverGuid
        {
            get
            {
                return PecontSSKDriver.DriverGUID;
            }
        }

        /// <summary>
        /// SameBaseAddress returns every registered item with the same device address and function,
        /// including the item itself if it is in the list; any other relation gives an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList result = new ArrayList();
            PecontSSKHWAddress item_address = item.CommVariable.CommunicationParameters as PecontSSKHWAddress;
            switch (relation)
            {
                case ItemRelation.SameBaseAddress:
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        UpdaterItem curr_item = m_RegisteredItems[i];
                        PecontSSKHWAddress curr_address = curr_item.CommVariable.CommunicationParameters as PecontSSKHWAddress;
                        if ((curr_address.Address == item_address.Address) && (curr_address.Function == item_address.Function))
                        {
                            result.Add(curr_item);
                        }
                    }
                    return (UpdaterItem[])result.ToArray(typeof(UpdaterItem));

                default:
                    return new RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem[0];
            }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Only the one channel type with this GUID is accepted.
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
        }

        public void RegisterData(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItemsList items_list)
        {
            // Keeps a reference to the caller's list rather than a copy, so later changes to that
            // list are seen by ParseValue and GetRelatedItems.
            m_RegisteredItems = items_list;
        }

        public void StopDriver()
        {
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        /// Private backing event; OnCommunicationError forwards add and remove to it, so only this
        /// class can raise it.
        /// </summary>
        private event CommunicationErrorDelegate CommunicationError;

        public event CommunicationErrorDelegate OnCommunicationError
        {
            add
            {
                CommunicationError += value;
            }
            remove
            {
                CommunicationError -= value;
            }
        }

        public void CreateCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable variable)
        {
            if (variable != null)
                variable.CommunicationParameters = new PecontSSKHWAddress();
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }

            set
            {
                // A null value also fails this check and throws.
                if ((value is IClientDataUpdateChannel) == false)
                    throw new ArgumentException("PecontSSK driver: Channel must implement IClientDataUpdateChannel");

                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }

        public void SpecialFunction(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.ISpecialFunctionInParameters in_params, out RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        public string DriverDescription
        {
            get
            {
                return "Pecont Solar - SSK box";
            }
        }

        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // A parameters object of another type becomes null through the as cast. SaveToXML
                // recreates defaults in that case, while UpdateItem hits a null reference that is
                // reported as a communication error.
                m_DriverParameters = value as PecontSSKDriverParameters;
            }
        }

        public void LoadFromXML(System.Xml.XmlReader reader)
        {
            // Starting from a new parameters object means any element that is missing or
            // unparsable keeps its default of 500 or 50.
            m_DriverParameters = new PecontSSKDriverParameters();

            // Returns once the reader reaches the DriverParams end element.
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    switch (reader.LocalName)
                    {
                        case "ResponseTimeout":
                            {
                                try
                                {
                                    // Non-numeric text or values outside 0 to 65535 make
                                    // XmlConvert throw, and the catch leaves the default in place.
                                    m_DriverParameters.ResponseTimeout = System.Xml.XmlConvert.ToUInt16(reader.ReadString());
                                }
                                catch { }
                            }
                            break;

                        case "PauseBetweenRequests":
                            {
                                try
                                {
                                    m_DriverParameters.PauseBetweenRequests = System.Xml.XmlConvert.ToUInt16(reader.ReadString());
                                }
                                catch { }
                            }
                            break;
                    }
                }

                if ((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement))
                    return;
            }
        }

        public void SaveToXML(System.Xml.XmlWriter writer)
        {
            // Rebuilds default parameters when none are held, so the saved XML always has both
            // elements.
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new PecontSSKDriverParameters();
            }

            writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
            writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
        }

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
        {
            // first prepare CommunicationParameters object
            PecontSSKHWAddress address = new PecontSSKHWAddress();
            // second load parameters
            address.LoadCommunicationParametersFromXML(comm_params_reader);

            // The variable's previous parameters are replaced, not merged.
            variable.CommunicationParameters = address;
        }
        #endregion

        #region private members
        /// <summary>
        /// Fills the first 10 bytes of m_WriteBuffer: the framing byte 0x02, the hex pair "00", the
        /// address pair, the function pair, a checksum pair over bytes 1 to 6, and 0x03. For
        /// address 5 and SSK_Status the six characters are "000530", whose byte sum of 296 wraps to
        /// 40; CalculateCrc turns that into 216, so bytes 7 and 8 are "D8".
        /// </summary>
        private int BuildReadRequest(SSK_Function func, int address)
        {
            // FORMAT <SOH>ADR(2)SF(2)SN(2)[<DATA>]CS(2)EOT
            // SOH - Start of header
            // ADR - Address
            // SF - Service function
            // SN - Selection of value
            // DATA - Data record
            // CS - Control sum
            // EOT - End of transmission    

            // form request
            // <SOH>ADRSF<EOT>
            m_WriteBuffer[0] = 0x02;

            // insert address
            InsertUInt8AsTwoHexChar(0, m_WriteBuffer, 1);

            // insert address
            InsertUInt8AsTwoHexChar(address, m_WriteBuffer, 3);

            // insert function
            InsertUInt8AsTwoHexChar((int)func, m_WriteBuffer, 5);

            // insert calculated checksum - 1 Byte
            byte crc = CalculateCrc(m_WriteBuffer, 1, 6);
            // The checksum covers the ASCII characters, not their binary values, and is itself
            // sent as two hex characters.
            InsertUInt8AsTwoHexChar(crc, m_WriteBuffer, 7);

            // end of transmission
            m_WriteBuffer[9] = 0x03;

            // if port monitor is active return ascii request
            if (m_ClientChannel.PortMonitorActive)
            {
                StringBuilder buffer = new StringBuilder(50);
                buffer.AppendFormat("Request (ASCII): ");

                // Logs bytes 1 through 8, leaving out the two framing bytes.
                for (int i = 1; i < (1 + 8); i++)
                {
                    buffer.AppendFormat("{0:X}", (char)m_WriteBuffer[i]);
                }

                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("ASCII: {0}", buffer.ToString())));
            }
            // return length of request packet
            return 10;
        }

        /// <summary>
        /// Returns the two's complement of the byte sum, so the covered bytes plus the result add
        /// to 0 modulo 256. For example, a sum of 40 gives 40 ^ 0xFF = 215, plus 1 is 216, and 40 +
        /// 216 = 256. Byte addition wraps under C#'s default unchecked arithmetic.
        /// </summary>
        private byte CalculateCrc(byte[] buffer, int startOffset, int length)
        {
            byte crc = 0;
            for (int i = startOffset; i < startOffset + length; i++)
            {
                // add up all bytes
                crc += buffer[i];
            }
            // negate
            crc ^= 0xff;
            // add 1
            crc++;
            return crc;
        }

        /// <summary>
        /// Runs after CheckAndProcessResponse has decoded the reply, so m_ReadBuffer holds the
        /// address, 0x00 and the function in bytes 0 to 2, followed by the data. For average or
        /// instantaneous replies, one response fills every registered, non-blocked item that shares
        /// the address and function, not only commVar.
        /// </summary>
        private void ParseValue(int responseLength, CommunicationVariable commVar)
        {
            PecontSSKHWAddress address = commVar.CommunicationParameters as PecontSSKHWAddress;
            if ((address.Function == SSK_Function.SSK_Average) || (address.Function == SSK_Function.SSK_Instantaneous))
            {
                for (int i = 0; i < m_RegisteredItems.Count; i++)
                {
                    // Each value is a big-endian signed 16-bit number in bytes Offset+3 and
                    // Offset+4, divided by 100. Bytes 0x01 0x2C give 300, i.e. 3.00, and 0xFF 0x38
                    // give -200, i.e. -2.00. The decoded data runs from byte 3 to byte 18, so
                    // offsets 0 to 14 keep both bytes inside it.
                    PecontSSKHWAddress curr_address = m_RegisteredItems[i].CommVariable.CommunicationParameters as PecontSSKHWAddress;
                    // Items whose CommunicationBlock has the Item flag set are skipped and keep
                    // their old value.
                    if (((m_RegisteredItems[i].CommVariable.CommunicationBlock & CommunicationBlockingOptions.Item) != CommunicationBlockingOptions.Item) &&
                        (curr_address.Address == address.Address) &&
                        (curr_address.Function == address.Function))
                    {
                        // get value
                        double value = ((short)(((m_ReadBuffer[curr_address.Offset + 3]) << 8) | (m_ReadBuffer[curr_address.Offset + 4]))) / 100.0;
                        m_RegisteredItems[i].CommVariable.SetDoubleValue(ValueSelection.Raw, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Native);
                    }
                }
            }
            else if (address.Function == SSK_Function.SSK_Status)
            {
                // A status reply carries a single data byte, which is stored as it is, with no
                // scaling.
                commVar.SetDoubleValue(ValueSelection.Raw, m_ReadBuffer[3], RuntimeValueAttributes.NowAndGood, ValueTransformation.Native);
            }
            else
            {
                // Reached only for a Function value outside the three enum members; the variable
                // is set to 0 with good quality.
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("CheckResponse: Wrong response length. Expected 82. Got {0}.", responseLength)));
                }
                commVar.SetDoubleValue(ValueSelection.Raw, 0, RuntimeValueAttributes.NowAndGood, ValueTransformation.Native);
            }
        }

        /// <summary>
        /// Validates a raw reply in four steps: the length for the function, that every character
        /// between the framing bytes is 0-9 or A-F, the checksum, and the decoded header. The
        /// checksum is computed over characters 1 to length-4 (all but the framing bytes and the
        /// checksum pair) before conversion overwrites them. It is then compared with the last
        /// decoded byte; for a 12-character reply that means characters 1 to 8 against decoded byte
        /// 4. Function values outside the enum skip the length check. On success, responseLength
        /// becomes the binary length.
        /// </summary>
        private bool CheckAndProcessResponse(int address, SSK_Function sskFunction, ref int responseLength)
        {
            // if port monitor is active return ascii request
            if (m_ClientChannel.PortMonitorActive)
            {
                StringBuilder buffer = new StringBuilder(100);
                buffer.AppendFormat("Response (ASCII): ");

                for (int i = 1; i < responseLength - 1; i++)
                {
                    buffer.AppendFormat("{0:X}", (char)m_ReadBuffer[i]);
                }

                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("ASCII: {0}", buffer.ToString())));
            }

            // do some checks:
            // check for length of response FORMAT is <SOH>ADR(2)SUCCESS(2)[<DATA>]CS(2)<EOT>
            switch (sskFunction)
            {
                // A 42-character reply decodes to 20 bytes: address, 0x00, function, 16 data bytes
                // and the checksum.
                case SSK_Function.SSK_Average:
                case SSK_Function.SSK_Instantaneous:
                    if (responseLength != 42)
                    {
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("CheckResponse: Wrong response length. Expected 82. Got {0}.", responseLength)));
                        }
                        return false;
                    }
                    break;
                // A 12-character reply decodes to 5 bytes: address, 0x00, function, one status
                // byte and the checksum.
                case SSK_Function.SSK_Status:
                    if (responseLength != 12)
                    {
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("CheckResponse: Wrong response length. Expected 12. Got {0}.", responseLength)));
                        }
                        return false;
                    }
                    break;
            }

            // (2) check for content of packet
            for (int i = 1; i < responseLength - 1; i++)
            {
                // Lowercase hex letters fail here, even though HexCharToByte would accept them.
                if (((m_ReadBuffer[i] < '0') || (m_ReadBuffer[i] > '9')) &&
                     ((m_ReadBuffer[i] < 'A') || (m_ReadBuffer[i] > 'F')))
                {
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("CheckResponse: Unexpected char in response. Index {0}.", i)));
                    }
                    return false;
                }
            }

            // check packet integrity by calculating CRC
            byte crc = CalculateCrc(m_ReadBuffer, 1, responseLength - 4);

            // convert packet in binary form
            responseLength = ConvertResponseFromASCIIToBinary(responseLength, m_ReadBuffer);

            // check with received CRC 
            if (crc != m_ReadBuffer[responseLength - 1])
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("CheckResponse: BAD Crc. Expected {0}. Got {1}.", m_ReadBuffer[responseLength - 1], crc)));
                }
                return false;
            }

            // Decoded byte 0 must equal the low 8 bits of the requested address, byte 1 must be 0,
            // and byte 2 must be the requested function.
            if ((m_ReadBuffer[0] != (byte)address) || (m_ReadBuffer[1] != 0x00) || (m_ReadBuffer[2] != (byte)sskFunction))
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("CheckResponse: Incorrect header.")));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Case-insensitive; any character that is not a hex digit maps to 0 without an error.
        /// </summary>
        private byte HexCharToByte(char digit)
        {
            digit = Char.ToUpper(digit);
            if ((digit >= '0') && digit <= '9')
            {
                return (byte)(digit - '0');
            }
            else if ((digit >= 'A') && (digit <= 'F'))
            {
                return (byte)(digit - 'A' + 10);
            }

            return 0;
        }

        /// <summary>
        /// Maps 0 to 15 onto '0' to '9' and 'A' to 'F'. InsertUInt8AsTwoHexChar passes only masked
        /// 4-bit values, so the final return is not reached from there.
        /// </summary>
        private byte ByteToHexChar(byte digit)
        {
            if ((digit >= 0) && (digit <= 9))
                return (byte)(digit + '0');
            else if ((digit >= 10) && digit <= 15)
                return (byte)(digit - 10 + 'A');
            return digit;
        }

        /// <summary>
        /// Writes the high nibble first and uses only the low 8 bits of number, so 0x30 gives
        /// '3','0' and 300 (0x12C) gives '2','C'.
        /// </summary>
        private void InsertUInt8AsTwoHexChar(int number, byte[] buffer, int offset)
        {
            buffer[offset] = (byte)ByteToHexChar((byte)((number >> 4) & 0x0f));
            buffer[offset + 1] = (byte)ByteToHexChar((byte)(number & 0x0f));
        }

        /// <summary>
        /// Decodes pairs of hex characters starting at index 1 back into the start of the same
        /// buffer; (responseLength - 2) / 2 drops the two framing bytes, so 42 gives 20. Writing
        /// buffer[i] from positions 2i+1 and 2i+2 never overwrites a character still to be read,
        /// because both positions lie after i.
        /// </summary>
        private int ConvertResponseFromASCIIToBinary(int responseLength, byte[] buffer)
        {
            //<SYN><ADDRESS><0><FUNCTION>[DATA]C1C2<EOT>
            // newResponse length
            int newResponseLength = (responseLength - 2) / 2;
            for (int i = 0; i < newResponseLength; i++)
            {
                byte higher = HexCharToByte((char)buffer[2 * i + 1]);
                byte lower = HexCharToByte((char)buffer[2 * i + 2]);

                buffer[i] = (byte)(lower | (higher << 4));

            }
            return newResponseLength;
        }
        #endregion
    }

}

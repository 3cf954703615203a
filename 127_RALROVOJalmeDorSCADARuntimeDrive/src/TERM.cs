/*
 * Drives a controller over a client channel by building short byte telegrams, sending them and
 * checking the replies. TermHWAddress holds each variable's one-byte address and two code bytes,
 * loads and saves them as XML, and renders them as the address string. TermDriver reads an item
 * with UpdateItem and writes one with WriteItem. Each attempt sends a COMM_START telegram built
 * from the address, pauses 10 ms, then sends a read or write telegram and checks the answer,
 * making up to three attempts before raising OnCommunicationError. Every telegram is built in, and
 * every reply read into, the same two 256-byte buffers, and the channel used is the one set
 * through AssociatedChannel.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Term4
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Threading;
    using System.Text;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
    using System.Globalization;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;

    /// <summary>
    /// Per-variable parameters: a controller address byte plus two code bytes that lead every read
    /// telegram and follow STX in every write telegram.
    /// </summary>
    public class TermHWAddress : ICommunicationParameters
    {
        public string DefaultName => "termHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// TypeId comes from the runtime type's GUID, not from TermDriver.DriverGUID.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region private members

        byte m_Address;
        byte m_code1;
        byte m_code2;
        

        #endregion

        #region public properties

        public byte Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
            }
        }

        public byte Code1
        {
            get
            {
                return m_code1;
            }
            set
            {
                m_code1 = value;
            }
        }

        public byte Code2
        {
            get
            {
                return m_code2;
            }

            set
            {
                m_code2 = value;
            }
        }

        #endregion

        #region ICommunicationParameters Members

        #region members inherited from ICommunicationParameters

        public override string ToString()
        {
            // Address in hex after '#', then both codes as characters; e.g. address 0x1F with
            // codes 'a' and 'b' gives "#1F ab".
            return String.Format(CultureInfo.InvariantCulture, "#{0:X} {1}{2}", m_Address, (char)this.Code1, (char)this.Code2);
        }

        public Guid DriverGuid
        {
            get { return TermDriver.DriverGUID; }
        }


	    #endregion

        
        #endregion

        #region IScadaSerializable Members
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            // Read and write addresses are the same string, since one code pair serves both
            // directions.
            read_address = write_address = ToString();
        }

        public string ReadAddressString
        {
            get { return ToString(); }
        }

        public string WriteAddressString
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Writes the three bytes as decimal text with XmlConvert, under the element names
        /// LoadCommunicationParametersFromXML looks for.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("Code1", XmlConvert.ToString(m_code1));
            text_writer.WriteElementString("Code2", XmlConvert.ToString(m_code2));
        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Defaults are set before reading: address 0 and both codes 'a'. Any element that is
            // missing, empty or not a valid byte keeps its default.
            m_Address = 0;
            m_code1 = (byte)'a';
            m_code2 =  (byte)'a';
            
            // read basic communication parameters
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements are skipped, so ReadString is only called on elements that have
                // content.
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && (!comm_params_reader.IsEmptyElement))
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            try
                            {
                                // XmlConvert.ToByte throws on non-numeric text or text outside
                                // 0..255; the empty catch then leaves the default in place.
                                m_Address = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "Code1":
                            try
                            {
                                m_code1 = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "Code2":
                            try
                            {
                                m_code2 = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                        
                    }
                }
                // Stops at the closing CommParams element, so reading ends with this block.
                if ((comm_params_reader.LocalName == "CommParams") && (comm_params_reader.NodeType == XmlNodeType.EndElement))
                {
                    break;
                }
            }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Copies all three bytes into a new instance, so changing the clone leaves this one
        /// unchanged.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            TermHWAddress retAddr = new TermHWAddress();
            retAddr.Address = m_Address;
            retAddr.Code1 = m_code1;
            retAddr.Code2 = m_code2;
            return retAddr;
        }

        #endregion

        #region ICommunicationParameters Members


        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }


    /// <summary>
    /// Term4 controller driver for reading/writing variables
    /// </summary>
    public class TermDriver : IClientUpdatesDriver, IDataUpdatingDriver
    {
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
        public void CancelAllAsyncOperations() { }
        /// <summary>
        /// UpdateItemAsync runs UpdateItem synchronously and returns an already completed task,
        /// which matches SupportsAsync being false.
        /// </summary>
        public bool SupportsAsync => false;
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public string DefaultName => "termDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Private members
        /// <summary>
        /// Holds the list passed to RegisterData.
        /// </summary>
        UpdaterItemsList m_RegisteredItems;

        /// <summary>
        /// client communication channel
        /// </summary>
        IClientDataUpdateChannel m_ClientChannel;

        /// <summary>
        /// write buffer
        /// </summary>
        byte[] m_WriteBuffer;

        /// <summary>
        /// Receives replies: up to 11 bytes after a read request, one byte after a write, where
        /// byte 0 is checked for ACK.
        /// </summary>
        byte[] m_ReadBuffer;

        #endregion

        /// <summary>
        /// TermHWAddress.DriverGuid, DriverGuid and TypeId all return this value.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("1DD75DEC-1440-4d8e-BE2E-31A456B28D87");

        public TermDriver()
        {
            // Both buffers are allocated once and reused by every telegram; 256 bytes is well
            // above the longest telegram of 11 bytes.
            m_ReadBuffer = new byte[256];
            m_WriteBuffer = new byte[256];
        }

        /// <summary>
        /// Makes up to three attempts. Each one sends COMM_START followed by READ_REQUEST. Any
        /// exception is reported through the error event, not thrown to the caller.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                // Opening here lets an update proceed after InitDriver failed to open the channel
                // or after StopDriver closed it.
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                }

                TermHWAddress termHW_addr = itemToUpdate.CommVariable.CommunicationParameters as TermHWAddress;
                // Items whose parameters are not a TermHWAddress are skipped without any error
                // event.
                if (termHW_addr != null)
                {
                    int idx = 1;
                    bool success = false;
                    do
                    {
                        // Discarding pending input keeps a late reply from an earlier attempt from
                        // being parsed as this attempt's answer.
                        m_ClientChannel.ClearInput();
                        // COMM_START is five bytes: 0x04, then the high address nibble twice and
                        // the low nibble twice as ASCII hex digits. For example, address 0x27
                        // gives 04 '2' '2' '7' '7'.
                        BuildTelegram(TelegramType.COMM_START, itemToUpdate);
                        m_ClientChannel.Write(m_WriteBuffer, 0, 5);
                        Thread.Sleep(10);

                        BuildTelegram(TelegramType.READ_REQUEST, itemToUpdate);
                        // The read request is Code1, Code2, ENQ.
                        m_ClientChannel.Write(m_WriteBuffer, 0, 3);

                        // Waits up to one second. With no data r stays 0, which both parsers
                        // reject, so the attempt counts as failed.
                        bool read_success = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(1000));

                        int r = 0;
                        if (read_success)
                        {
                            // The 30 ms pause lets more of the reply arrive before a single Read
                            // call takes up to 11 bytes.
                            Thread.Sleep(30);
                            r = m_ClientChannel.Read(m_ReadBuffer, 0, 11);
                        }

                        // The variable's type picks the reply format: double expects 11 bytes and
                        // Int64 expects 10. Any other type leaves success false, so all three
                        // attempts run and the error event fires.
                        if (itemToUpdate.CommVariable.UnderlyingType == typeof(double))
                        {
                            success = ParseDoubleResponse(r, itemToUpdate.CommVariable);
                        }

                        if (itemToUpdate.CommVariable.UnderlyingType == typeof(Int64))
                        {
                            success = ParseHexResponse(r, itemToUpdate.CommVariable);
                        }

                        // idx counts attempts from 1. The third failure raises the error event
                        // once and returns, so no more than three attempts are made.
                        if (!success && idx == 3)
                        {
                            if (OnCommunicationError != null)
                            {
                                OnCommunicationError(this, itemToUpdate);
                            }
                            return;
                        }
                        ++idx;
                    } while (!success);
                }
            }
            catch
            {
                // Any exception, including a failed Open, ends the update and is reported through
                // the event instead of being thrown.
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
                
            }
        }

        /// <summary>
        /// Returns true once the controller answers ACK, making up to three attempts. A value that
        /// cannot be encoded fails at once, without a retry.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            bool parseError = true;
            int idx = 1;
            do
            {
                BuildTelegram(TelegramType.COMM_START, item_to_write);
                m_ClientChannel.Write(m_WriteBuffer, 0, 5);
                Thread.Sleep(10);

                // BuildTelegram places STX, the codes and ETX first. The value conversion fills
                // bytes from 3 on without reaching ETX. The BCC is written last because it covers
                // every byte from 1 up to ETX.
                BuildTelegram(TelegramType.WRITE_REQUEST, item_to_write);

                RuntimeValueAttributes valFlags;
                if (item_to_write.CommVariable.UnderlyingType == typeof(double))
                {
                    double val = item_to_write.CommVariable.GetDouble(ValueSelection.RawValue, out valFlags, ValueTransformation.RawToDriver);
                    // Six characters go to bytes 3..8; e.g. 12.5 becomes "0012.5".
                    if (!ConvertDoubleToBCD(3, val))
                    {
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, item_to_write);
                        return false;
                    }
                    // Double telegram: STX, two codes, six value bytes, ETX at 9, then at 10 the
                    // XOR of bytes 1..9, 11 bytes in total.
                    m_WriteBuffer[10] = CalculateBCC(1, 10, m_WriteBuffer);
                }

                if (item_to_write.CommVariable.UnderlyingType == typeof(Int64))
                {
                    long val = item_to_write.CommVariable.GetInt64(ValueSelection.RawValue, out valFlags, ValueTransformation.RawToDriver);
                    // Hex form: '>' at byte 3, then four hex digits at 4..7; e.g. 300 gives
                    // ">012C".
                    if (!ConvertInt64ToHexStr(3, val))
                    {
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, item_to_write);
                        return false;
                    }
                    // The Int64 telegram has ETX at 8 and its BCC at 9 over bytes 1..8, 10 bytes
                    // in total.
                    m_WriteBuffer[9] = CalculateBCC(1, 9, m_WriteBuffer);

                }

                // Length follows the layout: 10 bytes for Int64, 11 otherwise.
                m_ClientChannel.Write(m_WriteBuffer, 0, (item_to_write.CommVariable.UnderlyingType == typeof(Int64)) ? 10 : 11);

                bool read_success = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds(1000));
                int r = 0;
                if (read_success)
                {
                    Thread.Sleep(20);
                    r = m_ClientChannel.Read(m_ReadBuffer, 0, 1);
                }
                // The r == 0 test is needed because m_ReadBuffer[0] can still hold a byte from an
                // earlier reply when nothing was read this time.
                parseError =
                    ((m_ReadBuffer[0] != (byte)ControlChars.ACK) ||
                     (r == 0));
                if (parseError && idx == 3)
                {
                    if (OnCommunicationError != null)
                    {
                        OnCommunicationError(this, item_to_write);
                    }                    
                    return false;
                }
                ++idx;
            } while (parseError);
            return true;
        }

        /// <summary>
        /// Opens the channel at startup. Only ClientDataUpdateChannelException is caught, and it is
        /// reported with a null item because no item is involved.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
            }
        }

        #region IClientUpdatesDriver Members

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }
        #endregion

        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            return null;
        }
        
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Only the one channel type with this GUID is accepted.
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
        }

        #region IDataUpdatingDriver Members


        /// <summary>
        /// Each call replaces the previously stored list.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
        }

        #endregion

        /// <summary>
        /// The null check lets StopDriver run before any channel has been assigned.
        /// </summary>
        public void StopDriver()
        {
            if (m_ClientChannel != null)
                m_ClientChannel.Close();
        }

        #region IDriver Members

        public event CommunicationErrorDelegate OnCommunicationError;


        /// <summary>
        /// A new TermHWAddress has address and both codes 0; the 'a' code defaults apply only when
        /// loading from XML. A null variable is ignored.
        /// </summary>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new TermHWAddress();
            }
        }

        #endregion

        #region IDriverCD Members

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // A null value also fails this type test, so clearing the channel throws
                // ArgumentException.
                if (value is IClientDataUpdateChannel)
                {
                    m_ClientChannel = value as IClientDataUpdateChannel;
                    return;
                }
                throw new ArgumentException("Term driver: Channel must implement IClientDataUpdateChannel");
            }
        }

        #endregion

        #region IScadaSpecialFunction Members

        public void SpecialFunction(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.ISpecialFunctionInParameters in_params, out RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        #endregion

        #region IDriver Members


        public string DriverDescription
        {
            get { return "Term4 controller"; }
        }

        public IDriverParameters DriverParameters
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// The driver keeps no settings of its own, so nothing is loaded here and SaveToXML writes
        /// nothing.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
        }
        
        #endregion

        public void SaveToXML(XmlWriter writer)
        {
        }

        /// <summary>
        /// Always replaces the variable's parameters with a new instance loaded from the reader.
        /// </summary>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            TermHWAddress tHw = new TermHWAddress();
            tHw.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = tHw;
        }

        /// <summary>
        /// Writes only the framing bytes of the requested telegram. For WRITE_REQUEST, WriteItem
        /// adds the value and BCC afterwards.
        /// </summary>
        private void BuildTelegram(TelegramType telegramType, UpdaterItem updaterItem)
        {
            CommunicationVariable commVar = updaterItem.CommVariable;

            TermHWAddress comm_addr = commVar.CommunicationParameters as TermHWAddress;

            switch (telegramType)
            {
                case TelegramType.COMM_START:
                    m_WriteBuffer[0] = 0x04;
                    // Nibbles are 0..15, so ConvertBCDDigit turns them into '0'..'9' or 'A'..'F'
                    // and never into 0.
                    m_WriteBuffer[1] = ConvertBCDDigit((byte)((comm_addr.Address & 0xF0) >> 4));
                    m_WriteBuffer[2] = ConvertBCDDigit((byte)((comm_addr.Address & 0xF0) >> 4));
                    m_WriteBuffer[3] = ConvertBCDDigit((byte)(comm_addr.Address & 0x0F));
                    m_WriteBuffer[4] = ConvertBCDDigit((byte)(comm_addr.Address & 0x0F));
                    break;
                case TelegramType.READ_REQUEST:
                    m_WriteBuffer[0] = comm_addr.Code1;
                    m_WriteBuffer[1] = comm_addr.Code2;
                    m_WriteBuffer[2] = (byte)ControlChars.ENQ;
                    break;
                case TelegramType.WRITE_REQUEST:
                    m_WriteBuffer[0] = (byte)ControlChars.STX;
                    m_WriteBuffer[1] = comm_addr.Code1;
                    m_WriteBuffer[2] = comm_addr.Code2;
                    // ETX position follows the value width: six characters for double put it at 9,
                    // '>' plus four hex digits for Int64 put it at 8.
                    if (commVar.UnderlyingType == typeof(double))
                    {
                        m_WriteBuffer[9] = (byte)ControlChars.ETX;
                    }
                    if (commVar.UnderlyingType == typeof(Int64))
                    {
                        m_WriteBuffer[8] = (byte)ControlChars.ETX;
                    }
                    break;
            }
        }

        /// <summary>
        /// Accepts only exactly 11 bytes whose byte 10 equals the XOR of bytes 1..9. The value is
        /// the six ASCII characters at 3..8, parsed with invariant culture, so "0012.5" yields
        /// 12.5.
        /// </summary>
        private bool ParseDoubleResponse(int length, CommunicationVariable comm_variable)
        {
            if (length != 11)
            {
                return false;
            }
            if (CalculateBCC(1, 10, m_ReadBuffer) != m_ReadBuffer[10])
            {
                return false;
            }
            string value = System.Text.Encoding.ASCII.GetString(m_ReadBuffer, 3, 6);

            double doubleVal = 0;

            bool success = double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out doubleVal);
            if (success)
            {
                // Stored as a current, good value converted from driver units. On a parse failure
                // the variable is left unchanged.
                comm_variable.SetDoubleValue(ValueSelection.DriverValue, doubleVal, RuntimeValueAttributes.NowAndGood, ValueTransformation.DriverToRaw);
            }
            return success;
        }

        /// <summary>
        /// Accepts only exactly 10 bytes whose byte 9 equals the XOR of bytes 1..8. The four
        /// characters at 4..7 are read as hex, so "012C" gives 300 and results stay within
        /// 0..0xFFFF.
        /// </summary>
        private bool ParseHexResponse(int length, CommunicationVariable comm_variable)
        {
            if (length != 10)
            {
                return false;
            }
            if (CalculateBCC(1, 9, m_ReadBuffer) != m_ReadBuffer[9])
            {
                return false;
            }

            string value = System.Text.Encoding.ASCII.GetString(m_ReadBuffer, 4, 4);

            Int32 int32val = 0;

            bool success = Int32.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int32val);
            if (success)
            {
                comm_variable.SetInt64Value(ValueSelection.DriverValue, Convert.ToInt64(int32val), RuntimeValueAttributes.NowAndGood, ValueTransformation.DriverToRaw);
            }

            return success;
        }

        /// <summary>
        /// The loop runs from startOffset up to but not including length, so length is an end index
        /// rather than a count. CalculateBCC(1, 10, buf) XORs bytes 1 through 9; e.g. bytes 0x31
        /// and 0x32 alone give 0x03.
        /// </summary>
        private byte CalculateBCC(int startOffset, int length, byte[] buffer)
        {
            byte BCC = 0;
            for (int i = startOffset; i < length; ++i)
            {
                BCC = (byte)(BCC ^ buffer[i]);
            }
            return BCC;
        }

        /// <summary>
        /// Maps 0..9 to '0'..'9' and 10..15 to 'A'..'F'; any larger input gives 0.
        /// </summary>
        private byte ConvertBCDDigit(byte digit)
        {
            if ((digit >= 0) && (digit <= 9))
            {
                return Convert.ToByte(digit + 0x30);
            }
            if ((digit >= 10) && (digit <= 15))
            {
                return Convert.ToByte(digit + 0x41 - 10);
            }
            return 0;
        }

        /// <summary>
        /// Writes exactly six ASCII characters of the invariant-culture text at offset. Text longer
        /// than six characters, such as "0.12345", returns false and writes nothing.
        /// </summary>
        private bool ConvertDoubleToBCD(int offset, double val)
        {
            string strVal = val.ToString(CultureInfo.InvariantCulture);
            if (strVal.Length > 6)
            {
                return false;
            }
            if (strVal.StartsWith("-", StringComparison.Ordinal))
            {
                // Negative values keep the sign first and zero-fill after it, e.g. -3.2 gives
                // "-003.2".
                strVal = "-" + strVal.Substring(1).PadLeft(5, '0');
            }
            else
            {
                strVal = strVal.PadLeft(6, '0');
            }

            strVal = strVal.Substring(0, 6);
            for (int i = 0; i < 6; ++i)
            {
                m_WriteBuffer[offset + i] = (byte)strVal[i];
            }
            return true;
        }

        /// <summary>
        /// '&gt;' is written before the length check, so it is set even when conversion fails.
        /// Values must fit in four hex digits, 0..0xFFFF; a negative value formats as sixteen
        /// digits and is rejected.
        /// </summary>
        private bool ConvertInt64ToHexStr(int offset, Int64 value)
        {
            m_WriteBuffer[offset] = (byte)0x3E;
            string valString = string.Format("{0:X}", value);
            if (valString.Length > 4)
            {
                return false;
            }
            // e.g. 0x2A formats as "2A" and is padded to "002A".
            valString = valString.PadLeft(4, '0');

            m_WriteBuffer[offset + 1] = (byte)valString[0];
            m_WriteBuffer[offset + 2] = (byte)valString[1];
            m_WriteBuffer[offset + 3] = (byte)valString[2];
            m_WriteBuffer[offset + 4] = (byte)valString[3];

            return true;
        }
    }
}

/*
 * Polls and writes ASCII-framed module values over a client data-update channel, with one
 * AdvantechHWAddress per variable holding the frame layout. UpdateItem builds a request of a
 * delimiter, two station characters, a command and a carriage return in a shared write buffer. It
 * then waits for a CR-terminated reply that starts with the expected response character.
 * ParseAnswer strips the reply header and passes the value text to UpdateAllItems, which pushes it
 * to every registered item with the same delimiter, station and command. WriteItem formats an
 * analog or single-bit value into a similar frame, and RegisterData and AssociatedChannel must be
 * set first because every read and write uses the stored item list and channel.
 */
using System;
using System.Xml;
using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Advantech4000
{
    /// <summary>
    /// How a variable's reply text is interpreted. D0 to D7 follow Digital in order, so ValueType
    /// minus D0 gives the bit index 0 to 7 used when reading and writing single bits; inserting
    /// members between them would shift every bit index.
    /// </summary>
    public enum AdvantechValueType
    {
        Analog,
        Digital,
        D0,
        D1,
        D2,
        D3,
        D4,
        D5,
        D6,
        D7
    }


    /// <summary>
    /// Typ parametrów komunikacyjnych dla sterownika Advantech 4000
    /// </summary>
    public class AdvantechHWAddress : ICommunicationParameters
    {
        public string DefaultName => "advantechHWAddress";
        /// <summary>
        /// Persistence goes through the legacy XML wrapper, which calls
        /// LoadCommunicationParametersFromXML, so the element names read there define the stored
        /// format.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// Its first two characters are copied byte by byte into positions 1 and 2 of every
        /// request, acknowledgement and write frame.
        /// </summary>
        private string m_station_number;                // dwa znaki dziesiętne, adres modułu AD
        private char m_delimiter_out;                   // znak jaki jest wysyłany na początku transmisji - do komputera
        private string m_command_out;                   // komenda, która jest wysłana do sterownika
        /// <summary>
        /// When set, ParseAnswer sends a second frame built from m_delimiter_ack and m_command_ack
        /// after each successful read.
        /// </summary>
        private bool m_use_ack_cmd;						// czy jest wysyłana komenda potwierdzająca
        private char m_delimiter_ack;                   // znak jaki jest wysyłany na początku transmisji - potwierdzenie
        private string m_command_ack;                   // komenda, która jest wysłana do sterownika - potwierdzenie

        private bool m_use_crc;                         // czy używa CRC
        /// <summary>
        /// Chooses the reply header length in ParseAnswer: 3 bytes (response char plus two address
        /// characters) when true, 1 byte otherwise.
        /// </summary>
        private bool m_response_with_addr;              // czy w odpowiedzi na komendę podawany jest także adres
        private char m_response_char;                   // znak wstawiany na początku odpowiedzi

        private AdvantechValueType m_value_type;        // typ wartości

        #region Parameters properties
        /// <summary>
        /// Adres stacji. Dwa znaki dziesiętne.
        /// </summary>
        public string StationNumber
        {
            get { return m_station_number; }
            set
            {
                m_station_number = value;
                // Any null or wrong-length value is replaced by "01", so code going through this
                // setter can index positions 0 and 1 without a length check; for example "5" or
                // "123" become "01".
                if( m_station_number == null || m_station_number.Length != 2 )
                {
                    m_station_number = "01";
                }
            }
        }

        /// <summary>
        /// Znak na początek każdej komendy wysyłanej do sterownika Advantech
        /// </summary>
        public char DelimiterOut
        {
            get { return m_delimiter_out; }
            set { m_delimiter_out = value; }
        }

        /// <summary>
        /// Komenda wysyłana do sterownika
        /// </summary>
        public string CommandOut
        {
            get { return m_command_out; }
            set { m_command_out = value; }
        }

        /// <summary>
        /// Czy używa komendy akceptacji danych
        /// </summary>
        public bool UseAckCmd
        {
            get { return m_use_ack_cmd; }
            set { m_use_ack_cmd = value; }
        }


        /// <summary>
        /// Znak na początek każdej komendy "ack" wysyłanej do sterownika Advantech
        /// </summary>
        public char DelimiterAck
        {
            get { return m_delimiter_ack; }
            set { m_delimiter_ack = value; }
        }

        /// <summary>
        /// Komenda "ack" wysyłana do sterownika
        /// </summary>
        public string CommandAck
        {
            get { return m_command_ack; }
            set { m_command_ack = value; }
        }


        /// <summary>
        /// Czy Advantech używa kodu CRC
        /// </summary>
        public bool UseCrc
        {
            get { return m_use_crc; }
            set { m_use_crc = value; }
        }

        /// <summary>
        /// Czy w odpowiedzi na komendę podawany jest także adres modułu 
        /// </summary>
        public bool ResponseWithAddr
        {
            get { return m_response_with_addr; }
            set { m_response_with_addr = value; }
        }

        /// <summary>
        /// Znak wstawiany na początku odpowiedzi na komendę
        /// </summary>
        public char ResponseChar
        {
            get { return m_response_char; }
            set { m_response_char = value; }
        }


        /// <summary>
        /// Typ wartości
        /// </summary>
        public AdvantechValueType ValueType
        {
            get { return m_value_type; }
            set { m_value_type = value; }
        }
        #endregion


        /// <summary>
        /// Konstruktor domyślny
        /// </summary>
        public AdvantechHWAddress()
        {
            // These defaults give the request frame "#01" plus an empty command, and replies are
            // expected to start with '>'.
            m_station_number = "01";

            m_delimiter_out = '#';
            m_command_out = "";

            m_use_ack_cmd = false;
            m_delimiter_ack = '#';
            m_command_ack = "";

            m_use_crc = false;
            m_response_with_addr = false;
            m_response_char = '>';

            m_value_type = AdvantechValueType.Analog;
        }


        /// <summary>
        /// Ustawienie w XML - parametrów komunikacyjnych
        /// </summary>
        /// <param name="text_writer">Odwołanie do obiektu typu XmlWriter</param>
        public void SaveCommunicationParametersToXML( XmlWriter text_writer )
        {
            // Element names here must match the case labels in LoadCommunicationParametersFromXML;
            // the loader does not depend on their order because it dispatches on each name.
            text_writer.WriteElementString( "Address", m_station_number );

            text_writer.WriteElementString( "DelOut", XmlConvert.ToString( m_delimiter_out ) );
            text_writer.WriteElementString( "CmdOut", m_command_out );

            text_writer.WriteElementString( "DelResponse", XmlConvert.ToString( m_response_char ) );
            text_writer.WriteElementString( "ValueType", m_value_type.ToString() );
            text_writer.WriteElementString( "ResponseWithAddress", XmlConvert.ToString( m_response_with_addr ) );

            text_writer.WriteElementString( "DelAck", XmlConvert.ToString( m_delimiter_ack ) );
            text_writer.WriteElementString( "CmdAck", m_command_ack );
            text_writer.WriteElementString( "UseAck", XmlConvert.ToString( m_use_ack_cmd ) );
        }


        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get
            {
                return AdvantechUpdateDriver.DriverGUID;
            }
        }

        public void GetAddressStrings( out string read_address, out string write_address )
        {
            // Reads and writes share the same address text, built from the outgoing delimiter,
            // station and command.
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        public string ReadAddressString
        {
            get
            {
                // With the defaults and command "RD" this gives "#01RD"; the X specifier has no
                // effect on a string argument, so the station text is inserted as it is.
                return String.Format( "{0}{1:X}{2}", m_delimiter_out, m_station_number, m_command_out );
            }
        }

        public string WriteAddressString
        {
            get
            {
                return String.Format( "{0}{1:X}{2}", m_delimiter_out, m_station_number, m_command_out );
            }
        }


        /// <summary>
        /// Returns the first character of str, or def when str is empty; for example "" with '#'
        /// gives '#', and "$1" gives '$'.
        /// </summary>
        static public char GetChar( string str, char def )
        {
            if ( str.Length > 0 ) return str[0];
            return def;
        }

        /// <summary>
        /// Wczytuje z pliku XML parametry komunikacyjne
        /// </summary>
        /// <param name="comm_params_reader">XmlReader, z którego czytane są dane</param>
        public void LoadCommunicationParametersFromXML( XmlReader comm_params_reader )
        {
            // Every field is reset before reading, so an element that is missing or empty in the
            // XML leaves the default rather than a value from an earlier load.
            m_station_number = "01";

            m_delimiter_out = '#';
            m_command_out = String.Empty;

            m_response_char = '>';
            m_value_type = AdvantechValueType.Analog;
            m_response_with_addr = false;

            m_delimiter_ack = '#';
            m_command_ack = "";
            m_use_ack_cmd = false;

            // Reading continues until the reader is exhausted or the closing CommParams element is
            // reached; unknown element names are skipped by the switch.
            while( Auxiliary.ReadAndMoveToContent( comm_params_reader ) )
            {
                // Empty elements such as <CmdOut/> are not read, so the defaults set above stay in
                // place for them.
                if( comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement )
                {
                    switch( comm_params_reader.LocalName )
                    {
                        case "Address":
                            m_station_number = comm_params_reader.ReadString();
                            break;

                        case "DelOut":
                            m_delimiter_out = GetChar( comm_params_reader.ReadString(), '#' );
                            break;

                        case "CmdOut":
                            m_command_out = comm_params_reader.ReadString();
                            break;

                        case "DelResponse":
                            m_response_char = GetChar( comm_params_reader.ReadString(), '>' );
                            break;

                        case "ValueType":
                            // An unrecognised enum name is handled by Auxiliary.EnumParse, whose
                            // behaviour on bad input decides what happens here.
                            m_value_type = (AdvantechValueType)Auxiliary.EnumParse( typeof( AdvantechValueType ), comm_params_reader.ReadString() );
                            break;

                        case "ResponseWithAddress":
                            // The text is lowercased because XmlConvert.ToBoolean only accepts
                            // lowercase "true" and "false" (or "1" and "0"), so "True" would
                            // otherwise throw.
                            m_response_with_addr = XmlConvert.ToBoolean( comm_params_reader.ReadString().ToLower() );
                            break;

                        case "DelAck":
                            m_delimiter_ack = GetChar( comm_params_reader.ReadString(), '#' );
                            break;

                        case "CmdAck":
                            m_command_ack = comm_params_reader.ReadString();
                            break;

                        case "UseAck":
                            m_use_ack_cmd = XmlConvert.ToBoolean( comm_params_reader.ReadString().ToLower() );
                            break;
                    }
                }

                // wystapil koniec struktury
                if( comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement ) break;
            }
        }


        /// <summary>
        /// Copies through the public setters, so StationNumber goes through the two-character check
        /// again; the clone shares no state with this instance.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            AdvantechHWAddress comm_params_clone = new AdvantechHWAddress();

            comm_params_clone.CommandAck = this.CommandAck;
            comm_params_clone.CommandOut = this.CommandOut;
            comm_params_clone.DelimiterAck = this.DelimiterAck;
            comm_params_clone.DelimiterOut = this.DelimiterOut;
            comm_params_clone.ResponseChar = this.ResponseChar;
            comm_params_clone.ResponseWithAddr = this.ResponseWithAddr;
            comm_params_clone.StationNumber = this.StationNumber;
            comm_params_clone.UseAckCmd = this.UseAckCmd;
            comm_params_clone.UseCrc = this.UseCrc;
            comm_params_clone.ValueType = this.ValueType;

            return comm_params_clone;
        }


        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }




    public enum FunctionType
    {
        // detekcja urządzeń
        DetectDevice
    }


    /// <summary>
    /// Specjalne parametry wejściowe dla sterownika Advantech 4000 RTU
    /// </summary>
    public class AdvantechSpecialInParameters : ISpecialFunctionInParameters
    {
        private FunctionType m_function;
        private int m_module_address;
        /// <summary>
        /// Typ funkcji specjalnej
        /// </summary>
        public FunctionType Function
        {
            get { return m_function; }
            set { m_function = value; }
        }

        /// <summary>
        /// Adres modułu Advantech - tylko dla DetectDevice
        /// </summary>
        public int ModuleAddress
        {
            get { return m_module_address; }
            set { m_module_address = value; }
        }


        /// <summary>
        /// Konstruktor dla DetectDevice
        /// </summary>
        /// <param name="function">Typ funkcji specjalnej</param>
        public AdvantechSpecialInParameters( FunctionType function )
        {
            m_function = function;
        }


        /// <summary>
        /// Builds the answer for a special function without any channel traffic; for DetectDevice
        /// it only echoes the function type, and for other values it returns null.
        /// </summary>
        internal AdvantechSpecialOutParameters Respond()
        {
            AdvantechSpecialOutParameters out_params = null;

            switch( m_function )
            {
                case FunctionType.DetectDevice:
                    out_params = new AdvantechSpecialOutParameters( m_function );
                    break;
            }

            return out_params;
        }

    }


    /// <summary>
    /// Specjalne parametry wyjściowe dla sterownika Advantech
    /// </summary>
    public class AdvantechSpecialOutParameters : ISpecialFunctionOutParameters
    {
        private FunctionType m_function;
        /// <summary>
        /// Typ funkcji specjalnej
        /// </summary>
        public FunctionType Function
        {
            get { return m_function; }
            set { m_function = value; }
        }

        /// <summary>
        /// Konstruktor dla DetectDevice
        /// </summary>
        /// <param name="function">Typ funkcji specjalnej</param>
        public AdvantechSpecialOutParameters( FunctionType function )
        {
            m_function = function;
        }
    }


    /// <summary>
    /// All channel traffic runs synchronously through m_client_channel using two fixed 256-byte
    /// buffers that each call overwrites, so a request, its reply and any acknowledgement are
    /// handled one at a time within one call.
    /// </summary>
    public class AdvantechUpdateDriver : IClientUpdatesDriver
    {
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the synchronous update and returns an already completed task, consistent with
        /// SupportsAsync being false.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public string DefaultName => "advantechUpdateDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Shared identifier returned by DriverGuid, TypeId and AdvantechHWAddress.DriverGuid,
        /// which ties address parameters to this driver.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid( "0B9A2341-1C44-4b43-A69D-8D1CA6731231" );

        private IClientDataUpdateChannel m_client_channel;
        private UpdaterItemsList m_registered_items;
        private Byte[] m_write_buffer;
        private Byte[] m_read_buffer;

        public AdvantechUpdateDriver()
        {
            // 256 bytes bounds every frame; a command of up to 252 characters still leaves room
            // for the delimiter, two station bytes and the CR.
            m_write_buffer = new Byte[256];
            m_read_buffer = new Byte[256];
        }

        /// <summary>
        /// Writes the frame [delimiter][station char 0][station char 1][command...][0x0D] into
        /// m_write_buffer and returns its length; with '#', "01" and command "RD" this is
        /// "#01RD\r", length 4 + 2 = 6.
        /// </summary>
        private int PrepareTelegram( AdvantechHWAddress ad_addr )
        {
            if( ad_addr != null ) 
            {
                // Preparoing command
                m_write_buffer[0] = (byte)ad_addr.DelimiterOut;
                // Station characters are cast straight to bytes, so only single-byte characters
                // keep their value.
                m_write_buffer[1] = (byte)ad_addr.StationNumber[0];
                m_write_buffer[2] = (byte)ad_addr.StationNumber[1];
                // zakładam że długość podawanego ciągu sprawdzana jest wcześniej
                for( int i = 0; i < ad_addr.CommandOut.Length; ++i )
                    m_write_buffer[3 + i] = (byte)ad_addr.CommandOut[i];
                // insert on the end of sequence line break
                m_write_buffer[3 + ad_addr.CommandOut.Length] = 0x0D;

                // 3 header bytes plus the command plus the terminating CR.
                return 4 + ad_addr.CommandOut.Length;
            }
            // A zero length means nothing is placed in the buffer for a variable without these
            // address parameters.
            return 0;
        }

        /// <summary>
        /// Builds a readable dump of a frame: bytes below space become "\x" followed by lowercase
        /// hex without padding, so 0x0D shows as "\xd", and all other bytes are appended as
        /// characters.
        /// </summary>
        private string CreateTelegramString( byte[] buffer, int count )
        {
            string telegram = "";
            for( int i = 0; i < count; i++ )
            {
                if( buffer[i] < (byte)' ' )
                {
                    telegram = telegram + "\\x" + System.Convert.ToString( buffer[i], 16 );
                }
                else
                {
                    telegram = telegram + (char)buffer[i];
                }
            }

            return telegram;
        }

        /// <summary>
        /// Raised with the affected item on a failed read or write, and with null when opening the
        /// channel in InitDriver fails.
        /// </summary>
        private CommunicationErrorDelegate m_event_communication_error;

        /// <summary>
        /// Collects one reply into m_read_buffer byte by byte and returns true only when a CR
        /// arrives and the reply's first byte equals resp_char; data_read reports how many bytes
        /// were stored in either case.
        /// </summary>
        private bool WaitForWholeTelegram( out int data_read, byte resp_char )
        {
            data_read = 0;
            int local_data_read;

            int read_tries = 0; // attempts to read

            // Up to five consecutive empty reads of 0.5 s each, about 2.5 s of silence, end the
            // wait; a full buffer without a CR also ends it with false.
            while( read_tries++ < 5 && data_read < m_read_buffer.Length )
            {
                local_data_read = m_client_channel.ReadBlock( m_read_buffer, data_read, 1, TimeSpan.FromSeconds( 0.5 ) );
                if( local_data_read > 0 )
                {
                    // Any received byte restarts the silence counter, so a slow but steady reply
                    // is still collected completely.
                    read_tries = 0; // restart counter
                    data_read += local_data_read;
                    // if end of telegram
                    if( m_read_buffer[data_read - 1] == 0x0D )
                    {
                        // check response char
                        if( m_read_buffer[0] == resp_char ) return true;
                        // A complete reply with the wrong first byte stops reading at once instead
                        // of waiting for more data.
                        break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates all items which are using the same address
        /// </summary>
        /// <param name="comm_var"></param>
        /// <param name="original_address"></param>
        /// <param name="val"></param>
        private void UpdateAllItems( CommunicationVariable comm_var, AdvantechHWAddress original_address, StringBuilder val )
        {
            // val_dig and val_ana hold the parsed reply; the flags digital and analog start true
            // and become false only when parsing succeeds, so "!digital" and "!analog" below mean
            // "a valid value is available".
            Int64 val_dig = 0;
            bool digital = true;

            if( original_address.ValueType != AdvantechValueType.Analog )
            {
                // it is digital reading
                try
                {
                    // The first two reply characters are read as one hex byte; an empty or
                    // one-character reply throws an index exception, which is caught and leaves
                    // digital true.
                    int hi = ( val[0] > '9' ) ? ( val[0] - 'A' + 10 ) : ( val[0] - '0' );
                    int lo = ( val[1] > '9' ) ? ( val[1] - 'A' + 10 ) : ( val[1] - '0' );
                    // For reply "A5": hi = 10, lo = 5, val_dig = (10 << 4) | 5 = 165, binary
                    // 10100101.
                    val_dig = ( hi << 4 ) | lo;
                    digital = false;
                }
                catch( Exception )
                {
                }
            }

            // Only one of the two parses runs, chosen by the value type of the address that was
            // polled, so items sharing that frame but using the other kind of value fall through
            // to Bad quality below.
            double val_ana = 0.0;
            bool analog = true;

            if( original_address.ValueType == AdvantechValueType.Analog )
            {
                try
                {
                    // XmlConvert parses with invariant rules, so "12.345" gives 12.345 regardless
                    // of the machine's culture, while text such as "12,345" fails and leaves
                    // analog true.
                    val_ana = XmlConvert.ToDouble( val.ToString() );
                    analog = false;
                }
                catch( Exception )
                {
                }
            }

            // A single reply updates every registered item polled with the same frame, not only
            // the one that triggered the read.
            for( int i = 0; i < m_registered_items.Count; i++ )
            {
                UpdaterItem item = m_registered_items[i];
                AdvantechHWAddress item_addr = null;
                if ( item.CommVariable != null)
                {
                    item_addr = item.CommVariable.CommunicationParameters as AdvantechHWAddress;
                    // Items match on station, command and outgoing delimiter; value type and
                    // acknowledgement settings are not compared.
                    if (item_addr != null && item_addr.StationNumber == original_address.StationNumber && item_addr.CommandOut == original_address.CommandOut && item_addr.DelimiterOut == original_address.DelimiterOut)
                    {
                        // response for us
                        if (item_addr.ValueType == AdvantechValueType.Digital)
                        {
                            // Digital items take the whole parsed byte as an integer, for example
                            // 165 from "A5".
                            if (!digital)
                            {
                                item.CommVariable.SetInt64Value(ValueSelection.PresentValue, val_dig, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformation);
                                continue;
                            }
                        }
                        else if (item_addr.ValueType == AdvantechValueType.Analog)
                        {
                            if (!analog)
                            {
                                item.CommVariable.SetDoubleValue(ValueSelection.PresentValue, val_ana, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformation);
                                continue;
                            }
                        }
                        else
                        {
                            // extract bit
                            if (!digital)
                            {
                                // D3 gives bit_num 3; with val_dig 165 the mask 1 << 3 = 8 gives
                                // 165 & 8 = 0, so false, while D2 gives 165 & 4 = 4, so true.
                                int bit_num = item_addr.ValueType - AdvantechValueType.D0;
                                bool b = ((val_dig & (1 << bit_num)) > 0);
                                item.CommVariable.SetBoolValue(ValueSelection.PresentValue, b, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformation);
                                continue;
                            }
                        }

                        // Reached by any matching item whose kind of value could not be parsed
                        // from this reply; its present value is marked Bad_NotConnected with a
                        // minimum timestamp.
                        item.CommVariable.SetValueData(ValueSelection.PresentValue, new RuntimeValueAttributes(DateTime.MinValue, ValueQuality.Bad_NotConnected));
                    }
                }
            }
        }

        /// <summary>
        /// Called only after WaitForWholeTelegram returned true, so m_read_buffer holds a reply
        /// starting with the response char and data_read counts its bytes.
        /// </summary>
        private void ParseAnswer( CommunicationVariable comm_var, AdvantechHWAddress ad_addr, int data_read )
        {
            int hd_len;
            // With the address in the reply, ">0112.345\r" has a 3-byte header and yields
            // "12.345"; without it, ">12.345\r" has a 1-byte header and yields the same text.
            if( ad_addr.ResponseWithAddr )
                hd_len = 3;
            else
                hd_len = 1;

            StringBuilder value = new StringBuilder( 16 );

            int cnt = 0;
            // Copies until the CR or the end of the received bytes, so a header longer than the
            // reply gives an empty value, which then fails both parses.
            while( hd_len + cnt < data_read && m_read_buffer[hd_len + cnt] != 0x0D )
            {
                value.Append( (char)m_read_buffer[hd_len + cnt] );
                cnt++;
            }

            // Items are updated before the acknowledgement is sent, so a failing acknowledgement
            // write cannot prevent the values from being stored.
            UpdateAllItems( comm_var, ad_addr, value );

            // The acknowledgement reuses the station characters but uses its own delimiter and
            // command, framed like a request; for '#', "01" and command "AK" it sends "#01AK\r".
            if( ad_addr.UseAckCmd )
            {
                m_write_buffer[0] = (byte)ad_addr.DelimiterAck;
                m_write_buffer[1] = (byte)ad_addr.StationNumber[0];
                m_write_buffer[2] = (byte)ad_addr.StationNumber[1];

                for( int i = 0; i < ad_addr.CommandAck.Length; ++i )
                    m_write_buffer[3 + i] = (byte)ad_addr.CommandAck[i];

                m_write_buffer[3 + ad_addr.CommandAck.Length] = 0x0D;
                // Nothing is read back after this write, so any reply to the acknowledgement is
                // discarded by ClearInput at the start of the next update.
                m_client_channel.Write( m_write_buffer, 0, 4 + ad_addr.CommandAck.Length );
                // nie sprawdzam co jest w odpowiedzi
            }
        }

        #region IClientUpdatesDriver Members
        /// <summary>
        /// One poll cycle: reopen the channel if needed, send the request frame, wait for the
        /// reply, then either parse it or raise OnCommunicationError with this item.
        /// </summary>
        public void UpdateItem( UpdaterItem item_to_update )
        {
            if( !m_client_channel.Opened )
            {
                // The one-second pause comes before each reopen attempt; a failed Open is
                // swallowed, and the request below is still attempted.
                System.Threading.Thread.Sleep( 1000 );
                try
                {
                    m_client_channel.Open();
                }
                catch( ClientDataUpdateChannelException )
                {
                }
            }

            CommunicationVariable comm_var = item_to_update.CommVariable;

            if( comm_var != null )
            {
                AdvantechHWAddress ad_addr = comm_var.CommunicationParameters as AdvantechHWAddress;

                // Discarding stale input first lets WaitForWholeTelegram treat the first byte it
                // reads as the start of this request's reply.
                m_client_channel.ClearInput();
                // tutaj używamy tylko komendy wyjściowej i ewentualnie CRC
                int write_length = PrepareTelegram( ad_addr );
                // With a null address PrepareTelegram returned 0, so no bytes are sent here.
                m_client_channel.Write( m_write_buffer, 0, write_length );

                int read_total = 0;
                // A timeout, a missing CR or a reply starting with a different character all count
                // as failure and raise the event instead of changing item values.
                if( WaitForWholeTelegram( out read_total, (byte)ad_addr.ResponseChar ) )
									ParseAnswer( comm_var, ad_addr, read_total);
								else if (m_event_communication_error != null)
									m_event_communication_error(this, item_to_update);
            }
        }


        /// <summary>
        /// Prepara proper telegram according to user's data to send buffer
        /// </summary>
        /// <param name="comm_var"></param>
        /// <param name="ad_addr"></param>
        /// <returns></returns>
        private int PrepareWriteTelegram( CommunicationVariable comm_var, AdvantechHWAddress ad_addr )
        {
            // %01#WA016
            RuntimeValueAttributes attrs;
            string data = "";

            // Bytes 0 to 2 (delimiter and station) are filled by WriteItem beforehand; this method
            // fills from offset 3 onward and returns the total frame length.
            if( ad_addr.ValueType == AdvantechValueType.Analog )
            {
                double d_data = comm_var.GetDouble( ValueSelection.WriteValue, out attrs, ValueTransformation.InverseTransformation );
                // The "00.000" pattern with invariant culture gives at least two integer digits
                // and exactly three decimals: 5.5 becomes "05.500", -5.5 becomes "-05.500",
                // 123.4567 becomes "123.457".
                data = String.Format( "{0}", d_data.ToString( "00.000", System.Globalization.CultureInfo.InvariantCulture ) );
            }
            else if( ad_addr.ValueType != AdvantechValueType.Digital )
            {
                // setting bit N = 1 - W1N01
                // setting bit N = 0 - W1N
                int bit = (int)ad_addr.ValueType - (int)AdvantechValueType.D0;
                bool val = comm_var.GetBool( ValueSelection.WriteValue, out attrs, ValueTransformation.InverseTransformation );
                // For D3 set to true the payload is "1301", and for D3 set to false it is "1300";
                // a Digital value type matches neither branch and sends an empty payload.
                data = String.Format( "1{0}0{1}", bit, val ? 1 : 0 );
            }

            int x = 0;
            for( x = 0; x < data.Length; ++x )
            {
                m_write_buffer[3 + x] = (byte)data[x];
            }

            //and end of msg
            m_write_buffer[3 + x] = 0x0D;

            // 3 header bytes plus the payload plus the CR; "#01" with "05.500" gives 3 + 6 + 1 =
            // 10 bytes.
            return 4 + x;
        }

        /// <summary>
        /// Returns true only when the module answers within one second with exactly two bytes
        /// starting with '&gt;'; any other answer raises OnCommunicationError and returns false.
        /// </summary>
        public bool WriteItem( UpdaterItem item_to_write )
        {
            CommunicationVariable comm_var;
            if( ( comm_var = item_to_write.CommVariable ) != null )
            {
                AdvantechHWAddress ad_addr = comm_var.CommunicationParameters as AdvantechHWAddress;

                if( ad_addr != null )
                {
                    // Write frames start with '#' whatever DelimiterOut holds, and the reply check
                    // below uses a fixed '>' rather than ResponseChar.
                    m_write_buffer[0] = (byte)'#'; // always
                    m_write_buffer[1] = (byte)ad_addr.StationNumber[0]; // transmit station number
                    m_write_buffer[2] = (byte)ad_addr.StationNumber[1];

                    int write_length = PrepareWriteTelegram( comm_var, ad_addr );

                    // Clearing input right before sending keeps leftovers from an earlier poll out
                    // of the two-byte reply check.
                    m_client_channel.ClearInput();
                    m_client_channel.Write( m_write_buffer, 0, write_length );

                    // it must change seq number
                    int data_read = m_client_channel.ReadBlock( m_read_buffer, 0, 2, TimeSpan.FromSeconds( 1.0 ) );

                    // OK means that data are written
                    if( !( data_read == 2 && m_read_buffer[0] == '>' ) )
                    {
                        // A short, empty or differently prefixed reply is reported with the item
                        // and the method returns false.
                        if( m_event_communication_error != null )
                            m_event_communication_error( this, item_to_write );
                    }
                    else
                        return true; // OK

                }
            }

            return false; // NOT OK
        }


        /// <summary>
        /// Both accessors are marked Synchronized, so adding and removing handlers lock on this
        /// driver instance and do not interleave.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError
        {
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            add
            {
                m_event_communication_error += value;
            }
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
            remove { m_event_communication_error -= value; }
        }

        /// <summary>
        /// Opens the channel once at start-up; a failure is reported through OnCommunicationError
        /// with a null item, and UpdateItem retries opening later.
        /// </summary>
        public void InitDriver( IDriverInitializationData init_data )
        {
            try
            {
                m_client_channel.Open();
            }
            catch( ClientDataUpdateChannelException )
            {
                if( m_event_communication_error != null )
                    m_event_communication_error( this, null );
            }
        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        public string DriverDescription
        {
            get { return "Advantech 4000 - Serial"; }
        }

        /// <summary>
        /// Only one fixed channel type identifier is accepted; any other channel type is rejected.
        /// </summary>
        public bool SupportsChannel( Guid channel_type_guid )
        {
            return channel_type_guid == new Guid( "2974506A-1C82-4423-ACA9-761A6629E2DE" );
        }

        /// <summary>
        /// Returns the registered items related to the given one, as a new array that is empty for
        /// relations other than OnDevice.
        /// </summary>
        public UpdaterItem[] GetRelatedItems( UpdaterItem item, ItemRelation relation )
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            AdvantechHWAddress item_addr = item.CommVariable.CommunicationParameters as AdvantechHWAddress;

            switch( relation )
            {
                case ItemRelation.OnDevice:
                    // OnDevice groups by station number alone, so analog, digital and bit items
                    // with different commands on the same module are all returned, including the
                    // item itself.
                    foreach( UpdaterItem item_iter in m_registered_items )
                    {
                        AdvantechHWAddress item_addr_i = item_iter.CommVariable.CommunicationParameters as AdvantechHWAddress;
                        if( item_addr_i != null )
                        {
                            // analog & digital
                            if( item_addr.StationNumber == item_addr_i.StationNumber )
                                list.Add( item_iter );
                        }
                    }
                    break;
            }

            UpdaterItem[] result = new UpdaterItem[list.Count];
            list.CopyTo( result );

            return result;
        }

        /// <summary>
        /// Stores the list reference itself, so items added to or removed from it later are seen by
        /// UpdateAllItems and GetRelatedItems.
        /// </summary>
        public void RegisterData( UpdaterItemsList items_list )
        {
            m_registered_items = items_list;
        }

        /// <summary>
        /// Parameters of another type produce a null result instead of an exception.
        /// </summary>
        public void SpecialFunction( ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params )
        {
            AdvantechSpecialInParameters advantech_in_params = in_params as AdvantechSpecialInParameters;
            if( advantech_in_params != null )
            {
                out_params = advantech_in_params.Respond();
            }
            else
            {
                out_params = null;
            }
        }

        /// <summary>
        /// Closes the channel only when one has been assigned; InitDriver or UpdateItem can open it
        /// again afterwards.
        /// </summary>
        public void StopDriver()
        {
            if( m_client_channel != null )
                m_client_channel.Close();
        }

        /// <summary>
        /// New variables receive default parameters: station "01", delimiter '#', empty command,
        /// analog value, reply starting with '&gt;'.
        /// </summary>
        public void CreateCommunicationParameters( CommunicationVariable variable )
        {
            if( variable != null )
                variable.CommunicationParameters = new AdvantechHWAddress();
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get { return m_client_channel; }
            set
            {
                // Any channel that is not a client channel, including null, is rejected with an
                // ArgumentException, so m_client_channel is never set to an unusable type by this
                // setter.
                if( ( value is IClientDataUpdateChannel ) == false )
                    throw new ArgumentException( "Advantech driver: Channel must implment IClientDataUpdateChannel" );
                else
                    m_client_channel = value as IClientDataUpdateChannel;
            }
        }

        /// <summary>
        /// This driver has no driver-level parameters: the getter always returns null and values
        /// assigned here are ignored.
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        public void LoadCommunicationParametersFromXML( CommunicationVariable variable, XmlReader comm_params_reader )
        {
            AdvantechHWAddress ad_comm_params = new AdvantechHWAddress();
            // Parameters are loaded into a new object before assignment, so the variable's earlier
            // parameters are replaced rather than merged.
            ad_comm_params.LoadCommunicationParametersFromXML( comm_params_reader );
            variable.CommunicationParameters = ad_comm_params;
        }
        /// <summary>
        /// Driver-level persistence reads and writes nothing, matching the absence of driver
        /// parameters.
        /// </summary>
        public void LoadFromXML( XmlReader reader ){}
        public void SaveToXML( XmlWriter writer ){}
        #endregion





    }
}

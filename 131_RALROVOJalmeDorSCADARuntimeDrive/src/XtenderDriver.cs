/*
 * Reads and writes device values over a framed binary protocol for the runtime's data-updating
 * layer, using a client channel that the host assigns through AssociatedChannel. A read runs
 * UpdateItem → BuildReadRequest → SendRequestAndReceiveResponse → ReceiveResponseTelegram →
 * UpdateCommunicationVariableFromBuffer. A write runs WriteItem → SetValueToCommBuffer or
 * SetCommVarToBuffer → BuildWriteRequest → the same send and receive pair. Every request is built
 * in the shared 512-byte m_WriteBuffer and every response lands in m_ReadBuffer, so calls on one
 * instance must not overlap. The response timeout and the pause between requests come from the
 * driver parameters, which LoadFromXML and SaveToXML persist, and failures reach subscribers
 * through OnCommunicationError.
 */
using System;
using System.Collections;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Xtender
{
    /// <summary>
    /// Ovladac pro Studer Xtender
    /// </summary>
    public class XtenderDriver : IClientUpdatesDriver
    {
        /// <summary>
        /// No asynchronous work is ever started, so there is nothing to cancel.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs UpdateItem synchronously to the end and only then returns an already completed
        /// task, so the caller blocks for the whole exchange including the pause.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// Also blocks for the whole write, which is two request and response exchanges; the task
        /// result is the success flag from WriteItem.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new XtenderDriverParameters();
        public string DefaultName => "xtenderDriver";
        /// <summary>
        /// Persistence goes through the legacy XML adapter, which calls back into LoadFromXML and
        /// SaveToXML below.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// Returns the same fixed GUID as DriverGuid.
        /// </summary>
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Iplementace IClientUpdatesDriver
        /// <summary>
        /// GUID ovladace
        /// </summary>
        public static readonly Guid DriverGUID = new Guid( "0BA66BB6-931B-4204-93E8-13B46DFB4058" );
        /// <summary>
        /// Vlastni komunikacni parametry ovladace
        /// </summary>
        private XtenderDriverParameters m_DriverParameters = null;
        /// <summary>
        /// Kanalovy objekt komunikace s HW
        /// </summary>
        private IClientDataUpdateChannel m_ClientChannel = null;
        /// <summary>
        /// Registrovane polozky
        /// </summary>
        UpdaterItemsList m_RegisteredItems = null;
        #endregion

        #region Instancni promenne
        /// <summary>
        /// Buffer teleramu pro cteni
        /// </summary>
        public byte[] m_ReadBuffer = new byte[512];
        /// <summary>
        /// Buffer telegramu pro zapis
        /// </summary>
        public byte[] m_WriteBuffer = new byte[512];
        #endregion

        #region Konstruktory
        /// <summary>
        /// Konstruktor objektu Driver
        /// </summary>
        public XtenderDriver()
        {
            // Defaults exist from construction, so SaveToXML and the timeout and pause reads work
            // even if no parameters are ever loaded or assigned.
            m_DriverParameters = new XtenderDriverParameters();
        }
        #endregion

        #region Publikum
        /// <summary>
        /// Zapisuje hodnotu do zarizeni s chybou zarizeni
        /// </summary>
        /// <param name="itemToWrite">Polozka, kterou je treba zapsat do zarizeni</param>
        public bool WriteItem( UpdaterItem itemToWrite )
        {
            // Needs AssociatedChannel to be set first, because every path, including the catch
            // block, uses m_ClientChannel.
            try
            {
                // pokud nemame kanal, zkusime ho vytvorit nebo otevrit
                if ( !m_ClientChannel.Opened )
                {
                    // Reopens the channel when a failure or StopDriver has closed it, and clears
                    // input so that stale bytes are not taken as the start of the next response
                    // header.
                    m_ClientChannel.Open();
                    m_ClientChannel.ClearInput();
                    if ( m_ClientChannel.PortMonitorActive )
                        m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "WriteItem: Channel reopened." ) ) );
                }

                // The 'as' cast yields null for parameters of another type; the first member
                // access then throws, and the catch below reports it as a communication error.
                XtenderHWAddress address = itemToWrite.CommVariable.CommunicationParameters as XtenderHWAddress;

                // Diagnostic events are built only while a port monitor is listening, so tracing
                // costs nothing otherwise.
                if ( m_ClientChannel.PortMonitorActive )
                {
                    m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "Processing variable: {0} ObjId = {1} DataFormat = {2} IsWritableParameter = {3}",
                        itemToWrite.CommVariable.Name, address.ObjectId, address.DataFormat, address.IsWritableParameter ) ) );
                    m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( "Setting parametr 1550 to false" ) );
                }

                // Nastavime 1550 na false
                SetValueToCommBuffer( m_WriteBuffer, 24, XtenderDataFormat.Bool, false );
                // The value byte must already be at offset 24 before BuildWriteRequest runs,
                // because its body CRC covers it. A Bool is one byte, so the frame is 14 + 10 + 1
                // + 2 = 27 bytes, sent to object 1550 on the same device address.
                int requestLength = this.BuildWriteRequest( address.Address, 1550, this.GetDataTypeLength( XtenderDataFormat.Bool ) );

                // If this first step fails, the write stops here, so the variable's value is sent
                // only after object 1550 has acknowledged false.
                if ( !this.SendRequestAndReceiveResponse( itemToWrite, requestLength ) )
                    return false;

                if ( m_ClientChannel.PortMonitorActive )
                    m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( "Writing variable" ) );

                // The value is placed at offset 24 first for the same CRC reason. The length then
                // follows the variable's own format; for example, Float gives 10 + 4 = 14 data
                // bytes and a 30-byte frame.
                this.SetCommVarToBuffer( 24, this.m_WriteBuffer, itemToWrite.CommVariable, address.DataFormat );
                requestLength = this.BuildWriteRequest( address.Address, address.ObjectId, this.GetDataTypeLength( address.DataFormat ) );

                // A failure here has already been retried three times and reported by
                // SendRequestAndReceiveResponse.
                if ( !this.SendRequestAndReceiveResponse( itemToWrite, requestLength ) )
                    return false;

                return true;
            }
            catch ( Exception exc )
            {
                // Input is cleared only while the channel is open, so an exception thrown by Open
                // itself does not trigger a second one here.
                if ( m_ClientChannel.Opened )
                    m_ClientChannel.ClearInput();

                // Logged whether or not a port monitor is active, unlike the trace messages in the
                // try block.
                m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "WriteItem: Unhandled exception {0}", exc.Message ) ) );

                // Subscribers receive the item so they can react per variable; the false return
                // tells the caller that the write did not complete.
                if ( OnCommunicationError != null )
                    OnCommunicationError( this, itemToWrite );

                return false;
            }
        }
        /// <summary>
        /// Aktualizuje polozky provozni databaze aktualni hodnotou v zarizeni
        /// </summary>
        /// <param name="itemToUpdate">Polozka, kterou je treba aktualizovat</param>
        public void UpdateItem( UpdaterItem itemToUpdate )
        {
            // Same reopen and exception handling as WriteItem, but failures are signalled only
            // through the event because there is no return value.
            try
            {
                // pokud nemame kanal, zkusime ho vytvorit nebo otevrit
                if ( !m_ClientChannel.Opened )
                {
                    m_ClientChannel.Open();
                    m_ClientChannel.ClearInput();
                    // Unlike in WriteItem, the reopen message is raised even when no port monitor
                    // is active.
                    m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "UpdateItem: Channel reopened." ) ) );
                }

                XtenderHWAddress address = itemToUpdate.CommVariable.CommunicationParameters as XtenderHWAddress;

                if ( m_ClientChannel.PortMonitorActive )
                    m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "UpdateItem: {0} ObjId = {1} DataFormat = {2}", itemToUpdate.CommVariable.Name, address.ObjectId, address.DataFormat ) ) );

                // pokud se jedna o zapis parametru, pak pouze vratime aktualni hodnotu promenne
                if ( address.IsWritableParameter )
                {
                    RuntimeValueAttributes valueRtAttributes;
                    // Writable parameters are never polled. The current engineering value is read
                    // with the transformation applied and stored back untransformed with the same
                    // attributes, which refreshes the variable without any device traffic.
                    object val = itemToUpdate.CommVariable.GetValue( ValueSelection.EngineeringValue, out valueRtAttributes, ValueTransformation.Transformation );
                    itemToUpdate.CommVariable.SetValue( ValueSelection.EngineeringValue, val, valueRtAttributes, ValueTransformation.None );
                    if ( m_ClientChannel.PortMonitorActive )
                        m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( "UpdateItem: Update skipped. Read/Only variable." ) );
                    // Returning here also skips the pause, so writable parameters do not slow the
                    // polling cycle.
                    return;
                }

                // Execution reaches this point only when IsWritableParameter is false, so read
                // requests always use object type 1 and property id 1.
                int requestLength = this.BuildReadRequest( address.Address, address.ObjectId, address.IsWritableParameter );
                
                // The value is taken only when the response passed every check, and the pause
                // after this step runs whether or not it succeeded.
                if ( this.SendRequestAndReceiveResponse( itemToUpdate, requestLength ) )
                    this.UpdateCommunicationVariableFromBuffer( 24, this.m_ReadBuffer, itemToUpdate.CommVariable, address.DataFormat );
                // pauza mezi pozadavky
                System.Threading.Thread.Sleep( (int)this.m_DriverParameters.PauseBetweenRequests );
            }
            catch ( Exception exc )
            {
                if ( m_ClientChannel.Opened )
                    m_ClientChannel.ClearInput();
                m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "UpdateItem: Unhandled exception {0}", exc.Message ) ) );
                if ( OnCommunicationError != null )
                    OnCommunicationError( this, itemToUpdate );
            }
        }
        /// <summary>
        /// Inicializuje ovladac
        /// </summary>
        /// <param name="init_data">Parametry inicializace</param>
        public void InitDriver( IDriverInitializationData init_data )
        {
            // The channel is opened once here; later calls reopen it only if it has been closed
            // since.
            try
            {
                // kanal musi byt otevren z duvodu moznosti existence ve dvou instancich (Collector a Client). V Openu je inkrement a dekrement
                // open/close
                m_ClientChannel.Open();
                // Clearing after the open discards bytes already waiting, so the first read starts
                // at a frame boundary.
                m_ClientChannel.ClearInput();
            }
            catch ( ClientDataUpdateChannelException )
            {
                // Reports with a null item because no variable is involved; other exception types
                // reach the caller.
                if ( OnCommunicationError != null )
                    OnCommunicationError( this, null );
            }
        }
        /// <summary>
        /// GUID typu driveru
        /// </summary>
        public Guid DriverGuid
        {
            // Same value as TypeId.
            get { return DriverGUID; }
        }
        /// <summary>
        /// Vraci seznam polozek s vazbami ve stejnem driveru 
        /// </summary>
        /// <param name="item">Polozka, pro kterou se hledaji polozky</param>
        /// <param name="relation">Pozadavek na koho se odkazovani hleda</param>
        /// <returns>Seznam polozek vyhovujicich specifikaci</returns>
        public UpdaterItem[] GetRelatedItems( UpdaterItem item, ItemRelation relation )
        {
            // Works only after RegisterData has supplied the list that is iterated below.
            ArrayList resultedList = new ArrayList();     // vysledny seznam polozek

            // The search key is the device address alone; object id and format are ignored.
            XtenderHWAddress searchFor = item.CommVariable.CommunicationParameters as XtenderHWAddress;
            for ( int i = 0; i < m_RegisteredItems.Count; i++ )
            {
                switch ( relation )
                {
                    case ItemRelation.Consumers:
                        {
                            UpdaterItem foundItem = m_RegisteredItems[i];
                            XtenderHWAddress foundAddress = foundItem.CommVariable.CommunicationParameters as XtenderHWAddress;
                            // Every registered variable on the same device matches, including the
                            // queried item itself when it is registered.
                            if ( foundAddress.Address == searchFor.Address )
                            {
                                resultedList.Add( foundItem );
                            }
                        }
                        break;
                    // Providers and any other relation add nothing, so the result is an empty
                    // array rather than null.
                    case ItemRelation.Providers:
                    default:
                        break;
                }
            }

            // Prevedeme objekt na list
            UpdaterItem[] resultedItems = new UpdaterItem[resultedList.Count];
            // Copies the untyped ArrayList into the typed array that the interface returns.
            resultedList.CopyTo( resultedItems );

            return resultedItems;
        }
        /// <summary>
        /// Vraci true, pokud ovladac podporuje dany typ kanalu
        /// </summary>
        /// <param name="channel_type_guid">GUID typu kanalu, ktereho se ovladac pta</param>
        public bool SupportsChannel( Guid channel_type_guid )
        {

            // Accepts exactly one channel type, identified by this fixed GUID; any other GUID
            // returns false.
            return ( channel_type_guid == new Guid( "2974506A-1C82-4423-ACA9-761A6629E2DE" ) );
        }
        /// <summary>
        /// Registruje data ovladace s jejich vazbami na .NET Framework
        /// </summary>
        /// <param name="items_list">Registrovane polozky</param>
        public void RegisterData( UpdaterItemsList items_list )
        {
            // Stored for GetRelatedItems, which walks it on every call.
            m_RegisteredItems = items_list;
        }        
        /// <summary>
        /// Zastavuje ovladac
        /// </summary>
        public void StopDriver()
        {
            // Does nothing when no channel was ever assigned; after Close, the next UpdateItem or
            // WriteItem reopens the channel.
            if ( m_ClientChannel != null )
                m_ClientChannel.Close();
        }
        /// <summary>
        /// Udalost - detekovana chyba komunikace. Da se vyuzit k Failover metodam. Invokator udalosti je IClientUpdatesDriver. Druhy parametr je adresa promenne, na ktere nastala chyba.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;
        /// <summary>
        /// Vytvari a svaze pridruzeny comunication parameter s danou promennou
        /// </summary>
        /// <param name="variable">Promenna, ke ktere se ma parameter vytvorit</param>
        public void CreateCommunicationParameters( CommunicationVariable variable )
        {
            // A null variable is ignored; otherwise any existing parameters are replaced with a
            // default address object.
            if ( variable != null )
                variable.CommunicationParameters = ( ICommunicationParameters )new XtenderHWAddress();
        }
        /// <summary>
        /// Vraci a nastavuje kanalovy objekt, ktery provadi komunikaci s HW. Muze se nastavit pouze pokud driver nema prirazen klientovsky kanal
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // ovladac potrebuje klientsky kanal
                if ( value is IClientDataUpdateChannel )
                    m_ClientChannel = value as IClientDataUpdateChannel;
                else
                    throw new ArgumentException( "Xtender driver: Channel must implement IClientDataUpdateChannel" );
            }
        }
        /// <summary>
        /// Vykonava vyhrazene operace driveru
        /// </summary>
        /// <param name="in_params">Vstupni data</param>
        /// <param name="out_params">Vystupni data</param>
        public void SpecialFunction( ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params )
        {
            // The out parameter must be assigned; null means no special function produced a
            // result.
            out_params = null;      // xtender driver nema zadne specialni funkce
        }
        /// <summary>
        /// Text popisu ovladace pro potreby zobrazeni v Browseru
        /// </summary>
        public string DriverDescription
        {
            get { return "Studer inverters - Xtender protocol"; }
        }

        #endregion

        #region Publikum Driver Persistence
        /// <summary>
        /// parametry ovladace
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;       // Vracime objekt
            }
            set
            {
                // Parameters of any other type become null through the 'as' cast; SaveToXML then
                // substitutes defaults.
                m_DriverParameters = value as XtenderDriverParameters;
            }
        }
        /// <summary>
        /// Naplni parametry ovladace ze vstupiho streamu
        /// </summary>
        /// <param name="reader">xml reader, ktery cte xml serializaci</param>
        public void LoadFromXML( XmlReader reader )
        {
            // Starts from defaults, so elements missing from the XML keep their default values.
            m_DriverParameters = new XtenderDriverParameters();		// Shared Communication Parameters Class
            // Driver parameters are XML Serialized Shared methods. DriverParams tells that WCs will be serialized too
            while ( Auxiliary.ReadAndMoveToContent( reader ) )
            {
                // Only non-empty start elements are read; every other node goes straight to the
                // end check below.
                if ( reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement )
                {
                    // Unknown element names are ignored.
                    switch ( reader.LocalName )
                    {
                        case "ResponseTimeout":
                            try
                            {
                                // Non-numeric text or a value outside 0..65535 throws in
                                // XmlConvert, and the empty catch keeps the default; for example,
                                // '70000' leaves ResponseTimeout unchanged.
                                m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16( reader.ReadString() );
                            }
                            catch { }
                            break;
                        case "SourceAddress":
                            try
                            {
                                m_DriverParameters.SourceAddress = XmlConvert.ToUInt16( reader.ReadString() );
                            }
                            catch { }
                            break;
                        case "PauseBetweenRequests":
                            try
                            {
                                m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16( reader.ReadString() );
                            }
                            catch { }
                            break;
                    }
                }

                // Stops at the closing DriverParams element; the loop also ends when
                // Auxiliary.ReadAndMoveToContent returns false.
                if ( reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement )
                    break;
            }
        }
        /// <summary>
        /// zapise parametry ovladace do vystupniho streamu
        /// </summary>
        /// <param name="writer">xml writer, ktery slouzi k serializaci hodnot do xml</param>
        public void SaveToXML( XmlWriter writer )
        {
            // A null parameter object is replaced so that all three elements are always written.
            if ( m_DriverParameters == null )
                m_DriverParameters = new XtenderDriverParameters();

            // Element names match the ones LoadFromXML reads, so saving and then loading restores
            // all three values.
            writer.WriteElementString( "ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString() );
            writer.WriteElementString( "PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString() );
            writer.WriteElementString( "SourceAddress", m_DriverParameters.SourceAddress.ToString() );
        }
        /// <summary>
        /// Nacita komunikacni parametry z xml 
        /// </summary>
        /// <param name="variable">Promenna, ke ktere se ma komunikacni parametr priradi</param>
        /// <param name="comm_params_reader">xml vstup, nese komunikacni parametry</param>
        public void LoadCommunicationParametersFromXML( CommunicationVariable variable, XmlReader comm_params_reader )
        {
            // A fresh address is parsed from the XML and replaces whatever parameters the variable
            // held before.
            XtenderHWAddress hwAddress = new XtenderHWAddress();
            hwAddress.LoadCommunicationParametersFromXML( comm_params_reader );
            variable.CommunicationParameters = hwAddress;
        }
        #endregion

        #region privatni metody

        /// <summary>
        /// Odesle pozadavek a prevezme odpoved
        /// </summary>
        /// <param name="updaterItem">Updater item pri pripadne chybe k oznameni pres OnCommunicationError, pokud je null, neposila se</param>
        /// <param name="requestLength">Delka pozadavku</param>
        /// <returns></returns>
        private bool SendRequestAndReceiveResponse( UpdaterItem updaterItem, int requestLength )
        {
            // Makes up to three attempts (i = 0, 1, 2), resending the same frame from
            // m_WriteBuffer each time, so the buffer must stay untouched until this method
            // returns.
            int i = 0;
            string message = string.Empty;
            do
            {
                if ( m_ClientChannel.PortMonitorActive )
                    m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "Attempt {0}.", i ) ) );

                // Sends exactly requestLength bytes, which is the value the Build methods return.
                m_ClientChannel.Write( this.m_WriteBuffer, 0, requestLength );

                // A true result returns at once; any failure is traced and followed by the pause
                // before the next attempt.
                if ( !this.ReceiveResponseTelegram( out message ) )
                {
                    // musime promazat vstupni buffer, aby se do nej napsala correct response data a pak se i can cist v konstantim for-cyklu
                    m_ClientChannel.ClearInput();
                    if ( m_ClientChannel.PortMonitorActive )
                        m_ClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( message ) );
                }
                else
                    return true;
                // pauza mezi pozadavky
                System.Threading.Thread.Sleep( (int)this.m_DriverParameters.PauseBetweenRequests );
                // A pause follows every failed attempt, including the third, before the error is
                // raised.
                i++;
            } while ( i < 3 );
            // Raised once after the last attempt, not once per attempt; with a null item,
            // subscribers receive null.
            if ( OnCommunicationError != null )
                OnCommunicationError( this, updaterItem );
            return false;
        }

        /// <summary>
        /// Prijme odpoved
        /// </summary>
        /// <param name="message">Sdeli messaga chyby v pripade neuspechu</param>
        /// <returns>True in the case of succees</returns>
        private bool ReceiveResponseTelegram( out string message )
        {
            // Reads the fixed 14-byte header first: start byte, flags, two 4-byte addresses,
            // 2-byte data length and 2-byte header CRC.
            int bytesRead = m_ClientChannel.ReadBlock( this.m_ReadBuffer, 0, 14, TimeSpan.FromMilliseconds( m_DriverParameters.ResponseTimeout )
                );
            if ( bytesRead != 14 )
            {
                message = string.Format( "ReceiveResponseTelegram: Cannot receive header. Response timeout. Expected {0} bytes. Received {1}.", 14, bytesRead );
                return false;
            }

            UInt16 crc = GetUInt16FromBuffer( this.m_ReadBuffer, 12 );
            // The header CRC covers bytes 1..11, everything from the flags byte to the length
            // field; the start byte is not checked.
            UInt16 calculatedCrc = this.CalculateCrc( 1, 11, this.m_ReadBuffer );
            if ( crc != calculatedCrc )
            {
                message = string.Format( "ReceiveResponseTelegram: Incorrect CRC of header. Expected {0:X4}. Received {1:X4}.", crc, calculatedCrc );
                return false;
            }

            // The responder's address at offset 2 must equal the destination the request was sent
            // to, which is offset 6 of the write buffer.
            UInt32 dstAddress = GetUInt32FromBuffer( this.m_ReadBuffer, 2 );
            UInt32 expectetDstAdddress = GetUInt32FromBuffer( this.m_WriteBuffer, 6 );
            if ( dstAddress != expectetDstAdddress )
            {
                message = string.Format( "ReceiveResponseTelegram: Wrong device address. Expected {0}. Received {1}.", expectetDstAdddress, dstAddress );
                return false;
            }

            // Offset 6 of the response must be 1, the source address that BuildTelegramHeader
            // always puts into requests.
            UInt32 srcAddress = GetUInt32FromBuffer( this.m_ReadBuffer, 6 );
            if ( srcAddress != 1 )
            {
                message = string.Format( "ReceiveResponseTelegram: Wrong destination address. Expected 1. Received {0}.", srcAddress );
                return false;
            }

            UInt16 dataLength = GetUInt16FromBuffer( this.m_ReadBuffer, 10 );
            // With a 512-byte buffer, the largest accepted data part is 496 bytes, which leaves
            // room for the 14-byte header and the 2-byte CRC.
            if ( 14 + dataLength + 2 > this.m_ReadBuffer.Length )
            {
                message = string.Format( "ReceiveResponseTelegram: Data part too long. Maximum {0} bytes. Received {1}.", this.m_ReadBuffer.Length - 16, dataLength );
                return false;
            }

            // Reads the data part and its trailing CRC just after the header; for example, a
            // 14-byte data part means 16 more bytes into offsets 14..29.
            bytesRead = m_ClientChannel.ReadBlock( this.m_ReadBuffer, 14, dataLength + 2, TimeSpan.FromMilliseconds( m_DriverParameters.ResponseTimeout ) );
            if ( bytesRead != dataLength + 2 )
            {
                message = string.Format( "ReceiveResponseTelegram: Cannot receive data part. Response timeout. Expected {0} bytes. Received {1}.", dataLength + 2, bytesRead );
                return false;
            }

            crc = GetUInt16FromBuffer( this.m_ReadBuffer, 14 + dataLength );
            // The body CRC covers only the data part, starting at offset 14; its own two bytes
            // follow at 14 + dataLength.
            calculatedCrc = CalculateCrc( 14, dataLength, this.m_ReadBuffer );
            if ( crc != calculatedCrc )
            {
                message = string.Format( "ReceiveResponseTelegram: Incorrect CRC of frame body. Expected {0:X4}. Received {1:X4}.", crc, calculatedCrc );
                return false;
            }

            // Bit 0 of the response flags marks an error, and the error code then sits where a
            // value would, at offset 24.
            if ( ( m_ReadBuffer[ 14 ] & 0x01 ) == 0x01 )
            {
                ushort errCode = this.GetUInt16FromBuffer( this.m_ReadBuffer, 24 );
                message = string.Format( "ReceiveResponseTelegram: Error. " + this.ParseError( errCode ) );
                return false;
            }

            // Bit 1 must be set for the frame to count as a response.
            if ( ( m_ReadBuffer[ 14 ] & 0x02 ) != 0x02 )
            {
                message = "ReceiveResponseTelegram: Response flag isn't set.";
                return false;
            }

            // Object type, object id and property id must echo the request, so a late reply to an
            // earlier request is rejected instead of being taken as this request's value.
            if ( GetUInt16FromBuffer( this.m_ReadBuffer, 16 ) != GetUInt16FromBuffer( this.m_WriteBuffer, 16 ) )
            {
                message = "ReceiveResponseTelegram: Object type in response doesn't match to request (Int16 on offset 16).";
                return false;
            }
            if ( GetUInt32FromBuffer( this.m_ReadBuffer, 18 ) != GetUInt32FromBuffer( this.m_WriteBuffer, 18 ) )
            {
                message = "ReceiveResponseTelegram: ObjectId in response doesn't match to request. (Int32 on offset 18)";
                return false;
            }
            if ( GetUInt16FromBuffer( this.m_ReadBuffer, 22 ) != GetUInt16FromBuffer( this.m_WriteBuffer, 22 ) )
            {
                message = "ReceiveResponseTelegram: PropertyId in response doesn't match to request. (Int16 on offset 22)";
                return false;
            }

            message = "ReceiveResponseTelegram: No error";
            return true;
        }

        /// <summary>
        /// Vyplni zahlavi telegramu
        /// </summary>
        /// <param name="destAddress">Adresa zarizeni</param>
        /// <param name="dataLength">Delka datove casti</param>
        private void BuildTelegramHeader( UInt32 destAddress, UInt16 dataLength )
        {
            // Header layout: start byte, a zero flags byte, source address 1 at offset 2,
            // destination at offset 6, data length at 10, and the header CRC at 12, all
            // little-endian.
            this.m_WriteBuffer[ 0 ] = 0xAA;         // start byte je vzdy 0xAA
            this.m_WriteBuffer[ 1 ] = 0x00;
            SetUInt32ToBuffer( this.m_WriteBuffer, 2, 1 );           // src_addr - ma byt 1
            SetUInt32ToBuffer( this.m_WriteBuffer, 6, destAddress );     // dst_addr je adresa zarizeni
            SetUInt16ToBuffer( this.m_WriteBuffer, 10, dataLength ); // delka datove casti ma offset 10
            // The CRC is computed last because it covers bytes 1..11, which are written above.
            SetUInt16ToBuffer( this.m_WriteBuffer, 12, CalculateCrc( 1, 11, this.m_WriteBuffer ) );
        }

        /// <summary>
        /// Vytvori request typu Read Parameter
        /// </summary>
        /// <param name="destAddress">Adresa zarizeni</param>
        /// <param name="objectId">ObjectId ve tvaru MCCCMMM</param>
        /// <param name="isParameter">True, pokud se cte parametr</param>
        /// <returns>Dela zpravy</returns>
        private int BuildReadRequest( UInt32 destAddress, UInt32 objectId, bool isParameter )
        {
            // The data part is always 10 bytes (flags, service id, object type, object id,
            // property id), so the frame is 14 + 10 + 2 = 26 bytes.
            this.BuildTelegramHeader( destAddress, 10 );

            this.m_WriteBuffer[ 14 ] = 0;                                   // flags
            this.m_WriteBuffer[ 15 ] = 1;                                   // service id = read property

            UInt16 objectType = ( UInt16 )( isParameter ? 2 : 1 );                       // parametr = 2
            SetUInt16ToBuffer( this.m_WriteBuffer, 16, objectType );        // object type

            SetUInt32ToBuffer( this.m_WriteBuffer, 18, objectId );          // object id ve tvaru MCCCMMM
            UInt16 propertyId = ( UInt16 )( isParameter ? 5 : 1 );  // 1 web value, 5 final value
            SetUInt16ToBuffer( this.m_WriteBuffer, 22, propertyId );        // property id

            // The body CRC over offsets 14..23 goes at offset 24, the same place where a write
            // request carries its value.
            SetUInt16ToBuffer( this.m_WriteBuffer, 24, this.CalculateCrc( 14, 10, this.m_WriteBuffer ) );       // CRC

            return 26;
        }

        /// <summary>
        /// Vytvori request typu Write Property
        /// </summary>
        /// <param name="destAddress">Adresa zarizeni</param>
        /// <param name="objectId">ObjectId ve tvaru MCCCMMM</param>
        /// <param name="valueLength">Delka zapisovane hodnoty</param>
        /// <returns></returns>
        private int BuildWriteRequest( UInt32 destAddress, UInt32 objectId, UInt16 valueLength )
        {
            // The data length includes the value, for example 12 for a 2-byte Int16, giving a
            // 28-byte frame. The caller must already have placed the value at offset 24, because
            // only the CRC after it is written here.
            BuildTelegramHeader( destAddress, ( UInt16 )( 10 + valueLength ) );

            m_WriteBuffer[ 14 ] = 0;                                   // flags
            m_WriteBuffer[ 15 ] = 2;                                   // service id = write property
            SetUInt16ToBuffer( m_WriteBuffer, 16, 2 );         // object type - VarParameter

            this.SetUInt32ToBuffer( this.m_WriteBuffer, 18, objectId );          // object id ve tvaru MCCCMMM
            SetUInt16ToBuffer( this.m_WriteBuffer, 22, 5 );         // property id = 5 nase finální hodnota ve formátu definovaném v datasheetu

            // dalsi data je value (bajty)
            SetUInt16ToBuffer( this.m_WriteBuffer, 24 + valueLength, this.CalculateCrc( 14, 10 + valueLength, this.m_WriteBuffer ) );     // CRC

            // The returned length counts the header, the ten service bytes, the value and the CRC.
            return 26 + valueLength;
        }

        /// <summary>
        /// Zapise hodnotu z variable do bufferu
        /// </summary>
        /// <param name="offset">Pozice v bufferu, kam teklo zapsat</param>
        /// <param name="buffer">Buffer, kam se to ma zapsat</param>
        /// <param name="commVar">Promenna z ktere to ma vzit</param>
        /// <param name="dataFormat">Datovy typ pro prevod</param>
        private void SetCommVarToBuffer( int offset, byte[] buffer, CommunicationVariable commVar, XtenderDataFormat dataFormat )
        {
            // Values are taken as engineering values with the transformation applied and narrowed
            // to the wire width. Integer casts keep only the low bits; for example, 70000 as Int16
            // becomes 4464.
            RuntimeValueAttributes valueRtAttributes;
            switch ( dataFormat )
            {
                case XtenderDataFormat.Float:
                    SetFloatToBuffer( buffer, offset, ( float )commVar.GetDouble( ValueSelection.EngineeringValue, out valueRtAttributes, ValueTransformation.Transformation ) );
                    break;

                case XtenderDataFormat.Int16:
                case XtenderDataFormat.Enum:
                    SetUInt16ToBuffer( buffer, offset, ( UInt16 )commVar.GetInt64( ValueSelection.EngineeringValue, out valueRtAttributes, ValueTransformation.Transformation ) );
                    break;
                case XtenderDataFormat.Int32:
                    SetUInt32ToBuffer( buffer, offset, ( UInt32 )commVar.GetInt64( ValueSelection.EngineeringValue, out valueRtAttributes, ValueTransformation.Transformation ) );
                    break;

                case XtenderDataFormat.Bool:
                    // A Bool takes one byte: 1 for true, 0 for false.
                    buffer[ offset ] = ( byte )( commVar.GetBool( ValueSelection.EngineeringValue, out valueRtAttributes, ValueTransformation.Transformation ) ? 1 : 0 );
                    break;

                default:
                    // Unsupported formats throw, and the callers' catch blocks turn this into a
                    // communication error.
                    throw new ArgumentException( "Not supported data type: " + dataFormat.ToString() );
            }
        }

        /// <summary>
        /// Zapise tuto hodnotu na sem danou pozici v bufferu po preklopeni bytu, pokud je to nutne
        /// </summary>
        /// <param name="buffer">Buffer, kam se zapsat</param>
        /// <param name="offset">Offset kam se zapsat</param>
        /// <param name="dataFormat">Datovy typ</param>
        /// <param name="value">Hodnota v originalnim formatu</param>
        private void SetValueToCommBuffer( byte[] buffer, int offset, XtenderDataFormat dataFormat, object value )
        {
            // The boxed value must match the format exactly, because unboxing to another type
            // throws InvalidCastException: Int16 and Enum need a boxed Int16, and Int32 needs a
            // boxed Int32.
            switch ( dataFormat )
            {
                case XtenderDataFormat.Bool:
                    buffer[ offset ] = ( byte )( ( bool )value ? 1 : 0 );
                    break;

                case XtenderDataFormat.Float:
                    SetFloatToBuffer( buffer, offset, ( float )value );
                    break;

                case XtenderDataFormat.Int32:
                    // Signed values go out in two's complement; for example, -1 becomes FF FF FF
                    // FF.
                    SetUInt32ToBuffer( buffer, offset, ( UInt32 )( Int32 )value );
                    break;

                case XtenderDataFormat.Int16:
                case XtenderDataFormat.Enum:
                    SetUInt16ToBuffer( buffer, offset, ( UInt16 )( Int16 )value );
                    break;

                default:
                    throw new ArgumentException( "Not supported data type: " + dataFormat.ToString() );
            }
        }

        /// <summary>
        /// Vraci delku datoveho typu v bajtech
        /// </summary>
        /// <param name="dataFormat">Datovy typ</param>
        /// <returns>Delka datoveho typu v bajtech</returns>
        private UInt16 GetDataTypeLength( XtenderDataFormat dataFormat )
        {
            // These lengths must match the widths the Set methods write, because BuildWriteRequest
            // uses them for the data length and the CRC position.
            switch ( dataFormat )
            {
                case XtenderDataFormat.Bool:
                    return 1;

                case XtenderDataFormat.Int32:
                case XtenderDataFormat.Float:
                    return 4;

                case XtenderDataFormat.Int16:
                case XtenderDataFormat.Enum:
                    return 2;

                default:
                    throw new ArgumentException( "Not supported data type: " + dataFormat.ToString() );
            }
        }

        /// <summary>
        /// Aktualizuje promennou z hodnoty v bufferu
        /// </summary>
        /// <param name="offset">Od jake pozice v bufferu to ma cist</param>
        /// <param name="buffer">Buffer z ktereho se to ma cist</param>
        /// <param name="commVar">Promenna, kterou je treba aktualizovat</param>
        private void UpdateCommunicationVariableFromBuffer( int offset, byte[] buffer, CommunicationVariable commVar, XtenderDataFormat dataFormat )
        {
            // Stores into the raw value with no transformation and marks it current and good.
            // Integers are read as signed, so 0xFFFF as Int16 gives -1.
            switch ( dataFormat )
            {
                case XtenderDataFormat.Float:
                    float floatValue = this.GetFloatFromBuffer( buffer, offset );
                    commVar.SetDoubleValue( ValueSelection.RawValue, floatValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.None );
                    break;

                case XtenderDataFormat.Int16:
                case XtenderDataFormat.Enum:
                    Int16 int16Value = ( Int16 )GetUInt16FromBuffer( buffer, offset );
                    commVar.SetInt64Value( ValueSelection.RawValue, ( Int64 )int16Value, RuntimeValueAttributes.NowAndGood, ValueTransformation.None );
                    break;

                case XtenderDataFormat.Int32:
                    Int32 int32Value = ( Int32 )this.GetUInt32FromBuffer( buffer, offset );
                    commVar.SetInt64Value( ValueSelection.RawValue, ( Int64 )int32Value, RuntimeValueAttributes.NowAndGood, ValueTransformation.None );
                    break;

                case XtenderDataFormat.Bool:
                    // Any non-zero byte reads as true.
                    commVar.SetBoolValue( ValueSelection.RawValue, buffer[ offset ] != 0, RuntimeValueAttributes.NowAndGood, ValueTransformation.None );
                    break;

                default:
                    throw new ArgumentException( "Not supported data type: " + dataFormat.ToString() );
            }
        }

        /// <summary>
        /// Vypocita XTENDER protocol CRC
        /// </summary>
        /// <param name="offset">Offset prvniho znaku, pro ktery se bude CRC pocitat</param>
        /// <param name="length">Delka v bajtech</param>
        /// <param name="buffer">Buffer s daty</param>
        /// <returns>CRC v reprezentaci UInt16</returns>
        private UInt16 CalculateCrc( int offset, int length, byte[] buffer )
        {
            // Keeps two running sums modulo 256: crc1 adds each byte starting from 0xFF, and crc2
            // adds each new crc1.
            Int32 crc1 = 0xFF;
            Int32 crc2 = 0x00;

            for ( Int32 i = offset; i < length + offset; i++ )
            {
                crc1 = ( crc1 + buffer[ i ] ) % 256;
                crc2 = ( crc2 + crc1 ) % 256;
            }

            // crc1 is the low byte and crc2 the high byte. For bytes 01 02, crc1 goes 00 then 02
            // and crc2 goes 00 then 02, giving 0x0202; an empty range gives 0x00FF.
            return ( UInt16 )( crc1 | ( crc2 << 8 ) );
        }

        /// <summary>
        /// Prevede kod chyby na text
        /// </summary>
        /// <param name="value">Encoded error code</param>
        /// <returns>Error in human readable form</returns>
        private string ParseError( UInt16 value )
        {
            string error = string.Empty;
            // Maps the codes the device returns in error responses; the text is appended to the
            // failure message traced by SendRequestAndReceiveResponse.
            switch ( value )
            {
                case 1:
                    error = "INVALID_FRAME: malformed frame";
                    break;
                case 2:
                    error = "DEVICE_NOT_FOUND: wrong dst_addr field";
                    break;
                case 3:
                    error = "RESPONSE_TIMEOUT: no response of the server";
                    break;
                case 17:
                    error = "SERVICE_NOT_SUPPORTED: wrong service_id field";
                    break;
                case 18:
                    error = "INVALID_SERVICE_ARGUMENT: wrong service_data";
                    break;
                case 19:
                    error = "SCOM_ERROR_GATEWAY_BUSY: gateway (for example XCOM-232i) busy";
                    break;                                     
                case 33:
                    error = "TYPE_NOT_SUPPORTED: the object_type requested doesn't exist";
                    break;
                case 34:
                    error = "OBJECT_ID_NOT_FOUND: no object with this object_id was found";
                    break;
                case 35:
                    error = "PROPERTY_NOT_SUPPORTED: the property identified by property_id doesn't exist";
                    break;
                case 36:
                    error = "INVALID_DATA_LENGTH: the field property_data has an invalid number of bytes";
                    break;
                case 37:
                    error = "PROPERTY_IS_READ_ONLY: a writing to this property is not allowed";
                    break;
                case 38:
                    error = "INVALID_DATA: this value is impossible for this property";
                    break;
                case 39:
                    error = "DATA_TOO_SMALL: the value is below the minimum limit";
                    break;
                case 40:
                    error = "DATA_TOO_BIG: the value is above the maximum limit";
                    break;

                default:
                    // Unknown codes are shown as four hex digits; for example, 5 gives 'UNKNOWN:
                    // unknown error code (0005)'.
                    error = string.Format( "UNKNOWN: unknown error code ({0:X4})", value );
                    break;
            }
            return error;
        }
        /// <summary>
        /// ziska Uint16 z bufferu
        /// </summary>
        /// <param name="buffer">pole, ze ktereho se to ma cist</param>
        /// <param name="offset">offset hledane promenne</param>
        /// <returns></returns>
        private UInt16 GetUInt16FromBuffer( byte[ ] buffer, int offset )
        {
            // Little-endian: the byte at offset is the low byte and the next one the high byte, so
            // 34 12 gives 0x1234.
            return ( UInt16 ) ( ( buffer[ offset + 1 ] << 8 ) |
                                     buffer[ offset ] );
        }

        /// <summary>
        /// Vraci UInt32 z offsetu v bufferu (lo, hi)
        /// </summary>
        /// <param name="buffer">Buffer s daty</param>
        /// <param name="offset">Offset v bufferu</param>
        /// <returns>Hodnotu datoveho typu UInt32</returns>
        private UInt32 GetUInt32FromBuffer( byte[] buffer, int offset )
        {
            UInt32 value = 0;
            // Assembled from two little-endian halves, so 78 56 34 12 gives 0x12345678.
            value |= ( UInt32 )buffer[ offset + 1 ] << 8 | ( UInt32 )buffer[ offset ];
            value |= ( UInt32 )buffer[ offset + 3 ] << 24 | ( UInt32 )buffer[ offset + 2 ] << 16;
            return value;
        }

        /// <summary>
        /// Zapise UInt32 hodnotu na pozici v bufferu ve formatu (lo, hi)
        /// </summary>
        /// <param name="buffer">Buffer v kterem se ma zapisovat</param>
        /// <param name="offset">Offset v bufferu</param>
        /// <param name="value">hodnota</param>
        private void SetUInt32ToBuffer( byte[] buffer, int offset, UInt32 value )
        {
            // Inverse of GetUInt32FromBuffer: 0x12345678 is stored as 78 56 34 12.
            buffer[ offset ] = ( byte )( value & 0xFF );
            buffer[ offset + 1 ] = ( byte )( value >> 8 & 0xFF );
            buffer[ offset + 2 ] = ( byte )( value >> 16 & 0xFF );
            buffer[ offset + 3 ] = ( byte )( value >> 24 & 0xFF );
        }

        /// <summary>
        /// Zapise UInt16 hodnotu na pozici v bufferu ve formatu (lo, hi)
        /// </summary>
        /// <param name="buffer">Buffer v kterem se ma zapisovat</param>
        /// <param name="offset">Offset v bufferu</param>
        /// <param name="value">hodnota</param>
        private void SetUInt16ToBuffer( byte[] buffer, int offset, UInt16 value )
        {
            // Inverse of GetUInt16FromBuffer: 0x1234 is stored as 34 12.
            buffer[ offset ] = ( byte )( value & 0xFF );
            buffer[ offset + 1 ] = ( byte )( value >> 8 & 0xFF ); ;
        }

        /// <summary>
        /// Zapise float v bufferu v little-endian formatu
        /// </summary>
        /// <param name="buffer">Buffer v kterem se ma zapisovat</param>
        /// <param name="offset">Offset v bufferu</param>
        /// <param name="value">hodnota</param>
        private void SetFloatToBuffer( byte[] buffer, int offset, float value )
        {
            // BitConverter returns host byte order, so the bytes are copied as they are on
            // little-endian hosts and reversed otherwise; the buffer always gets little-endian
            // IEEE 754 single precision.
            byte[] bytes = BitConverter.GetBytes( value );
            if ( BitConverter.IsLittleEndian )
            {
                buffer[ offset ] = bytes[ 0 ];
                buffer[ offset + 1 ] = bytes[ 1 ];
                buffer[ offset + 2 ] = bytes[ 2 ];
                buffer[ offset + 3 ] = bytes[ 3 ];
                return;
            }
            buffer[ offset ] = bytes[ 3 ];
            buffer[ offset + 1 ] = bytes[ 2 ];
            buffer[ offset + 2 ] = bytes[ 1 ];
            buffer[ offset + 3 ] = bytes[ 0 ];
        }

        /// <summary>
        /// Ziska float z <code>buffer</code> na <code>offset</code> v little-endian formatu
        /// </summary>
        /// <param name="buffer">Buffer z nejz se bude cist</param>
        /// <param name="offset">Offset v bufferu</param>
        /// <returns></returns>
        private float GetFloatFromBuffer( byte[] buffer, int offset )
        {
            // Mirrors SetFloatToBuffer, putting the wire bytes into host order before conversion.
            byte[] bytes = new byte[ 4 ];
            if ( BitConverter.IsLittleEndian )
            {
                bytes[ 0 ] = buffer[ offset ];
                bytes[ 1 ] = buffer[ offset + 1 ];
                bytes[ 2 ] = buffer[ offset + 2 ];
                bytes[ 3 ] = buffer[ offset + 3 ];
            }
            else
            {
                bytes[ 0 ] = buffer[ offset + 3 ];
                bytes[ 1 ] = buffer[ offset + 2 ];
                bytes[ 2 ] = buffer[ offset + 1 ];
                bytes[ 3 ] = buffer[ offset ];
            }
            return BitConverter.ToSingle( bytes, 0 );
        }
        #endregion
    }
}

/*
 * Polls M-Bus meters over a client channel and turns their response telegrams into raw values of
 * communication variables; writing is not supported. UpdateItem is the entry point. It skips
 * meters read within the update period; otherwise it runs the standard, fixed-structure or
 * CF_ECHO_2 exchange. Each exchange builds frames with PrepareTelegram in the shared write buffer,
 * waits for an E5 acknowledge or an RSP_UD reply in the shared read buffer, and hands the reply to
 * ParseResponse. Items of one station share one bus read through GetRelatedItems and the
 * LastUpdate stamps. AssociatedChannel must be set before InitDriver or UpdateItem, and the shared
 * buffers mean calls must run one at a time.
 */
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using Auxiliary = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary;
using Channels = RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using DataUpdating = RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using Data = RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus
{
    public partial class MBusDriverImplementation : DataUpdating.IClientUpdatesDriver, DataUpdating.IDataUpdatingDriver
    {
        /// <summary>
        /// Nothing to cancel: every exchange runs synchronously on the calling thread.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        /// <summary>
        /// False tells the host to use the synchronous members; the async members here only wrap
        /// them.
        /// </summary>
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the full blocking UpdateItem, including its sleeps and retries, before returning an
        /// already completed task.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// Always completes with false, since WriteItem never writes.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        /// <summary>
        /// Fresh parameters carry the same defaults that LoadFromXML starts from.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new MBusDriverParameters();
        public string DefaultName => "mBusDriverImplementation";
        /// <summary>
        /// Legacy serialization routes the driver parameters through LoadFromXML, which replaces
        /// any current parameters.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        /// <summary>
        /// Counterpart of ReadFrom; SaveToXML decides which elements are written.
        /// </summary>
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// True when a list is registered and at least one item has a non-zero PriorityRefresh; a
        /// null list counts as no priority.
        /// </summary>
        private bool GetPriorityRefreshStatus() => mRegisteredItems != null && System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<DataUpdating.UpdaterItem>(mRegisteredItems), item => item.PriorityRefresh != 0);
        // GUID M-Bus driver-a ...
        public static readonly Guid DriverGUID = new Guid( "E442736F-2689-41b4-B9C5-EA4C6B5C8B27" );

        /// <summary>
        /// Selects the frame PrepareTelegram builds. SND_NKE and REQ_UD2 are five-byte short
        /// frames; the others are long frames starting 68 L L 68.
        /// </summary>
        private enum TelegramType : int
        {

            //
            // SND_NKE - Simple short frame
            //
            SND_NKE = 0,

            //
            // REQ_UD2 - Simple short frame
            //
            REQ_UD2 = 1,

            //
            // ULTRAHEAT_RESET- Simple long frame
            //
            ULTRAHEAT_RESET = 2,

            //
            // SND_UD - Simple long frame
            //
            SND_UD = 3,

            //
            // CF_ECHO2_SELECT_18 - Simple long frame
            //
            CF_ECHO2_SELECT_18,

            //
            // CF_ECHO2_SELECT_0 - Simple long frame
            //
            CF_ECHO2_SELECT_0
        }

        //
        // Broj pokusaja za ponovnu komunikaciju
        //
        /// <summary>
        /// After this number of attempts driver will set all items to communication error state.
        /// </summary>
        public const int AttemptsBeforeErrorState = 3;

        //
        // Komunikacioni kanal za komunikaciju sa M-Bus uredjajima
        //
        private Shared.Channels.IClientDataUpdateChannel mClientChannel;

        //
        // Registrovane komunikacione promenljive
        // 
        private DataUpdating.UpdaterItemsList mRegisteredItems = null;

        //
        // Parametri driver-a
        //
        private MBusDriverParameters mDriverParameters = null;

        //
        // Meta data from intermediate logger
        //
        private MBusMetadata mMetaData = null;

        //
        // Priority refreshing status
        //
        private bool mLastPriorityRefreshState = false;

        //
        // Buffer used for send data to meters.
        //
        private byte[] mWriteBuffer = new byte[300];

        //
        // Buffer used for read data from meters.
        //
        private byte[] mReadBuffer = new byte[300];

        /// <summary>
        /// Initializes an instance of the MBusDriverImplementation.
        /// </summary>
        public MBusDriverImplementation()
        {
            // One metadata parser is reused for every reply; ParseResponse reads its VIF right
            // after Parse, so that property reflects only the most recent parse.
            mMetaData = new MBusMetadata();
        }

        /// <summary>
        /// Called once per item per polling pass. It blocks for the whole bus exchange, which can
        /// take several seconds because of the fixed one-second pauses and the retries.
        /// </summary>
        public void UpdateItem( DataUpdating.UpdaterItem itemToUpdate )
        {
            // A closed channel gets one reopen attempt after a one-second pause; a channel
            // exception from that attempt is swallowed here.
            if ( !mClientChannel.Opened )
            {
                System.Threading.Thread.Sleep( 1000 );
                try
                {
                    mClientChannel.Open();
                }
                catch ( ClientDataUpdateChannelException )
                {
                }
            }

            // Items without a communication variable are ignored without any bus traffic.
            Data.CommunicationVariable commVar = itemToUpdate.CommVariable;

            if ( commVar != null )
            {

                MBusHWAddress lHwAddr = ( commVar.CommunicationParameters as MBusHWAddress );
                
                // Defaults are created lazily because parameters may never have been loaded or may
                // have been set to null through DriverParameters.
                if (mDriverParameters == null)
                {
                    mDriverParameters = new MBusDriverParameters();
                }

                // Must run before the period check: on entering priority mode it resets LastUpdate
                // stamps to DateTime.MinValue, so this very call falls through to a real read.
                CheckPriorityRefreshStatus();
                
                // Example: with an UpdatePeriod of 60 s and a last read 20 s ago, the elapsed time
                // is under the period, so cached values are reused. A DateTime.MinValue stamp
                // gives roughly the whole current tick count and forces a read. A negative
                // difference, as after the clock moves back, also forces a read.
                long lstTime = DateTime.UtcNow.Ticks - lHwAddr.LastUpdate;
                if ( lstTime < mDriverParameters.UpdatePeriod.Ticks &&
                    lstTime >= 0 )
                {
                    // Within the period, the current raw value and its attributes are written back
                    // unchanged, touching the variable without bus traffic. The short sleep keeps
                    // a polling loop from spinning.
                    Data.RuntimeValueAttributes qc;
                    object val = commVar.GetValue( Data.ValueSelection.Raw, out qc, 
                        Data.ValueTransformation.None );

                    commVar.SetValue( Data.ValueSelection.Raw, val, qc, Data.ValueTransformation.None );
                    System.Threading.Thread.Sleep( 100 );
                    return;
                }

                if ( lHwAddr != null )
                {
                    // Standard and CF_ECHO_2 are the only handled process types; any other value
                    // leaves the item untouched.
                    switch ( lHwAddr.CommProcessType )
                    {
                        //
                        // Obican komunikacioni proces.
                        //
                        case MBusHWAddress.CommunicationProcessType.Standard:

                            // Da li imamo fiksovanu strukturu odgovora:
                            if ( lHwAddr.FixedStructure )
                            {
                                // Fixed-structure items are read alone, so only this item's stamp
                                // is set here. SetMeterLastUpdate with includeFixed false would
                                // skip it.
                                FixedStructureCommunication( lHwAddr, itemToUpdate );
                                lHwAddr.LastUpdate = DateTime.UtcNow.Ticks;
                            }
                            else
                            {
                                // One multi-telegram read fills every non-fixed item of the
                                // station. All of them then get the same stamp and are not re-read
                                // until the period passes, and the stamp is set even when the
                                // exchange gave up after its retries.
                                StandardCommunication( lHwAddr, itemToUpdate );
                                // Setovanje vremenske ozakae.
                                SetMeterLastUpdate( itemToUpdate, DateTime.UtcNow, false );
                            }
                            break;

                        //
                        // ECHO2 komunikacioni proces.
                        //
                        case MBusHWAddress.CommunicationProcessType.CF_ECHO_2:
                            // The stamp is set for the whole station even when the exchange
                            // stopped early, so the next read waits a full period.
                            CfEchoCommunication( lHwAddr, itemToUpdate );
                            // Setovanje vremenske ozakae.
                            SetMeterLastUpdate( itemToUpdate, DateTime.UtcNow, false );
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads a meter with an optional SND_NKE exchange followed by TelegramCount REQ_UD2
        /// requests, parsing each reply into the items bound to that telegram number.
        /// </summary>
        private void StandardCommunication( MBusHWAddress addr, DataUpdating.UpdaterItem itemToUpdate )
        {
            // Control byte for the first REQ_UD2. XOR with 0x20 after each parsed reply alternates
            // it between 0x7B and 0x5B, so consecutive requests differ in that single bit.
            byte LCF = 0x7B;
            int wbLength = 0;
            // Fetched once per call; it holds every non-fixed item with the same station number,
            // including itemToUpdate when it is registered.
            DataUpdating.UpdaterItem[] relatedItems = GetRelatedItems( itemToUpdate,
                DataUpdating.ItemRelation.AllDevice );

            if ( addr.Send_SND_NKE )
            {
                // Counts sends. With a limit of 3, the frame is sent at attempts 0, 1 and 2, and
                // the fourth pass gives up. A limit of 0 gives up before sending anything, and a
                // negative limit never matches, so the loop retries until an E5 arrives.
                int attempt = 0;
                byte resCode;
                do
                {
                    // Ako je ukljucen monitor to emituje tip transfera.

                    if ( mClientChannel.PortMonitorActive )
                        mClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "SND_NKE: Attempt no. {0}", attempt + 1 ) ) );

                    // On giving up, the error event fires for the requested item. If configured, a
                    // reset frame is then sent without waiting for an answer, and the whole read
                    // is abandoned with no values changed.
                    if ( attempt++ == mDriverParameters.AttempsCountBeforeErrorState )
                    {
                        if ( OnCommunicationError != null )
                            OnCommunicationError( this, itemToUpdate );

                        System.Threading.Thread.Sleep( 1000 );
                        if ( addr.Send_ULTRAHEAT_reset )
                        {
                            mClientChannel.ClearInput();
                            PrepareTelegram( TelegramType.ULTRAHEAT_RESET, addr, 0,
                                out wbLength );

                            mClientChannel.Write( mWriteBuffer, 0, wbLength );
                            System.Threading.Thread.Sleep( 1000 );
                        }
                        return;
                    }
                    // Input is cleared right before writing, so an earlier reply or line noise is
                    // not taken as this frame's acknowledge.
                    PrepareTelegram( TelegramType.SND_NKE, addr, LCF, out wbLength );
                    mClientChannel.ClearInput();
                    mClientChannel.Write( mWriteBuffer, 0, wbLength );

                } while ( ( resCode = WaitFor_E5( addr.TelegramTimeout ) ) != 0xE5 );
            }

            //
            // Broj komunikacija sa svakim brojilom.
            // Ovi parametri dolaze iz konfigurisanog uredjaja.
            //
            for ( int iCom = 1; iCom <= addr.TelegramCount; iCom++ )
            {
                // Attempts restart for every telegram, so each of the TelegramCount requests gets
                // the full retry budget.
                int attempt = 0;
                int responseLength = 0;

                do
                {
                    //
                    // Ako je ukljucen monitor, to emituje tip transfera
                    //
                    if ( mClientChannel.PortMonitorActive )
                    {
                        mClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( string.Format( "REQ_UD2: Attempt no. {0}", attempt + 1 ) ) );
                    }

                    // Giving up here abandons the remaining telegrams, while values already parsed
                    // from earlier telegrams in this call stay set.
                    if ( attempt++ == mDriverParameters.AttempsCountBeforeErrorState )
                    {
                        if ( OnCommunicationError != null)
                            OnCommunicationError( this, itemToUpdate );

                        System.Threading.Thread.Sleep( 1000 );
                        if ( addr.Send_ULTRAHEAT_reset )
                        {
                            mClientChannel.ClearInput();
                            PrepareTelegram( TelegramType.ULTRAHEAT_RESET, addr, 0,
                                out wbLength );

                            mClientChannel.Write( mWriteBuffer, 0, wbLength );
                            System.Threading.Thread.Sleep( 1000 );
                        }
                        return;
                    }

                    // Without FastRead, a one-second pause precedes every request, adding at least
                    // a second per attempt.
                    if ( !mDriverParameters.FastRead )
                        System.Threading.Thread.Sleep( 1000 );

                    mClientChannel.ClearInput();

                    // Instead of an E5 check, this request waits for a full RSP_UD, which is also
                    // checked for header, length and checksum before it counts as an answer.
                    PrepareTelegram( TelegramType.REQ_UD2, addr, LCF, out wbLength );
                    mClientChannel.Write( mWriteBuffer, 0, wbLength );

                } while ( !WaitFor_RSP_UD( addr.TelegramTimeout,  out responseLength) );

                // Parsiranje odgovora.
                ParseResponse( iCom, relatedItems, responseLength );

                // Utvrdjuje se vrednost sledece LCF cifre
                LCF ^= 0x20;
            }
        }

        /// <summary>
        /// Reads one record: SND_UD sends the address's DivVif bytes as data, then a single REQ_UD2
        /// fetches the reply, which is parsed for this item alone. Any failed step returns with no
        /// value change.
        /// </summary>
        private void FixedStructureCommunication( MBusHWAddress addr, DataUpdating.UpdaterItem itemToUpdate )
        {
            // SND_UD
            bool result = SendTelegramAndWaitForE5( TelegramType.SND_UD, 0x5B, addr, itemToUpdate );

            if ( result == false )
                return;

            // REQ_UD2
            int lResponseLength = 0;

            // Zero marks failure; an accepted reply always has a positive length.
            lResponseLength = SendTelegramAndWaitForRSP_UD2( TelegramType.REQ_UD2,
                0x5B, addr, itemToUpdate );

            if ( lResponseLength == 0 )
                return;
           

            // ParseResponse fills only items whose TelegramNo equals this number, so a
            // fixed-structure item gets a value only when its TelegramNo is 1.
            int iCom = 1;
            DataUpdating.UpdaterItem[] relatedItems = new DataUpdating.UpdaterItem[] { itemToUpdate };
            
            ParseResponse( iCom, relatedItems, lResponseLength );
        }

        /// <summary>
        /// CF_ECHO_2 exchange: SND_NKE, then the select-18 frame, then a read. If the reply's
        /// length byte is not 0x3D, the select-0 frame is sent and a second read replaces the first
        /// before parsing as telegram 1.
        /// </summary>
        private void CfEchoCommunication( MBusHWAddress addr, DataUpdating.UpdaterItem itemToUpdate )
        {
            DataUpdating.UpdaterItem[] relatedItems = GetRelatedItems( itemToUpdate,
                DataUpdating.ItemRelation.AllDevice );

            // send SND_NKE
            bool result = SendTelegramAndWaitForE5( TelegramType.SND_NKE, 0x5B, addr, itemToUpdate );
            if ( result == false )
                return;

            // send CF_ECHO_2_SELECT_18
            result = SendTelegramAndWaitForE5( TelegramType.CF_ECHO2_SELECT_18, 0x5B, addr, itemToUpdate );
            if ( result == false )
                return;

            // Read
            int responseLength = SendTelegramAndWaitForRSP_UD2( TelegramType.REQ_UD2,
                0x5B, addr, itemToUpdate );

            if ( responseLength == 0 )
                return;

            // After CleanResponseTelegram the header sits at index 0, so index 1 is the reply's L
            // byte. The check relies on mReadBuffer still holding the reply from the previous
            // call.
            if ( mReadBuffer [ 1 ] != 0x3D )
            {
                // send CF_ECHO_2_SELECT_0
                result = SendTelegramAndWaitForE5( TelegramType.CF_ECHO2_SELECT_0, 0x5B, addr, itemToUpdate );
                if ( result == false )
                    return;

                responseLength = SendTelegramAndWaitForRSP_UD2( TelegramType.REQ_UD2,
                    0x5B, addr, itemToUpdate );

                if ( responseLength == 0 )
                    return;
            }
            // All related items are matched against telegram 1, whichever of the two reads
            // produced the reply.
            int iCom = 1;
            ParseResponse( iCom, relatedItems, responseLength );
        }

        /// <summary>
        /// Sends a frame until a valid RSP_UD arrives and returns its length. After
        /// AttemptsBeforeErrorState unanswered sends (three), it raises OnCommunicationError and
        /// returns 0. Each send is preceded by a one-second pause unless FastRead is on.
        /// </summary>
        private int SendTelegramAndWaitForRSP_UD2( TelegramType tType, byte OCI, MBusHWAddress addr, DataUpdating.UpdaterItem itemToUpdate )
        {
            int lAttempt = 0;

            int lWrLength = 0;
            int responseLength;

            do
            {
                if ( lAttempt++ == AttemptsBeforeErrorState )
                {
                    if ( OnCommunicationError != null )
                        OnCommunicationError( this, itemToUpdate );

                    System.Threading.Thread.Sleep( 1000 );
                    // Returning 0 after the error pause lets callers abort with a single length
                    // check.
                    return 0;
                }
                if ( !mDriverParameters.FastRead )
                    System.Threading.Thread.Sleep( 1000 );

                mClientChannel.ClearInput();
                PrepareTelegram( tType, addr, OCI, out lWrLength );
                mClientChannel.Write( mWriteBuffer, 0, lWrLength );

            } while ( !WaitFor_RSP_UD( addr.TelegramTimeout, out responseLength ) );

            return responseLength;
        }

        /// <summary>
        /// Sends a frame until a reply ends in 0xE5. After three unanswered or wrong replies it
        /// raises OnCommunicationError, pauses one second and returns false. This limit is fixed at
        /// three regardless of the driver parameters.
        /// </summary>
        private bool SendTelegramAndWaitForE5( TelegramType tType, byte OCI, MBusHWAddress addr, DataUpdating.UpdaterItem itemToUpdate )
        {
            int lAttempt = 0;
            byte resCode;
            int lWrLength = 0;

            do
            {
                if ( lAttempt++ == 3 )
                {
                    if ( OnCommunicationError != null )
                        OnCommunicationError( this, itemToUpdate );

                    System.Threading.Thread.Sleep( 1000 );

                    return false;
                }

                PrepareTelegram( tType, addr, OCI, out lWrLength );
                mClientChannel.ClearInput();
                mClientChannel.Write( mWriteBuffer, 0, lWrLength );

            } while ( ( resCode = WaitFor_E5( addr.TelegramTimeout ) ) != 0xE5 );

            return true;
        }

        /// <summary>
        /// Writing is not supported by this driver.
        /// </summary>
        public bool WriteItem( DataUpdating.UpdaterItem itemToWrite )
        {
            return false;
        }

        #region IDataUpdatingDriver Members

        /// <summary>
        /// Notifies that driver encounted communication error during reading data.
        /// </summary>
        public event DataUpdating.CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Opens the channel at start-up. A failure is reported through OnCommunicationError with a
        /// null item, so handlers must accept null; AssociatedChannel must already be set.
        /// </summary>
        public void InitDriver( DataUpdating.IDriverInitializationData init_data )
        {
            try
            {
                mClientChannel.Open();
            }
            catch ( ClientDataUpdateChannelException )
            {
                if ( OnCommunicationError != null )
                    OnCommunicationError( this, null );
            }
        }

        /// <summary>
        /// Gets driver class identifier.
        /// </summary>
        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        public string DriverDescription
        {
            get { return "M-Bus"; }
        }

        /// <summary>
        /// Checks if driver supports given channel type identifier.
        /// </summary>
        public bool SupportsChannel( Guid channelTypeGuid )
        {
            // Only these two channel type identifiers are accepted; any other returns false.
            if ( channelTypeGuid == new Guid( "2974506A-1C82-4423-ACA9-761A6629E2DE" ) ||
                    channelTypeGuid == new Guid( "A03EEA23-7859-44d4-9EE1-3765CC91AEE8" ) )
                return true;
            return false;
        }

        /// <summary>
        /// Returns all items which are associated to the specified item regarding
        /// to the current driver and device specifics.
        /// </summary>
        /// <remarks>
        /// This is useful for drivers which associates variables for example
        /// via communication gateway or any other proprietary association.
        /// </remarks>
        public DataUpdating.UpdaterItem[] GetRelatedItems( DataUpdating.UpdaterItem item,
            DataUpdating.ItemRelation relation )
        {
            // Matches are collected in an ArrayList and then copied to a typed array, so the
            // result is never null but may be empty.
            ArrayList list = new ArrayList();
            // The requested item's own address decides the grouping, and a fixed-structure item is
            // never grouped with others.
            MBusHWAddress hwAddress = item.CommVariable.CommunicationParameters as MBusHWAddress;
            if ( hwAddress.FixedStructure )
            {
                list.Add( item );
            }
            else
            {
                // Only AllDevice is handled; any other relation yields an empty array for
                // non-fixed items.
                switch ( relation )
                {
                    case DataUpdating.ItemRelation.AllDevice:
                        // Requires RegisterData to have run. Matching is by StationNumber alone,
                        // skipping items without an M-Bus address and all fixed-structure items.
                        foreach ( DataUpdating.UpdaterItem registeredItem in mRegisteredItems )
                        {
                            MBusHWAddress registeredHwAddr = registeredItem.CommVariable.CommunicationParameters as MBusHWAddress;
                            if ( registeredHwAddr == null )
                                continue;
                            if ( hwAddress.StationNumber == registeredHwAddr.StationNumber && !registeredHwAddr.FixedStructure )
                                list.Add( registeredItem );
                        }
                        break;
                }
            }
            DataUpdating.UpdaterItem[] result = new DataUpdating.UpdaterItem[ list.Count ];

            list.CopyTo( result );

            return result;
        }

        /// <summary>
        /// Driver uses a list of items to monitor.
        /// </summary>
        public void RegisterData( DataUpdating.UpdaterItemsList itemsList )
        {
            // The list is kept by reference, so later changes to it are seen by GetRelatedItems
            // and by the priority checks.
            mRegisteredItems = itemsList;
            // Snapshotting the status here means a priority state already active at registration
            // is not treated as a transition and does not reset the stamps.
            mLastPriorityRefreshState = GetPriorityRefreshStatus();
        }

        public void SpecialFunction( DataUpdating.ISpecialFunctionInParameters inParams,
            out DataUpdating.ISpecialFunctionOutParameters outParams )
        {
            // No special functions exist; callers always receive null.
            outParams = null;
        }

        /// <summary>
        /// Stops driver execution and clears all allocated resources.
        /// </summary>
        /// <remarks>
        /// Provides cleanup code for clearing unmanaged resources for better performance of 
        /// the communication server host.
        /// </remarks>
        public void StopDriver()
        {
            // Does nothing when no channel was ever assigned.
            if ( mClientChannel != null )
                mClientChannel.Close();
        }

        /// <summary>
        /// Fills in specified variable entity with specific communication parameters.
        /// </summary>		
        public void CreateCommunicationParameters( Data.CommunicationVariable variable )
        {
            // Each new variable gets a default M-Bus address; a null variable is ignored.
            if ( variable != null )
                variable.CommunicationParameters =
                    new MBusHWAddress();
        }

        #endregion

        #region IClientUpdatesDriver Members

        /// <summary>
        /// Gets or sets associated communication channel.
        /// </summary>                
        public Shared.Channels.IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return mClientChannel;
            }
            set
            {
                // A null value also fails the type test and throws ArgumentException, so the
                // channel cannot be cleared through this setter.
                if ( !( value is IClientDataUpdateChannel ) )
                    throw new ArgumentException( 
                        "M-Bus driver: Channel must implement IClientDataUpdateChannel" );
                else
                    mClientChannel = value as IClientDataUpdateChannel;
            }
        }

        /// <summary>
        /// Gets ot sets driver specific parameters.
        /// </summary>
        public DataUpdating.IDriverParameters DriverParameters
        {
            get { return mDriverParameters; }
            // The cast throws InvalidCastException for parameters of another driver type. Null is
            // accepted, and UpdateItem later replaces it with defaults.
            set { mDriverParameters = (MBusDriverParameters)value; }
        }

        public void LoadCommunicationParametersFromXML( Data.CommunicationVariable variable, XmlReader commParamsReader )
        {
            // Address parsing is delegated to MBusHWAddress, and the new object replaces any
            // previous parameters of the variable.
            MBusHWAddress addr = new MBusHWAddress();
            addr.LoadCommunicationParametersFromXML( commParamsReader );
            variable.CommunicationParameters = addr;
        }

        public void LoadFromXML( XmlReader reader )
        {
            // Starts from defaults, so elements absent from the XML get default values rather than
            // keeping the previous ones.
            mDriverParameters = new MBusDriverParameters();

            while ( Auxiliary.ReadAndMoveToContent( reader ) )
            {
                // Empty elements are skipped and keep their defaults; unknown element names are
                // ignored.
                if ( reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement )
                {
                    switch ( reader.LocalName )
                    {
                        case "UpdatePeriode":
                            // The stored number is in milliseconds; for example, 60000 becomes a
                            // one-minute period. UpdatePeriodUnit is stored separately and does
                            // not alter this value.
                            mDriverParameters.UpdatePeriod = TimeSpan.FromMilliseconds( XmlConvert.ToDouble( reader.ReadString() ) );
                            break;
                        case "UpdatePeriodUnit":
                            // The unit is stored as its integer enum value.
                            mDriverParameters.UpdatePeriodUnit = (MBusDriverParameters.UpdatePeriodUnitEnum)XmlConvert.ToInt32( reader.ReadString() );
                            break;
                        case "AttempsBeforeErrorState":
                            mDriverParameters.AttempsCountBeforeErrorState = XmlConvert.ToInt32( reader.ReadString() );
                            break;
                        case "FastRead":
                            mDriverParameters.FastRead = XmlConvert.ToBoolean( reader.ReadString() );
                            break;
                    }
                    // After an element is handled the loop moves on; only the DriverParams end tag
                    // stops reading.
                    continue;
                }
                // break on element end tag
                if ( reader.LocalName == "DriverParams" &&
                    reader.NodeType == XmlNodeType.EndElement )
                    break;
            }
        }

        /// <summary>
        /// Writes the elements LoadFromXML reads, with identical names and spellings, which must
        /// stay matched for a round trip.
        /// </summary>
        public void SaveToXML( XmlWriter writer )
        {
            if ( mDriverParameters == null )
                mDriverParameters = new MBusDriverParameters();

            //
            // If period is default one just ignore it really,
            // Otherwise store custom period value.
            //
            
            if( mDriverParameters.UpdatePeriod != MBusDriverParameters.DefaultUpdatePeriod )
            {            
                // Period and unit are written only when the period differs from the default. On
                // reload both then come from defaults, so a custom unit paired with the default
                // period is not kept.
                writer.WriteElementString( "UpdatePeriode", 
                    XmlConvert.ToString( mDriverParameters.UpdatePeriod.TotalMilliseconds ) );

                writer.WriteElementString( "UpdatePeriodUnit", XmlConvert.ToString(
                    ( int )mDriverParameters.UpdatePeriodUnit ) );
            }

            writer.WriteElementString( "AttempsBeforeErrorState",
                XmlConvert.ToString( mDriverParameters.AttempsCountBeforeErrorState ) );

            writer.WriteElementString( "FastRead", XmlConvert.ToString(
                mDriverParameters.FastRead ) );
        }

        #endregion

        #region Private & Proteced Methods

        /// <summary>
        /// Obrada sirovog BCD podatka
        /// </summary>
        private double BCDToDouble( int offset, int digitCount )
        {
            // Decodes packed BCD stored least significant byte first, two digits per byte.
            // Example: digitCount 4 with bytes 0x34 0x12 gives 34 + 12 × 100 = 1234.
            double result = 0;
            double multiplier = 1.0;
            // Reads digitCount / 2 bytes from mReadBuffer, so an odd digitCount drops its last
            // half byte.
            for ( int i = offset; i < offset + digitCount / 2; i++ )
            {
                byte upper = (byte)( mReadBuffer[ i ] >> 4 );
                byte lower = (byte)( mReadBuffer[ i ] & 0x0F );

                // A high nibble of 0xF in the last byte acts as a sign: only its low nibble is
                // added and the total is negated. Example: 0x34 0xF1 gives 34 + 1 × 100 = 134,
                // returned as -134. Other nibbles above 9 are used as values without any check.
                if ( upper > 9 && upper == 15 && i == offset + digitCount / 2 - 1 )
                {
                    result += ( lower * multiplier );
                    result *= -1;
                    break;
                }
                result += ( upper * 10 + lower ) * multiplier;
                multiplier *= 100;
            }
            return result;
        }

        /// <summary>
        /// Obrada sirovog celobrojnog podatka
        /// </summary>
        private double IntToDouble( int offset, int byteCount, bool signed )
        {
            // Assembles an unsigned little-endian integer of byteCount bytes from mReadBuffer,
            // then sign-extends it when signed is set.
            ulong val = 0;

            int shift = 0;
            for ( int i = 0; i < byteCount; i++ )
            {
                val |= ( (ulong)mReadBuffer[ offset + i ] << shift );
                shift += 8;
            }

            // Mask of the field's top bit; a value at or above it is negative in two's complement.
            ulong signedFlag = 1UL << ( byteCount * 8 - 1 );

            if ( signed && val >= signedFlag )
            {
                // Eight bytes already fill a long, so the cast alone yields the sign; shorter
                // fields get every bit above the field set. Example: two bytes 0xFE 0xFF give
                // 0xFFFE, above the mask 0x8000, and extension yields -2; unsigned, they give
                // 65534.
                if ( byteCount == 8 )
                    return Convert.ToDouble( (long)val );
                else
                    return Convert.ToDouble( ( ~( ( (long)signedFlag ) - 1 ) ) | ( (long)val ) );
            }
            else
            {
                return Convert.ToDouble( val );
            }
        }

        /// <summary>
        /// Members follow the low nibble of the data information byte, 0 to 14 in declaration
        /// order. Nibble 15 has no member, and ParseRawValue returns 0 for it without any report.
        /// </summary>
        private enum DataField : byte
        {
            NoData = 0,
            Int8,
            Int16,
            Int24,
            Int32,
            Real32,
            Int48,
            Int64,
            SelectionForReadout,
            BCD2,
            BCD4,
            BCD6,
            BCD8,
            VariableLength,
            BCD12
        }

        /// <summary>
        /// Builds one frame at the start of mWriteBuffer and reports its length. The previous frame
        /// is overwritten, so each frame must be sent before the next call; lastCField is read only
        /// for REQ_UD2.
        /// </summary>
        private void PrepareTelegram( TelegramType type, MBusHWAddress addr,
            byte lastCField, out int length )
        {
            switch ( type )
            {
                case TelegramType.SND_NKE:
                    // Short frame layout: start byte, control byte, station address, checksum,
                    // stop byte. The checksum is the byte sum of control and address; for station
                    // 5 it is 0x40 + 5 = 0x45.
                    mWriteBuffer[ 0 ] = 0x10;
                    mWriteBuffer[ 1 ] = 0x40;
                    mWriteBuffer[ 2 ] = Convert.ToByte( addr.StationNumber );
                    mWriteBuffer[ 3 ] = Convert.ToByte( ( mWriteBuffer[ 2 ] + mWriteBuffer[ 1 ] ) % 256 );
                    mWriteBuffer[ 4 ] = 0x16;
                    length = 5;
                    break;
                case TelegramType.REQ_UD2:
                    mWriteBuffer[ 0 ] = 0x10;
                    // The caller's control byte goes here. For station 5 and control byte 0x7B,
                    // the checksum is 123 + 5 = 128, or 0x80.
                    mWriteBuffer[ 1 ] = lastCField;
                    mWriteBuffer[ 2 ] = Convert.ToByte( addr.StationNumber );
                    mWriteBuffer[ 3 ] = Convert.ToByte( ( mWriteBuffer[ 2 ] + mWriteBuffer[ 1 ] ) % 256 );
                    mWriteBuffer[ 4 ] = 0x16;
                    length = 5;
                    break;
                case TelegramType.ULTRAHEAT_RESET:
                    // Long frame with L = 4, counting the control, address, CI and one data byte;
                    // its checksum covers indexes 4 to 7. The bytes equal those of the
                    // CF_ECHO2_SELECT_0 frame.
                    mWriteBuffer[ 0 ] = 0x68;
                    mWriteBuffer[ 1 ] = mWriteBuffer[ 2 ] = 0x04;
                    mWriteBuffer[ 3 ] = 0x68;
                    mWriteBuffer[ 4 ] = 0x53;
                    mWriteBuffer[ 5 ] = Convert.ToByte( addr.StationNumber );
                    mWriteBuffer[ 6 ] = 0x50;
                    mWriteBuffer[ 7 ] = 0;
                    mWriteBuffer[ 8 ] = CalculateChecksum( mWriteBuffer, 4, 7 );
                    mWriteBuffer[ 9 ] = 0x16;
                    length = 10;
                    break;
                case TelegramType.SND_UD:
                    mWriteBuffer[ 0 ] = 0x68;
                    mWriteBuffer[ 3 ] = 0x68;
                    mWriteBuffer[ 4 ] = 0x73;
                    mWriteBuffer[ 5 ] = Convert.ToByte( addr.StationNumber );
                    mWriteBuffer[ 6 ] = 0x51;
                    // Data bytes come from DivVif as hex pairs. Example: DivVif "0413" puts two
                    // bytes at indexes 7 and 8, the checksum at 9 over indexes 4 to 8, and the
                    // stop byte at 10, giving length 11 and L = 5.
                    int wbindex = 7;
                    for ( int i = 0; i < addr.DivVif.Length; i += 2 )
                    {
                        // Non-hex text throws FormatException and an odd-length string makes
                        // Substring throw; neither is caught on this path.
                        mWriteBuffer[ wbindex ] = Byte.Parse( addr.DivVif.Substring( i, 2 ),
                            System.Globalization.NumberStyles.HexNumber );
                        wbindex++;
                    }
                    mWriteBuffer[ wbindex ] = CalculateChecksum( mWriteBuffer, 4, wbindex - 1 );
                    mWriteBuffer[ ++wbindex ] = 0x16;
                    length = wbindex + 1;
                    // L is filled last because it depends on the data length. The six excluded
                    // bytes are the four header bytes, the checksum and the stop byte.
                    mWriteBuffer[ 1 ] = mWriteBuffer[ 2 ] = (byte)( length - 6 );
                    break;
                case TelegramType.CF_ECHO2_SELECT_18:
                    mWriteBuffer[ 0 ] = 0x68;
                    mWriteBuffer[ 1 ] = mWriteBuffer[ 2 ] = 0x04;
                    mWriteBuffer[ 3 ] = 0x68;
                    mWriteBuffer[ 4 ] = 0x53;
                    mWriteBuffer[ 5 ] = Convert.ToByte( addr.StationNumber );
                    mWriteBuffer[ 6 ] = 0x50;
                    // Only this data byte, 18 here versus 0 in the select-0 frame, tells the two
                    // select frames apart.
                    mWriteBuffer[ 7 ] = 18;
                    mWriteBuffer[ 8 ] = CalculateChecksum( mWriteBuffer, 4, 7 );
                    mWriteBuffer[ 9 ] = 0x16;
                    length = 10;
                    break;
                case TelegramType.CF_ECHO2_SELECT_0:
                    mWriteBuffer[ 0 ] = 0x68;
                    mWriteBuffer[ 1 ] = mWriteBuffer[ 2 ] = 0x04;
                    mWriteBuffer[ 3 ] = 0x68;
                    mWriteBuffer[ 4 ] = 0x53;
                    mWriteBuffer[ 5 ] = Convert.ToByte( addr.StationNumber );
                    mWriteBuffer[ 6 ] = 0x50;
                    mWriteBuffer[ 7 ] = 0;
                    mWriteBuffer[ 8 ] = CalculateChecksum( mWriteBuffer, 4, 7 );
                    mWriteBuffer[ 9 ] = 0x16;
                    length = 10;
                    break;
                default:
                    // Unknown types produce a zero length, so a following write sends nothing.
                    length = 0;
                    break;
            }
        }

        /// <summary>
        /// Decodes the value at offset in mReadBuffer according to the low nibble of dib; signed
        /// affects only the integer types.
        /// </summary>
        private double ParseRawValue( byte dib, int offset, bool signed )
        {
            double rawValue = 0;

            DataField dataType = ( (DataField)( dib & 0x0F ) );

            switch ( dataType )
            {
                case DataField.Int8:
                    rawValue = IntToDouble( offset, 1, signed );
                    break;
                case DataField.Int16:
                    rawValue = IntToDouble( offset, 2, signed );
                    break;
                case DataField.Int24:
                    rawValue = IntToDouble( offset, 3, signed );
                    break;
                case DataField.Int32:
                    rawValue = IntToDouble( offset, 4, signed );
                    break;
                case DataField.Int48:
                    rawValue = IntToDouble( offset, 6, signed );
                    break;
                case DataField.Int64:
                    rawValue = IntToDouble( offset, 8, signed );
                    break;
                case DataField.BCD2:
                    rawValue = BCDToDouble( offset, 2 );
                    break;
                case DataField.BCD4:
                    rawValue = BCDToDouble( offset, 4 );
                    break;
                case DataField.BCD6:
                    rawValue = BCDToDouble( offset, 6 );
                    break;
                case DataField.BCD8:
                    rawValue = BCDToDouble( offset, 8 );
                    break;
                case DataField.BCD12:
                    rawValue = BCDToDouble( offset, 12 );
                    break;
                case DataField.Real32:
                    // The float is stored little-endian in the telegram, so on big-endian hosts
                    // the four bytes are reversed before conversion.
                    if ( BitConverter.IsLittleEndian )
                    {
                        rawValue = Convert.ToDouble( BitConverter.ToSingle( mReadBuffer, offset ) );
                    }
                    else
                    {
                        byte[] buff = new byte[ 4 ] { mReadBuffer[ offset + 3 ], 
                            mReadBuffer[ offset + 2 ], 
                            mReadBuffer[ offset + 1 ], 
                            mReadBuffer[ offset ] };
                        rawValue = Convert.ToDouble( ( BitConverter.ToSingle( buff, 0 ) ) );
                    }
                    break;
                case DataField.NoData:
                case DataField.SelectionForReadout:
                case DataField.VariableLength: // nedefinisano
                    // Types without a fixed numeric layout yield 0, reported only when the port
                    // monitor is on. The caller still stores that 0 as a good value.
                    if ( mClientChannel.PortMonitorActive )
                    {
                        mClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( "Error: Wrong data type. Bad configuration or response corrupted." ) );
                    }
                    rawValue = 0;
                    break;
            }

            return rawValue;
        }

        /// <summary>
        /// Byte sum from beginIndex to endIndex inclusive; byte addition wraps, which gives the sum
        /// modulo 256.
        /// </summary>
        private byte CalculateChecksum( byte[] buffer, int beginIndex, int endIndex )
        {
            byte cksm = 0;
            for ( int i = beginIndex; i <= endIndex; i++ )
            {
                cksm += buffer[ i ];
            }
            return cksm;
        }

        /// <summary>
        /// Verifikacija RSP_UD odgovora
        /// </summary>
        /// <returns>Da li je RSP_UD celokupan i ispravan</returns>
        private bool CleanResponseTelegram()
        {
            // Finds the first 68 L L 68 header whose two length bytes match and moves it to index
            // 0, so later code can rely on fixed positions.
            for ( int i = 0; i < mReadBuffer.Length - 4; i++ )
            {
                if ( mReadBuffer[ i ] == 0x68 &&
                    mReadBuffer.Length > i + 4 &&
                    mReadBuffer[ i + 1 ] == mReadBuffer[ i + 2 ] &&
                    mReadBuffer[ i + 3 ] == 0x68 )
                {
                    if ( i != 0 )
                    {
                        // Each byte is copied down by i and its old slot is zeroed. Slots zeroed
                        // early are refilled as the copy advances, leaving only the last i bytes
                        // at zero.
                        for ( int j = 0; j < mReadBuffer.Length - i; j++ )
                        {
                            mReadBuffer[ j ] = mReadBuffer[ j + i ];
                            mReadBuffer[ j + i ] = 0;
                        }
                    }
                    return true;
                }
            }
            // This report is sent even when the port monitor is off, unlike the other error
            // reports.
            mClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( "Error: Unrecognized telegram header. Missing 68 LEN LEN 68." ) );
            return false;
        }

        /// <summary>
        /// Checks the frame now at index 0. The last 0x16 is taken as the stop byte at index L + 5,
        /// the L byte must equal that index minus 5, and the checksum must sit right before it.
        /// </summary>
        private bool ValidateResponseTelegram()
        {
            // The read buffer is cleared before every read, so bytes after the received data are
            // zero and the last 0x16 belongs to the received data.
            int i = mReadBuffer.Length - 1;
            for ( ; i >= 5 && mReadBuffer[ i ] != 0x16; i-- )
            {
            }
            // Example: a stop byte at 36 gives i = 31, which must match the L byte, and the byte
            // at 35 must equal the sum of indexes 4 to 34. With no 0x16 at index 5 or later, i
            // becomes -1 and the length check fails.
            i -= 5;
            if ( mReadBuffer[ 1 ] != i )
            {
                if ( mClientChannel.PortMonitorActive )
                    mClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( String.Format( "Error: Bad telegram length. Excepted {0}. Get {1}.", i, mReadBuffer[ 1 ] ) ) );
                return false;
            }
            byte cksm = CalculateChecksum( mReadBuffer, 4, i + 3 );
            if ( cksm != mReadBuffer[ i + 4 ] )
            {
                if ( mClientChannel.PortMonitorActive )
                    mClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( String.Format( "Error: Bad checksum. Excepted {0}. Get {1}.", cksm, mReadBuffer[ i + 4 ] ) ) );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores values for the items bound to telegramNo from the reply in mReadBuffer; items
        /// with other numbers are left for their own telegrams.
        /// </summary>
        private void ParseResponse( int telegramNo, DataUpdating.UpdaterItem[] items, int responseLength )
        {
            foreach ( DataUpdating.UpdaterItem item in items )
            {
                Data.CommunicationVariable commVar = item.CommVariable;
                MBusHWAddress addr = commVar.CommunicationParameters as MBusHWAddress;
                if ( addr.TelegramNo == telegramNo )
                {
                    byte dib = 0;
                    try
                    {
                        // The expected data information byte is the first hex pair of DivVif. When
                        // DivVif is longer and the byte actually found at ValueOffset differs, the
                        // found byte is used.
                        dib = Byte.Parse( addr.DivVif.Substring( 0, 2 ),
                            System.Globalization.NumberStyles.HexNumber );
                        if ( dib != mReadBuffer[ addr.ValueOffset ] && addr.DivVif.Length != 2 )
                        {
                            dib = mReadBuffer[ addr.ValueOffset ];
                        }
                    }
                    catch ( FormatException )
                    {
                        // A DivVif that is not hex leaves the item's value unchanged.
                        continue;
                    }

                    double rawValue = 0;
                    // When DivVif holds more than one byte, the value follows those bytes.
                    // Example: DivVif "0413" with ValueOffset 19 reads from index 21.
                    if ( addr.DivVif.Length > 2 )
                    {
                        if ( addr.ConvertToBaseUnit )
                        {
                            int valueOffset = 0;
                            // The metadata parser locates the value and its VIF itself and reports
                            // the value's offset. On failure the fixed offset is used and no unit
                            // conversion happens.
                            MetaDataInfo mdinfo = mMetaData.Parse( mReadBuffer, addr.ValueOffset, responseLength, out valueOffset );
                            if ( mdinfo != MetaDataInfo.Ok )
                            {
                                if ( mClientChannel.PortMonitorActive )
                                    mClientChannel.LaunchDataTransmissionEvent( new TransmittedDataDescription( "ParseResponse: Cannot parse and convert to base unit." ) );
                                rawValue = ParseRawValue( dib, ( addr.ValueOffset + addr.DivVif.Length / 2 ), addr.Signed );
                            }
                            else
                            {
                                rawValue = ParseRawValue( dib, valueOffset, addr.Signed );

                                double baseUnitFactor;
                                double baseUnitTransAdd;
                                // Base-unit value = raw × factor + addend, both taken from the VIF
                                // of the parse just made.
                                VIFParser.GetBaseUnitTransformation( out baseUnitFactor, out baseUnitTransAdd, mMetaData.VIF );
                                rawValue *= baseUnitFactor;
                                rawValue += baseUnitTransAdd;

                            }
                        }
                        else
                        {
                            rawValue = ParseRawValue( dib, ( addr.ValueOffset + addr.DivVif.Length / 2 ), addr.Signed );
                        }
                    }
                    else
                    {
                        // A one-byte DivVif means ValueOffset points straight at the value.
                        rawValue = ParseRawValue( dib, addr.ValueOffset, addr.Signed );
                    }

                    // Every matched item is marked current and good, whatever the decoding
                    // outcome.
                    commVar.SetDoubleValue( Data.ValueSelection.Raw, rawValue,
                        Data.RuntimeValueAttributes.NowAndGood, Data.ValueTransformation.Scaled );
                }
            }
        }

        /// <summary>
        /// Wait and read E5 response
        /// </summary>
        /// <returns>E5 or not</returns>
        private byte WaitFor_E5( int timeout )
        {
            // Returns 0xFF on timeout and otherwise the last byte read, so an E5 at the end of any
            // received data counts as an acknowledge.
            if ( !mClientChannel.WaitForData( TimeSpan.FromMilliseconds( timeout ) ) )
                return 0xFF;

            // Without FastRead it waits a second so the whole reply is buffered before the single
            // read.
            if ( !mDriverParameters.FastRead )
                System.Threading.Thread.Sleep( 1000 );

            Array.Clear( mReadBuffer, 0, mReadBuffer.Length );
            int readLength = mClientChannel.Read( mReadBuffer, 0, mReadBuffer.Length );

            return mReadBuffer[readLength - 1];
        }

        /// <summary>
        /// Wait and read RSP_UD response
        /// </summary>
        /// <returns>RSP_UD</returns>
        private bool WaitFor_RSP_UD( int timeout, out int responseLength )
        {
            // Success means a frame that passes both CleanResponseTelegram and
            // ValidateResponseTelegram; responseLength stays 0 on the early failures.
            responseLength = 0;

            if ( mDriverParameters.FastRead )
            {
                if ( !mClientChannel.WaitForData( TimeSpan.FromMilliseconds( timeout ) ) )
                    return false;

                Array.Clear( mReadBuffer, 0, mReadBuffer.Length );
                // FastRead reads exactly one frame: the four header bytes, then L + 2 more.
                // Example: L = 31 gives a 37-byte frame with 33 remaining bytes.
                int readLength = mClientChannel.ReadBlock( mReadBuffer, 0, 4, TimeSpan.FromMilliseconds( timeout ) );
                if ( readLength < 4 )
                    return false;

                int remaining = mReadBuffer[ 1 ] + 6 - readLength;

                // A short block read counts as failure, and the caller retries the request.
                if ( mClientChannel.ReadBlock( mReadBuffer, readLength, remaining, TimeSpan.FromMilliseconds( timeout ) ) != remaining )
                    return false;

                responseLength = readLength + remaining;
            }
            else
            {
                // Slow mode waits the timeout, then waits up to another timeout for data, pauses
                // one more second, and takes whatever is buffered in one read.
                System.Threading.Thread.Sleep( timeout );
                // da li je nesto stiglo
                if ( !mClientChannel.WaitForData( TimeSpan.FromMilliseconds( timeout ) ) )
                    return false;

                // dugacka pauza pre citanja
                System.Threading.Thread.Sleep( 1000 );
                // citanje response

                Array.Clear( mReadBuffer, 0, mReadBuffer.Length );
                responseLength = mClientChannel.Read( mReadBuffer, 0, mReadBuffer.Length );
            }

            if ( !CleanResponseTelegram() ||
                        !ValidateResponseTelegram() )
                return false;

            return true;
        }

        /// <summary>
        /// Stamps LastUpdate on every item related to itemToUpdate; fixed-structure items are
        /// stamped only when includeFixed is true.
        /// </summary>
        private void SetMeterLastUpdate( DataUpdating.UpdaterItem itemToUpdate, DateTime timeStamp, bool includeFixed )
        {
            DataUpdating.UpdaterItem[] relatedItems = GetRelatedItems( itemToUpdate,
                DataUpdating.ItemRelation.AllDevice );
            foreach ( DataUpdating.UpdaterItem toSetItem in relatedItems )
            {
                MBusHWAddress toSetAddr = toSetItem.CommVariable.CommunicationParameters as MBusHWAddress;
                if ( !toSetAddr.FixedStructure || includeFixed )
                    toSetAddr.LastUpdate = timeStamp.Ticks;
            }
        }

        /// <summary>
        /// Runs on every UpdateItem and detects a change in priority mode since the last check or
        /// since registration.
        /// </summary>
        private void CheckPriorityRefreshStatus()
        {
            bool currentPriorityRefreshState = GetPriorityRefreshStatus();
            if (currentPriorityRefreshState != mLastPriorityRefreshState)
            {
                // Entering priority mode forces a read of every meter, because a DateTime.MinValue
                // stamp makes the elapsed time exceed any update period. Leaving priority mode
                // changes nothing.
                if (currentPriorityRefreshState)
                {
                    //
                    // We got transition into priority refreshing mode.
                    // In that mode we need to refresh all meters immediatelly.
                    //
                    for (int itemIndex = 0; itemIndex < mRegisteredItems.Count; itemIndex++)
                    {
                        // includeFixed is true so fixed-structure items are reset too. A station's
                        // items are re-stamped once per registered item, with the same result each
                        // time.
                        SetMeterLastUpdate(mRegisteredItems[itemIndex],
                            DateTime.MinValue, true);
                    }
                }
            }
            mLastPriorityRefreshState = currentPriorityRefreshState;
        }

        #endregion

    }


}

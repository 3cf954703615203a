/*
 * Connects SNMP communication to the host's data-update framework. RegisterData builds a polling
 * thread and a trap thread over the registered items, the driver parameters and the channel, then
 * starts both. UpdateItem does not query agents; it re-posts the stored raw value and waits, so
 * fresh values arrive only through those threads. Errors reach the host through
 * OnCommunicationError, either directly from UpdateItem and InitDriver or from the polling thread
 * via CommErrorPassingHandler. Driver parameters are stored as XML elements by SaveToXML and
 * LoadFromXML, and per-variable addresses are created and loaded as SNMPClientAddress objects.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SNMPClient
{
    /// <summary>
    /// Adapts the SNMP polling and trap threads to the host's driver interface. AssociatedChannel
    /// must be set before InitDriver, UpdateItem or RegisterData is called, because these use the
    /// channel directly.
    /// </summary>
    public class SNMPClientDriver: IClientUpdatesDriver
    {
        /// <summary>
        /// There is no asynchronous work to cancel. SupportsAsync is false, and the async methods
        /// below run synchronously.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// The async update runs UpdateItem on the caller's thread, including its two-second sleep,
        /// and only then returns a task that is already completed.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// WriteItem always returns true, so the async write also always completes with true.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        /// <summary>
        /// This returns fresh default parameters, not the driver's current m_DriverParameters.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new SNMPClientDriverParameters();
        public string DefaultName => "sNMPClientDriver";
        /// <summary>
        /// Loading through the host serializer calls LoadFromXML, which replaces m_DriverParameters
        /// with a newly built object.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// The type id is the static driver GUID, not the class GUID that SNMPClientAddress reports
        /// as its TypeId.
        /// </summary>
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        //**************************************
        // Consts
        //**************************************
        //this Guid should be unique for each new driver
        //otherwise the drivers manager will not identify the difference between the drivers
        //when display the communication parameters editors
   
        public static readonly Guid DriverGUID = new Guid(0xa73b5549, 0xb77d, 0x4040, 0xa0, 0x82, 0xac, 0xec, 0x3c, 0x5e, 0x4b, 0x65);
        
        //AssociatedChannel
        IDataUpdateChannel m_ClientChannel = null;

        //registered items
        UpdaterItemsList m_RegisteredItems = null;

        //additional parameters to driver
        SNMPClientDriverParameters m_DriverParameters = null;
        
        //polling and trap threads
        SNMPClientPollingThread m_PoolingThread = null;
        /// <summary>
        /// Both thread fields stay null until RegisterData runs. GetRelatedItems,
        /// CommErrorPassingHandler and StopDriver all use these fields.
        /// </summary>
        SNMPClientTrapThread m_TrapThread = null;
        
        //constructor
        public SNMPClientDriver()
        {
            //initialize  parameters
            m_DriverParameters = new SNMPClientDriverParameters();
        }
        #region IDataUpdatingDriver Members
        //updates one item
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
                 try
                 {
                     // After StopDriver closes the channel, a later UpdateItem call opens it
                     // again.
                     if (m_ClientChannel.Opened == false)
                     {
                         // The channel is opened on demand here as well as in InitDriver.
                         m_ClientChannel.Open();                            
                     }
                     SNMPClientAddress updaterItemAddress = itemToUpdate.CommVariable.CommunicationParameters as SNMPClientAddress;
                     // MinValue means no penalty restart time is set for this item, and only then
                     // is the stored value handed back.
                     if (itemToUpdate.PenaltyRestart == DateTime.MinValue)
                     {
                         // read the last known value from Data Server and immediately return it to the runtime
                         RuntimeValueAttributes valueAttrs;
                         // GetValue fills valueAttrs through its out parameter, and those same
                         // attributes go into SetValue, so quality and timestamp are kept
                         // unchanged.
                         Object value = itemToUpdate.CommVariable.GetValue(ValueSelection.RAW, out valueAttrs, ValueTransformation.RAW);
                         // The raw value is written back with its own quality and timestamp, so
                         // the host gets the last known value without any SNMP request. Fresh
                         // values come only from the polling thread.
                         itemToUpdate.CommVariable.SetValue(ValueSelection.RAW, value, valueAttrs, ValueTransformation.RAW);
                     }
                     // This blocks the calling thread for two seconds on every call, including
                     // when no value was handed back.
                     System.Threading.Thread.Sleep(2000);
                }
                 catch (Exception e)
                 {
                     //flag error in communication
                     m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + e.Message));
                    // A delegate with no subscribers is null, and invoking it would throw, so
                    // every raise of this event checks it first.
                    if (OnCommunicationError != null)
                    {
                        // The failed item is passed along so the host can tie the error to it.
                        OnCommunicationError(this, itemToUpdate);
                    }
                }

        }
        //writes one value back
        public bool WriteItem(UpdaterItem item_to_write)
        {
            //not supported (yet)
            return true;
        }
        //initializes communication
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                // The DriverParameters setter can leave this field null, so defaults are rebuilt
                // before the channel is opened.
                if (m_DriverParameters == null)
                {
                    m_DriverParameters = new SNMPClientDriverParameters();
                }
                // Only ClientDataUpdateChannelException is caught below, so any other exception
                // from Open reaches the caller.
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                {
                    // No single item is involved during initialization, so null is reported.
                    OnCommunicationError(this, null);
                }
                
            }
        }
        //returns the type of the driver. each driver has to have
        //its own unique GUID. the GUID is a field in the driver class
        public Guid DriverGuid
        {
            get
            {
                // This is the same static value as TypeId and SNMPClientAddress.DriverGuid, which
                // lets addresses be matched to this driver.
                return DriverGUID;
            }
        }
        //get the items related to given item
        public UpdaterItem[] GetRelatedItems(UpdaterItem item,ItemRelation relation)
        {
            // Both arguments are ignored. The result is always the items of the chunk the polling
            // thread prepared last, and it may be empty. RegisterData must have run first,
            // otherwise the polling thread does not exist yet.
            return m_PoolingThread.GetFaultyItems();
        }
        //register the values to update
        public void RegisterData(UpdaterItemsList items_list)
        {
          
            // The list is kept by reference and passed to both threads below.
            m_RegisteredItems = items_list;
            
              if (m_DriverParameters == null)
            {
                //initialize parameters as they left empty
                m_DriverParameters = new SNMPClientDriverParameters();
            }

            // The OID buffer is sized from MaxOIDCountInRequest and the items are grouped per
            // endpoint only once, in the polling thread's constructor. Later changes to that count
            // or to the registered list do not reach a running thread.
            m_PoolingThread = new SNMPClientPollingThread(m_RegisteredItems, m_DriverParameters,
                                                          CommErrorPassingHandler,m_ClientChannel);
            // The trap thread gets no error callback, so only polling failures reach
            // CommErrorPassingHandler.
            m_TrapThread = new SNMPClientTrapThread(m_RegisteredItems, m_DriverParameters, m_ClientChannel);

          
            // Both threads share the registered items, the parameters object and the channel.
            m_PoolingThread.Start();
            m_TrapThread.Start();
            
        }
        //special function from communication logic (currently undocumented feature)
        public void SpecialFunction(ISpecialFunctionInParameters in_params,
            out ISpecialFunctionOutParameters out_params)
        {
            // Callers always get null out parameters.
            out_params = null;
        }
        //stop the driver
        public void StopDriver()
        {
            //stop the thread and stop thread's execution
            if (m_ClientChannel != null)
            {
                // The channel is closed before the threads are stopped. The polling thread's Stop
                // waits until its current request finishes.
                m_ClientChannel.Close();
            }
            // This requires RegisterData to have run, because before that both threads are null.
            m_PoolingThread.Stop();
            m_TrapThread.Stop();
        }
        /// <summary>
        /// The event is raised with the driver and either the failing item or null when no single
        /// item applies. Handlers can run on the polling thread as well as on the caller's thread.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        #endregion

        #region IDataUpdating Interface Members
   
        /// <summary>
        /// This runs on the polling thread, not the host's thread. Only the first faulty item of
        /// the last chunk is reported, and null means none was pending.
        /// </summary>
        public void CommErrorPassingHandler()
        {
            if (OnCommunicationError != null)
            {
                // The polling thread raises this handler just after recording its failures, so the
                // items read here belong to the chunk that failed.
                UpdaterItem[] items = m_PoolingThread.GetFaultyItems();
                if (items == null || items.Length == 0)
                {
                    OnCommunicationError(this, null);
                }
                else
                {
                    // If three OIDs fail in one chunk, only items[0] is reported, and the other
                    // two items get no event of their own.
                    OnCommunicationError(this, items[0]);
                }
    }
        }
        /// <summary>
        /// Creates the communication parameters.
        /// </summary>
        /// <param name="variable">The variable for which create the communication parameters</param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A null variable is ignored, and no parameters are created.
            if (variable != null)
            {
                variable.CommunicationParameters = new SNMPClientAddress();
            }
        }

        /// <summary>
        /// Saves the parameters of the driver to the set of XML tags
        /// </summary>
        /// <param name="writer">the XML writer. The onlu method to use is WriteElementString</param>
        public void SaveToXML(System.Xml.XmlWriter writer)
        {
            // Saving when no parameters are set writes the defaults, and the new defaults object
            // is also kept for later use.
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new SNMPClientDriverParameters();
            }
            // Element names here must match the case labels in LoadFromXML, or the value falls
            // back to its default on the next load.
            writer.WriteElementString("CommunityString", m_DriverParameters.CommunityString);
          
            
            // XmlConvert writes culture-independent text, matching the XmlConvert.ToInt32 calls
            // used when loading.
            writer.WriteElementString("TrapPort", XmlConvert.ToString(m_DriverParameters.TrapPort));

            // The timeout and the pause are written as plain integers. The XML does not record any
            // unit.
            writer.WriteElementString("ReceiveTimeout", XmlConvert.ToString(m_DriverParameters.ReceiveTimeout));

            writer.WriteElementString("PauseBetweenRequests", XmlConvert.ToString(m_DriverParameters.PauseBetweenRequests));

            // The XML element name differs from the property name, and the loader matches on
            // MaximumCountOfOIDInOneRequest.
            writer.WriteElementString("MaximumCountOfOIDInOneRequest", XmlConvert.ToString(m_DriverParameters.MaxOIDCountInRequest));

            // The version is saved by enum name and LoadFromXML reads it back with Enum.Parse.
            // Renaming an enum member makes older files load the default version.
            writer.WriteElementString("SnmpVersion", m_DriverParameters.SnmpVersion.ToString());
        }

        /// <summary>
        /// Sets/Gets the AssociatedChannel object for the driver
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // Setting the channel does not open it. InitDriver or UpdateItem opens it later.
                m_ClientChannel = value;
            }
        }

        /// <summary>
        /// Sets/Gets the DriverParameters object 
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                // This can return null if the setter was given another parameters type and no
                // method has rebuilt the defaults since.
                return m_DriverParameters;
            }
            set 
            {
                // Any object that is not SNMPClientDriverParameters becomes null here. SaveToXML,
                // InitDriver and RegisterData then create defaults.
                m_DriverParameters = value as SNMPClientDriverParameters;
            }
        }

        public string DriverDescription
        {
            get 
            {
                // This fixed display name is the same for every instance.
                return "SNMP Client";
            }
        }
        /// <summary>
        /// IS invoked at driver manager's initialization process to check the type of
        /// channel the driver supports
        /// </summary>
        /// <param name="channel_type_guid">Channel's GUID</param>
        /// <returns>True if the driver supports the given channel type</returns>
        public bool SupportsChannel(System.Guid channel_type_guid)
        {
            // Only this one channel type is accepted.
            return channel_type_guid == new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");
        }

        /// <summary>
        /// Loads the drivers parameters from XML
        /// </summary>
        /// <param name="reader">the XML reader</param>
        public void LoadFromXML(System.Xml.XmlReader reader)
        {
            // Loading starts from defaults. Any element that is missing, empty or fails to parse
            // keeps its default rather than a previously loaded value.
            m_DriverParameters = new SNMPClientDriverParameters();

            // A polling or trap thread built earlier by RegisterData was given the previous
            // parameters object, so it does not see the one being loaded here.
            while (Auxiliary.ReadAndMoveToContent(reader) == true)
            {
                // Empty elements are skipped and keep their defaults.
                if (reader.NodeType==XmlNodeType.Element && reader.IsEmptyElement==false)
                {
                    switch (reader.LocalName)
                    {
                        case "CommunityString":
                            // Each value is parsed in its own try block so one bad entry does not
                            // stop the rest from loading.
                            try
                            {
                                m_DriverParameters.CommunityString = reader.ReadString();
                            }
                            catch
                            {
                                 //out of sync
                            }
                            break;
                        case "TrapPort":
                            try
                            {
                                // XmlConvert.ToInt32 rejects text such as "162.0" or "abc", and
                                // the trap port then keeps its default.
                                m_DriverParameters.TrapPort = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                //out of sync
                            }
                            break;
                        case "MaximumCountOfOIDInOneRequest":
                            try
                            {
                                // No range check is made. Zero or a negative count is stored as
                                // given and reaches the polling thread when RegisterData next
                                // builds it.
                                m_DriverParameters.MaxOIDCountInRequest = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                //out of sync
                            }
                            break;
                        case "SnmpVersion":
                            try
                            {
                                // Enum.Parse is case-sensitive and accepts the member names
                                // written by SaveToXML. An unknown name leaves the default
                                // version.
                                m_DriverParameters.SnmpVersion = (SnmpSharpNet.SnmpVersion)Enum.Parse(typeof (SnmpSharpNet.SnmpVersion),reader.ReadString());
                            }
                            catch
                            {
                                //out of sync
                            }
                            break;
                        case "ReceiveTimeout":
                            try
                            {
                                m_DriverParameters.ReceiveTimeout = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                //out of sync
                            }
                            break;
                        case "PauseBetweenRequests":
                            try
                            {
                                m_DriverParameters.PauseBetweenRequests = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch
                            {
                                //out of sync - do nothing
                            }
                            break;
                    }
                }
                //when closing tag of the object encountered then leave the loop=>stop reading
                if (reader.LocalName == "DriverParams"
                 && reader.NodeType == XmlNodeType.EndElement
                    )
                {
                    // Reading stops at the closing DriverParams tag so the reader is not moved
                    // into the content that follows. Without that tag the loop runs until
                    // ReadAndMoveToContent returns false.
                    return;
                }
            }
        }

        /// <summary>
        /// Loads communication parameters for the given variable from the input XML stream
        /// </summary>
        /// <param name="variable">the variable for which the communication parameters must be loaded</param>
        /// <param name="comm_params_reader">the XML input reader</param>
        /// <remarks>If the reader points to XML element containing communication parameters
        /// then the implementation of this function must read all the communication parameters item and
        /// put the reader after the closing tag of this element</remarks>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable,XmlReader comm_params_reader)
        {
            // Unlike CreateCommunicationParameters, variable is not checked here and must not be
            // null.
            SNMPClientAddress addr = new SNMPClientAddress();
            // Per the contract above, this call has to leave the reader after the closing tag of
            // the parameters element.
            addr.LoadCommunicationParametersFromXML(comm_params_reader);
            // The new address replaces whatever parameters the variable held before, even when
            // every field fell back to its default.
            variable.CommunicationParameters = addr;
        }
        #endregion
        
    }
}

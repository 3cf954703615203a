/*
 * Adapts a Seconet protocol state machine to the runtime's client-updates driver interface.
 * Settings (receive timeout, pause between requests, user, password) live in a parameters object
 * that is read from and written to XML. The channel must be assigned through AssociatedChannel
 * before RegisterData, which builds a protocol layer over the parameters, channel and item list
 * and starts the state machine thread. UpdateItem then hands each item to that thread and
 * throttles between requests. Failures surface through OnCommunicationError, and the thread gets
 * CommErrorPassingHandler as its error callback.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Xml;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Seconet
{
    public class SeconetDriver: IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Both async members run the synchronous method to completion and return an already
        /// finished task.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public string DefaultName => "seconetDriver";
        /// <summary>
        /// Persistence goes through the legacy XML helper, with LoadFromXML and SaveToXML as the
        /// callbacks.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// The same value is exposed through TypeId and DriverGuid.
        /// </summary>
        public static readonly System.Guid DriverGUID = new System.Guid("b64b7da8-2da7-437f-b66b-06626fdd92c1");
        private IClientDataUpdateChannel m_ClientChannel;
        /// <summary>
        /// Set by RegisterData. Until then it is null, which GetRelatedItems and
        /// CommErrorPassingHandler depend on.
        /// </summary>
        private UpdaterItemsList m_RegisteredItems;
        private SeconetDriverParameters m_DriverParameters;
        private SeconetStateMachineThread m_SeconetStateMachine;

        public SeconetDriver()
        {
            m_DriverParameters = new SeconetDriverParameters();
        }


		#region IDataUpdatingDriver Members

		/// <summary>
		/// Requires RegisterData to have run, since m_SeconetStateMachine is used without a null
		/// check. A null field throws inside the try and is reported as a communication error.
		/// </summary>
		public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try 
            {
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                }

                ICommunicationParameters comm_params = itemToUpdate.CommVariable.CommunicationParameters;
                bool item_processed = m_SeconetStateMachine.ProcessUpdaterItem(itemToUpdate);
                // If the state machine does not take the item, its current value and attributes
                // are read and set back unchanged, so the variable is still updated once this
                // cycle.
                if (!item_processed)
                {
                    RuntimeValueAttributes attributes;
                    object value = itemToUpdate.CommVariable.GetValue(ValueSelection.Value, out attributes, ValueTransformation.User);
                    itemToUpdate.CommVariable.SetValue(ValueSelection.Value, value, attributes, ValueTransformation.User);
                }
                
                // Thread.Sleep takes milliseconds, so a PauseBetweenRequests of 100 blocks this
                // caller for 100 ms after every item, including unprocessed ones.
                Thread.Sleep(m_DriverParameters.PauseBetweenRequests);

            }
            catch (Exception e)
            {
                // The exception text goes to the channel's transmission log first, then
                // subscribers get the failing item.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + e.Message));
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
            }
 		}

       
        public bool WriteItem(UpdaterItem item_to_write)
        {
            return true;
        }


        /// <summary>
        /// Parameters are recreated here because the DriverParameters setter can leave the field
        /// null. Only ClientDataUpdateChannelException is caught; any other exception propagates to
        /// the caller. The error event gets a null item.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                if( m_DriverParameters == null )
                {
                    m_DriverParameters = new SeconetDriverParameters();
                }

                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, null);
                }
            }
        }

        public System.Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// Only ItemRelation.Group returns anything: every registered item in list order. Any other
        /// relation gives an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            List<UpdaterItem> lst_items = new List<UpdaterItem>();
            switch (relation)
            {
                case (ItemRelation.Group):
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        lst_items.Add(m_RegisteredItems[i]);
                    }
                    break;
                default:
                    break;
            }

            return lst_items.ToArray();
        }

        /// <summary>
        /// Subscribers get the first registered item as the representative, or null when the list
        /// is empty. With no subscribers nothing happens.
        /// </summary>
        public void CommErrorPassingHandler()
        {
            if (OnCommunicationError != null)
            {
                if (m_RegisteredItems.Count > 0)
                {
                    OnCommunicationError(this, m_RegisteredItems[0]);
                }
                else
                {
                    OnCommunicationError(this, null);
                }
            }
        }

        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
            // The protocol layer receives the channel reference held at this moment. A later
            // AssociatedChannel assignment only changes the driver's field, not what was passed
            // here.
            SeconetProtocolLayer protocol_layer = new SeconetProtocolLayer(m_DriverParameters, m_ClientChannel, m_RegisteredItems);
            m_SeconetStateMachine = new SeconetStateMachineThread(protocol_layer,
                new CommErrorPassingDelegate(CommErrorPassingHandler));

            m_SeconetStateMachine.Start();
        }

        

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

		/// <summary>
		/// The state machine is stopped before the channel is closed. Only the channel is
		/// null-checked, so calling this before RegisterData throws.
		/// </summary>
		public void StopDriver()
		{
            m_SeconetStateMachine.Stop();
			if (m_ClientChannel != null)
				m_ClientChannel.Close();
		}

        public event CommunicationErrorDelegate OnCommunicationError;

		#endregion
        
        /// <summary>
        /// A null variable is ignored. Otherwise any existing parameters are replaced by a default
        /// SeconetAddress.
        /// </summary>
        public void CreateCommunicationParameters(RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new SeconetAddress();
            }
        }


        /// <summary>
        /// Writes four elements whose names match the cases in LoadFromXML, so a save followed by a
        /// load restores the same values. Missing parameters are first replaced by defaults.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new SeconetDriverParameters();
            }
            
            writer.WriteElementString("ReceiveTimeout",XmlConvert.ToString(m_DriverParameters.ReceiveTimeout));
            writer.WriteElementString("PauseBetweenRequests", XmlConvert.ToString(m_DriverParameters.PauseBetweenRequests));
            writer.WriteElementString("User", m_DriverParameters.User);
            writer.WriteElementString("Password", m_DriverParameters.Password);


            
        }

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.IDataUpdateChannel AssociatedChannel
        {
            get { return m_ClientChannel; }
            // The as cast turns a channel that is not an IClientDataUpdateChannel into null rather
            // than throwing.
            set { m_ClientChannel = value as IClientDataUpdateChannel; }
        }

        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters DriverParameters
        {
            get { return m_DriverParameters; }
            // A parameters object of any other type becomes null here. InitDriver and SaveToXML
            // later recreate defaults.
            set { m_DriverParameters = value as SeconetDriverParameters; }
        }

        public string DriverDescription
        {
            get { return "Schrack - Seconet (EPS)"; }
        }

        public bool SupportsChannel(System.Guid channel_type_guid)
        {
            // Exactly one channel type identifier is accepted; every other value returns false.
            return (channel_type_guid == new System.Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8"));
        }

        /// <summary>
        /// Starts from fresh defaults, so any element that is missing, empty or unparsable keeps
        /// its default. For example, ReceiveTimeout containing "abc" makes XmlConvert.ToInt32 throw
        /// a FormatException. The empty catch swallows it and the default timeout stays. Unknown
        /// element names are skipped.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            m_DriverParameters = new SeconetDriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                // Empty elements such as <User/> are skipped, leaving that field at its default.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "ReceiveTimeout":
                            try
                            {
                                m_DriverParameters.ReceiveTimeout = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch { }
                            break;
                        case "PauseBetweenRequests":
                            try
                            {
                                m_DriverParameters.PauseBetweenRequests = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch { }
                            break;
                        case "User":
                            try
                            {
                                m_DriverParameters.User = reader.ReadString();
                            }
                            catch { }
                            break;
                        case "Password":
                            try
                            {
                                m_DriverParameters.Password = reader.ReadString();
                            }
                            catch { }
                            break;
                    }
                }

                // Reading stops at the closing DriverParams tag. Otherwise the loop ends only when
                // the helper returns false.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    return;        
            }
        }

        /// <summary>
        /// Parsing is left to SeconetAddress. The variable's parameters are replaced only after
        /// loading returns, so an exception while loading leaves them unchanged.
        /// </summary>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            SeconetAddress new_comm_params = new SeconetAddress();
            new_comm_params.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = new_comm_params;
        }

    }

   
}

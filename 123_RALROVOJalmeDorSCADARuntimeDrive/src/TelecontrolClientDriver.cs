/*
 * Adapts the Telecontrol client to the runtime's IClientUpdatesDriver interface. The first
 * UpdateItem or WriteItem after construction or InitDriver creates and starts a
 * ClientStateMachineThread, handing it the channel, registered items, parameters and the shared
 * CommandQueue, so AssociatedChannel and RegisterData need to be set before that first call.
 * WriteItem queues writes whose ASDU type is a supported command, and each UpdateItem waits 100 ms
 * and then writes back and prunes commands the thread has processed. The async members run the
 * synchronous ones and return completed tasks, and driver parameters are persisted as XML through
 * LoadFromXML and SaveToXML.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.Shared.Telecontrol;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.TelecontrolClient
{
    /// <summary>
    /// Represents driver for updates in the SCADA system, which supports the Telecontrol protocol
    /// </summary>
    public  class TelecontrolClientDriver : IClientUpdatesDriver

    {
        /// <summary>
        /// Returns null; the live parameter object is exposed through DriverParameters.
        /// </summary>
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => null;
        public void CancelAllAsyncOperations() { }
        /// <summary>
        /// The async entry points complete synchronously: UpdateItemAsync blocks for the full
        /// UpdateItem, including the 100 ms sleep, before returning its task.
        /// </summary>
        public bool SupportsAsync => false;
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public string DefaultName => "telecontrolClientDriver";
        /// <summary>
        /// Both serialization members route through LegacyXmlSerialization to the XML methods
        /// further down.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region consts
        /// <summary>
        /// Stores the GUID of the driver which user later to register it in the SCADA storage
        /// </summary>
        public readonly static Guid DriverGUID = new Guid("c6e410fe-afe4-48ca-927e-3961d1e4f3a9");
        #endregion
        #region fields
        TelecontrolClientDriverParameters m_DriverParameters;
        ClientStateMachineThread          m_StateMachineThread;

        /// <summary>
        /// Created once in the constructor and shared with the state machine thread: WriteItem
        /// fills it and UpdateItem maintains it.
        /// </summary>
        CommandQueue                      m_CommandQueue;

        IClientDataUpdateChannel          m_ClientChannel;
        UpdaterItemsList                  m_RegisteredItems;

        /// <summary>
        /// True until a thread has been started. InitDriver sets it again, so the next Update or
        /// Write call starts a new thread.
        /// </summary>
        bool                              m_CommunicationThreadStart = true;
        #endregion

        #region methodes

        public TelecontrolClientDriver()
        {
            m_CommandQueue = new CommandQueue();
            m_DriverParameters = new TelecontrolClientDriverParameters();
        } // TelecontrolClientDriver


        #region IDataUpdatingDriver
        /// <summary>
        /// Updates the item
        /// </summary>
        /// <param name="item_to_update">Points to the item to be updated</param>
        public void UpdateItem(UpdaterItem item_to_update)
        {
            if (m_CommunicationThreadStart)
            {
                // The channel, item list and parameters are passed as they stand at this moment; a
                // channel or item list that is still null here is handed on as null.
                m_StateMachineThread = new ClientStateMachineThread(m_ClientChannel,
                                                                    m_RegisteredItems,
                                                                    m_DriverParameters,
                                                                    m_CommandQueue);
                m_StateMachineThread.Start();

                m_CommunicationThreadStart = false;
            }

            // Pauses the calling thread for 100 ms on every call, before the queue maintenance.
            System.Threading.Thread.Sleep(100);

            // update command state
            m_CommandQueue.UpdateCommands();
            // Must follow UpdateCommands: removal requires the Updated bit, so in the reverse
            // order entries would only be pruned on the next call.
            m_CommandQueue.RemoveACKCommandsFromQueue();

        } // UpdateItem

        /// <summary>
        /// called to write a value to a CommunicationVariable
        /// </summary>
        /// <param name="item_to_write"></param>
        /// <returns></returns>

        public bool WriteItem(UpdaterItem item_to_write)
        {
            if (m_CommunicationThreadStart)
            {
                m_StateMachineThread = new ClientStateMachineThread(m_ClientChannel, m_RegisteredItems, m_DriverParameters, m_CommandQueue);
                m_StateMachineThread.Start();

                m_CommunicationThreadStart = false;
            } // if

            // The as cast yields null for parameters of any other type; in that case nothing is
            // queued and the method still returns true.
            TelecontrolClientHWAddress clientHWAddress = item_to_write.CommVariable.CommunicationParameters as TelecontrolClientHWAddress;

            if (clientHWAddress != null)
            {
                if (TelegramBase.IsSupportedCommandType(clientHWAddress.DataType))
                {
                    // A pending entry for the same variable absorbs this write instead of adding a
                    // new one.
                    m_CommandQueue.EnqueueCommand(item_to_write);
                }
                else
                {
                    // Unsupported types are reported as a data-transmission event on the channel
                    // instead of being queued or thrown.
                    m_ClientChannel.LaunchDataTransmissionEvent(
                        new TransmittedDataDescription(String.Format("WriteItem - Not supported command type : {0}", clientHWAddress.DataType.ToString())));
                }
            }

            // Returns true in every case, whether or not a command was queued.
            return true;
        } // WriteItem

        /// <summary>
        /// called to inialize the driver
        /// </summary>
        /// <param name="init_data"></param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                    // Only re-arms the start flag; no thread or channel is touched here.
                    m_CommunicationThreadStart = true;
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
                return;
            }
        } // InitDriver

        public Guid DriverGuid { get { return DriverGUID; } }

        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // No related items are reported for any relation.
            return null;
        } // GetRelatedItems

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Only this single channel type GUID is accepted.
            return (channel_type_guid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8"));
        }

        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
        } // RegisterData

        public void StopDriver()
        {

            // The thread is stopped before the channel is closed. Both null checks cover a driver
            // that never started or was never given a channel.
            if (m_StateMachineThread != null) m_StateMachineThread.Stop();

            if (m_ClientChannel != null) m_ClientChannel.Close();
        } // StopDriver

        public event CommunicationErrorDelegate OnCommunicationError;

        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A null variable is ignored; otherwise any existing parameters are replaced with a
            // default address.
            if (variable != null)
            variable.CommunicationParameters = new TelecontrolClientHWAddress();

        } // CreateCommunicationParameters

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            } // get
            set
            {
                // Null also fails the is test, so assigning null throws as well.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("Telecontrol driver: Channel must implement IClientDataUpdateChannel");
                }
                m_ClientChannel = value as IClientDataUpdateChannel;
            } 
        }

        #endregion


        #region IUpdateDriver methods

        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        public string DriverDescription
        {
            get { return "Telecontrol client - IEC 60870-5-104"; }
        }

        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // The as cast gives null for parameters of another type; SaveToXML then recreates
                // defaults before writing.
                m_DriverParameters = value as TelecontrolClientDriverParameters;
            }
        }

        public void LoadFromXML(XmlReader reader)
        {
            // Starting from a fresh object means elements absent from the XML keep their defaults.
            m_DriverParameters = new TelecontrolClientDriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    // Each non-empty element is passed by its local name; empty elements are
                    // skipped and keep their defaults.
                    m_DriverParameters.ReadParameter(reader.LocalName, reader);
                }

                // Reading stops at the DriverParams end tag, leaving the reader positioned there.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    return;
            } // while
        } // LoadFromXML

        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new TelecontrolClientDriverParameters();

            m_DriverParameters.WriteParameters(writer);
        } // SaveToXML

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Builds a new address from the XML and replaces the variable's parameters with it.
            TelecontrolClientHWAddress address = new TelecontrolClientHWAddress();
            address.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = address;
        }

        #endregion

    } // TelecontrolClientDriver
    #endregion
} // namespace

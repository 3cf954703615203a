/*
 * Exchanges data with Talnero devices over a client channel, routing each requested item to the
 * protocol layer according to its address's request type. AssociatedChannel must be set before
 * InitDriver, which builds the protocol layer from that channel and opens it. RegisterData must
 * run before health updates, because it stores the item list and groups health items by node.
 * UpdateItem opens the channel if needed, lets the protocol layer process a health, CAN or
 * efficiency frame, raises OnCommunicationError when nothing was updated or an exception occurred,
 * and pauses between polls. Settings persist as ReceiveTimeout and PauseBetweenRequests XML
 * elements.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Runtime.CompilerServices;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public class TalneroDriver : IClientUpdatesDriver
    {
        /// <summary>
        /// UpdateItemAsync runs UpdateItem to completion before it returns an already finished
        /// task. WriteItemAsync likewise returns WriteItem's result as a completed task.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new TalneroDriverParameters();
        public string DefaultName => "talneroDriver";
        /// <summary>
        /// ReadFrom and WriteTo both go through LegacyXmlSerialization with LoadFromXML and
        /// SaveToXML as callbacks, so the XML layout further down defines the stored form.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Set through AssociatedChannel and handed to the protocol layer by InitDriver, so it must
        /// be assigned before InitDriver runs.
        /// </summary>
        private IClientDataUpdateChannel m_ClientChannel;
        private UpdaterItemsList m_RegisteredItems;
        private TalneroDriverParameters m_DriverParameters;
        private TalneroProtocolLayer m_ProtocolLayer;
        /// <summary>
        /// Built by RegisterData and passed whole to the protocol layer on every health update.
        /// </summary>
        private Dictionary<int, List<UpdaterItem>> m_HealthFrameIndexer;
        public static readonly Guid DriverGUID = new Guid("87e2ed01-cd8a-47cf-bd68-ffef1970dd76");


        /// <summary>
        /// Starts with default parameters, so SaveToXML and UpdateItem have values before any load.
        /// </summary>
        public TalneroDriver()
        {
            m_DriverParameters = new TalneroDriverParameters();
        }

        #region IClientUpdatesDriver Members

        /// <summary>
        /// Polls one item. Each call that does not throw ends with a sleep of PauseBetweenRequests
        /// milliseconds, which spaces successive requests on the channel. The exception path skips
        /// this sleep.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                }
                // Publishes a progress note on the channel before each request.
                m_ClientChannel.LaunchDataTransmissionEvent(new RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.TransmittedDataDescription("Updating: '" + itemToUpdate.CommVariable.Name));
                // Items whose parameters are not a TalneroAddress make the 'as' cast yield null,
                // and the resulting exception goes to the catch below.
                TalneroAddress address = itemToUpdate.CommVariable.CommunicationParameters as TalneroAddress;
                bool itemUpdated = false;
                switch (address.RequestType)
                {
                    case RequestType.GetHealth:
                        // The time is taken before the frame is processed, so any value stamped
                        // during this call is at or after it.
                        DateTime dueDate = DateTime.UtcNow;
                        // Processes health data for every indexed node, not only this item's node,
                        // so one call can refresh other items too.
                        itemUpdated = m_ProtocolLayer.ProcessHealthFrame(m_HealthFrameIndexer);
                        RuntimeValueAttributes attributes;
                        const ValueSelection vs = ValueSelection.Value;
                        // Only the returned attributes are used; the value itself is discarded.
                        itemToUpdate.CommVariable.GetValue(vs, out attributes, ValueTransformation.None);
                        // Counts the item as updated if its value was stamped during this call,
                        // even when ProcessHealthFrame returned false. Example: with dueDate at
                        // 10:00:00.000, a value time of 10:00:00.250 sets itemUpdated to true,
                        // while an older time leaves the frame's result in place.
                        if (attributes.Time >= dueDate)
                        {
                            itemUpdated = true;
                        }
                        break;
                    case RequestType.CANRequest:
                        // CAN requests are handled one item at a time.
                        itemUpdated = m_ProtocolLayer.ProcessCANFrame(itemToUpdate);
                        break;
                    case RequestType.GetEfbBlock:
                        // Efficiency frames receive the whole registered list, so one response can
                        // fill every efficiency item.
                        itemUpdated = m_ProtocolLayer.ProcessEfficiencyFrame(m_RegisteredItems);
                        break;
                }
                // Also reached for any request type not listed in the switch, since itemUpdated
                // starts as false.
                if (itemUpdated == false)
                {
                    if (OnCommunicationError != null)
                        OnCommunicationError((IDataUpdatingDriver)this, itemToUpdate);
                }

                System.Threading.Thread.Sleep(m_DriverParameters.PauseBetweenRequests);
            }
            catch (Exception e)
            {
                // Failures are reported both on the channel's transmission events and through
                // OnCommunicationError, so the exception does not leave UpdateItem.
                m_ClientChannel.LaunchDataTransmissionEvent(new RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels.TransmittedDataDescription("Exception: " + e.Message));
                if (OnCommunicationError != null)
                    OnCommunicationError((IDataUpdatingDriver)this, itemToUpdate);
            }
        }

        public bool WriteItem(UpdaterItem item_to_write)
        {
            return true;
        }


        #endregion

        #region IDataUpdatingDriver Members
        /// <summary>
        /// Creates the protocol layer from the current channel and parameters, then opens the
        /// channel. Only a ClientDataUpdateChannelException becomes an error event, raised with a
        /// null item; other exceptions propagate to the caller.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            m_ProtocolLayer = new TalneroProtocolLayer(m_ClientChannel, m_DriverParameters);
            try
            {
                if (m_DriverParameters == null)
                    m_DriverParameters = new TalneroDriverParameters();
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError((IDataUpdatingDriver)this, null);
            }
        }

        public Guid DriverGuid
        {
            get
            {
                return DriverGUID;
            }
        }
        /// <summary>
        /// For ItemRelation.Element, returns every registered item that shares this item's NodeId
        /// and RequestType, including the item itself when it is registered. Every other relation
        /// yields an empty array. Example: two GetHealth items and one CAN item on node 5 give the
        /// two health items for either health item.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            List<UpdaterItem> ret = new List<UpdaterItem>();
            TalneroAddress address = item.CommVariable.CommunicationParameters as TalneroAddress;
            switch (relation)
            {
                case ItemRelation.Element:
                    {
                        for (int i = 0; i < m_RegisteredItems.Count; i++)
                        {
                            TalneroAddress curr_address = m_RegisteredItems[i].CommVariable.CommunicationParameters as TalneroAddress;
                            if (address.NodeId == curr_address.NodeId && address.RequestType == curr_address.RequestType)
                                ret.Add(m_RegisteredItems[i]);
                        }
                        break;
                    }
                default:
                    break;
            }
            return ret.ToArray();
        }
        /// <summary>
        /// Replaces the item list and rebuilds the health index from it, so registering again drops
        /// the groupings of the previous list.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
            PrepareHealthFrameIndexer();
        }
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }
        /// <summary>
        /// Only closes the channel; the protocol layer and the registrations stay in place.
        /// </summary>
        public void StopDriver()
        {
            if(m_ClientChannel != null)
                m_ClientChannel.Close();
        }
        public event CommunicationErrorDelegate OnCommunicationError;

        #endregion
        #region IDataUpdatingDriverCommon
        /// <summary>
        /// Gives the variable an empty TalneroAddress; a null variable is ignored.
        /// </summary>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new TalneroAddress();
            }
        }


        /// <summary>
        /// Writes ReceiveTimeout and PauseBetweenRequests as two bare sibling elements in decimal.
        /// The enclosing element, which LoadFromXML expects to be DriverParams, is left to the
        /// caller.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new TalneroDriverParameters();
            writer.WriteElementString("ReceiveTimeout", XmlConvert.ToString(m_DriverParameters.ReceiveTimeout));
            writer.WriteElementString("PauseBetweenRequests", XmlConvert.ToString(m_DriverParameters.PauseBetweenRequests));
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // A channel of any other type is stored as null rather than rejected.
                m_ClientChannel = value as IClientDataUpdateChannel;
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
                // A parameters object of any other type likewise becomes null, which SaveToXML and
                // InitDriver replace with defaults.
                m_DriverParameters = value as TalneroDriverParameters;
            }
        }
        public String DriverDescription
        {
            get
            {
                return "Talnero SmartControl";
            }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Accepts exactly one channel type, identified by this fixed GUID.
            return channel_type_guid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");
        }

        /// <summary>
        /// Starts from fresh default parameters, so elements absent from the XML come back as 5000
        /// and 100 rather than keeping earlier values. Empty elements, unknown names and
        /// unparseable numbers are skipped, and reading stops at the DriverParams end tag.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            m_DriverParameters = new TalneroDriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.IsEmptyElement)
                            break;
                        switch (reader.LocalName)
                        {
                            case "ReceiveTimeout":
                                try
                                {
                                    m_DriverParameters.ReceiveTimeout = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch
                                {
                                }
                                break;
                            case "PauseBetweenRequests":
                                try
                                {
                                    m_DriverParameters.PauseBetweenRequests = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch
                                {

                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        /// <summary>
        /// Always stores a new TalneroAddress, replacing whatever parameters the variable had
        /// before; the address parses its own XML.
        /// </summary>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            TalneroAddress address = new TalneroAddress();
            address.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = address;
        }
        #endregion

        /// <summary>
        /// Groups GetHealth items by NodeId, so one frame per node can update all of that node's
        /// items together. Items without a TalneroAddress are left out.
        /// </summary>
        private void PrepareHealthFrameIndexer()
        {
            m_HealthFrameIndexer = new Dictionary<int, List<UpdaterItem>>();
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                TalneroAddress address = m_RegisteredItems[i].CommVariable.CommunicationParameters as TalneroAddress;
                if (address != null)
                {
                    if (address.RequestType == RequestType.GetHealth)
                    {
                        List<UpdaterItem> nodeItems = null;
                        // Example: health items on nodes 2, 2 and 7 give two keys, node 2 with two
                        // items and node 7 with one, each list in registration order.
                        if(m_HealthFrameIndexer.ContainsKey(address.NodeId))
                            nodeItems = m_HealthFrameIndexer[address.NodeId];
                        else
                        {
                            nodeItems = new List<UpdaterItem>();
                            m_HealthFrameIndexer.Add(address.NodeId, nodeItems);
                        }
                        nodeItems.Add(m_RegisteredItems[i]);
                    }
                }
            }
        }

    }
}

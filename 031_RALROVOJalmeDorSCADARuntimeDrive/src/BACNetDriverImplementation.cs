/*
 * Connects SCADA communication variables to BACnet objects. A BacnetClient is stacked on an
 * EthernetLayer and an SplcChannelLayer that carries traffic over the host comm channel. The
 * driver polls, writes, acknowledges alarms and keeps COV subscriptions for registered items. The
 * host sets AssociatedChannel and DriverParameters, calls InitDriver to open the channel and build
 * the stack and work lists, then calls RegisterData to bind items; UpdateItem and WriteItem both
 * need that setup. Each UpdateItem call reads one batch taken from the m_ItemsToUpdate queue,
 * while COV notifications update matching variables directly. The per-item BACNetHWAddress objects
 * hold shared mutable state: COV flags and deadline, Disable, and the last cancel-control value.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Threading;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.Engine.Shared.Configuration;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet
{
    /// <summary>
    /// BACNet driver implementation
    /// </summary>
    public class BACNetDriverImplementation : IClientUpdatesDriver
    {
        /// <summary>
        /// The asynchronous members wrap the synchronous ones: nothing is queued, so there is
        /// nothing to cancel, and each returned task is already complete when handed back.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// UpdateItemAsync runs the whole blocking poll on the caller's thread, including any
        /// Thread.Sleep inside UpdateItem, before it returns.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new BACNetDriverParameters();
        public string DefaultName => "bACNetDriverImplementation";
        /// <summary>
        /// Persistence goes through the legacy XML helpers into LoadFromXML and SaveToXML, so the
        /// element names used there define the stored format.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Private fields

        /// <summary>
        /// Comm channel
        /// </summary>
        private IClientDataUpdateChannel m_client_channel = null;
        /// <summary>
        /// Replaced wholesale by LoadFromXML and by the DriverParameters setter, so code must not
        /// hold on to an earlier instance.
        /// </summary>
        private BACNetDriverParameters m_driver_parameters = null;

        /// <summary>
        /// Created in InitDriver. Its LastStatus after each request is what
        /// ReportBacnetErrorMessage and the acknowledge and write paths inspect.
        /// </summary>
        private BacnetClient m_BacnetClient = null;
        /// <summary>
        /// Network stack built in InitDriver: the client sends through the Ethernet layer, which
        /// runs over the channel layer wrapping the host comm channel. StopDriver stops the
        /// Ethernet layer's receive thread.
        /// </summary>
        private EthernetLayer m_BacnetEthLayer = null;
        private SplcChannelLayer m_BacnetPhysLayer = null;
        private EthernetPhysicalLayer m_tmp = null;

        /// <summary>
        /// Holds the list handed to RegisterData. Most loops use the cast of each item's parameters
        /// without a null test, so every registered item must carry a BACNetHWAddress.
        /// </summary>
        private UpdaterItemsList m_registered_items = null;

        private List<UpdaterItem> m_AlarmItems;
        private List<UpdaterItem> m_AlarmItemsToUpdate;
        /// <summary>
        /// Work queue for polling. FillInUpdateList refills it when it is empty, PrepareBacnetInfos
        /// removes the items it batches, and TryToHandleCOV removes items that got a subscription.
        /// With 25 eligible items on one network and VariablesCount 10, three calls read 10, 10 and
        /// 5 items, and the fourth call refills the queue.
        /// </summary>
        private List<UpdaterItem> m_ItemsToUpdate;

        /// <summary>
        /// Engine variable found by CancelPriorityGuid in RegisterData; items with UseGlobalCancel
        /// use it as their cancel control.
        /// </summary>
        private IVariable m_CancelPriority;


        /// <summary>
        /// Происходит только  одна обработка подтверждения тревоги
        /// </summary>
        private byte m_AcknowledgeProcessId;

        /// <summary>
        /// Количество запросов которые выполняем до начала паузы
        /// </summary>
        private int m_SleepCounter;

        #endregion

        /// <summary>
        /// Driver constructor
        /// </summary>
        public BACNetDriverImplementation()
        {
            // Defaults exist from construction, so SaveToXML and the DriverParameters getter work
            // before any load.
            m_driver_parameters = new BACNetDriverParameters();
        }

        #region Служебные функции

        /// <summary>
        /// Builds a diagnostic from the client's LastStatus and the detail property that status
        /// refers to. It must run right after the failed client call, before another request
        /// replaces LastStatus. Nothing is built or sent while the port monitor is off.
        /// </summary>
        private void ReportBacnetErrorMessage(string variableName, BacnetFullAddress bacnetAddress)
        {
            if (m_client_channel.PortMonitorActive)
            {
                string message = "Variable '" + variableName + "' - Object: " + bacnetAddress.Device.ToString() + " / " + bacnetAddress.ToString() + " - ";
                switch (m_BacnetClient.LastStatus)
                {
                    case (BacnetLastOperStatus.Error):
                        message += "Error class = " + m_BacnetClient.ErrorClass.ToString() + ", ErrorCode = " + m_BacnetClient.ErrorCode.ToString();
                        break;
                    case (BacnetLastOperStatus.Rejected):
                        message += "Request rejected. Reason = " + m_BacnetClient.RejectionReason.ToString();
                        break;
                    case (BacnetLastOperStatus.Aborted):
                        message += "Request aborted. Reason = " + m_BacnetClient.AbortReason.ToString();
                        break;
                    case (BacnetLastOperStatus.NoResponse):
                        message += "Timeout";
                        break;
                    case (BacnetLastOperStatus.OtherError):
                        message += "Non bacnet error";
                        break;
                    case (BacnetLastOperStatus.BadArgType):
                        // InterpretAs is the type that PrepareBacnetInfos asked the reply to be
                        // read as, so the message names that type.
                        message += "Incompatible data types " + bacnetAddress.InterpretAs.Name;
                        break;
                    case (BacnetLastOperStatus.InvalidInvokeID):
                        message += "Invalid invoke ID received";
                        break;
                    default:
                        message += "Unknown error = " + m_BacnetClient.LastStatus.ToString();
                        break;
                }
                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("/// BACnet driver error: " + message));
            }
        }
        /// <summary>
        /// Rebuilds the regular polling queue from the registered items. Items with bit 0 of
        /// CommunicationBlock set never enter it. Disabled items raise OnCommunicationError on each
        /// refill and stay out. Items whose COV subscription is enabled, available and not yet past
        /// COVTimeout are left to notifications. Once that deadline passes they come back, and
        /// TryToHandleCOV renews them in the batch that reads them.
        /// </summary>
        private void FillInUpdateList()
        {
            if (m_client_channel.PortMonitorActive)
            {
                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("### Filling regular list ###"));
            }
            m_ItemsToUpdate.Clear();
            for (int i = 0; i < m_registered_items.Count; i++)
            {
                // Only bit 0 is tested: a CommunicationBlock value of 3 or 1 excludes the item,
                // while 2 or 0 lets it through.
                if ((((int)(m_registered_items[i].CommVariable.CommunicationBlock)) & 1) != 1)
                {
                    BACNetHWAddress address = m_registered_items[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                    if (address.Disable)
                    {
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Item '" + 
                                                     m_registered_items[i].CommVariable.Name + "'/'" + address.BacnetAddress.ObjectName + "' not found in device '" +
                                                     address.DeviceName + "'"));
                        }
                        if (this.OnCommunicationError != null)
                        {
                            OnCommunicationError(this, m_registered_items[i]);
                        }
                        continue;
                    }

                    // All three conditions must hold to skip polling. A subscription that failed
                    // (AvailableCOV false) or expired keeps the item in the queue.
                    if (address.EnabledCOV && (DateTime.Now <= address.COVTimeout) && (address.AvailableCOV))
                    {
                        continue;
                    }
                    m_ItemsToUpdate.Add(m_registered_items[i]);
                }
            }
        }
        /// <summary>
        /// Collects registered AlarmStatus items that are not disabled into m_AlarmItemsToUpdate,
        /// using the same bit-0 filter as FillInUpdateList; UpdateItem logs the size of that list.
        /// </summary>
        private void FillInAlarmUpdateList()
        {
            if (m_client_channel.PortMonitorActive)
            {
                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("### Filling alarm list ###"));
            }
            m_AlarmItemsToUpdate.Clear();
            for (int i = 0; i < m_registered_items.Count; i++)
            {
                if ((((int)(m_registered_items[i].CommVariable.CommunicationBlock)) & 1) != 1)
                {
                    BACNetHWAddress address = m_registered_items[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                    if ((address.ReadAction == ReadAction.AlarmStatus) && !address.Disable)
                    {
                        m_AlarmItemsToUpdate.Add(m_registered_items[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Decides per item whether COV can replace polling. While an enabled or disabled address
        /// is still before COVTimeout, it returns Skipped. Otherwise the expired subscription is
        /// dropped and a new one is requested, but only for a device-bound ReadProperty of
        /// PRESENT_VALUE with SubscribeCOV set, on a device that supports COV. Every path that does
        /// not register clears AvailableCOV, so the item is polled from then on until RegisterData
        /// sets it again.
        /// </summary>
        private RegisterCOVResult TryToHandleCOV(UpdaterItem item_to_handle)
        {
            CommunicationVariable variable=item_to_handle.CommVariable;
            BACNetHWAddress address=variable.CommunicationParameters as BACNetHWAddress;
            // Parameters of another type return NotAvailable without touching any state.
            if (address == null)
            {
                return RegisterCOVResult.NotAvailable;
            }
            if (address.EnabledCOV || address.Disable)
            {
                // Before the deadline no request is sent, and the variable keeps the value the
                // last notification delivered.
                if (DateTime.Now < address.COVTimeout)
                {
                    RuntimeValueAttributes atr;
                    // Writes the current present value back with its own attributes rather than
                    // reading the device.
                    variable.SetValue(ValueSelection.PresentValue, variable.GetValue(ValueSelection.PresentValue, out atr, ValueTransformation.None), atr, ValueTransformation.None);
                    return RegisterCOVResult.Skipped;
                }

                if (m_client_channel.PortMonitorActive)
                {
                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Subscription for '" + variable.Name + "' expired"));
                }
                // Expiry clears only EnabledCOV. AvailableCOV stays as it was, so the block below
                // may subscribe again at once.
                address.EnabledCOV = false;
            }
            if ((address.AvailableCOV) && (address.UseDevice))
            {
                Client.BacnetDevice device = m_driver_parameters.GetDeviceByName(address.DeviceName);
                if (device != null && device.SupportCOV && address.SubscribeCOV && (address.ReadAction == ReadAction.ReadProperty) && (address.BacnetAddress.PropertyId == BacnetProperty.PROP_PRESENT_VALUE))
                {
                    if (m_client_channel.PortMonitorActive)
                    {
                        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Subscribe COV for '" + variable.Name + "'"));
                    }
                    // The lifetime requested is COVResubscribe plus 30 seconds, while the local
                    // deadline below is COVResubscribe alone, so the driver renews before the
                    // device would drop the subscription. With a 600 s period it asks for 630 s
                    // and renews after 600 s.
                    if (m_BacnetClient.SubscribeCOV(device, address.BacnetAddress.ObjectId, 1, true, (int)(m_driver_parameters.COVResubscribe.TotalSeconds+30)))
                    {
                        address.EnabledCOV = true;
                        address.COVTimeout=DateTime.Now+m_driver_parameters.COVResubscribe;
                        // Removal matters only when the item is still queued. When reached from
                        // UpdateItem, PrepareBacnetInfos has already taken it out, and that batch
                        // still reads it once.
                        if(m_ItemsToUpdate.Contains(item_to_handle))
                        {
                            m_ItemsToUpdate.Remove(item_to_handle);
                        }
                        RuntimeValueAttributes atr;
                        variable.SetValue(ValueSelection.PresentValue, variable.GetValue(ValueSelection.PresentValue, out atr, ValueTransformation.None), atr, ValueTransformation.None);
                        return RegisterCOVResult.Registered;
                    }
                    else
                    {
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("/// Failed to subsribe COV for '" + variable.Name + "'"));
                        }
                    }
                }
            }
            // Reached on any failure path, including a device name that GetDeviceByName does not
            // resolve and a subscription request that fails.
            address.AvailableCOV = false;
            return RegisterCOVResult.NotAvailable;
        }
        /// <summary>
        /// Moves up to maxItems items from the front of source into infos, taking only items on the
        /// same network address as the first one taken; the others stay queued for a later call.
        /// Each taken item gets its Device resolved (when UseDevice is set), InterpretAs set, and
        /// Tag pointing back to the item. Example: with source A(net 1), B(net 2), C(net 1) and
        /// maxItems 10, A is taken, B is skipped at index 0, and C is taken, leaving only B.
        /// </summary>
        private void PrepareBacnetInfos(List<UpdaterItem> source, int maxItems, ref List<BacnetFullAddress> infos)
        {
            int i = 0;
            int j = 0;
            BACNetHWAddress baddres = null;
            // maxItems counts items, not requests: an AlarmStatus item adds two entries to infos
            // but raises j only once.
            while ((j < maxItems) && (source.Count > 0) && (i < source.Count))
            {
                BACNetHWAddress cura = source[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                // Device is resolved by name again on every batch, so a changed device list takes
                // effect on the next read.
                if (cura.UseDevice)
                {
                    cura.BacnetAddress.Device = m_driver_parameters.GetDeviceByName(cura.DeviceName);
                }
                if ((baddres != null) && (!cura.BacnetAddress.NetworkAddress.Compare(baddres.BacnetAddress.NetworkAddress)))
                {
                    i++;
                    // Cancels the j++ below, so skipped items do not use up the batch size.
                    j--;
                }
                else
                {
                    // TPG variables are read as a WeeklySchedule; any other variable is read as
                    // its own underlying type.
                    bool isTPG = (source[i].CommVariable.UnderlyingType == typeof(TPGValue));
                    cura.BacnetAddress.InterpretAs = (isTPG) ? typeof(RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.WeeklySchedule) : source[i].CommVariable.UnderlyingType;
                    // Tag is how the read loop in UpdateItem maps each result back to its
                    // UpdaterItem; entries with a null Tag are skipped there.
                    cura.BacnetAddress.Tag = source[i];

                    switch (cura.ReadAction)
                    {
                        case ReadAction.ReadProperty:
                            infos.Add(cura.BacnetAddress);
                            break;
                        case ReadAction.AlarmStatus:
                            // An AlarmStatus item becomes two requests on the same object:
                            // ACKED_TRANSITIONS, tagged with the item, and STATUS_FLAGS with no
                            // tag. The result loop reads the second one through the first.
                            BacnetFullAddress cloned = BacnetFullAddress.CloneAddress(cura.BacnetAddress, BacnetProperty.PROP_ACKED_TRANSITIONS, typeof(int), source[i]);
                            infos.Add(cloned);
                            cloned = BacnetFullAddress.CloneAddress(cura.BacnetAddress, BacnetProperty.PROP_STATUS_FLAGS, typeof(int), null);
                            infos.Add(cloned);
                            break;
                    }
                    // Removing the item at index i shifts the next item into i, so i is advanced
                    // only for skipped items.
                    source.Remove(source[i]);
                    baddres = cura;
                }
                j++;
            }
        }

        #region AlarmStatus functions
        /// <summary>
        /// Acknowledges alarm transitions on the item's object; WriteItem uses it for AlarmStatus
        /// items. value must be a long bitmask: bit 0 asks for the to-offnormal transition, bit 1
        /// for to-normal, and bit 2 (or bit 1 when AcknowledgeFaultWithNormal is set) for to-fault.
        /// A transition already present in the acknowledged flags is not sent again. A value that
        /// is not a long sends nothing and returns true.
        /// </summary>
        public bool ProcessAlarmAcknowledge(UpdaterItem item_to_ack, object value)
        {
            if (item_to_ack == null)
            {
                return false;
            }
            BACNetHWAddress cura = item_to_ack.CommVariable.CommunicationParameters as BACNetHWAddress;
            // Timestamps and acknowledged flags are first collected from GetEventInformation for
            // the matching object; if several entries match, the last one wins.
            Dictionary<BacnetEventState, DateTime> timestamps = new Dictionary<BacnetEventState, DateTime>();
            RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags acked = 0;
            if (value.GetType() == typeof(long))
            {
                long alarmReqs = (long)value;
                bool response = false;
                List<object> events = m_BacnetClient.GetEventInformation(cura.BacnetAddress.Device);
                if (events != null)
                {
                    for (int i = 0; i < events.Count; i++)
                    {
                        RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.EventInformation item = (RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.EventInformation)events[i];
                        if (item.ObjectId == cura.BacnetAddress.ObjectId)
                        {
                            timestamps = item.EventTimestamp;
                            acked = item.AcknowledgedTransitions;
                        }
                    }
                }
                // response is still false here on every path, so the property read below always
                // runs. When it succeeds, its values replace those taken from the event
                // information.
                if (!response)
                {
                    List<BacnetFullAddress> ackReqs = new List<BacnetFullAddress>();
                    BacnetFullAddress clone = BacnetFullAddress.CloneAddress(cura.BacnetAddress, BacnetProperty.PROP_ACKED_TRANSITIONS, typeof(int));
                    ackReqs.Add(clone);
                    clone = BacnetFullAddress.CloneAddress(cura.BacnetAddress, BacnetProperty.PROP_EVENT_TIME_STAMPS, typeof(RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.EventTimeStamp));
                    ackReqs.Add(clone);
                    ObjectsProperties bobj = Helpers.ReadMultipleProperties(m_BacnetClient, ackReqs);
                    if (bobj != null)
                    {
                        // Indexing by network, object and property throws if the reply lacks any
                        // of them; the exception leaves this method and WriteItem logs it.
                        object ackRequired = bobj[cura.BacnetAddress.NetworkAddress][cura.BacnetAddress.ObjectId][BacnetProperty.PROP_ACKED_TRANSITIONS].Value;
                        object val2 = bobj[cura.BacnetAddress.NetworkAddress][cura.BacnetAddress.ObjectId][BacnetProperty.PROP_EVENT_TIME_STAMPS].Value;
                        timestamps = ((RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.EventTimeStamp)val2).EventTimestamp;
                        acked = (RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags)ackRequired;
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Alarm alternative '" + acked.ToString() + "', ON: '" + 
                                timestamps[BacnetEventState.EVENT_STATE_OFFNORMAL] + "', N: '" + 
                                timestamps[BacnetEventState.EVENT_STATE_NORMAL] + "', F: '" + 
                                timestamps[BacnetEventState.EVENT_STATE_FAULT] + "'"));

                        }
                        response = true;
                    }

                }
                if (response)
                {
                    // Repeats the acknowledgement with process identifiers 0 to 254 until a pass
                    // ends with LastStatus NoError. LastStatus reflects only the last request of
                    // the pass. When no transition needs acknowledging, nothing is sent and the
                    // status left by the property read decides.
                    for (int processID = 0; processID < 255; processID++)
                    {
                        m_AcknowledgeProcessId = (byte)processID;
                        // Example: alarmReqs 0x03 with ACKED_TO_OFFNORMAL already set sends only
                        // the to-normal acknowledgement, stamped with the EVENT_STATE_NORMAL
                        // timestamp.
                        if (((alarmReqs & 0x01) == 0x01) && ((acked & RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags.ACKED_TO_OFFNORMAL) != RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags.ACKED_TO_OFFNORMAL))
                        {
                            m_BacnetClient.AcknowledgeAlarm(cura.BacnetAddress.Device, m_AcknowledgeProcessId, cura.BacnetAddress.ObjectId, (DateTime)timestamps[BacnetEventState.EVENT_STATE_OFFNORMAL], BacnetEventState.EVENT_STATE_OFFNORMAL);
                        }

                        if (((alarmReqs & 0x02) == 0x02) && ((acked & RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags.ACKED_TO_NORMAL) != RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags.ACKED_TO_NORMAL))
                        {
                            m_BacnetClient.AcknowledgeAlarm(cura.BacnetAddress.Device, m_AcknowledgeProcessId, cura.BacnetAddress.ObjectId, (DateTime)timestamps[BacnetEventState.EVENT_STATE_NORMAL], BacnetEventState.EVENT_STATE_NORMAL);
                        }

                        // With AcknowledgeFaultWithNormal set, alarmReqs 0x02 also acknowledges
                        // the fault transition, so one request covers both normal and fault.
                        bool acknowledgeAsNormal = (((alarmReqs & 0x04) == 0x04) || (((alarmReqs & 0x02) == 0x02) && m_driver_parameters.AcknowledgeFaultWithNormal));
                        if (acknowledgeAsNormal && ((acked & RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags.ACKED_TO_FAULT) != RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.EventFlags.ACKED_TO_FAULT))
                        {
                            m_BacnetClient.AcknowledgeAlarm(cura.BacnetAddress.Device, m_AcknowledgeProcessId, cura.BacnetAddress.ObjectId, (DateTime)timestamps[BacnetEventState.EVENT_STATE_FAULT], BacnetEventState.EVENT_STATE_FAULT);
                        }

                        if (m_BacnetClient.LastStatus == BacnetLastOperStatus.NoError)
                        {
                            break;
                        }
                    }
                }
                // Returns false when no timestamps could be read or when the last request of the
                // last pass failed, which includes 255 failed passes.
                if (!response || (m_BacnetClient.LastStatus != BacnetLastOperStatus.NoError))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Подготовка TPG к записи
        /// </summary>
        /// <param name="item_to_write"></param>
        /// <param name="bacnetAddress"></param>
        /// <returns></returns>
        public RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.WeeklySchedule CreateBacnetTPG(UpdaterItem item_to_write, BACNetHWAddress bacnetAddress)
        {
            // Reads the internal value in SemiRaw form, the same selection WriteItem uses for
            // non-TPG values. It builds a fresh schedule with one item per TPG entry, in the TPG's
            // own order.
            RuntimeValueAttributes atr;
            TPGCommunicationVariable tpgVar = item_to_write.CommVariable as TPGCommunicationVariable;
            TPGValue tpgVal = tpgVar.GetTPGValue(ValueSelection.InternalValue, out atr, ValueTransformation.SemiRaw);
            RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.WeeklySchedule newTpg = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.WeeklySchedule();
            foreach (TPGItem tpgItem in tpgVal)
            {
                RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.WeeklyScheduleItem newVal = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.DataTypes.WeeklyScheduleItem();
                // Kind comes from the address's PropertyType, the type persisted as ObjectType, so
                // every item in the schedule carries the same kind.
                newVal.Kind = bacnetAddress.BacnetAddress.PropertyType;

                newVal.Time = tpgItem.Start;
                newVal.BoolValue = tpgItem.BoolValue;
                newVal.DoubleValue = tpgItem.DoubleValue;
                // The cast narrows Int64Value to int, so values beyond the int range are not kept
                // intact.
                newVal.IntValue = (int)tpgItem.Int64Value;
                newTpg.Items.Add(newVal);
            }
            return newTpg;
        }
        /// <summary>
        /// Re-reads one alarm item after a write and stores the same packed status the polling loop
        /// produces: ACKED_TRANSITIONS shifted left by 7, ORed with STATUS_FLAGS shifted left by 3.
        /// A null read result leaves the variable untouched and raises no event.
        /// </summary>
        public void UpdateSingleAlarmVariable(UpdaterItem item_to_update)
        {
            BACNetHWAddress cura = item_to_update.CommVariable.CommunicationParameters as BACNetHWAddress;
            if (cura != null)
            {
                List<BacnetFullAddress> infos = new List<BacnetFullAddress>();
                BacnetFullAddress clone = BacnetFullAddress.CloneAddress(cura.BacnetAddress, BacnetProperty.PROP_ACKED_TRANSITIONS, typeof(int));
                infos.Add(clone);
                clone = BacnetFullAddress.CloneAddress(cura.BacnetAddress, BacnetProperty.PROP_STATUS_FLAGS, typeof(int));
                infos.Add(clone);
                ObjectsProperties props = Helpers.ReadMultipleProperties(m_BacnetClient, infos);
                if (props != null)
                {
                    try
                    {
                        int ackRequired = (int)props[infos[0].NetworkAddress][infos[0].ObjectId][BacnetProperty.PROP_ACKED_TRANSITIONS].Value;
                        // A missing STATUS_FLAGS entry counts as 0 instead of failing the update.
                        int limitEnable = (props[infos[0].NetworkAddress][infos[0].ObjectId].ContainsKey(BacnetProperty.PROP_STATUS_FLAGS)) ? (int)props[infos[0].NetworkAddress][infos[0].ObjectId][BacnetProperty.PROP_STATUS_FLAGS].Value : 0;
                        // Example: ACKED_TRANSITIONS 5 and STATUS_FLAGS 2 give 5<<7 = 640 ORed
                        // with 2<<3 = 16, which is 656, logged as 0x290.
                        int val = ackRequired << 7 | limitEnable << 3;
                        if (m_client_channel.PortMonitorActive)
                        { 
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update after alarm: 0x" + val.ToString("X3")));
                        }
                        item_to_update.CommVariable.SetValue(ValueSelection.PresentValue, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
                    }
                    catch (Exception ex)
                    {
                        // A missing ACKED_TRANSITIONS entry or a value that is not an int ends up
                        // here, and the variable keeps its previous value.
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update after alarm, Exception: '" + ex.Message + "'"));
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        #region IClientUpdatesDriver & IDataUpdatingDriver Members

        /// <summary>
        /// Performs one polling step. The item passed in is only checked for a null variable and
        /// named in the log; which objects are read is decided by the m_ItemsToUpdate queue, so
        /// successive calls walk the eligible items in batches of VariablesCount. The step releases
        /// cancelled priorities, refills the queue when empty, takes a batch, tries COV
        /// subscriptions, reads the batch in one request, and then stores results or raises
        /// OnCommunicationError per failed item. Exceptions are logged and swallowed.
        /// </summary>
        public void UpdateItem(UpdaterItem item_to_update)
        {
            try
            {
                CommunicationVariable var = item_to_update.CommVariable;
                if (var == null)
                {
                }
                else
                {
                    ICommunicationParameters tmpcomm = var.CommunicationParameters;
                    // Every seventh call blocks the calling thread for 5000 ms before polling. The
                    // counter runs from 1 to 6 without pausing; the call that takes it to 7 sleeps
                    // and resets it to 0.
                    m_SleepCounter++;
                    if (m_SleepCounter > 6)
                    {
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("### Sleeping for asynchronous requests ###"));
                        }
                        Thread.Sleep(5000);
                        m_SleepCounter = 0;
                    }
                    if (m_client_channel.PortMonitorActive)
                    {
                        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("### UpdateItem - Variable '" + var.Name + "' ###"));
                    }
                    //Управление отсечением
                    for (int i = 0; i < m_registered_items.Count; i++)
                    {
                        BACNetHWAddress cura = m_registered_items[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                        // Runs over every registered item on each call. When the cancel control
                        // goes from true to false, a null is written at the item's priority, which
                        // in BACnet releases that priority slot. LastPrioControlValue is updated
                        // right after, so the release is sent once per transition.
                        if (cura.PriorityControl != null)
                        {
                            if (cura.LastPrioControlValue && (!cura.PriorityControl.GetBoolValue()))
                            {
                                m_BacnetClient.WritePropertyValue(cura.BacnetAddress, -1, null, cura.Priority);
                            }
                            cura.LastPrioControlValue = cura.PriorityControl.GetBoolValue();
                        }
                    }

                    List<BacnetFullAddress> infos = new List<BacnetFullAddress>();
                    try
                    {
                        // The queue is refilled only when it is empty, so COV, Disable and
                        // CommunicationBlock changes affect polling only from the next refill.
                        if (m_ItemsToUpdate.Count == 0)
                        {
                            FillInUpdateList();
                        }
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Update list size: " + m_ItemsToUpdate.Count + ", Alarm list size: " + m_AlarmItemsToUpdate.Count));
                        }
                        // Takes up to VariablesCount items out of the queue. If this throws, the
                        // entries already added to infos are still read below.
                        PrepareBacnetInfos(m_ItemsToUpdate, m_driver_parameters.VariablesCount, ref infos);
                    }
                    catch (Exception ex)
                    {
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + ex.Message));
                        }
                    }

                    // COV is attempted for each tagged entry before the read. A successful
                    // subscription does not remove the entry from this batch, so the item is read
                    // once more and then left out of the next refill.
                    for (int i = 0; i < infos.Count; i++)
                    {
                        if (infos[i].Tag != null)
                        {
                            TryToHandleCOV(((UpdaterItem)infos[i].Tag));
                        }
                    }
                    ObjectsProperties bobj = null;
                    // A single ReadMultipleProperties call covers the whole batch. When it returns
                    // null, no variable is updated and no error event is raised for the batch.
                    bobj = Helpers.ReadMultipleProperties(m_BacnetClient, infos);
                    if (bobj != null)
                    {
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Launching group update"));
                        }
                        bool response = false;
                        //читаем
                        for (int i = 0; i < infos.Count; i++)
                        {
                            if (infos[i].Tag != null)
                            {
                                object val = null;
                                try
                                {
                                    // A missing network, object or property in the reply throws
                                    // here. The exception is dropped, and the null value sends the
                                    // entry down the error path.
                                    val = bobj[infos[i].NetworkAddress][infos[i].ObjectId][infos[i].PropertyId].Value;
                                }
                                catch (Exception)
                                {
                                }
                                UpdaterItem updater_item = infos[i].Tag as UpdaterItem;
                                if (val != null)
                                {
                                    BACNetHWAddress scan = updater_item.CommVariable.CommunicationParameters as BACNetHWAddress;
                                    string responseDecription = "Updating '" + updater_item.CommVariable.Name + "'(" + infos[i].Device.ToString() + "/" + infos[i].ToString() + ")";

                                    switch (scan.ReadAction)
                                    {
                                        case ReadAction.ReadProperty:
                                            {
                                                // TPG variables are converted back from the
                                                // WeeklySchedule item by item, copying the start
                                                // time and the bool, double and integer values.
                                                // Other types go to SetValue unconverted, with Raw
                                                // transformation.
                                                bool isTPG = (updater_item.CommVariable.UnderlyingType == typeof(TPGValue));
                                                responseDecription = "ReadProperty: " + responseDecription;
                                                if (isTPG)
                                                {
                                                    if (m_client_channel.PortMonitorActive)
                                                    {
                                                        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription(responseDecription + " - TPG"));
                                                    }
                                                    Client.DataTypes.WeeklySchedule wsch = (Client.DataTypes.WeeklySchedule)val;
                                                    TPGItem[] outValTpg = new TPGItem[wsch.Items.Count];
                                                    for (int j = 0; j < wsch.Items.Count; j++)
                                                    {
                                                        outValTpg[j].Start = wsch.Items[j].Time;
                                                        outValTpg[j].BoolValue = wsch.Items[j].BoolValue;
                                                        outValTpg[j].DoubleValue = wsch.Items[j].DoubleValue;
                                                        outValTpg[j].Int64Value = wsch.Items[j].IntValue;
                                                    }

                                                    TPGValue tpgVal = TPGValue.CreateWellDefined(outValTpg);
                                                    TPGCommunicationVariable tpgVariable = updater_item.CommVariable as TPGCommunicationVariable;
                                                    tpgVariable.SetTPGValue(ValueSelection.PresentValue, tpgVal, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
                                                }
                                                else
                                                {
                                                    if (m_client_channel.PortMonitorActive)
                                                    {
                                                        m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription(responseDecription + " to value '" + val.ToString() + "'"));
                                                    }
                                                    updater_item.CommVariable.SetValue(ValueSelection.PresentValue, val, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);

                                                }
                                                break;
                                            }
                                        case ReadAction.AlarmStatus:
                                            {
                                                // val is the ACKED_TRANSITIONS result, since only
                                                // that clone carries the tag. STATUS_FLAGS is taken
                                                // from the same object's reply, or 0 when absent,
                                                // and packed as in UpdateSingleAlarmVariable: 5 and
                                                // 2 give 656.
                                                int enabled = (int)val;
                                                int ackRequired = bobj[infos[i].NetworkAddress][infos[i].ObjectId].ContainsKey(BacnetProperty.PROP_STATUS_FLAGS) ? (int)bobj[infos[i].NetworkAddress][infos[i].ObjectId][BacnetProperty.PROP_STATUS_FLAGS].Value : 0;
                                                int status = enabled << 7 | ackRequired << 3;
                                                responseDecription = "AlarmStatus: " + responseDecription;
                                                if (m_client_channel.PortMonitorActive)
                                                {
                                                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription(responseDecription + " to value '" + status.ToString() + "'"));
                                                }
                                                updater_item.CommVariable.SetValue(ValueSelection.PresentValue, status, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    // Marks that at least one entry failed, which triggers the
                                    // dump of the whole reply after the loop.
                                    response = true;
                                    ReportBacnetErrorMessage(updater_item.CommVariable.Name, (updater_item.CommVariable.CommunicationParameters as BACNetHWAddress).BacnetAddress);
                                    if (this.OnCommunicationError != null)
                                    {
                                        OnCommunicationError(this, updater_item);
                                    }
                                    continue;
                                }
                            }
                        }
                        if (response && m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("/// Data:\r\n" + bobj.ToString()));
                        }
                    }
                    // The configured pause follows every step that reaches this point, whether the
                    // read succeeded or not; 0.5 s gives Sleep(500).
                    if (m_driver_parameters.SleepBetweenRequests.TotalSeconds > 0)
                    {
                        Thread.Sleep((int)(m_driver_parameters.SleepBetweenRequests.TotalMilliseconds));
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_client_channel.PortMonitorActive)
                {
                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception while writting - '" + ex.Message + "'"));
                }
            }
        }

        /// <summary>
        /// Writes one variable to its BACnet object and returns whether the write or alarm
        /// acknowledgement succeeded. TPG values are converted with CreateBacnetTPG; other values
        /// use the internal value in SemiRaw form. AlarmStatus items go to ProcessAlarmAcknowledge
        /// with the value as its bitmask, and ReadProperty items are written at the item's
        /// priority. A read-back follows a failed write or, with QuickUpdate, every write.
        /// Exceptions are logged, and the result is whatever writed held when the exception was
        /// thrown.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            bool writed = false;
            try
            {
                CommunicationVariable var = item_to_write.CommVariable;
                if (var == null)
                {
                }
                else
                {
                    BACNetHWAddress cura = item_to_write.CommVariable.CommunicationParameters as BACNetHWAddress;
                    RuntimeValueAttributes atr;
                    object valToWrite = null;
                    if (item_to_write.CommVariable.UnderlyingType == typeof(TPGValue))
                    {
                        valToWrite = CreateBacnetTPG(item_to_write, cura);
                    }
                    else
                    {
                        valToWrite = var.GetValue(ValueSelection.InternalValue, out atr, ValueTransformation.SemiRaw);
                    }

                    
                    object readed;
                    switch (cura.ReadAction)
                    {
                        case ReadAction.AlarmStatus:
                            writed = ProcessAlarmAcknowledge(item_to_write, valToWrite);
                            break;
                        case ReadAction.ReadProperty:
                            if (m_client_channel.PortMonitorActive)
                            {
                                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("WriteItem - Variable '" + var.Name + "' to '" + valToWrite.ToString() + "'"));
                            }
                            // While the item's cancel control is false, the requested value is not
                            // sent. A null at the item's priority keeps that slot released
                            // instead, and its result is returned as the write result.
                            if ((cura.PriorityControl != null) && (!cura.PriorityControl.GetBoolValue()))
                            {
                                writed = m_BacnetClient.WritePropertyValue(cura.BacnetAddress, -1, null, cura.Priority);
                            }
                            else
                            {
                                writed = m_BacnetClient.WritePropertyValue(cura.BacnetAddress, -1, valToWrite, cura.Priority);
                            }
                            break;
                    }
                    // Example: with QuickUpdate off, a successful write reads nothing back and the
                    // new value appears at the next poll, while a failed write with an error
                    // status is reported and then read back. For AlarmStatus items the same
                    // condition runs UpdateSingleAlarmVariable instead.
                    if ((!writed && (m_BacnetClient.LastStatus != BacnetLastOperStatus.NoError)) || m_driver_parameters.QuickUpdate)
                    {
                        if (cura.ReadAction == ReadAction.ReadProperty)
                        {
                            if (!writed)
                            {
                                ReportBacnetErrorMessage(var.Name, cura.BacnetAddress);
                            }
                            if (m_client_channel.PortMonitorActive)
                            {
                                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Updating variable value"));
                            }
                            // A null read raises OnCommunicationError, and the variable keeps its
                            // previous value.
                            readed = m_BacnetClient.ReadPropertyValue(cura.BacnetAddress);
                            if (readed != null)
                            {
                                item_to_write.CommVariable.SetValue(ValueSelection.PresentValue, readed, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
                            }
                            else
                            {
                                if (this.OnCommunicationError != null)
                                {
                                    OnCommunicationError(this, item_to_write);
                                }
                            }

                        }
                        if (cura.ReadAction == ReadAction.AlarmStatus)
                        {
                            UpdateSingleAlarmVariable(item_to_write);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_client_channel.PortMonitorActive)
                {
                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception while writting - '" + ex.Message + "'"));
                }
            }
            if (m_client_channel.PortMonitorActive)
            {
                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Write end"));
            }
            return writed;

        }

        /// <summary>
        /// AssociatedChannel must be set first, because the channel is opened before anything else.
        /// The stack is then built bottom-up: the channel layer with TimeOut 2000, the Ethernet
        /// layer with its receive thread started, and the client with MaxApduReceived Size5, three
        /// retries, and handlers for COV notifications and stack logging. The work lists UpdateItem
        /// needs are created here. If opening the channel throws ClientDataUpdateChannelException,
        /// none of the later steps run and OnCommunicationError is raised with a null item.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                m_client_channel.Open();

                m_BacnetPhysLayer = new SplcChannelLayer();
                m_BacnetPhysLayer.ClientChannel = m_client_channel;
                m_BacnetPhysLayer.TimeOut = 2000;

                m_BacnetEthLayer = new EthernetLayer();
                m_BacnetEthLayer.PhysicalLayer = m_BacnetPhysLayer;
                m_BacnetEthLayer.StartReceiveThread();

                m_BacnetClient = new BacnetClient();
                m_BacnetClient.MaxApduReceived = BacnetSegmentationMaxSize.Size5;
                m_BacnetClient.NetworkLayer = m_BacnetEthLayer;
                m_BacnetClient.RetryCount = 3;
                m_BacnetClient.OnCOVNotify += new BacnetCOVNotify(m_BacnetClient_OnCOVNotify);
                m_BacnetClient.WriteToLog += new BacnetWriteToLog(m_BacnetClient_WriteToLog);


                m_ItemsToUpdate = new List<UpdaterItem>();
                m_AlarmItemsToUpdate = new List<UpdaterItem>();
                m_AlarmItems = new List<UpdaterItem>();

                // The parameters are null here only after the DriverParameters setter received
                // null or another type. The defaults are an empty cancel GUID and batches of 10.
                if (m_driver_parameters == null)
                {
                    m_driver_parameters = new BACNetDriverParameters();
                    m_driver_parameters.CancelPriorityGuid = Guid.Empty;
                    m_driver_parameters.VariablesCount = 10;
                }
            }
            catch (ClientDataUpdateChannelException)
            {
                if (this.OnCommunicationError != null)
                {
                    OnCommunicationError(this, null);
                }
            }
        }

        /// <summary>
        /// Forwards the stack's own log lines to the port monitor, prefixed with '@@@ Stack:', and
        /// drops them while the monitor is off.
        /// </summary>
        void m_BacnetClient_WriteToLog(BacnetClient client, string message)
        {
            if (m_client_channel.PortMonitorActive)
            {
                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("@@@ Stack: " + message));
            }
        }

        /// <summary>
        /// Applies a COV notification to every registered item that matches. A match needs a
        /// device-bound item on the same device (the first entry in Devices with the notified
        /// deviceId), the same object id, and a ReadProperty of PRESENT_VALUE, the same conditions
        /// TryToHandleCOV subscribes under. EnabledCOV is not checked, so several items on one
        /// object all receive the value. Unmatched notifications change nothing, and the handler
        /// returns true in every case.
        /// </summary>
        bool m_BacnetClient_OnCOVNotify(BacnetClient client, int processIdentifier, int deviceId, int objectId, bool acknowledgeRequired, int timeRemaining, ObjectProperties value)
        {
            for (int i = 0; i < m_registered_items.Count; i++)
            {
                BACNetHWAddress addr = m_registered_items[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                if (addr != null)
                {
                    BacnetDevice dev = null;
                    // The device lookup is repeated for each registered item; when no device has
                    // that id, nothing matches.
                    for (int j = 0; j < m_driver_parameters.Devices.Count && dev == null; j++)
                    {
                        if (m_driver_parameters.Devices[j].DeviceId == deviceId)
                        {
                            dev = m_driver_parameters.Devices[j];
                        }
                    }
                    if ((dev != null) && (addr.UseDevice) && (addr.DeviceName == dev.Name) && (addr.BacnetAddress.ObjectId == objectId) && (addr.BacnetAddress.PropertyId == BacnetProperty.PROP_PRESENT_VALUE) && (addr.ReadAction == ReadAction.ReadProperty))
                    {
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("OnCOVNotify: '" + m_registered_items[i].CommVariable.Name + "', Bacnet object: " + addr.BacnetAddress.ObjectType.ToString() + " / " + addr.BacnetAddress.ObjectInstance));
                        }
                        // The notification must contain PRESENT_VALUE; its value is stored Raw
                        // with NowAndGood attributes.
                        m_registered_items[i].CommVariable.SetValue(ValueSelection.PresentValue, value[BacnetProperty.PROP_PRESENT_VALUE].Value, RuntimeValueAttributes.NowAndGood, ValueTransformation.Raw);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Driver GUID
        /// </summary>
        public Guid DriverGuid
        {
            get { return BACNetDriverImplementation.DriverGUID; }
        }

        /// <summary>
        /// Returned by both DriverGuid and TypeId.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("2DA2779A-4793-438f-BC6D-2691CFED73D6");

        /// <summary>
        /// Gets all updaters items which are related to specified item
        /// </summary>
        /// <param name="item">Original item</param>
        /// <param name="relation">Relation. Driver may accept or ignore this</param>
        /// <returns>Array of items</returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            System.Collections.ArrayList related = new System.Collections.ArrayList();

            ICommunicationParameters scan = item.CommVariable.CommunicationParameters;

            switch (relation)
            {
                case ItemRelation.Default:
                    foreach (UpdaterItem ui in m_registered_items)
                    {
                        ICommunicationParameters dbparam = ui.CommVariable.CommunicationParameters as ICommunicationParameters;
                    } break;
            }

            UpdaterItem[] related_items = new UpdaterItem[related.Count];
            related.CopyTo(related_items);

            return related_items;
        }

        /// <summary>
        /// Checks if driver supports type of channel
        /// </summary>
        /// <param name="channel_type_guid">GUID of channel type</param>
        /// <returns>true/false</returns>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Exactly one channel type GUID is accepted; every other type gives false.
            if (channel_type_guid == new Guid("E6A0EFBB-22D8-479e-8779-D7631F86B878"))                // Comm channel
                return true;
            return false;
        }

        /// <summary>
        /// Binds the registered items and prepares their runtime state. With at least one item and
        /// parameters present, it looks up the global cancel variable in the first item's
        /// CommDataList, which is also where every item's cancel variable is looked up. It resets
        /// COV flags so subscription is tried again and resolves each item's cancel control. On a
        /// server host, when any item is addressed by object name on a device, it reads each
        /// device's object-name map, rewrites ObjectIds and disables names that are missing. An
        /// empty list only replaces the stored reference.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_registered_items = items_list;


            if ((items_list.Count > 0) && (m_driver_parameters != null))
            {
                // The cast result is used without a check, so the first item's ParentStructure
                // must be a CommDataList.
                CommDataList lst = items_list[0].CommVariable.ParentStructure as CommDataList;

                VariableItem var = lst.Variables[m_driver_parameters.CancelPriorityGuid];
                m_CancelPriority = (var != null) ? var.EngineVariable : null;

                for (int i = 0; i < m_registered_items.Count; i++)
                {
                    BACNetHWAddress cura = m_registered_items[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                    // AvailableCOV true with EnabledCOV false lets the next batch that reads this
                    // item subscribe again.
                    cura.AvailableCOV = true;
                    cura.EnabledCOV = false;
                    // An empty CancelVariable means no cancel control even when UseGlobalCancel is
                    // set. Otherwise UseGlobalCancel picks m_CancelPriority, and the item's own
                    // variable is used only when UseGlobalCancel is false, giving null when it is
                    // not found.
                    if (cura.CancelVariable != Guid.Empty)
                    {
                        var = lst.Variables[cura.CancelVariable];
                        cura.PriorityControl = (cura.UseGlobalCancel) ? m_CancelPriority : ((var != null) ? var.EngineVariable : null);
                    }
                    else
                    {
                        cura.PriorityControl = null;
                    }
                }

                //есть обновление свойств устройств (отличия имен устройств и адресов объектов)
                if (m_client_channel.Host == HostType.Server)
                {
                    bool mapUpdate = false;
                    for (int i = 0; i < m_registered_items.Count; i++)
                    {
                        BACNetHWAddress cura = m_registered_items[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                        // A single item addressed by object name on a device is enough to trigger
                        // reading the maps of all configured devices.
                        if ((cura.UseObjectName) && (cura.UseDevice))
                        {
                            mapUpdate = true;
                            break;
                        }
                    }
                    if (mapUpdate)
                    {
                        if (m_client_channel.PortMonitorActive)
                        {
                            m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Object name map read required"));
                        }
                        for (int i = 0; i < m_driver_parameters.Devices.Count; i++)
                        {
                            if (m_client_channel.PortMonitorActive)
                            {
                                m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Reading object name map from device '" + m_driver_parameters.Devices[i].NetworkAddress.ToString() + "'"));
                            }
                            // A null map logs 'Failed' and leaves Disable and ObjectId unchanged
                            // for this device's pass.
                            System.Collections.Generic.Dictionary<string, int> objectMap = Helpers.GetObjectNameMap(m_BacnetClient, m_driver_parameters.Devices[i]);
                            if (objectMap != null)
                            {
                                if (m_client_channel.PortMonitorActive)
                                {
                                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Retrieved " + objectMap.Count + " objects"));
                                }
                                for (int j = 0; j < m_registered_items.Count; j++)
                                {
                                    BACNetHWAddress cura = m_registered_items[j].CommVariable.CommunicationParameters as BACNetHWAddress;
                                    // Items bound by object name to another device are left for
                                    // that device's pass. Other items have Disable cleared here.
                                    if ((cura.UseObjectName) && (cura.UseDevice) && (cura.DeviceName.ToLower() != m_driver_parameters.Devices[i].Name.ToLower()))
                                    {
                                        continue;
                                    }
                                    cura.Disable = false;
                                    if ((cura.UseObjectName) && (cura.UseDevice))
                                    {
                                        // A name present in this device's map replaces ObjectId
                                        // with the mapped number. A missing name sets Disable, so
                                        // FillInUpdateList reports the item on each refill and
                                        // never polls it.
                                        if ((objectMap.ContainsKey(cura.BacnetAddress.ObjectName)) && (cura.DeviceName.ToLower() == m_driver_parameters.Devices[i].Name.ToLower()))
                                        {
                                            cura.BacnetAddress.ObjectId = ((System.Collections.Generic.Dictionary<string, int>)objectMap)[cura.BacnetAddress.ObjectName];
                                        }
                                        else
                                        {
                                            cura.Disable = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (m_client_channel.PortMonitorActive)
                                {
                                    m_client_channel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Failed"));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the priority slot of each item whose cancel control is currently false by
        /// writing null at its priority. It then detaches the client from the network layer, stops
        /// the receive thread and closes the channel. The writes come first because they still need
        /// the stack.
        /// </summary>
        public void StopDriver()
        {
            if (m_registered_items != null)
            {
                for (int i = 0; i < m_registered_items.Count; i++)
                {
                    BACNetHWAddress cura = m_registered_items[i].CommVariable.CommunicationParameters as BACNetHWAddress;
                    if ((cura.PriorityControl != null) && (!cura.PriorityControl.GetBoolValue()))
                    {
                        m_BacnetClient.WritePropertyValue(cura.BacnetAddress, -1, null, cura.Priority);
                    }
                }
            }
            if (m_BacnetClient != null)
                m_BacnetClient.NetworkLayer = null;
            if (m_BacnetEthLayer != null)
                m_BacnetEthLayer.StopReceiveThread();
            if (m_client_channel != null)
                m_client_channel.Close();
        }

        /// <summary>
        /// Facility, called when communcation error encountered
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Facility to create communication parameters. Is called by editor while generating comm list
        /// </summary>
        /// <param name="variable">CommunicationVariable descendant</param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A null variable is ignored; otherwise any existing parameters are replaced by a
            // default BACNetHWAddress.
            if (variable != null)
            {
                variable.CommunicationParameters = new BACNetHWAddress();
            }
        }

        /// <summary>
        /// Gets or sets channel associated with driver
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_client_channel as IDataUpdateChannel;
            }
            set
            {
                // The is test is also false for null, so the setter rejects null as well as
                // channels of other types.
                if (!(value is Shared.Channels.IClientDataUpdateChannel))
                {
                    throw new System.ArgumentException("BACNet driver: Channel must implment IClientDataUpdateChannel");
                }
                m_client_channel = value as IClientDataUpdateChannel;
            }
        }

        public IDriverParameters DriverParameters
        {
            get
            {
                return m_driver_parameters as IDriverParameters;
            }
            set
            {
                // The as cast stores null for any other type; InitDriver replaces a null with
                // defaults only if it runs afterwards.
                m_driver_parameters = value as BACNetDriverParameters;
            }
        }


        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // No special functions are handled, and callers always get null.
            out_params = null;
        }

        public string DriverDescription
        {
            get
            {
                return "BACNet";
            }
        }

        /// <summary>
        /// Replaces the parameters with a fresh object and reads child elements by name until the
        /// closing DriverParams element. Empty and unknown elements are skipped, leaving the new
        /// object's values. On unparsable text, COVResubscribe falls back to 10 minutes,
        /// SleepBetweenRequests to 0 seconds and VariablesCount to 10. AcknowledgeFaultWithNormal,
        /// QuickUpdate and CancelPriority have no fallback, so bad text throws out of this method.
        /// Durations are in seconds, so a COVResubscribe of 600 gives 10 minutes.
        /// </summary>
        public void LoadFromXML(XmlReader node_reader)
        {
            m_driver_parameters = new BACNetDriverParameters();
            if (m_driver_parameters != null)
            {
                // Devices is cleared before Device elements are appended, so only the devices in
                // this XML remain.
                m_driver_parameters.Devices.Clear();
                while (Shared.Auxiliary.ReadAndMoveToContent(node_reader))
                {
                    if (node_reader.NodeType == XmlNodeType.Element && !node_reader.IsEmptyElement)
                    {
                        switch (node_reader.LocalName)
                        {
                            case "AcknowledgeFaultWithNormal":
                                m_driver_parameters.AcknowledgeFaultWithNormal = XmlConvert.ToBoolean(node_reader.ReadString());
                                break;
                            case "CancelPriority":
                                m_driver_parameters.CancelPriorityGuid = new Guid(node_reader.ReadString());
                                break;
                            case "COVResubscribe":
                                try
                                {
                                    m_driver_parameters.COVResubscribe = TimeSpan.FromSeconds(XmlConvert.ToDouble(node_reader.ReadString()));
                                }
                                catch
                                {
                                    m_driver_parameters.COVResubscribe = TimeSpan.FromMinutes(10);
                                }
                                break;
                            case "Device":
                                RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.BacnetDevice newDev = new RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client.BacnetDevice();
                                // Each non-empty Device element is parsed by
                                // BacnetDevice.LoadFromXml and appended in document order.
                                newDev.LoadFromXml(node_reader);
                                m_driver_parameters.Devices.Add(newDev);
                                break;
                            case "QuickUpdate":
                                m_driver_parameters.QuickUpdate = XmlConvert.ToBoolean(node_reader.ReadString());
                                break;
                            case "SleepBetweenRequests":
                                try
                                {
                                    m_driver_parameters.SleepBetweenRequests = TimeSpan.FromSeconds(XmlConvert.ToDouble(node_reader.ReadString()));
                                }
                                catch
                                {
                                    m_driver_parameters.SleepBetweenRequests = TimeSpan.FromSeconds(0);
                                }
                                break;
                            case "VariablesCount":
                                try
                                {
                                    m_driver_parameters.VariablesCount = XmlConvert.ToInt32(node_reader.ReadString());
                                }
                                catch
                                {
                                    m_driver_parameters.VariablesCount = 10;
                                }
                                break;
                        }
                    }
                    // The end check runs after every element, so reading stops at the DriverParams
                    // end tag.
                    if (node_reader.LocalName == "DriverParams" && node_reader.NodeType == XmlNodeType.EndElement)
                        return;
                }
            }
        }

        /// <summary>
        /// Writes the elements LoadFromXML reads: each device first, then the scalar settings, with
        /// durations as total seconds, so a SleepBetweenRequests of 1.5 s is written as 1.5.
        /// Element order does not matter to the loader, which switches on element names.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_driver_parameters == null)
            {
                m_driver_parameters = new BACNetDriverParameters();
            }
            for (int i = 0; i < m_driver_parameters.Devices.Count; i++)
            {
                writer.WriteStartElement("Device");
                m_driver_parameters.Devices[i].SaveToXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteElementString("AcknowledgeFaultWithNormal", XmlConvert.ToString(m_driver_parameters.AcknowledgeFaultWithNormal));
            writer.WriteElementString("CancelPriority", m_driver_parameters.CancelPriorityGuid.ToString());
            writer.WriteElementString("COVResubscribe", XmlConvert.ToString(m_driver_parameters.COVResubscribe.TotalSeconds));
            writer.WriteElementString("QuickUpdate", XmlConvert.ToString(m_driver_parameters.QuickUpdate));
            writer.WriteElementString("SleepBetweenRequests", XmlConvert.ToString(m_driver_parameters.SleepBetweenRequests.TotalSeconds));
            writer.WriteElementString("VariablesCount", XmlConvert.ToString(m_driver_parameters.VariablesCount));
        }

        /// <summary>
        /// Each load creates a new address object, so runtime state such as COV flags, Disable and
        /// the resolved cancel control starts over.
        /// </summary>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            BACNetHWAddress newHWAddress = new BACNetHWAddress();
            newHWAddress.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = newHWAddress;
        }

        #endregion

    }
}

/*
 * Implements a polling driver for an ASCII telegram protocol, plus a small parameters class
 * holding two millisecond timings that are persisted as XML. The host assigns a client channel
 * through AssociatedChannel and registers the item list with RegisterData, and it must do both
 * before UpdateItem or WriteItem runs, because those methods use the channel and walk the
 * registered list. A request is built into the shared write buffer, sent with up to three attempts
 * until an ACK byte arrives, and a read then waits for an STX…ETX reply. That reply is parsed into
 * key/value pairs which update every matching registered item, and the driver acknowledges it. The
 * buffers, the telegram builder, the parsed-pair array and the priority flag are per-instance
 * state, so calls on one driver must not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Luxmate
{
    /// <summary>
    /// Holds the driver timing settings; each value is a ushort, so 0–65535 ms.
    /// </summary>
    public class LuxmateDriverParameters : IDriverParameters
    {
        /// <summary>
        /// Persistence is handed to the shared legacy serializer, together with a new driver
        /// instance and this object.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new LuxmateDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new LuxmateDriver(), this, writer);
        public string DefaultName => "luxmateDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Milliseconds the driver waits for an ACK or a data telegram before giving up; it is
        /// compared against elapsed TotalMilliseconds.
        /// </summary>
        public ushort ResponseTimeout
        {
            get { return m_ResponseTimeout; }
            set { m_ResponseTimeout = value; }
        }

        /// <summary>
        /// Milliseconds UpdateItem sleeps after each polled request, whether that request succeeded
        /// or failed.
        /// </summary>
        public ushort PauseBetweenRequests
        {
            get { return m_PauseBetweenRequests; }
            set { m_PauseBetweenRequests = value; }
        }

        private ushort m_ResponseTimeout;            // Zpoždění před vypršením času při odpovědi vysláčovače
        private ushort m_PauseBetweenRequests;       // Zpoždění před další komunikací s vysláčovačem

        /// <summary>
        /// The Int32 constants fit in ushort, so the constructor can assign them directly; 3000
        /// gives a 3 s timeout and 0 means no pause.
        /// </summary>
        public const Int32 ResponseTimeoutDefault = 3000; // 3s
        public const Int32 PauseBetweenRequestsDefault = 0;

        public LuxmateDriverParameters()
        {
            m_ResponseTimeout = ResponseTimeoutDefault;
            m_PauseBetweenRequests = PauseBetweenRequestsDefault;
        }
    }

    public partial class LuxmateDriver : IClientUpdatesDriver
    {
        /// <summary>
        /// No asynchronous work exists: the async members run the synchronous code and return tasks
        /// that have already completed.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new LuxmateDriverParameters();
        public string DefaultName => "luxmateDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// True when at least one registered item has a nonzero PriorityRefresh; false when nothing
        /// is registered yet.
        /// </summary>
        private bool GetPriorityRefreshStatus() => m_RegisteredItems != null && System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<UpdaterItem>(m_RegisteredItems), item => item.PriorityRefresh != 0);

        /// <summary>
        /// Instance of driver description structure.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("5C796D11-9546-4d75-84A3-D7BD2F3998AD");

        /// <summary>
        /// The setter of DriverParameters stores null when given another type; SaveToXML then
        /// recreates the defaults.
        /// </summary>
        private LuxmateDriverParameters m_DriverParameters;           // Driver parameters

        /// <summary>
        /// Fixed 512-byte buffers that every request reuses, so any outgoing telegram must fit in
        /// 512 ASCII bytes and any reply is capped at 512 bytes.
        /// </summary>
        private byte[] m_ReadBuffer = new byte[512];
        private byte[] m_WriteBuffer = new byte[512];

        private IClientDataUpdateChannel m_ClientChannel;       // assigned channel
        private UpdaterItemsList m_RegisteredItems;                   // list of registered variables

        /// <summary>
        /// Priority state seen on the previous UpdateItem call; it starts false, so the first call
        /// that sees a priority item counts as a rising edge.
        /// </summary>
        private bool m_LastPriorityRefreshState;

        /// <summary>
        /// Holds at most ten key/value pairs from one reply; any further pairs in a longer telegram
        /// are not parsed.
        /// </summary>
        private KeyValuePair<string, string>[] m_ParsedResponse = new KeyValuePair<string, string>[10];
        private StringBuilder m_TelegramBuilder = new StringBuilder();

        public LuxmateDriver()
        {
            m_DriverParameters = new LuxmateDriverParameters();
        }

        #region IDataUpdatingDriver

        /// <summary>
        /// Performs write of item (for driver's tags only)
        /// </summary>
        /// <param name="itemToWrite">Item to write</param>
        /// <returns>Returns false if write failed</returns>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            // Any exception, including one from a null hardware address, lands in the catch below,
            // which clears input, reports the message and raises the error event.
            try
            {
                // channel open
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                    m_ClientChannel.ClearInput();

                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("WriteItem: Channel reopened.")));
                    }
                }

                // If the parameters are not the driver's hardware address type, hwAddress is null
                // and the next line throws into the catch.
                LuxmateHWAddress hwAddress = itemToWrite.CommVariable.CommunicationParameters as LuxmateHWAddress;

                if (hwAddress.WriteCommand == LuxmateWriteCommand.WriteDisabled)
                {
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("WriteItem: Variable \"{0}\" is readOnly.", itemToWrite.CommVariable.Name)));
                    }

                    return false;
                }

                // The request is written into m_WriteBuffer, and its returned length is the exact
                // number of bytes to send.
                int requestLength = BuildWriteRequest(hwAddress, itemToWrite.CommVariable);

                // Only the ACK is awaited here; a write expects no data telegram back.
                if (!SendRequestAndWaitForACK(requestLength))
                {
                    if (OnCommunicationError != null)
                    {
                        OnCommunicationError(this, itemToWrite);
                    }

                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("WriteItem: Write failed. No response or NAK received.")));
                    }

                    return false;
                }

                // An item that cannot be read back would never get a confirmed value, so after an
                // acknowledged write its pending new value is copied into the original value and
                // marked good.
                if (hwAddress.ReadCommand == LuxmateReadCommand.ReadDisabled)
                {
                    // write was successful, update in-memory value after comm var block mask
                    RuntimeValueAttributes attribs;
                    object newValue = itemToWrite.CommVariable.GetValue(ValueSelection.NewValue, out attribs, ValueTransformation.None);
                    itemToWrite.CommVariable.SetValue(ValueSelection.OriginalValue, newValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Input is cleared only when the channel is still open, so a failed reopen does
                // not throw a second time inside the handler.
                if (m_ClientChannel.Opened)
                {
                    m_ClientChannel.ClearInput();
                }

                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("WriteItem: Unhandled exception {0}", ex.Message)));

                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToWrite);
                }

                return false;
            }
        }

        /// <summary>
        /// Performs update of item (for driver's tags only)
        /// </summary>
        /// <param name="itemToUpdate">Item to update</param>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                // channel open
                if (!m_ClientChannel.Opened)
                {
                    // A closed channel is reopened and stale input is discarded before any
                    // telegram goes out.
                    m_ClientChannel.Open();
                    m_ClientChannel.ClearInput();

                    // In UpdateItem, unlike WriteItem, the reopen notice is raised even when the
                    // port monitor is off.
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Channel reopened.")));
                }

                // trying to force write before data collection, if there was rising edge on PriorityRefresh item.
                HandleForceWriteAfterRisingEdgeOnPriorityRefresh();

                LuxmateHWAddress hwAddress = itemToUpdate.CommVariable.CommunicationParameters as LuxmateHWAddress;

                // A write-only item is never polled: its pending value is mirrored into the
                // original value and the method returns without any bus traffic or pause.
                if (hwAddress.ReadCommand == LuxmateReadCommand.ReadDisabled)
                {
                    // not an input, just get value
                    RuntimeValueAttributes attribs;
                    object newValue = itemToUpdate.CommVariable.GetValue(ValueSelection.NewValue, out attribs, ValueTransformation.None);
                    itemToUpdate.CommVariable.SetValue(ValueSelection.OriginalValue, newValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.None);
                    return;
                }

                // build request
                int requestLength = BuildReadRequest(hwAddress);

                int responseLength = 0;
                // The flag stays true, and the error event fires, unless a reply is parsed that
                // updates this very item.
                bool updateFailedComm = true;

                if (SendRequestAndWaitForACK(requestLength))
                {
                    // The timeout clock starts after the ACK, so one poll may take up to three ACK
                    // waits plus this data wait.
                    DateTime stampSent = DateTime.UtcNow;

                    do
                    {
                        if (ReceiveDataResponse(out responseLength))
                        {
                            // A reply can update other items even when it does not update this
                            // one; the loop then keeps listening for another telegram until the
                            // timeout.
                            updateFailedComm = !ParseResponse(hwAddress, responseLength, itemToUpdate);

                            // response received, send ACK
                            m_WriteBuffer[0] = (byte)LuxmateControlCodes.ACK;
                            // The ACK is sent for every complete telegram, even one that did not
                            // match this item.
                            m_ClientChannel.Write(m_WriteBuffer, 0, 1);

                            if (updateFailedComm)
                            {
                                if (m_ClientChannel.PortMonitorActive)
                                {
                                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Unrecognized response. No variable address match response address, check luxmate TYPE(T) in communication parameters."));
                                }
                            }
                        }

                        // The timeout is checked only after a receive attempt, so a timeout of 0
                        // still allows one full receive pass.
                        TimeSpan waitTime = DateTime.UtcNow - stampSent;
                        
                        // check for timeout
                        if (waitTime.TotalMilliseconds >= m_DriverParameters.ResponseTimeout)
                        {
                            break;
                        }

                    } while (updateFailedComm);
                }

                if (updateFailedComm)
                {
                    if (OnCommunicationError != null)
                    {
                        OnCommunicationError(this, itemToUpdate);
                    }
                }

                // The pause is skipped when the method returns early for write-only items or when
                // it ends in the catch.
                System.Threading.Thread.Sleep((int)this.m_DriverParameters.PauseBetweenRequests);
            }
            catch (Exception ex)
            {
                if (m_ClientChannel.Opened)
                {
                    m_ClientChannel.ClearInput();
                }

                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("UpdateItem: Unhandled exception {0}", ex.Message)));

                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
            }
        }

        /// <summary>
        /// Driver initialization procedure.
        /// </summary>
        /// <param name="init_data"></param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            // Only channel exceptions are caught; the error event then gets a null item because no
            // item is involved. Other exceptions reach the caller.
            try
            {
                m_ClientChannel.Open();
                m_ClientChannel.ClearInput();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, null);
                }
            }
        }

        /// <summary>
        /// Driver unique ID
        /// </summary>
        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// Provides relation between common variable and
        /// </summary>
        /// <param name="item"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // Only BelongsToID is handled; any other relation returns an empty array.
            ArrayList related_items = new ArrayList();

            LuxmateHWAddress hwAddress = item.CommVariable.CommunicationParameters as LuxmateHWAddress;

            switch (relation)
            {
                case ItemRelation.BelongsToID:
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        UpdaterItem otherItem = m_RegisteredItems[i];
                        LuxmateHWAddress otherHwAddress = otherItem.CommVariable.CommunicationParameters as LuxmateHWAddress;

                        // An item is related when its address compares as matching and both its
                        // read and write commands are equal; the item itself is included whenever
                        // it is registered and the comparison matches it.
                        if (otherHwAddress.AddressRange.CompareWithRequestAddress(hwAddress.AddressRange) &&
                            otherHwAddress.ReadCommand == hwAddress.ReadCommand &&
                            otherHwAddress.WriteCommand == hwAddress.WriteCommand)
                        {
                            related_items.Add(otherItem);
                        }
                    }
                    break;
            }

            UpdaterItem[] related_items_array = new UpdaterItem[related_items.Count];
            related_items.CopyTo(related_items_array);

            return related_items_array;
        }

        /// <summary>
        /// Method for channel type identification.
        /// </summary>
        /// <param name="channel_type_guid"></param>
        /// <returns></returns>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Exactly one channel type identifier is accepted.
            if (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Method for registration of variables for updates.
        /// </summary>
        /// <param name="items_list"></param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // Only the reference is stored; later changes to the list are seen by ParseResponse
            // and the priority check.
            m_RegisteredItems = items_list;
        }

        /// <summary>
        /// Method for driver stopping.
        /// </summary>
        public void StopDriver()
        {
            // Closes the channel only if one was ever assigned; the driver does not reopen it by
            // itself until the next update or write.
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        /// Communication error event. With item reference or null reference in case of e.g. port closing.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Method for communication parameters creation. Will be used in editing application.
        /// </summary>
        /// <param name="variable"></param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new LuxmateHWAddress();
            }
        }

        /// <summary>
        /// Property for access to associated comm channel object;
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get { return m_ClientChannel; }
            set
            {
                // Null also fails this check, so the channel can never be reset to null through
                // the property.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("Luxmate driver: Channel must implement IClientDataUpdateChannel");
                }
                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }

        /// <summary>
        /// Provides special communication 
        /// </summary>
        /// <param name="in_params"></param>
        /// <param name="out_params"></param>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        /// <summary>
        /// Driver description.
        /// </summary>
        public string DriverDescription
        {
            get { return "Zumtobel - Luxmate protocol"; }
        }

        /// <summary>
        /// Driver parameters.
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                m_DriverParameters = value as LuxmateDriverParameters;
            }
        }

        /// <summary>
        /// Method for loading driver's setup from XML file.
        /// </summary>
        /// <param name="reader"></param>
        public void LoadFromXML(XmlReader reader)
        {
            // Parameters are reset to defaults first, so a missing element or one that cannot be
            // converted keeps its default instead of the earlier value.
            m_DriverParameters = new LuxmateDriverParameters();

            // Reads non-empty elements until the DriverParams end element; unknown element names
            // are skipped.
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    switch (reader.LocalName)
                    {
                        case "ResponseTimeout":
                            try
                            {
                                // XmlConvert.ToUInt16 throws on text outside 0–65535 or
                                // non-numeric text; the empty catch then leaves the default in
                                // place.
                                m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;

                        case "PauseBetweenRequests":
                            try
                            {
                                m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString());
                            }
                            catch
                            {
                            }
                            break;
                    }
                }

                if ((reader.LocalName == "DriverParams") && (reader.NodeType == XmlNodeType.EndElement)) break;
            }
        }

        /// <summary>
        /// Method for saving driver's setup into XML file.
        /// </summary>
        /// <param name="writer"></param>
        public void SaveToXML(XmlWriter writer)
        {
            // Writes defaults when no parameters object is present, so saving never fails on a
            // null field.
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new LuxmateDriverParameters();
            }
            writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
            writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
        }

        /// <summary>
        /// Method for loading communication parameters from XML file.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="comm_params_reader"></param>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // A new hardware address reads its own XML and replaces whatever parameters the
            // variable had.
            LuxmateHWAddress hwAddress = new LuxmateHWAddress();
            hwAddress.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = hwAddress;
        }
        #endregion

        /// <summary>
        /// Reads one byte at a time with a 100 ms read timeout until an ACK (true), a '!' byte
        /// (false) or ResponseTimeout elapses (false); any other byte is ignored.
        /// </summary>
        private bool WaitForACK()
        {
            DateTime stampSent = DateTime.UtcNow;
            int bytesRead = 0;

            do
            {
                bytesRead = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 1, TimeSpan.FromMilliseconds(100));

                if (bytesRead > 0)
                {
                    if (m_ReadBuffer[0] == (byte)LuxmateControlCodes.ACK)
                    {
                        return true;
                    }
                    // NAK received, return false
                    if (m_ReadBuffer[0] == (byte)'!')
                    {
                        return false;
                    }
                }

                // The elapsed time is checked after each read, so the real wait can exceed
                // ResponseTimeout by up to one read timeout.
                TimeSpan waitTime = DateTime.UtcNow - stampSent;

                // check for timeout
                if (waitTime.TotalMilliseconds >= m_DriverParameters.ResponseTimeout)
                {
                    break;
                }
            }
            while (true); // till timeout

            return false; // timeout
        }

        private bool SendRequestAndWaitForACK(int requestLength)
        {
            // Each attempt clears input and resends the whole telegram; with the 3000 ms default,
            // all attempts failing takes roughly 9 s.
            const int attempts = 3;

            int i = 0;
            do
            {
                i++;

                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Attempt {0}. ->REQ <-ACK", i)));
                }

                // Input is cleared first so a leftover ACK from an earlier exchange is not taken
                // as the answer to this request.
                m_ClientChannel.ClearInput();
                m_ClientChannel.Write(m_WriteBuffer, 0, requestLength);

                if (WaitForACK())
                {
                    // ACK received, continue to read
                    return true;
                }

            } while (i < attempts);

            return false;
        }

        /// <summary>
        /// Appends reads into m_ReadBuffer until the buffer starts with STX and its last received
        /// byte is ETX, or ResponseTimeout elapses.
        /// </summary>
        private bool ReceiveDataResponse(out int responseLength)
        {
            responseLength = 0;
            DateTime stampSent = DateTime.UtcNow;

            do
            {
                // Each read asks for the space left in the buffer, so partial chunks are
                // concatenated in order; the sum of bytes read is the telegram length.
                responseLength += m_ClientChannel.ReadBlock(m_ReadBuffer, responseLength, m_ReadBuffer.Length - responseLength, TimeSpan.FromMilliseconds(100));

                // telegram received
                if ((responseLength > 0) && 
                    (m_ReadBuffer[0] == (byte)LuxmateControlCodes.STX) && 
                    (m_ReadBuffer[responseLength - 1] == (byte)LuxmateControlCodes.ETX))
                {
                    return true;
                }

                TimeSpan waitTime = DateTime.UtcNow - stampSent;

                // check for timeout
                if (waitTime.TotalMilliseconds >= m_DriverParameters.ResponseTimeout)
                {
                    break;
                }
            }
            while (true); // till timeout

            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("BMS response timeout."));
            }

            return false;
        }

        /// <summary>
        /// Returns the telegram length, which equals the byte count because ASCII uses one byte per
        /// char; for any read command other than PollScene the builder stays empty and 0 is
        /// returned.
        /// </summary>
        private int BuildReadRequest(LuxmateHWAddress hwAddress)
        {
            m_TelegramBuilder.Length = 0;

            switch (hwAddress.ReadCommand)
            {
                case LuxmateReadCommand.PollScene:
                    // The telegram is STX, the address range as text, '?', then ETX; the address
                    // text comes from the range's ToString.
                    m_TelegramBuilder.AppendFormat("{0}{1}?{2}", (char)LuxmateControlCodes.STX, hwAddress.AddressRange, (char)LuxmateControlCodes.ETX);
                    break;
            }

            Encoding.ASCII.GetBytes(m_TelegramBuilder.ToString(), 0, m_TelegramBuilder.Length, m_WriteBuffer, 0);

            return m_TelegramBuilder.Length;
        }

        /// <summary>
        /// Returns the telegram length; for any write command other than CallUpScene the builder
        /// stays empty and 0 is returned.
        /// </summary>
        private int BuildWriteRequest(LuxmateHWAddress hwAddress, CommunicationVariable commVar)
        {
            m_TelegramBuilder.Length = 0;

            switch (hwAddress.WriteCommand)
            {
                case LuxmateWriteCommand.CallUpScene:
                    {
                        RuntimeValueAttributes attribs;
                        // The pending value is read as an integer scaled by its decimal setting,
                        // then written as plain decimal digits.
                        Int64 valueInt = commVar.GetInt64(ValueSelection.NewValue, out attribs, ValueTransformation.ScaleByDecimal);
                        // For example, a scaled value of 5 produces STX, the address, "S5!", then
                        // ETX.
                        m_TelegramBuilder.AppendFormat("{0}{1}S{2}!{3}", (char)LuxmateControlCodes.STX, hwAddress.AddressRange, valueInt.ToString(), (char)LuxmateControlCodes.ETX);
                    }
                    break;
            }

            Encoding.ASCII.GetBytes(m_TelegramBuilder.ToString(), 0, m_TelegramBuilder.Length, m_WriteBuffer, 0);

            return m_TelegramBuilder.Length;
        }

        /// <summary>
        /// Returns true only when the requested item was among the items that the reply updated.
        /// </summary>
        private bool ParseResponse(LuxmateHWAddress hwAddress, int responseLength, UpdaterItem updaterItem)
        {
            string response = Encoding.ASCII.GetString(m_ReadBuffer, 0, responseLength);

            // parse response address
            LuxmateAddressRange responseAddress = null;
            int idxRequestItemsStart = 0;
            // The parser also returns the index just after the address, which is where the
            // key/value pairs begin.
            responseAddress = LuxmateAddressRange.ParseFromResponse(response, out idxRequestItemsStart);

            // A mismatching address is only reported; parsing continues, and items are matched
            // against the address found in the reply.
            if (!hwAddress.AddressRange.CompareWithResponseAddress(responseAddress))
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Bad response address. Expected: " + hwAddress.AddressRange));
                }
            }

            // forget pairs of the previous response
            Array.Clear(m_ParsedResponse, 0, m_ParsedResponse.Length);

            // parse key&value pairs after addresses
            int iStartIndex = idxRequestItemsStart;
            KeyValuePair<string, string> kvp;
            for (int i = 0; i < m_ParsedResponse.Length; i++)
            {
                // Each call returns the index where the next pair starts; an empty or null key
                // marks the end of the pairs.
                iStartIndex = LuxmateHelpers.ParseKeyValuePair(response, iStartIndex, out kvp);
                if (string.IsNullOrEmpty(kvp.Key))
                {
                    break;
                }

                m_ParsedResponse[i] = kvp;
            }

            bool updaterItemUpdated = false;

            // Every registered item is checked, so one reply can refresh several items that share
            // the reply address and read command.
            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                // skip blocked
                if (((int)m_RegisteredItems[i].CommVariable.CommunicationBlock & 1) == 1)
                {
                    continue;
                }

                LuxmateHWAddress otherHWAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as LuxmateHWAddress;

                // find only items in match essential values (address and read command)
                if (otherHWAddress.AddressRange.CompareWithRequestAddress(responseAddress) &&
                    otherHWAddress.ReadCommand == hwAddress.ReadCommand)
                {
                    switch (otherHWAddress.ReadCommand)
                    {
                        case LuxmateReadCommand.PollScene:
                            for (int j = 0; j < m_ParsedResponse.Length; j++)
                            {
                                // A key can match more than one pair; each match sets the value
                                // again, so the last matching pair wins.
                                if (m_ParsedResponse[j].Key == otherHWAddress.ReadKey)
                                {
                                    if (m_RegisteredItems[i] == updaterItem)
                                    {
                                        updaterItemUpdated = true;
                                    }

                                    int rvalInt = 0;

                                    // The "E" key with a five-char value holds one digit per error
                                    // type; for example "01200" with OutputError takes the char at
                                    // index 1 and gives 1.
                                    if (m_ParsedResponse[j].Key == "E" && m_ParsedResponse[j].Value.Length == 5)
                                    {
                                        // An error type not listed here leaves the value at 0.
                                        switch (otherHWAddress.ErrorType)
                                        {
                                            case LuxmateErrorType.DeviceCommError:
                                                rvalInt = Convert.ToInt32(m_ParsedResponse[j].Value[0].ToString());
                                                break;

                                            case LuxmateErrorType.OutputError:
                                                rvalInt = Convert.ToInt32(m_ParsedResponse[j].Value[1].ToString());
                                                break;

                                            case LuxmateErrorType.SensorError:
                                                rvalInt = Convert.ToInt32(m_ParsedResponse[j].Value[2].ToString());
                                                break;

                                            case LuxmateErrorType.TlmError:
                                                rvalInt = Convert.ToInt32(m_ParsedResponse[j].Value[3].ToString());
                                                break;
                                        }                                        
                                    }
                                    else
                                    {
                                        // "x" is stored as -1; any other text must be an integer,
                                        // or Convert.ToInt32 throws and UpdateItem's catch raises
                                        // the error event.
                                        if (m_ParsedResponse[j].Value == "x")
                                        {
                                            rvalInt = -1;
                                        }
                                        else
                                        {
                                            rvalInt = Convert.ToInt32(m_ParsedResponse[j].Value);
                                        }
                                    }
                                    // The raw value is unscaled into the item's original value and
                                    // marked good and current.
                                    m_RegisteredItems[i].CommVariable.SetInt64Value(ValueSelection.OriginalValue, rvalInt, RuntimeValueAttributes.NowAndGood, ValueTransformation.Unscale);
                                    if (m_ClientChannel.PortMonitorActive)
                                    {
                                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("\"{0}\" = {1}", m_RegisteredItems[i].CommVariable.Name, m_ParsedResponse[j].Value)));
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return updaterItemUpdated;
        }

        private void HandleForceWriteAfterRisingEdgeOnPriorityRefresh()
        {
            // Detects the change from no priority item to at least one; only that rising edge
            // triggers the forced writes, and a falling edge only updates the stored state.
            bool currentPriorityState = GetPriorityRefreshStatus();

            if (currentPriorityState != m_LastPriorityRefreshState)
            {
                if (currentPriorityState)
                {
                    // On the edge, every write-only item is written once so the device receives
                    // its pending values before polling continues.
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        LuxmateHWAddress hwAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as LuxmateHWAddress;

                        if (hwAddress.ReadCommand == LuxmateReadCommand.ReadDisabled)
                        {
                            // do write command
                            WriteItem(m_RegisteredItems[i]);
                        }
                    }
                }
            }

            // Stored on every call, so the writes happen only once per edge and not on each later
            // poll.
            m_LastPriorityRefreshState = currentPriorityState;
        }
    }
}

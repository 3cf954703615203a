/*
 * Reads and writes Daikin air-conditioner units over HTTP by POSTing binary command frames to
 * "/cmd/" on the configured host and port. RegisterData must run first: it builds the two read
 * request frames and a map from unit address to the variables bound to that unit. UpdateItem then
 * sends the property request and parses its 84-byte unit records, then sends the status request
 * and parses its 32-byte unit records, storing decoded values in the variables. Every exchange
 * reuses one response buffer, so each parse must happen before the next request overwrites it.
 * WriteItem sends a single-unit set frame only when the value has changed since the last write,
 * and sends it at most three times until the reply acknowledges the unit address.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using Guid = System.Guid;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Daikin
{
    /// <summary>
    /// Drivers for A/C conditioners by Daikin connected via HTTP.
    /// </summary>
    public class DaikinDriver : IClientUpdatesDriver
    {
        /// <summary>
        /// No asynchronous work is ever started, so there is nothing to cancel; SupportsAsync
        /// reports false for the same reason.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// The async members run the synchronous UpdateItem and WriteItem on the calling thread and
        /// return tasks that are already completed.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new DaikinDriverParameters();
        public string DefaultName => "daikinDriver";
        /// <summary>
        /// Persistence goes through LegacyXmlSerialization, with LoadFromXML and SaveToXML passed
        /// in as the callbacks that read and write the actual elements.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        //the overall constant must hold the roof for any received response
        private const int MaximumACStatusResponseLength = 4128;
        /// <summary>
        /// The property frame is a 32-byte header followed by 84-byte unit records;
        /// ParseCurrentACProperty requires exactly this length, which gives room for 128 records
        /// (32 + 128 × 84 = 10784). The status limit above follows the same pattern with 32-byte
        /// records (32 + 128 × 32 = 4128).
        /// </summary>
        private const int MaximumACPropertyResponseLength = 10784;
	    /// <summary>
	    /// CheckWriteResponse rejects any set reply whose length field is not exactly this value.
	    /// </summary>
	    private const int MaximumWriteResponseLength = 36;
        /// <summary>
        /// A set frame is a 32-byte header plus one unit block starting at offset 32; this value is
        /// also written into the frame's own length field.
        /// </summary>
        private const int MaximumWriteRequestLength = 56;

        /// <summary>
        /// Command IDs
        /// </summary>
        private const int CMD_GETCONTROLINFO = 70002;
        /// <summary>
        /// Each response ID is its request ID plus one, and the parsers throw when the ID at offset
        /// 4 of a reply does not match the expected response.
        /// </summary>
        private const int CMD_GETCONTROLINFO_RESPONSE = 70003;
        private const int CMD_GETCURRENTSTATUS = 70004;
        private const int CMD_GETCURRENTSTATUS_RESPONSE = 70005;
        private const int CMD_SETCONTROLINFO = 70006;
        private const int CMD_SETCONTROLINFO_RESPONSE = 70007;
        
        #region Registering driver with its GUID.
        /// <summary>
        /// Driver GUID.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("f938a622-264a-48a3-822d-4fc76f3e6b2b");

        #endregion

        #region Private variables.

        /// <summary>
        /// Channel associated with the communication driver.
        /// </summary>
        private IDataUpdateChannel m_ClientChannel = null;
        /// <summary>
        /// Registered items.
        /// </summary>
        private UpdaterItemsList m_RegisteredItems = null;

        /// <summary>
        /// Driver parameters.
        /// </summary>
        DaikinDriverParameters m_DriverParameters = null;

        //receive buffer
        private byte[] m_ResponseBuffer = new byte[MaximumACPropertyResponseLength];
        /// <summary>
        /// Both read frames stay null until RegisterData builds them, so UpdateItem cannot send
        /// them before registration.
        /// </summary>
        private byte[] m_ACStatusReadRequestBuffer = null;
        private byte[] m_ACPropertyReadRequestBuffer = null;

        /// <summary>
        /// The single write frame is cleared and refilled by PrepareWriteRequest on every write.
        /// </summary>
        private byte[] m_WriteRequestBuffer = new byte[MaximumWriteRequestLength];
        /// <summary>
        /// Holds the last value queued for each variable so unchanged values are not resent;
        /// RegisterData clears it, and a failed write removes the entry so the next attempt counts
        /// as a change.
        /// </summary>
        private Dictionary<CommunicationVariable, object> m_LastWrittenValuesDictionary = new Dictionary<CommunicationVariable,object>();

         //use ACProperty frame for data
        private Dictionary<byte, Dictionary<CommunicationVariable, DaikinVariableDefinition>> m_VariableAddressDictionary = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the driver with default parameters.
        /// </summary>
        public DaikinDriver()
        {
            m_DriverParameters = new DaikinDriverParameters();
            // The outer key is the unit address byte; the inner dictionary maps each variable
            // bound to that unit to its decoding definition.
            m_VariableAddressDictionary = new Dictionary<byte, Dictionary<CommunicationVariable, DaikinVariableDefinition>>();
        }

        #endregion

        #region IDataUpdatingDriver Members

        /// <summary>
        /// Asking data.
        /// </summary>        
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            // Whichever item is passed, one call refreshes every registered variable on every
            // unit; the item itself is used only in the log text and the error event.
            try
            {
                this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Updating: '" + itemToUpdate.CommVariable.Name + "'"));

                //get AC properties
                int retLength = this.SendRequestAndGetResponseBuffer(m_ACPropertyReadRequestBuffer, m_ResponseBuffer, MaximumACPropertyResponseLength);
                // A read of zero bytes is treated as no reply: the error event fires and the
                // status request is not sent.
                if (retLength == 0)
                {
                    this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("No response from host. Response buffer length = 0."));
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, itemToUpdate);
                    return;
                }
                // Parsing must happen here, because the status request that follows reuses and
                // overwrites the same response buffer.
                ParseCurrentACProperty();

                //get AC status
                retLength = this.SendRequestAndGetResponseBuffer(m_ACStatusReadRequestBuffer, m_ResponseBuffer, MaximumACStatusResponseLength);
                if (retLength == 0)
                {
                    this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("No response from host. Response buffer length = 0."));
                    if (OnCommunicationError != null)
                        OnCommunicationError(this, itemToUpdate);
                    return;
                }
                // Property values are stored before status values, so a variable whose definition
                // belongs to the status frame is filled in this second step.
                ParseCurrentACStatus();
            }
            catch(Exception ex)
            {
                // Frame-validation errors thrown by the parsers, HTTP failures and null request
                // frames all land here and are reported through the event rather than rethrown.
                this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + ex.Message));
                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToUpdate);
            }
        }

        /// <summary>
        /// Sending data.
        /// </summary>        
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            try
            {
                // Variables without Daikin parameters are rejected with false and nothing is sent.
                DaikinAddress dAdr = itemToWrite.CommVariable.CommunicationParameters as DaikinAddress;
                if (dAdr == null)
                    return false;

                //before writing, check if value in database is changed from the time of last sending
                if (!IsVariableChangedInEvaluation(itemToWrite.CommVariable))
                    return true;

                // The value is read from the variable once here, so every retry below resends the
                // same frame.
                PrepareWriteRequest(dAdr.Address, dAdr.VariableType, itemToWrite.CommVariable);

                // Counts send attempts: the check passes with 0, 1 and 2, so at most three frames
                // go out before the fourth pass gives up.
                int antiHangUp = 0;
                do
                {
                    if (antiHangUp++ >= 3)
                    {
                        // Forgetting the recorded value makes the next WriteItem for this variable
                        // see a change and try again.
                        m_LastWrittenValuesDictionary.Remove(itemToWrite.CommVariable);
                        this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Cannot write value. No ACK write response."));
                        if (OnCommunicationError != null)
                            OnCommunicationError(this, itemToWrite);
                        return false;
                    }
                    // The returned byte count is not checked; CheckWriteResponse judges the buffer
                    // contents, and a wrong length or command ID throws into the catch below
                    // instead of looping.
                    SendRequestAndGetResponseBuffer(m_WriteRequestBuffer, m_ResponseBuffer, MaximumWriteResponseLength);
                } while (!CheckWriteResponse(dAdr.Address));

                // Reached only when the reply marks the destination unit as acknowledged.
                return true;
            }
            catch (Exception ex)
            {
                this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + ex.Message));
                if (OnCommunicationError != null)
                    OnCommunicationError(this, itemToWrite);
                m_LastWrittenValuesDictionary.Remove(itemToWrite.CommVariable);
                return false;
            }
        }
        /// <summary>
        /// Initializes driver.
        /// </summary>
        /// <param name="init_data">Initialization data</param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            // Only ClientDataUpdateChannelException is caught and reported, with a null item;
            // other exceptions from opening the channel propagate to the caller.
            try
            {
                if (m_DriverParameters == null)
                    m_DriverParameters = new DaikinDriverParameters();

                this.m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
            }
        }

        /// <summary>
        /// Driver GUID.
        /// </summary>
        public System.Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// Gets related items of equipment.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            // For AllVariables the result holds every registered item on the same unit address,
            // including the item passed in; any other relation, or an item without Daikin
            // parameters, yields an empty array.
            List<UpdaterItem> retval = new List<UpdaterItem>();

            DaikinAddress itemAddress = item.CommVariable.CommunicationParameters as DaikinAddress;
            if (itemAddress != null)
            {
                switch (relation)
                {
                    case ItemRelation.AllVariables:
                        // Requires RegisterData to have set m_RegisteredItems.
                        for (int i = 0; i < m_RegisteredItems.Count; i++)
                        {
                            DaikinAddress daikinAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as DaikinAddress;
                            if (daikinAddress != null &&
                                daikinAddress.Address == itemAddress.Address)
                            {
                                retval.Add(m_RegisteredItems[i]);
                            }
                            
                        }
                        break;
                    default:
                        break;
                }
            }
            return retval.ToArray();
        }

        /// <summary>
        /// Registers the items handled by the driver.
        /// </summary>
        /// <param name="items_list"></param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // The list is stored first because the request and dictionary builders below iterate
            // it.
            this.m_RegisteredItems = items_list;
            // Registration resets the change tracking, so the first write of each variable
            // afterwards is always sent.
            this.m_LastWrittenValuesDictionary.Clear();

            this.m_VariableAddressDictionary.Clear();
            // The property request does not depend on the items, while the status request and the
            // address map are rebuilt from the new list.
            PrepareACPropertyRequest();
            PrepareCurrentACStatusRequest();
            PrepareVariableDictionary();
        }

        /// <summary>
        /// This driver does not support "special functions".
        /// </summary>
        /// <param name="in_params"></param>
        /// <param name="out_params"></param>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // No special functions exist, so callers always receive null.
            out_params = null;
        }

        /// <summary>
        /// Driver closure.
        /// </summary>
        public void StopDriver()
        {
            // Safe to call before a channel is assigned, since the null check skips Close.
            if (m_ClientChannel != null)
                this.m_ClientChannel.Close();
        }

        /// <summary>
        /// Custom "communication error" event.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError = null;

        /// <summary>
        /// Communication attribuite creator.
        /// </summary>
        /// <param name="variable"></param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A null variable is ignored; otherwise any existing parameters are replaced by a
            // fresh DaikinAddress.
            if (variable != null)
                variable.CommunicationParameters = new DaikinAddress();
        }

        #endregion

        #region IDataUpdatingDriverBaseSettings Members

        /// <summary>
        /// Saves the configuration to XML writer.
        /// </summary>
        /// <param name="writer"></param>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
                m_DriverParameters = new DaikinDriverParameters();

            writer.WriteElementString("Host", m_DriverParameters.Host);
            // Port is written only when it differs from 80, so a configuration using port 80
            // stores just the host.
            if(m_DriverParameters.Port != 80)
                writer.WriteElementString("Port", XmlConvert.ToString(m_DriverParameters.Port));
        }

        /// <summary>
        /// Associated transmission channel.
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                this.m_ClientChannel = value;
            }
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
                m_DriverParameters = value as DaikinDriverParameters;
            }
        }

        /// <summary>
        /// Driver description.
        /// </summary>
        public string DriverDescription
        {
            get
            {
                return "Daikin iTC";
            }
        }

        /// <summary>
        /// Returns true, if the driver supports channel with specified GUID.
        /// </summary>
        /// <param name="channel_type_guid"></param>
        /// <returns></returns>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Exactly one channel type is accepted; every other GUID returns false.
            return channel_type_guid == new Guid("EB9C2243-CF38-466b-9EB1-25705D79B8A1");
        }


        /// <summary>
        /// Loading the configuration from XML reader.
        /// </summary>
        /// <param name="reader"></param>
        public void LoadFromXML(XmlReader reader)
        {
            // The parameters are replaced by a fresh instance, so any element missing from the XML
            // keeps that instance's default.
            m_DriverParameters = new DaikinDriverParameters();

            while (RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.ReadAndMoveToContent(reader))
            {
                // Empty elements are skipped, and a value that fails to parse is swallowed,
                // leaving the default in place.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    //determine the type of inner element
                    switch (reader.LocalName)
                    {
                        // Host name where the device is connected
                        case "Host":
                            try
                            {
                                m_DriverParameters.Host = reader.ReadString();
                            }
                            catch { }
                            break;
                        // TCP port number.
                        case "Port":
                            try
                            {
                                m_DriverParameters.Port = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch { }
                            break;

                        // Read data period. This parameter may be omitted
                        case "ReadPeriod":
                            try
                            {
                                m_DriverParameters.ReadPeriod = XmlConvert.ToTimeSpan(reader.ReadString());
                            }
                            catch { }
                            break;
                    }
                // We exit the cycle if the driver parameters node is finished.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Each call gives the variable a new DaikinAddress filled from the reader, replacing
            // any parameters it had.
            DaikinAddress newVar = new DaikinAddress();
            newVar.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = newVar;
        }
        #endregion

        /// <summary>
        /// Rebuilt on every registration; variables with non-Daikin parameters are left out and
        /// therefore never receive read values.
        /// </summary>
        private void PrepareVariableDictionary()
        {
            this.m_VariableAddressDictionary.Clear();
            foreach (UpdaterItem item in m_RegisteredItems)
            {
                DaikinAddress daikinAddress = item.CommVariable.CommunicationParameters as DaikinAddress;
                Dictionary<CommunicationVariable, DaikinVariableDefinition> addressDict = null;
                if (daikinAddress != null)
                {
                    // The first variable seen for an address creates that address's inner
                    // dictionary; later ones join it.
                    if (!m_VariableAddressDictionary.TryGetValue(daikinAddress.Address, out addressDict))
                    {
                        addressDict = new Dictionary<CommunicationVariable, DaikinVariableDefinition>();
                        m_VariableAddressDictionary.Add(daikinAddress.Address, addressDict);
                    }
                    // Adding the same variable twice throws, so a registration list with a
                    // duplicate variable fails here.
                    addressDict.Add(item.CommVariable, DaikinHelpers.GetDaikinDefinition(daikinAddress.VariableType));
                }
            }
        }

        /// <summary>
        /// The property request is a bare 32-byte header: length 32 at offset 0, command ID at
        /// offset 4, and zeros elsewhere.
        /// </summary>
        private void PrepareACPropertyRequest()
        {
            // Default request for config. info
            m_ACPropertyReadRequestBuffer = new byte[32];

            //prepare new request
            DaikinHelpers.SetInt32LE(0, m_ACPropertyReadRequestBuffer, 32);
            // Written little-endian, matching how every reply field is read back.
            DaikinHelpers.SetInt32LE(4, m_ACPropertyReadRequestBuffer, CMD_GETCONTROLINFO);
        }

        /// <summary>
        /// After the same 32-byte header, the status request carries a bitmask of the registered
        /// unit addresses in bytes 16 to 31, which covers addresses 0 to 127.
        /// </summary>
        private void PrepareCurrentACStatusRequest()
        {
            // Default request for current status
            m_ACStatusReadRequestBuffer = new byte[32];

            //prepare new request
            DaikinHelpers.SetInt32LE(0, m_ACStatusReadRequestBuffer, 32);
            DaikinHelpers.SetInt32LE(4, m_ACStatusReadRequestBuffer, CMD_GETCURRENTSTATUS);

            foreach (UpdaterItem item in m_RegisteredItems)
            {
                DaikinAddress daikinAddress = item.CommVariable.CommunicationParameters as DaikinAddress;
                if (daikinAddress != null)
                {
                    // Each address sets one bit: for address 10, byteOffset is 1 and the mask is 1
                    // << 2, so bit 0x04 of byte 17 is set.
                    int byteOffset = daikinAddress.Address / 8;
                    byte byteMask = (byte)(1 << (daikinAddress.Address % 8));
                    this.m_ACStatusReadRequestBuffer[16 + byteOffset] |= byteMask;
                }
            }
        }

        /// <summary>
        /// Opens a new HTTP request for each exchange and returns how many reply bytes were placed
        /// at the start of responseBuffer.
        /// </summary>
        private int SendRequestAndGetResponseBuffer(byte[] requestBuffer, byte []responseBuffer, int maximumResponseLength)
        {
            HttpWebRequest httpWebRequest = WebRequest.Create(
                string.Format("http://{0}:{1}/cmd/", m_DriverParameters.Host, m_DriverParameters.Port)) 
                as HttpWebRequest;
            if (httpWebRequest == null)
                throw new ArgumentException("Invalid web request.");

            // Turning off Expect: 100-continue makes the body go out with the headers instead of
            // waiting for an interim reply.
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/octet-stream";
            // Content-Length is taken from the frame's own length field, so it must equal
            // requestBuffer.Length, which holds for the 32-byte read frames and the 56-byte write
            // frame.
            httpWebRequest.ContentLength = DaikinHelpers.GetInt32LE(0, requestBuffer);

            //write the request
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                requestStream.Write(requestBuffer, 0, requestBuffer.Length);
            }

            // A non-success HTTP status makes GetResponse throw a WebException, which the calling
            // method catches and reports.
            using (WebResponse httpWebResponse = httpWebRequest.GetResponse())
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    // One Read call fills the buffer from offset 0, capped at the caller's
                    // maximum; its count is what the callers compare with zero.
                    return responseStream.Read(responseBuffer, 0, maximumResponseLength);
                }
            }
        }

        private void ParseCurrentACProperty()
        {
            // The length field must equal the full 10784 bytes, so a shorter property reply is
            // rejected as a whole.
            int length = DaikinHelpers.GetInt32LE(0, m_ResponseBuffer);
            if (length != MaximumACPropertyResponseLength)
                throw new ArgumentException("Unexpected length of ACProperty response frame.");

            int commandID = DaikinHelpers.GetInt32LE(4, m_ResponseBuffer);
            if (commandID != CMD_GETCONTROLINFO_RESPONSE)
                throw new ArgumentException("Unexpected commandID of ACStatus response frame. " + 
                    "Expected " + CMD_GETCONTROLINFO_RESPONSE + ", got " + commandID + ".");

            //go through units
            for (int pos = 32; pos < Math.Min(length, m_ResponseBuffer.Length); pos += 84)
            {
                Dictionary<CommunicationVariable, DaikinVariableDefinition> addressDict = null;
                // Property records carry no address, so the unit address is the record index: pos
                // 32 gives 0, and pos 452 (32 + 5 × 84) gives 5.
                byte address = (byte)((pos - 32) / 84);
                // Records for units with no registered variables are skipped.
                if (m_VariableAddressDictionary.TryGetValue(address, out addressDict))
                {
                    ParseValues(pos, address, DaikinFrameType.ACProperty, addressDict);
                }
            }
        }

        
        private void ParseCurrentACStatus()
        {
            // Unlike the property frame, the status frame may be any length from 32 to 4128, since
            // it holds records only for the units requested.
            int length = DaikinHelpers.GetInt32LE(0, m_ResponseBuffer);
            if (length < 32 || length > MaximumACStatusResponseLength)
                throw new ArgumentException("Unexpected length of ACStatus response frame.");

            int commandID = DaikinHelpers.GetInt32LE(4, m_ResponseBuffer);
            if (commandID != CMD_GETCURRENTSTATUS_RESPONSE)
                throw new ArgumentException("Unexpected commandID of ACStatus response frame. " +
                    "Expected " + CMD_GETCURRENTSTATUS_RESPONSE + ", got " + commandID + ".");

            //go through units
            for (int pos = 32; pos < Math.Min(length, m_ResponseBuffer.Length); pos += 32)
            {
                // Each status record names its unit in its first four bytes, truncated to a byte
                // here, so records need not be in address order.
                byte address = (byte)DaikinHelpers.GetInt32LE(pos, m_ResponseBuffer);

                Dictionary<CommunicationVariable, DaikinVariableDefinition> addressDict = null;
                if (m_VariableAddressDictionary.TryGetValue(address, out addressDict))
                {
                    ParseValues(pos, address, DaikinFrameType.ACStatus, addressDict);

                }
            }
        }
        
        private void ParseValues(int baseOffset, byte address, DaikinFrameType frameType, Dictionary<CommunicationVariable, DaikinVariableDefinition> variableDefinitionDictionary)
        {
            // Values are taken from m_ResponseBuffer, so this must run before the next request
            // reuses it.
            foreach (CommunicationVariable item in variableDefinitionDictionary.Keys)
            {
                // Variables with bit 0 of CommunicationBlock set are skipped and never receive
                // read values.
                if (((int)item.CommunicationBlock & 1) != 1)
                {
                    DaikinVariableDefinition def = variableDefinitionDictionary[item];
                    // A unit's variables are split between the two frames, and only definitions
                    // for the frame being parsed are decoded.
                    if (def.FrameType == frameType)
                    {
                        // ReadOffset is relative to the unit's record start, so it must stay
                        // within 84 bytes in a property frame and 32 bytes in a status frame.
                        int offset = baseOffset + def.ReadOffset;
                        object newValue = null;
                        switch (def.ValueType)
                        {
                            case DaikinVariableType.Byte:
                                // A single byte is stored as a signed value, so 0xFF becomes -1.
                                newValue = unchecked((sbyte)(m_ResponseBuffer[offset]));
                                break;
                            case DaikinVariableType.Int16:
                                newValue = DaikinHelpers.GetInt16LE(offset, m_ResponseBuffer);
                                break;
                            case DaikinVariableType.Int32:
                                newValue = DaikinHelpers.GetInt32LE(offset, m_ResponseBuffer);
                                break;
                            case DaikinVariableType.Float:
                                newValue = DaikinHelpers.GetFloat(offset, m_ResponseBuffer);
                                break;
                            case DaikinVariableType.String:
                                // Both string kinds read a fixed def.Length taken from the
                                // definition.
                                newValue = DaikinHelpers.GetASCIIString(m_ResponseBuffer, offset, def.Length);
                                break;
                            case DaikinVariableType.USC2String:
                                 newValue = DaikinHelpers.GetUSC2String(m_ResponseBuffer, offset, def.Length);
                                break;
                            default:
                                throw new ArgumentException("Not supported variable type.");
                        }

                        if (newValue != null)
                        {
                            // Values are written as raw values marked current and good, and every
                            // update is logged with the unit address.
                            item.SetValue(ValueSelection.RawValue, newValue, RuntimeValueAttributes.NowAndGood, ValueTransformation.RawValue);
                            this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Updated variable: addr = {0} name = '{1}' val = {2}", address, item.Name, newValue)));
                        }
                    }
                }
            }
        }
        
        private void PrepareWriteRequest(byte address, DaikinVariableKind variableType, CommunicationVariable commVariable)
        {
            // Clearing matters because the buffer is reused; bytes left by a previous write would
            // otherwise go out with this one.
            Array.Clear(m_WriteRequestBuffer, 0, m_WriteRequestBuffer.Length);
            //prepare new request
            DaikinHelpers.SetInt32LE(0, m_WriteRequestBuffer, MaximumWriteRequestLength);
            DaikinHelpers.SetInt32LE(4, m_WriteRequestBuffer, CMD_SETCONTROLINFO);
            // The unit count of 1 matches the single unit block that starts at offset 32.
            DaikinHelpers.SetInt32LE(8, m_WriteRequestBuffer, 1); //unit count

            DaikinVariableDefinition varDefinition = DaikinHelpers.GetDaikinDefinition(variableType);

            //destination address
            DaikinHelpers.SetInt32LE(32, m_WriteRequestBuffer, (int)address);
            // The address and write mask start the unit block; the mask comes from the variable's
            // definition.
            DaikinHelpers.SetInt32LE(36, m_WriteRequestBuffer, varDefinition.WriteMask);

            // WriteOffset is measured from the start of the unit block, so the value lands at 32 +
            // WriteOffset.
            int offset = varDefinition.WriteOffset + 32;
            RuntimeValueAttributes attr;
            switch (varDefinition.ValueType)
            {
                case DaikinVariableType.Byte:
                    // The 64-bit write value is cast down; in the default unchecked context 300
                    // becomes 44 (300 − 256).
                    sbyte sByteValue = (sbyte)commVariable.GetInt64(ValueSelection.WriteValue, out attr, ValueTransformation.WriteValue);
                    m_WriteRequestBuffer[offset] = (byte)sByteValue;
                    break;
                case DaikinVariableType.Int16:
                    short shortValue = (short)commVariable.GetInt64(ValueSelection.WriteValue, out attr, ValueTransformation.WriteValue);
                    DaikinHelpers.SetInt16LE(offset, m_WriteRequestBuffer, shortValue);
                    break;
                case DaikinVariableType.Int32:
                    int intValue = (int)commVariable.GetInt64(ValueSelection.WriteValue, out attr, ValueTransformation.WriteValue);
                    DaikinHelpers.SetInt32LE(offset, m_WriteRequestBuffer, intValue);
                    break;
                case DaikinVariableType.Float:
                    float floatValue = (float)commVariable.GetDouble(ValueSelection.WriteValue, out attr, ValueTransformation.WriteValue);
                    DaikinHelpers.SetFloat(offset, m_WriteRequestBuffer, floatValue);
                    break;
                default:
                    // String kinds cannot be written; this throws, and WriteItem's catch reports
                    // it, forgets the recorded value and returns false.
                    throw new ArgumentException("Not supported variable type.");
            }
        }

        //check if the variable was changed in database's evaluation since the last write
        private bool IsVariableChangedInEvaluation(CommunicationVariable commVar)
        {
            RuntimeValueAttributes attr;
            // The write value is taken through the same selection and transformation as the value
            // being sent.
            object varValue = commVar.GetValue(ValueSelection.WriteValue, out attr, ValueTransformation.WriteValue);
            object valueFromDictionary = null;
            // The first write of a variable always proceeds; its value is recorded before the
            // frame is sent.
            if (!m_LastWrittenValuesDictionary.TryGetValue(commVar, out valueFromDictionary))
            {
                //value was not initialized
                m_LastWrittenValuesDictionary.Add(commVar, varValue);
                return true; //do write data
            }
            else
            {
                // Comparison uses Equals on the boxed values, so the new value is recorded and
                // sent only when it differs from the stored one.
                if (!varValue.Equals(valueFromDictionary))
                {
                    m_LastWrittenValuesDictionary[commVar] = varValue;
                    return true;
                }
                //values are the same
                return false;
            }
        }
        
        private bool CheckWriteResponse(byte destinationAddress)
        {
            // A set reply must be exactly 36 bytes and carry the set-response command ID, or this
            // throws instead of returning false.
            int length = DaikinHelpers.GetInt32LE(0, m_ResponseBuffer);
            if (length != MaximumWriteResponseLength)
                throw new ArgumentException("Setting A/C status response frame too short. Expected " + 
                    "36" + ", got " + m_ResponseBuffer.Length + ".");

            int commandID = DaikinHelpers.GetInt32LE(4, m_ResponseBuffer);
            if (commandID != CMD_SETCONTROLINFO_RESPONSE)
                throw new ArgumentException("Bad response command ID - expected " + CMD_SETCONTROLINFO_RESPONSE +
                    ", got " + commandID + ".");

            // The status bits starting at offset 20 are indexed by unit address, and a true entry
            // at the destination address is taken as the acknowledgement that ends WriteItem's
            // retry loop.
            bool[] result = DaikinHelpers.GetGlobalStatus(m_ResponseBuffer, 20);
            return result[destinationAddress];
        }
    }


}

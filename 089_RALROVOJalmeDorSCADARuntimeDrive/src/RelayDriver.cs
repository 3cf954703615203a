/*
 * Implements a polling driver. For each update request it sends a five-byte ASCII read telegram
 * for the item's device address, then collects the reply until a CR-terminated frame with a
 * matching additive checksum arrives or the receive timeout passes. It splits the reply into
 * space-separated numbers, and each registered item with the same device address takes the token
 * at its DataOrder index, so one request refreshes all of a device's items. RegisterData and
 * AssociatedChannel must be set before UpdateItem or GetRelatedItems run. The send and receive
 * buffers are reused by every request, and the helper class holds little-endian buffer conversions
 * and a 25-byte additive checksum.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Threading;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MTSensor
{
    /// <summary>
    /// Static helpers that keep no state of their own.
    /// </summary>
    public class MTSensorHelpers
    {
        #region Global properties of all drivers
        /// <summary>
        /// Adds bytes 0 through 24 into a byte that wraps modulo 256, so the buffer must hold at
        /// least 25 bytes; for example, 25 bytes of 0x10 sum to 400, which wraps to 144 (0x90).
        /// </summary>
        public static byte CalculateCrc(byte[] buffer)
        {
            byte crc = 0;
            for (int i = 0; i < 25; i++)
            {
                crc += buffer[i];
            }
            return crc;
        }

        /// <summary>
        /// Stores value little-endian, low byte first, keeping only as many bytes as the type
        /// needs; SHORT 0x1234 at offset 2 puts 0x34 in buffer[2] and 0x12 in buffer[3]. BOOL is
        /// stored as one byte like BYTE, and any higher bytes of value are dropped.
        /// </summary>
        public static void SetValueToBuffer(int offset, long value, byte[] buffer, DataType dataType)
        {
            switch (dataType)
            {
                case DataType.BOOL:
                case DataType.BYTE:     // 8bit
                    buffer[offset] = (byte)value;
                    break;
                case DataType.SHORT:    // 16bit
                    buffer[offset] = (byte)value;
                    buffer[offset + 1] = (byte)(value >> 8);
                    break;
                case DataType.INT:      // 32bit
                    buffer[offset] = (byte)value;
                    buffer[offset + 1] = (byte)(value >> 8);
                    buffer[offset + 2] = (byte)(value >> 16);
                    buffer[offset + 3] = (byte)(value >> 24);
                    break;

            }
        }

        /// <summary>
        /// Reverse of SetValueToBuffer. BYTE and BOOL come back unsigned (0 to 255). SHORT is
        /// sign-extended through the short cast, so bytes FF FF read as -1. INT is assembled in int
        /// arithmetic, so bytes 00 00 00 80 read as int.MinValue rather than a positive long.
        /// </summary>
        public static long GetValueFromBuffer(int offset, byte[] buffer, DataType dataType)
        {
            long lintResult = 0;
            switch (dataType)
            {
                case DataType.BOOL:
                case DataType.BYTE:     // 8bit
                    lintResult = buffer[offset];
                    break;
                case DataType.SHORT:    // 16bit
                    lintResult = (short)((buffer[offset]) | (buffer[offset + 1] << 8));
                    break;
                case DataType.INT:      // 32bit
                    lintResult = (buffer[offset]) | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
                    break;
            }

            return lintResult;
        }

        /// <summary>
        /// Returns true only for command numbers 201, 1100, 1112, 1113 and 1114; any other number
        /// gives false.
        /// </summary>
        public static bool CmdHasDeviceNumberParameter(int commadNo)
        {
            switch (commadNo)
            {
                case 201:
                case 1100:
                case 1112:
                case 1113:
                case 1114:
                    return true;

                default:
                    return false;
            }
        }
        #endregion
    }

    #region MTSensor driver class
    /// <summary>
    /// A read-only driver: writes are acknowledged without any traffic, and the async members run
    /// synchronously.
    /// </summary>
    public class MTSensorDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the blocking UpdateItem on the calling thread and returns an already completed
        /// task, which matches SupportsAsync being false.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new MTSensorDriverParameters();
        public string DefaultName => "mTSensorDriver";
        /// <summary>
        /// Persistence goes through the legacy XML path: ReadFrom feeds LoadFromXML, and WriteTo
        /// uses SaveToXML.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// Identity of this driver; TypeId, DriverGuid and MTSensorAddress.DriverGuid all return
        /// it.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("B952AFC0-56c0-17b7-4c45-280E41CC3a95");
        /// <summary>
        /// Receive buffer reused by every request; once a reply fills all 128 bytes, the receive
        /// loop ends.
        /// </summary>
        private byte[] m_ReadBuffer = new byte[128];
        /// <summary>
        /// Only the first five bytes are used, and BuildReadTelegram fills them.
        /// </summary>
        private byte[] m_WriteBuffer = new byte[128];
        private byte[] m_FloatConversionTmp = new byte[4];

        private IClientDataUpdateChannel m_ClientChannel = null;
        private UpdaterItemsList m_RegisteredItems = null;
        private MTSensorDriverParameters m_DriverParameters;

        public MTSensorDriver()
        {
            this.m_DriverParameters = new MTSensorDriverParameters();
        }

        #region IClientUpdatesDriver Members

        /// <summary>
        /// Reports success without sending anything, since this driver builds no write telegram;
        /// its write address string is "---".
        /// </summary>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            return true;
        }

        /// <summary>
        /// Polls the device addressed by itemToUpdate and, on a valid reply, refreshes every
        /// registered item on that device through UpdateValues. A missing or invalid reply raises
        /// OnCommunicationError for this item only. An exception, for example from parameters that
        /// are not an MTSensorAddress, is logged, reported as a communication error and followed by
        /// a 50 ms pause instead of the configured one.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                // Logs the item name and its read address string, such as ad05.d1, only while a
                // port monitor is active.
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Update request: {0} {1}", itemToUpdate.CommVariable.Name, itemToUpdate.CommVariable.CommunicationParameters.ReadAddressString)));
                }

                // The channel is opened on demand, so a poll reopens it whenever it is closed.
                if (!m_ClientChannel.Opened)
                    m_ClientChannel.Open();

                MTSensorAddress itemAddress = itemToUpdate.CommVariable.CommunicationParameters as MTSensorAddress;

                this.BuildReadTelegram(itemAddress);
                // Discards bytes left in the input before sending, so the receive step starts with
                // an empty input.
                m_ClientChannel.ClearInput();
                // Sends exactly the five telegram bytes; the rest of the 128-byte buffer is never
                // transmitted.
                m_ClientChannel.Write(this.m_WriteBuffer, 0, 5);

                int responseLength = 0;
                if (this.ReceiveAndCheckResponse(out responseLength))
                {
                    this.UpdateValues(itemAddress, responseLength);
                }
                else if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }

                // Pauses after every completed request, good or bad; the default pause is 0.
                Thread.Sleep(this.m_DriverParameters.PauseBetweenRequests);
            }
            catch (Exception ex)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + ex.Message));

                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }

                // Fixed pause after an exception, independent of PauseBetweenRequests.
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Only ensures that a parameter object exists; the channel is opened later by UpdateItem.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                if (this.m_DriverParameters == null)
                    this.m_DriverParameters = new MTSensorDriverParameters();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                    OnCommunicationError(this, null);
            }
        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        /// <summary>
        /// For OwnedBy, returns every registered item whose Address equals item's, including item
        /// itself when it is registered; this is the group one poll can refresh in UpdateValues.
        /// Other relations give an empty array. RegisterData must have run first.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            List<UpdaterItem> ret = new List<UpdaterItem>();

            switch (relation)
            {
                case ItemRelation.OwnedBy:
                    MTSensorAddress itemAddress = item.CommVariable.CommunicationParameters as MTSensorAddress;
                    for (int i = 0; i < this.m_RegisteredItems.Count; i++)
                    {
                        MTSensorAddress curAddress = this.m_RegisteredItems[i].CommVariable.CommunicationParameters as MTSensorAddress;
                        if (curAddress.Address == itemAddress.Address)
                        {
                            ret.Add(this.m_RegisteredItems[i]);
                        }
                    }
                    break;
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Keeps a reference to the list rather than a copy; UpdateValues and GetRelatedItems scan
        /// it on every call.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            this.m_RegisteredItems = items_list;
        }

        public void SpecialFunction(ISpecialFunctionInParameters in_params,
            out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        /// <summary>
        /// Closing is skipped when no channel was assigned; UpdateItem opens the channel again on
        /// its next poll.
        /// </summary>
        public void StopDriver()
        {
            if (this.m_ClientChannel != null)
                this.m_ClientChannel.Close();
        }

        #endregion

        #region IDriverUpdates Members

        /// <summary>
        /// A new variable gets default addressing: device 1, token index 1.
        /// </summary>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
                variable.CommunicationParameters = new MTSensorAddress();
        }

        /// <summary>
        /// Writes both timing values as elements; a missing parameter object is first replaced by
        /// defaults, so both elements are written.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (this.m_DriverParameters == null)
                this.m_DriverParameters = new MTSensorDriverParameters();

            writer.WriteElementString("ReceiveTimeout", XmlConvert.ToString(this.m_DriverParameters.ReceiveTimeout));
            writer.WriteElementString("PauseBetweenRequests", XmlConvert.ToString(this.m_DriverParameters.PauseBetweenRequests));
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return this.m_ClientChannel;
            }
            set
            {
                // The as-cast gives null for any channel that is not an IClientDataUpdateChannel.
                this.m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }

        public IDriverParameters DriverParameters
        {
            get
            {
                return this.m_DriverParameters;
            }
            set
            {
                // Any other parameter type becomes null, and SaveToXML then falls back to
                // defaults.
                this.m_DriverParameters = value as MTSensorDriverParameters;
            }
        }

        public string DriverDescription
        {
            get { return ("M&T Sensor "); }
        }

        /// <summary>
        /// Accepts exactly one channel type, compared by GUID.
        /// </summary>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
        }

        /// <summary>
        /// Resets to defaults, then reads the ReceiveTimeout and PauseBetweenRequests elements in
        /// any order. A value that XmlConvert cannot parse is ignored and the default stays, and
        /// unknown elements are skipped. Reading stops at the end of the DriverParams element.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            this.m_DriverParameters = new MTSensorDriverParameters();

            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element
                    && !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "ReceiveTimeout":
                            try
                            {
                                this.m_DriverParameters.ReceiveTimeout = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch { }
                            break;
                        case "PauseBetweenRequests":
                            try
                            {
                                this.m_DriverParameters.PauseBetweenRequests = XmlConvert.ToInt32(reader.ReadString());
                            }
                            catch { }
                            break;
                    }
                }

                if (reader.LocalName == "DriverParams"
                    && reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a fresh address, lets it parse its own XML, and only then attaches it to the
        /// variable.
        /// </summary>
        public void LoadCommunicationParametersFromXML(
            CommunicationVariable variable,
            XmlReader comm_params_reader)
        {
            MTSensorAddress ad = new MTSensorAddress();
            ad.LoadCommunicationParametersFromXML(comm_params_reader);
            
            variable.CommunicationParameters = ad;
        }

        #endregion

        /// <summary>
        /// The telegram is '#', the address as two ASCII digits, '7' and CR; Address 5 gives
        /// "#057\r". Only addresses 0 to 99 map to two decimal digits.
        /// </summary>
        private void BuildReadTelegram(MTSensorAddress address)
        {
            this.m_WriteBuffer[0] = (byte)'#'; //35;
            this.m_WriteBuffer[1] = (byte)(address.Address / 10 + 0x30);
            this.m_WriteBuffer[2] = (byte)(address.Address % 10 + 0x30);
            this.m_WriteBuffer[3] = (byte)'7';
            this.m_WriteBuffer[4] = (byte)'\r';// 13;
        }

        /// <summary>
        /// Adds bytes 1 through responseLength-3 modulo 256, skipping the leading byte, and
        /// compares the sum with the byte just before the closing CR.
        /// </summary>
        private bool CheckCrc(int responseLength)
        {
            byte crc = 0;
            for (int i = 1; i < responseLength - 2; i++)
            {
                crc += this.m_ReadBuffer[i];
            }

            if (crc == this.m_ReadBuffer[responseLength - 2])
                return true;

            return false;
        }

        /// <summary>
        /// Polls the channel every 50 ms, reading at most 10 bytes each time into m_ReadBuffer. It
        /// stops early once there are at least four bytes ending in CR (13) that pass CheckCrc;
        /// otherwise it continues until ReceiveTimeout ms pass or the buffer is full. The frame is
        /// then checked again: it must start with LF (10), end with CR and carry the right
        /// checksum. Each failure is logged to an active port monitor and returns false.
        /// </summary>
        private bool ReceiveAndCheckResponse(out int responseLength)
        {
            DateTime rcvStartTime = DateTime.UtcNow;
            responseLength = 0;

            do
            {
                Thread.Sleep(50);
                int toRead = Math.Min(10, this.m_ReadBuffer.Length - responseLength);
                if (toRead <= 0)
                {
                    break;
                }
                int nowRead = this.m_ClientChannel.Read(this.m_ReadBuffer, responseLength, toRead);
                if (nowRead > 0)
                {
                    // Min guards against the channel reporting more bytes than were requested.
                    responseLength += Math.Min(nowRead, toRead);
                }
                if (responseLength >= 4 && this.m_ReadBuffer[responseLength - 1] == 13 && this.CheckCrc(responseLength))
                {
                    break;
                }
            }
            while ((DateTime.UtcNow - rcvStartTime).TotalMilliseconds < this.m_DriverParameters.ReceiveTimeout);

            // Nothing arrived within the timeout; the input is cleared before the failure is
            // reported.
            if (responseLength == 0)
            {
                m_ClientChannel.ClearInput();
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Response timeout."));
                }
                return false;
            }

            if (responseLength < 4 || this.m_ReadBuffer[0] != 10 || this.m_ReadBuffer[responseLength - 1] != 13)
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Bad response. Expected <LF> on start and <CR> on end."));
                }
                return false;
            }
            // Same sum as CheckCrc, needed because the loop may have ended on timeout without a
            // passing check; for a frame LF 'A' 'B' x CR, x must be 0x41 + 0x42 = 0x83.
            int i;
            byte crc = 0;
            for (i = 1; i < responseLength - 2; i++)
            {
                crc += this.m_ReadBuffer[i];
            }

            if (crc != this.m_ReadBuffer[responseLength - 2])
            {
                if (m_ClientChannel.PortMonitorActive)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("Bad CRC. Expected {0}.", this.m_ReadBuffer[responseLength - 2])));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decodes a checked reply. It drops the LF, checksum and CR (responseLength-3 bytes from
        /// index 1), drops the first remaining character, and splits the rest on spaces. For
        /// example, LF "A12.5 30.1" checksum CR gives the tokens 12.5 and 30.1, so DataOrder 0
        /// reads 12.5 and the default DataOrder 1 reads 30.1. Parsing uses the invariant culture,
        /// so the decimal separator is a dot.
        /// </summary>
        private void UpdateValues(MTSensorAddress itemAddress, int responseLength)
        {
            string telegram = Encoding.ASCII.GetString(this.m_ReadBuffer, 1, responseLength - 3);
            string values = telegram.Substring(1, telegram.Length - 1);
            string[] dataTokens = values.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                MTSensorAddress regAddress = m_RegisteredItems[i].CommVariable.CommunicationParameters as MTSensorAddress;
                // Only items of the polled device are touched; an item whose CommunicationBlock
                // has bit 0 set is skipped completely and gets neither a new value nor a bad mark.
                if (regAddress.Address == itemAddress.Address
                    && ((int)m_RegisteredItems[i].CommVariable.CommunicationBlock & 1) != 1)
                {
                    var comvariable = m_RegisteredItems[i].CommVariable;
                    bool valueFounded = false;

                    try
                    {
                        // A DataOrder past the last token, a negative DataOrder or a non-numeric
                        // token throws here, and the empty catch sends that case to the bad-value
                        // path below.
                        double value = double.Parse(dataTokens[regAddress.DataOrder], NumberFormatInfo.InvariantInfo);
                        if (regAddress.DataOrder < dataTokens.Length)
                        {
                            comvariable.SetDoubleValue(
                                ValueSelection._VALUE_RAW,
                                value,
                                RuntimeValueAttributes.NowAndGood,
                                ValueTransformation._UNSPECIFIED);
                            valueFounded = true;

                            if (this.m_ClientChannel.PortMonitorActive)
                            {
                                this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("{0} = {1}",
                                    m_RegisteredItems[i].CommVariable.Name,
                                    value)));
                            }
                        }
                    }
                    catch
                    {
                    }

                    // On failure, the current raw value is written back with NowAndBad quality.
                    // SetPenalties is called with the item's PenaltyBase and a time of 30 seconds
                    // plus PenaltyBase from now.
                    if (!valueFounded)
                    {
                        RuntimeValueAttributes currentAttributes;
                        object currentValue = m_RegisteredItems[i].CommVariable.GetValue(ValueSelection._VALUE_RAW, out currentAttributes, ValueTransformation._NOT_TRANSFORMED);
                        this.m_RegisteredItems[i].CommVariable.SetValue(
                            ValueSelection._VALUE_RAW,
                            currentValue,
                            RuntimeValueAttributes.NowAndBad,
                            ValueTransformation._NOT_TRANSFORMED);

                        m_RegisteredItems[i].SetPenalties(m_RegisteredItems[i].PenaltyBase, DateTime.UtcNow + TimeSpan.FromSeconds(30) + m_RegisteredItems[i].PenaltyBase, true);

                        if (m_ClientChannel.PortMonitorActive)
                        {
                            this.m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(string.Format("{0} update fault", m_RegisteredItems[i].CommVariable.Name)));
                        }
                    }

                }
            }
        }
    }
    #endregion
}

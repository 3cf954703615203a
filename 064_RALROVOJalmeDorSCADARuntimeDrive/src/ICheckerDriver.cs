/*
 * Polls a meter over a client channel. Each update builds a 10-byte ASCII request for one meter
 * address and sends it. It then reads a 14-byte reply within the configured timeout, checks the
 * reply, and stores the decoded reading on the variable. ICheckerDriverParams carries the response
 * timeout, saved as a ResponseTimeout element inside DriverParams. The channel must be assigned
 * through AssociatedChannel and opened by InitDriver before UpdateItem runs, and RegisterData must
 * supply the item list before GetRelatedItems is used. Failures are logged on the channel and
 * reported through OnCommunicationError.
 */
using System;
using System.Collections;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.IChecker
{
    public class ICheckerDriverParams : IDriverParameters
    {
        /// <summary>
        /// Both directions hand a fresh ICheckerDriver and this object to LegacyXmlSerialization.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new ICheckerDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new ICheckerDriver(), this, writer);
        public string DefaultName => "iCheckerDriverParams";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Member variables

        /// <summary>
        /// Milliseconds, because UpdateItem passes it to TimeSpan.FromMilliseconds; LoadFromXML
        /// restores this 400 default when the stored value is not an integer.
        /// </summary>
        private int m_ResponseTimeout = 400;

        #endregion

        #region Public properties

        public int ResponseTimeout
        {
            get
            {
                return m_ResponseTimeout;
            }
            set
            {
                m_ResponseTimeout = value;
            }
        }

        #endregion

        #region Constructors

        public ICheckerDriverParams()
        {
            m_ResponseTimeout = 400;
        }

        #endregion
    }

    public class ICheckerDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the synchronous update on the caller's thread and returns an already-completed
        /// task, matching SupportsAsync being false.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new ICheckerDriverParams();
        public string DefaultName => "iCheckerDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        /// <summary>
        /// Uses the fixed driver GUID, unlike the parameter classes, which return their runtime
        /// type GUID.
        /// </summary>
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        #region Class GUID

        public static readonly Guid DriverGUID = new Guid(0x7fad43f2, 0x2932, 0x4ed4, 0x8c, 0x8f, 0x20, 0x56, 0x75, 0x50, 0x35, 0x21);

        #endregion

        #region Member variables

        private IClientDataUpdateChannel m_ClientChannel;
        private UpdaterItemsList m_RegisteredItems;
        /// <summary>
        /// Both buffers are reused by every update; a request uses the first 10 bytes of the write
        /// buffer and a reply the first 14 of the read buffer.
        /// </summary>
        private byte[] m_WriteBuffer;
        private byte[] m_ReadBuffer;
        private ICheckerDriverParams m_DriverParameters;

        #endregion

        #region Constructors

        public ICheckerDriver()
        {
            m_DriverParameters = new ICheckerDriverParams();
            m_WriteBuffer = new byte[512];
            m_ReadBuffer = new byte[1024];
        }

        #endregion

        #region IDataUpdatingDriver members

        public bool WriteItem(UpdaterItem itemToWrite)
        {
            return true;
        }

        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                ICheckerAddress address = itemToUpdate.CommVariable.CommunicationParameters as ICheckerAddress;
                
                // build request
                m_WriteBuffer[0] = 0x23; // '#'
                m_WriteBuffer[1] = 0x40; // '@'
                // Maps the address to a letter: 1 becomes 0x41 'A', 3 becomes 0x43 'C', and 0
                // gives 0x40 '@'. CheckResponse expects the same letter back.
                m_WriteBuffer[2] = (byte)(address.Address + 0x41 - 0x01);
                m_WriteBuffer[3] = 0x30; // '0'
                m_WriteBuffer[4] = 0x38; // '8'
                // calculate CRC and write it to the buffer
                ushort crc = CRC16CCIT.CalculateCrc(m_WriteBuffer, 0, 5);
                // The CRC covers bytes 0–4 only and is written as four hex characters into bytes
                // 5–8; the 0x03 in byte 9 completes the 10-byte frame.
                UInt16ToBuff(m_WriteBuffer, 5, crc);
                m_WriteBuffer[9] = 0x03;
                
                // clear the input
                m_ClientChannel.ClearInput();

                // transmit request
                m_ClientChannel.Write(m_WriteBuffer, 0, 10);

                // receive the response
                Int32 received = m_ClientChannel.ReadBlock(
                    m_ReadBuffer,
                    0,
                    14,
                    TimeSpan.FromMilliseconds(m_DriverParameters.ResponseTimeout));

                // validate the response
                if (!CheckResponse(m_ReadBuffer, received, address.Address))
                {
                    if (OnCommunicationError != null)
                    {
                        OnCommunicationError(this, itemToUpdate);
                    }
                    return;
                }

                // parse the meter reading
                double value =  BuffToUInt16(m_ReadBuffer, 5) / 100.0;

                itemToUpdate.CommVariable.SetDoubleValue(ValueSelection.ValueOnly, value, RuntimeValueAttributes.NowAndGood, ValueTransformation.PerformTransformation);
            }
            catch
            {
                // Any exception while building, sending or parsing is logged with the variable
                // name and reported as a communication error instead of propagating.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception : Update called on '" + itemToUpdate.CommVariable.Name + "'"));
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
            }
        }

        /// <summary>
        /// Raised with the failing item, or with null when opening the channel fails in InitDriver.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;

        /// <summary>
        /// AssociatedChannel must be set first. Only ClientDataUpdateChannelException from Open is
        /// caught, and it is reported with a null item.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new ICheckerDriverParams();
            }

            try
            {
                m_ClientChannel.Open();
                if (m_DriverParameters == null)
                {
                    m_DriverParameters = new ICheckerDriverParams();
                }
            }
            catch (ClientDataUpdateChannelException)
            {
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, null);
                }
            }
        }

        public Guid DriverGuid
        {
            get
            {
                return DriverGUID;
            }
        }

        public string DriverDescription
        {
            get
            {
                return "IChecker - String DC Current meter";
            }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Accepts only the single channel type identified by this GUID.
            return (channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE"));
        }

        /// <summary>
        /// For SameRegion, returns every registered item whose ICheckerAddress has the same address
        /// as the input, including the input itself if it is registered. Any other relation yields
        /// an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(
            UpdaterItem item,
            ItemRelation relation)
        {
            ArrayList relatedItemsAL = new ArrayList();

            // cast the input item
            ICheckerAddress itemAddress = item.CommVariable.CommunicationParameters as ICheckerAddress;

            switch (relation)
            {
                case ItemRelation.SameRegion:
                    // browse the collection
                    foreach (UpdaterItem updItem in m_RegisteredItems)
                    {
                        ICheckerAddress relatedItemAddress = updItem.CommVariable.CommunicationParameters as ICheckerAddress;

                        // items of the same meter share the address
                        if (relatedItemAddress != null && itemAddress.Address == relatedItemAddress.Address)
                        {
                            relatedItemsAL.Add(updItem);
                        }
                    }
                    break;
            }

            UpdaterItem[] relatedItems = new UpdaterItem[relatedItemsAL.Count];
            relatedItemsAL.CopyTo(relatedItems);

            return relatedItems;
        }

        public void RegisterData(UpdaterItemsList items_list)
        {
            // Stores the list that GetRelatedItems searches.
            m_RegisteredItems = items_list;
        }

        public void SpecialFunction(
            ISpecialFunctionInParameters in_params,
            out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        public void StopDriver()
        {
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        /// Gives the variable default parameters with address 0; a null variable is ignored.
        /// </summary>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new ICheckerAddress();
            }
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // Every exchange uses client-only calls (ClearInput, Write, ReadBlock), so any
                // other channel kind is refused here rather than failing later.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("IChecker driver: Channel must implement IClientDataUpdateChannel");
                }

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
                // The as cast stores null for any other parameter type; SaveToXML and InitDriver
                // then recreate the defaults.
                m_DriverParameters = value as ICheckerDriverParams;
            }
        }

        #endregion

        #region Serialization code

        public void LoadCommunicationParametersFromXML(
            CommunicationVariable variable,
            XmlReader comm_params_reader)
        {
            // Builds fresh parameters from the CommParams XML and replaces whatever the variable
            // held before.
            ICheckerAddress commParams = new ICheckerAddress();
            commParams.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = commParams;
        }

        public void LoadFromXML(XmlReader reader)
        {
            // Always starts from defaults, so a missing ResponseTimeout element leaves 400;
            // unknown and empty elements are ignored, and reading stops at the DriverParams end
            // element.
            m_DriverParameters = new ICheckerDriverParams();
            if (m_DriverParameters != null)
            {
                // get in the DrvParams tag
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    if (reader.NodeType == XmlNodeType.Element && (reader.IsEmptyElement == false))
                    {
                        switch (reader.LocalName)
                        {
                            case "ResponseTimeout":
                                try
                                {
                                    m_DriverParameters.ResponseTimeout = XmlConvert.ToInt32(reader.ReadString());
                                }
                                catch
                                {
                                    // A non-integer value falls back to the 400 ms default instead
                                    // of aborting the load.
                                    m_DriverParameters.ResponseTimeout = 400;
                                }
                                break;
                        }
                    }

                    if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                    {
                        // we finish the loading
                        return;
                    }
                }
            }
        }

        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new ICheckerDriverParams();
            }
                
            writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
        }

        #endregion

        #region Aux methods

        /// <summary>
        /// Writes the value as four uppercase ASCII hex digits, most significant nibble first, so
        /// 0x1A2F becomes "1A2F" at offset through offset+3.
        /// </summary>
        public void UInt16ToBuff(byte[] buffer, int offset, ushort crc)
        {
            buffer[offset] = ByteToHex((byte)((crc >> 12) & 0xF));
            buffer[offset + 1] = ByteToHex((byte)((crc >> 8) & 0xF));
            buffer[offset + 2] = ByteToHex((byte)((crc >> 4) & 0xF));
            buffer[offset + 3] = ByteToHex((byte)((crc ) & 0xF)); 
        }

        /// <summary>
        /// Reverses UInt16ToBuff, so "04D2" reads as 1234. Characters outside 0–9 and A–F,
        /// including lowercase letters, come back unchanged from HexToByte and are shifted in as
        /// they are.
        /// </summary>
        public ushort BuffToUInt16(byte[] buffer, int offset)
        {
            ushort val = 0;
            val = (ushort)(HexToByte(buffer[offset]) << 12);
            val |= (ushort)(HexToByte(buffer[offset + 1]) << 8);
            val |= (ushort)(HexToByte(buffer[offset + 2]) << 4);
            val |= (ushort)(HexToByte(buffer[offset + 3]));
            return val;
        }

        public byte ByteToHex(byte number)
        {
            // Nibbles 0–9 map to '0'–'9' and 10–15 map to 'A'–'F'; larger inputs are returned
            // unchanged.
            if (number >= 0 && number <= 9)
            {
                return (byte)(number + 0x30);
            }
            if (number >= 10 && number <= 15)
            {
                return (byte)(number + 0x41 - 10);
            }

            return number;
        }

        public byte HexToByte(byte hxDigit)
        {
            if (hxDigit >= '0' && hxDigit <= '9')
            {
                return (byte)(hxDigit - '0');
            }
            if (hxDigit >= 'A' && hxDigit <= 'F')
            {
                return (byte)(hxDigit - 'A' + 10);
            }
            return hxDigit;
        }

        /// <summary>
        /// Checks run in this order: length 14, tail 0x03 at byte 13, CRC over bytes 0–8 against
        /// the hex CRC in bytes 9–12, address letter in byte 2, then 0x25 '%' in byte 0. The first
        /// failing check logs a message on the channel and returns false.
        /// </summary>
        public bool CheckResponse(byte[] buffer, Int32 receivedLength, byte address)
        {
            // length must be 14
            if (receivedLength != 14)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Reponse check: Short response. Length is "+receivedLength+". Expected 14."));
                return false;
            }

            // check tail
            if (m_ReadBuffer[13] != 0x03)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Reponse check: Missing 0x03 tail"));
                return false;
            }

            // check CRC
            ushort myCrc = CRC16CCIT.CalculateCrc(m_ReadBuffer, 0, 9);
            ushort writtenCrc = BuffToUInt16(m_ReadBuffer, 9);
            if (myCrc != writtenCrc)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Reponse check: Bad CRC."));
                return false;
            }

            // validate address
            if (m_ReadBuffer[2] != (byte)(address + 0x41 - 1))
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Reponse check: Response address doesn't match."));
                return false;
            }

            if (m_ReadBuffer[0] != 0x25) // '%'
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Response check: Unexpected response start."));
                return false;
            }

            return true;
        }

        #endregion
    }
}

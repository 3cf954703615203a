/*
 * Polls Zepadig controllers over a client channel, one variable at a time, and reads one
 * floating-point value for each device address and channel. AssociatedChannel must be set before
 * InitDriver or UpdateItem, and RegisterData must be called before GetRelatedItems. For each item,
 * UpdateItem builds an 8-byte request and sends it, then waits up to ResponseTimeout for a reply.
 * It accepts the reply only if it is 12 bytes long with a matching sum checksum, and turns bytes 7
 * to 9 into a float stored as the item's raw value. Every call reuses the request and reply
 * buffers held in instance fields, and the async members just run the synchronous calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using System.Xml;
using System.Threading;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Zepadig
{    
    public class ZepadigUpdateDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the update on the caller's thread and only then returns a task that has already
        /// completed.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new ZepadigDriverParams();
        public string DefaultName => "zepadigUpdateDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// ZepadigHWAddress.DriverGuid returns this same value, and TypeId returns it too.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("c3642910-8680-4b7b-98dd-1cf7581fb0e0");

        /// <summary>
        /// CheckResponse rejects any reply whose length is not exactly this many bytes.
        /// </summary>
        private const int FixedTelegramLength = 12;

        private IClientDataUpdateChannel m_ClientChannel = null;
        private UpdaterItemsList m_RegisteredItems = null;

        /// <summary>
        /// These 256-byte buffers are reused by every telegram: a request fills only its first 8
        /// bytes, and one Read can fill up to 256.
        /// </summary>
        private byte[] m_WriteBuffer;
        private byte[] m_ReadBuffer;
        /// <summary>
        /// Scratch space where ParseResponse assembles the four bytes of the float.
        /// </summary>
        private byte[] m_FourBytes;
        private ZepadigDriverParams m_DriverParameters;

        public ZepadigUpdateDriver()
        {     
            m_DriverParameters = new ZepadigDriverParams();
            m_WriteBuffer = new byte[256];
            m_ReadBuffer = new byte[256];
            m_FourBytes = new byte[4];
        }

        #region IUpdatingDriver Members

        public bool WriteItem(UpdaterItem item_to_write)
        {            
            return false;
        }

        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            // A closed channel is reopened after a 2 s pause; if Open throws
            // ClientDataUpdateChannelException, the item is left unchanged and no error event is
            // raised.
            if (!m_ClientChannel.Opened)
            {
                //!!!! try to prevent continuous loop
                Thread.Sleep(2000);

                try
                {
                    m_ClientChannel.Open();
                }
                catch (ClientDataUpdateChannelException)
                {
                    return;
                }
            }
            CommunicationVariable var = itemToUpdate.CommVariable;
            // Items with no communication variable, or whose parameters are not a
            // ZepadigHWAddress, are passed over without any request.
            if (var != null)
            {
                ZepadigHWAddress zepadigAddress = var.CommunicationParameters as ZepadigHWAddress;
                int retryCount = 0;
                
                bool comm_failed = false;
                if (zepadigAddress != null)
                {
                    // retryCount is raised both in the body and in the while test. The first pass
                    // takes it from 0 to 1, and the test 1<3 makes it 2. The second pass makes it
                    // 3 and fires OnCommunicationError if that pass failed, then 3<3 ends the
                    // loop, so at most two requests go out per call.
                    do
                    {
                        int val_block_length = this.BuildReadTelegram(m_WriteBuffer, zepadigAddress);                        
                        // Discards unread input so that the bytes read next came in after this
                        // request was written.
                        m_ClientChannel.ClearInput();
                        m_ClientChannel.Write(m_WriteBuffer, 0, val_block_length);
                        
                        // ResponseTimeout is in milliseconds, so the default of 1500 waits up to
                        // 1.5 s.
                        bool resp_arrived = m_ClientChannel.WaitForData(TimeSpan.FromMilliseconds((double)m_DriverParameters.ResponseTimeout));
                        Thread.Sleep(100);
                        comm_failed = !resp_arrived;  

                        if (resp_arrived)
                        {
                            // CheckResponse accepts the reply only if this single Read returned
                            // exactly 12 bytes.
                            int chars_read = m_ClientChannel.Read(m_ReadBuffer, 0, m_ReadBuffer.Length);
                            comm_failed = !CheckResponse(m_ReadBuffer, chars_read);
                            if (!comm_failed )
                            {
                                ParseResponse(m_ReadBuffer, itemToUpdate);
                            }                            
                        }                        
                        retryCount++;
                        if (retryCount == 3)
                        {
                            if (comm_failed && OnCommunicationError != null)
                            {
                                OnCommunicationError(this, itemToUpdate);
                            }
                        }
                        // DelayBetweenTelegrams is applied after every attempt, including a
                        // successful one, before the next request or the return.
                        Thread.Sleep(m_DriverParameters.DelayBetweenTelegrams);
                    }
                    while (retryCount++ < 3 && comm_failed);
                }
            }
        }

        /// <summary>
        /// Builds an IEEE single from a sign, an exponent and a 16-bit mantissa in reply bytes 7 to
        /// 9, then stores it as the item's raw value with RuntimeValueAttributes.NowAndGood and
        /// ValueTransformation.Scaled.
        /// </summary>
        private void ParseResponse(byte[] buffer, UpdaterItem item)
        {
            float valueRead = 0;

            // Byte 7 holds the sign in bit 7 and an exponent with bias 64 in bits 0 to 6, and
            // adding 127 − 64 moves it to the IEEE bias. For example, 0x41 means exponent 1,
            // stored as 128, and the result always lies between 63 and 190.
            byte exp = (byte)(0x7F +(byte) (buffer[7] & 127)-64);
            byte sign = (byte)((buffer[7] & 128)>>7);
            // The 16 mantissa bits from bytes 8 and 9 are shifted left by 7 to fill the top of the
            // 23-bit IEEE fraction. With byte 7 = 0x41 and bytes 8 and 9 = 0x8000, the word is
            // 0x40400000, which is 3.0.
            ushort mant = (ushort)((buffer[8]<<8 ) | buffer[9]);
            uint valAsInt = ((uint)sign << 31) | ((uint)exp << 23 ) | ((uint)mant << 7 );
            // The least significant byte goes first, which is the order BitConverter.ToSingle
            // expects on a little-endian host.
            m_FourBytes[3] = (byte)(valAsInt >>24);
            m_FourBytes[2] = (byte)(valAsInt >> 16);
            m_FourBytes[1] = (byte)(valAsInt >> 8);
            m_FourBytes[0] = (byte)(valAsInt);
            valueRead = BitConverter.ToSingle(m_FourBytes,0);

            item.CommVariable.SetDoubleValue(ValueSelection.Raw, (double)valueRead,
                RuntimeValueAttributes.NowAndGood, ValueTransformation.Scaled);

        }

        /// <summary>
        /// The request is 0xA2, the device address, 0, 0x4D, 0x33, the channel, a checksum of bytes
        /// 1 to 5, then 0x16, and the returned 8 is the number of bytes to send.
        /// </summary>
        private int BuildReadTelegram(byte[] buffer, ZepadigHWAddress zepadigAddress)  
        {
            buffer[0] = 0xA2;
            buffer[1] = zepadigAddress.DeviceAddress;
            buffer[2] = 0;
            buffer[3] = 0x4D;
            buffer[4] = 0x33;
            buffer[5] = zepadigAddress.ChannelNo;
            // For address 1 and channel 2, the checksum is 1+0+0x4D+0x33+2 = 131, which is 0x83.
            buffer[6] = this.CalculateCRC(buffer,1,5); //CRC - actual value
            buffer[7] = 0x16;
            return 8;
        }

        /// <summary>
        /// Adds length bytes starting at offset into a single byte, so the total wraps modulo 256
        /// (200+100 gives 44), and a buffer shorter than 2 bytes gives 0.
        /// </summary>
        private byte CalculateCRC(byte[] buffer, int offset, int length)
        {
            if (buffer.Length < 2) return 0;         
            byte crc = 0;

            for (int i = offset; i < offset +length;i ++)
            {
                crc += buffer[i];
            }
            return crc;
        }

        private bool CheckResponse(byte[] buffer, int length)
        {
            if (length != FixedTelegramLength) return false;            
            // Adds reply bytes 1 to 9 (length − 3 = 9 bytes) from m_ReadBuffer, the buffer
            // UpdateItem passes in, and compares the sum with byte 10; bytes 0 and 11 are not
            // examined.
            if (CalculateCRC(m_ReadBuffer,1,length -3) != m_ReadBuffer[10]) return false;
            return true;
        }
        public event CommunicationErrorDelegate OnCommunicationError;

        #endregion

        #region IDriver Members

        /// <summary>
        /// Open is called on m_ClientChannel, so AssociatedChannel must be set first. A
        /// ClientDataUpdateChannelException is reported through OnCommunicationError with a null
        /// item, and UpdateItem tries to open the channel again later.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            if (m_DriverParameters == null) m_DriverParameters = new ZepadigDriverParams();
            try
            {
                m_ClientChannel.Open();
                if (m_DriverParameters == null) m_DriverParameters = new ZepadigDriverParams();                                
            }
            catch (ClientDataUpdateChannelException)
            {
                if (this.OnCommunicationError != null) OnCommunicationError(this, null);
            }
            
        }

        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        public string DriverDescription
        {
            get { return "Zepadig - ZPA controller"; }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
        }

        /// <summary>
        /// Only SendedToSameDevice returns items: every registered item whose DeviceAddress
        /// matches, whatever its ChannelNo, including the given item if it is registered. Other
        /// relations return an empty array, and the given item must carry ZepadigHWAddress
        /// parameters.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList item_list = new ArrayList();            
            ZepadigHWAddress mercuryAddress = item.CommVariable.CommunicationParameters as ZepadigHWAddress;
            switch (relation)
            {
                case ItemRelation.SendedToSameDevice:
                    foreach (UpdaterItem uitem in m_RegisteredItems)
                    {
                        ZepadigHWAddress otherAddress = uitem.CommVariable.CommunicationParameters as ZepadigHWAddress;                        
                        if (otherAddress!= null && mercuryAddress.DeviceAddress == otherAddress.DeviceAddress)
                        {
                            item_list.Add(uitem);                            
                        }
                    }
                    break;
            }
            UpdaterItem[] res_itm = new UpdaterItem[item_list.Count];
            item_list.CopyTo(res_itm);
            return res_itm;
        }

        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
        }


        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        public void StopDriver()
        {
            // Closes the channel only if one has been assigned.
            if(m_ClientChannel != null) m_ClientChannel.Close();
        }


        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            // A new variable starts at device 0, channel 0.
            if (variable != null) variable.CommunicationParameters = new ZepadigHWAddress();       
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get { return m_ClientChannel; }
            set
            {
                // Throws ArgumentException for any value that does not implement
                // IClientDataUpdateChannel, null included.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("Zepadig driver: Channel must implement IClientDataUpdateChannel");
                }
                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }
        public IDriverParameters DriverParameters
        {
            get { return m_DriverParameters; }
            // A value of any other type is stored as null, and SaveToXML and InitDriver later
            // replace the null with defaults.
            set { m_DriverParameters = value as ZepadigDriverParams; }
        }

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            // Always parses into a new object, so any field missing from the XML ends up 0 rather
            // than keeping the variable's earlier value.
            ZepadigHWAddress t_comm_params = new  ZepadigHWAddress();
            t_comm_params.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = t_comm_params;
        }

        public void LoadFromXML(XmlReader reader)
        {
            // Starts from fresh defaults of 1500 ms and 500 ms, so elements that are absent or
            // empty keep those values, and text XmlConvert cannot parse is reset to the same
            // defaults.
            m_DriverParameters = new ZepadigDriverParams();
            if (m_DriverParameters!= null)
            {
                while (Auxiliary.ReadAndMoveToContent(reader))
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        switch (reader.LocalName)
                        {
                            case "ResponseTimeout":
                                try { m_DriverParameters.ResponseTimeout = XmlConvert.ToInt32(reader.ReadString()); }
                                catch { m_DriverParameters.ResponseTimeout = 1500; }                                
                                break;
                            case "DelayBetweenTelegrams":
                                try { m_DriverParameters.DelayBetweenTelegrams = XmlConvert.ToInt32(reader.ReadString()); }
                                catch { m_DriverParameters.DelayBetweenTelegrams = 500; }                                
                                break;                            
                        }
                    }
                    // Stops reading at the closing DriverParams element.
                    if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement) return;
                }
            }
        }

        public void SaveToXML(XmlWriter writer)
        {
            // If no parameters are set, defaults are created, kept in the field and then written.
            if (m_DriverParameters ==null) m_DriverParameters = new ZepadigDriverParams();
            // Uses the same element names that LoadFromXML looks for.
            writer.WriteElementString("ResponseTimeout", XmlConvert.ToString(m_DriverParameters.ResponseTimeout));
            writer.WriteElementString("DelayBetweenTelegrams", XmlConvert.ToString(m_DriverParameters.DelayBetweenTelegrams));
        }
        #endregion
    }
}

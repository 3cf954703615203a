/*
 * Polls and writes values on remote stations over a client data channel, using a binary request
 * and reply telegram. RegisterData groups the registered items for each device code into blocks
 * that share a base address. UpdateItem then sends one batch-read telegram per block, and every
 * item in that block is filled from the single reply. RegisterData must therefore run before
 * polling, because the read telegram and the reply parsing both depend on the BaseAddress it
 * assigns. Telegrams are built in m_WriteBuffer and replies land in m_ReadBuffer.
 * CheckResponseHeader compares the two buffers, so the write buffer must still hold the matching
 * request when a reply is checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using System.Globalization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MelsecA1S
{
    public class MelsecDriver : IClientUpdatesDriver
    {
        /// <summary>
        /// Async operations are not supported (SupportsAsync is false), so nothing is ever pending
        /// to cancel.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        /// <summary>
        /// Runs the blocking UpdateItem on the calling thread, including any five second error
        /// pause, and only then returns an already completed task.
        /// </summary>
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        /// <summary>
        /// Performs the blocking WriteItem with all its retry sleeps, then wraps its result in a
        /// completed task.
        /// </summary>
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new MelsecDriverParameters();
        public string DefaultName => "melsecDriver";
        /// <summary>
        /// Persistence goes through the shared legacy XML helper, with LoadFromXML and SaveToXML
        /// supplying the element-level reading and writing.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Also the fixed header length of a write telegram: BuildWriteTelegram returns this value
        /// plus one value byte for a bit or two for a word.
        /// </summary>
        private const int batchReadRequestTelegramLength = 12; ///<summary> дължина на искова телеграма за мултичетене</summary>
        /// <summary>
        /// Bit reads treat this as the last valid address, while word reads use one past it as the
        /// exclusive end, as the clamping in BuildBatchReadWordTelegram shows.
        /// </summary>
        private const int maxDeviceAddress = 8191; ///<summary> най-висок допустим адрес</summary>
        /// <summary>
        /// Also the grouping span for word items in CalculateBaseAddressesForDeviceVariables; for
        /// bit items the span is sixteen times this, 1024 bits.
        /// </summary>
        private const int maxPointCountInResponse = 64; ///<summary> максимален брой точки(битове или думи) за четене в един пакет</summary>
        /// <summary>
        /// WriteItem gives up once error_count exceeds this value, which happens on the third
        /// failed attempt.
        /// </summary>
        private const int attempsAfterError = 2; /// максимален брой опитвания да се докладва за грешка при комуникацията
        private MelsecDriverParameters m_DriverParameters;
        private IClientDataUpdateChannel m_ClientChannel;
        public static readonly Guid DriverGUID = new Guid("7E9D66F8-0D0B-4dc1-A6CC-E8630CD0D9AC");
        private UpdaterItemsList m_RegisteredItems;
        /// <summary>
        /// Holds the last telegram built; its first byte is the command code that
        /// CheckResponseHeader expects to see echoed with 0x80 added.
        /// </summary>
        private byte[] m_WriteBuffer; /// Буфер за запис 
        /// <summary>
        /// Receives replies laid out as two header bytes followed by two data bytes per point, so a
        /// full 64-point read needs 130 bytes.
        /// </summary>
        private byte[] m_ReadBuffer; /// Буфер за четене
        /// <summary>
        /// Holds indices into m_RegisteredItems for the device code currently being processed,
        /// sorted by address. It is sized to the largest registered list seen so far and never
        /// shrinks.
        /// </summary>
        private int[] m_tempAddressSortArray; 
        public MelsecDriver()
        {
            // Both buffers are allocated once and reused by every telegram, so all calls on one
            // driver instance share them.
            m_ReadBuffer = new byte[500];
            m_WriteBuffer = new byte[500];
            m_DriverParameters = new MelsecDriverParameters();
        }

        #region IDataUpdatingDriver Members

        /// <summary>
        /// Polls the block that contains item_to_update by sending one batch-read telegram starting
        /// at the item's BaseAddress. On a good reply, every registered item in the same block is
        /// updated. On a bad header or a short reply, it sleeps five seconds and raises
        /// OnCommunicationError. Any exception, including a channel failure, is only reported as a
        /// data transmission event and is not rethrown.
        /// </summary>
        public void UpdateItem(UpdaterItem item_to_update)
        {
            try
            {
                if (!m_ClientChannel.Opened)
                {
                    m_ClientChannel.Open();
                }
                // Items whose communication parameters are of another type are skipped without any
                // report.
                if (item_to_update.CommVariable.CommunicationParameters is MelsecHWAddress)
                {
                    bool send_repeat = false;
                    MelsecHWAddress hwAddr = (item_to_update.CommVariable.CommunicationParameters) as MelsecHWAddress;
                    // The returned value is the expected reply length, for example 130 bytes for a
                    // full 64-point read.
                    int request_response_length = BuildBatchReadWordTelegram(hwAddr);
                    m_ClientChannel.Write(m_WriteBuffer, 0, batchReadRequestTelegramLength);
                    int resp_length = 0;
                        // Asks for exactly the expected reply length, waiting up to AnswerTimeout
                        // seconds (30 by default).
                        resp_length = this.m_ClientChannel.ReadBlock(
                            this.m_ReadBuffer,
                            0,
                            request_response_length,
                            TimeSpan.FromSeconds(m_DriverParameters.AnswerTimeout));

                    //Проверка за правилен отговор
                    send_repeat = CheckResponseHeader() || (resp_length != request_response_length);

                    //Ако няма грешка
                    if (!send_repeat)
                    {
                        // Updates every registered item sharing this item's device code,
                        // destination and base address, not only the item that triggered the poll.
                        ParseResponse(item_to_update, resp_length);
                    }
                    else
                    {  //Ако има грешка

                        // The five second pause blocks the polling thread before the error is
                        // reported, which delays the next request to any station.
                        System.Threading.Thread.Sleep(5000);
                        if (this.OnCommunicationError != null)
                        {
                            this.OnCommunicationError(this, item_to_update);
                        }
                    }
                }
            }
            catch(Exception e) /// data receiving error
            {
                // Listeners on the channel see the exception message tagged as outgoing; the
                // exception itself goes no further.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(TransmittedDataDirection.Out, e.Message, ""));   
            }
        }    
        /// <summary>
        /// Sends a single-point write and waits up to 500 ms for a two-byte acknowledgement,
        /// resending the same telegram until the header matches. A bad header sleeps 5 s and no
        /// reply sleeps 20 s, and both sleeps can apply in one pass. Returns true on
        /// acknowledgement. Returns false after raising OnCommunicationError, which happens once
        /// more than attempsAfterError attempts have failed and a handler is attached.
        /// </summary>
        public bool WriteItem(UpdaterItem item_to_write)
        {
            int error_count = 0;
            bool send_repeat = false;
            // The telegram is built once, so every retry resends identical bytes.
            int write_length = BuildWriteTelegram(item_to_write);
            do
            {
                error_count++;
                m_ClientChannel.Write(m_WriteBuffer, 0, write_length);
                // Only the two header bytes of the reply are read, which is all
                // CheckResponseHeader examines.
                int bytes_read = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, 2, TimeSpan.FromMilliseconds(500));
                //Проверка за правилен отговор
                send_repeat = CheckResponseHeader() || (bytes_read == 0); 
                //Ако има грешка извличане на пакет 0x02 x21
                if (CheckResponseHeader())
                {
                    System.Threading.Thread.Sleep(5000);
                }

                if (bytes_read == 0)
                {
                    System.Threading.Thread.Sleep(20000);
                }

                // Example: attempts 1 and 2 fail and loop again; when attempt 3 fails, error_count
                // is 3, which exceeds 2, so the error is raised and false is returned.
                if (send_repeat && (error_count > attempsAfterError) && this.OnCommunicationError != null)
                {
                    this.OnCommunicationError(this, item_to_write);
                    return false;
                }
            } while (send_repeat);
            return true;
        }

        /// <summary>
        /// Opens the channel up front. A ClientDataUpdateChannelException is reported as a
        /// communication error with no item, while other exceptions propagate to the caller.
        /// UpdateItem reopens the channel later if it is still closed.
        /// </summary>
        public  void InitDriver(IDriverInitializationData init_data)
        {            
            try
            {
                m_ClientChannel.Open();
            }
            catch (ClientDataUpdateChannelException)
            {
                if (this.OnCommunicationError != null)
                {
                    this.OnCommunicationError(this, null);
                }
            }
        
        }
        public Guid DriverGuid
        {
            get { return MelsecDriver.DriverGUID; }
        }   
        /// <summary>
        /// Only the OwnerStation relation is handled; any other relation leaves the list empty and
        /// returns an empty array.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList tmp = new ArrayList();
            ICommunicationParameters comm_params = item.CommVariable.CommunicationParameters;
            switch (relation)
            {
                case ItemRelation.OwnerStation:
                    {
                        for (int i = 0; i < m_RegisteredItems.Count; i++)
                        {
                            UpdaterItem var = m_RegisteredItems[i];
                            MelsecHWAddress first_comm_params = var.CommVariable.CommunicationParameters as MelsecHWAddress;
                            if (first_comm_params.DeviceCode == first_comm_params.DeviceCode)
                            {
                                tmp.Add(var);
                            }
                        }
                    }
                    break;
            }
            UpdaterItem[] ret_val = new UpdaterItem[tmp.Count];
            tmp.CopyTo(ret_val);
            return ret_val;
        }
        /// <summary>
        /// Accepts exactly one channel type, identified by this GUID.
        /// </summary>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            return channel_type_guid == new Guid("A03EEA23-7859-44d4-9EE1-3765CC91AEE8");
        }
        /// <summary>
        /// Must run before any UpdateItem. For each of the four DeviceCodes values, it sorts that
        /// code's items by address into m_tempAddressSortArray and then assigns their BaseAddress
        /// blocks. Items whose DeviceCode matches none of these values keep whatever BaseAddress
        /// they already had.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
            if ((m_tempAddressSortArray == null) || (m_tempAddressSortArray.Length < m_RegisteredItems.Count ))
            { // избягва конфликт с нишка за запис
                m_tempAddressSortArray = new int[m_RegisteredItems.Count]; 
            }


            foreach(DeviceCodes currentDev in Enum.GetValues(typeof(DeviceCodes)))
            {
                    // The sort must come first, because the base address pass reads the first
                    // count entries of m_tempAddressSortArray that the sort leaves behind.
                    int count = SortDevicesViaAddress((ushort)currentDev);
                    CalculateBaseAddressesForDeviceVariables((ushort)currentDev, count);

            }

        }
        /// <summary>
        /// Closes the channel only if one has been assigned; a later UpdateItem or InitDriver
        /// reopens it.
        /// </summary>
        public void StopDriver()
        {
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }

        }

        public event CommunicationErrorDelegate OnCommunicationError;
                 
 

        /// <summary>
        /// A null variable is ignored. Otherwise any existing parameters are replaced by defaults:
        /// bit device B, address 0, destination 0xFF.
        /// </summary>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                variable.CommunicationParameters = new MelsecHWAddress();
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
                // A null value also fails this type test, so assigning null throws
                // ArgumentException.
                if (!(value is IClientDataUpdateChannel))
                {
                    throw new ArgumentException("Melsec driver: Channel must implement IClientDataUpdateChannel");
                }
                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }
        /// <summary>
        /// No special functions exist, so callers always get null back.
        /// </summary>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        #endregion

        #region IDriverProperties Members

        public string DriverDescription
        {
            get { return "Melsec A1S converter"; }
        }
        public IDriverParameters DriverParameters
        {
            get
            {
                return this.m_DriverParameters;
            }
            set
            {
                // A parameters object of any other type becomes null here; SaveToXML later
                // replaces null with defaults.
                this.m_DriverParameters = value as MelsecDriverParameters;
            }
        }

        #endregion


        #region IXMLDriverProperties Members
        /// <summary>
        /// Starts from default parameters, so missing or unparsable WatchDog and AnswerTimeout
        /// elements keep the defaults 0x200 and 30. Both values parse as UInt16, so an
        /// AnswerTimeout above 65535 fails to parse and also stays at its default. Reading
        /// continues until the DriverParams end element or the end of input.
        /// </summary>
        public void LoadFromXML(XmlReader reader)
        {
            m_DriverParameters = new MelsecDriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                if (reader.NodeType == XmlNodeType.Element && 
                               !reader.IsEmptyElement)
                {
                    switch (reader.LocalName)
                    {
                        case "WatchDog":
                            try
                            {
                                m_DriverParameters.WatchDog = XmlConvert.ToUInt16(reader.ReadString());
                            }
                            catch { }
                            break;
                        case "AnswerTimeout":
                            try
                            {
                                m_DriverParameters.AnswerTimeout = XmlConvert.ToUInt16(reader.ReadString());
                            }
                            catch { }
                            break;
                    }

                }
                // This check runs after every read, including elements the switch skipped, so the
                // loop stops at the enclosing end tag instead of consuming later content.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Writes the same two element names that LoadFromXML reads, so saved parameters load back
        /// unchanged.
        /// </summary>
        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new MelsecDriverParameters();
            }
            writer.WriteElementString("WatchDog", m_DriverParameters.WatchDog.ToString());
            writer.WriteElementString("AnswerTimeout", m_DriverParameters.AnswerTimeout.ToString());
        }
        /// <summary>
        /// Each variable gets a fresh MelsecHWAddress loaded from XML; its BaseAddress stays 0
        /// until RegisterData computes it.
        /// </summary>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            MelsecHWAddress comm_params = new MelsecHWAddress();
            comm_params.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = comm_params;
        }
        #endregion
        #region Driver Specific Members
        /// <summary>
        /// Създава запис от данни - релеен пакет
        /// </summary>
        private int BuildWriteTelegram(UpdaterItem item_to_write)
        {
            // Fills m_WriteBuffer with a single-point write in this order: command, station,
            // watchdog, four-byte address, device code, count 1, then the value. Unlike reads, it
            // uses the item's own Address rather than BaseAddress. Returns 13 bytes for a bit, 14
            // for a word, and 0 for any other device type; in that last case byte 0 keeps its
            // value from the previous telegram.
            MelsecHWAddress hw_addr = item_to_write.CommVariable.CommunicationParameters as MelsecHWAddress;
            //Код за вид на четенето 0x2 за битове 0x3 за думи
            if (hw_addr.CurrentDeviceType == DeviceType.Bit)
            {
                m_WriteBuffer[0] = 2;
            }
            if(hw_addr.CurrentDeviceType == DeviceType.Word)
            {
                m_WriteBuffer[0] = 3;
            }

            //Destination station
            m_WriteBuffer[1] = hw_addr.Destination;
            //Watchdog
            m_WriteBuffer[2] = (byte)(m_DriverParameters.WatchDog & 0xff);
            // The watchdog is sent little-endian, so the default 0x200 becomes bytes 0x00, 0x02.
            m_WriteBuffer[3] = (byte)((m_DriverParameters.WatchDog & 0xff00) >> 8);
            //Starting adress(point) low byte, High byte and high+1 byte
            m_WriteBuffer[4] = (byte)((hw_addr.Address) & 0xff);
            m_WriteBuffer[5] = (byte)((hw_addr.Address & 0xFF00) >> 8);
            m_WriteBuffer[6] = (byte)((hw_addr.Address & 0xFF0000) >> 16);
            // All four address bytes are little-endian, so address 37 is sent as 0x25, 0, 0, 0.
            m_WriteBuffer[7] = (byte)((hw_addr.Address & 0xFF000000) >> 24);           
            //Device code low and High byte
            m_WriteBuffer[8] = (byte)((hw_addr.DeviceCode) & 0xff);
            m_WriteBuffer[9] = (byte)((hw_addr.DeviceCode & 0xFF00) >> 8);
            //Брой записвани битове или думи
            m_WriteBuffer[10] = 1;
            m_WriteBuffer[11] = 0;
            RuntimeValueAttributes attr;
            //Стойността на записвания бит
            if (hw_addr.CurrentDeviceType == DeviceType.Bit)
            {
                bool dataToWrite = item_to_write.CommVariable.GetBool(ValueSelection.Ideal, out attr, ValueTransformation.Reverse);
                // An on bit is sent as 0x10 and an off bit as 0, in the single value byte after
                // the header.
                m_WriteBuffer[12] = (byte)(dataToWrite == true ? 0x10 : 0x0);
                return batchReadRequestTelegramLength + 1;
            }

            //Стойността на записваната дума
            if (hw_addr.CurrentDeviceType == DeviceType.Word)
            {
                // The ideal value with reverse transformation is written, and only its low 16 bits
                // are sent: -1 goes out as 0xFF, 0xFF and 70000 as 0x70, 0x11.
                Int64 dataToWrite = item_to_write.CommVariable.GetInt64(ValueSelection.Ideal, out attr, ValueTransformation.Reverse);
                m_WriteBuffer[12] = (byte)(dataToWrite & 0xff);
                m_WriteBuffer[13] = (byte)((dataToWrite & 0xff00) >> 8);
                return batchReadRequestTelegramLength + 2;
            }

            return 0;
        }



        /// <summary>
        /// Builds the 12-byte batch-read telegram for the block starting at the item's BaseAddress,
        /// for bit and word devices alike, and returns the reply length expected for it. The point
        /// count is normally 64 but is reduced near the top of the address range.
        /// </summary>
        private int BuildBatchReadWordTelegram(MelsecHWAddress hwAddress)
        {
            //Код за вид на четенето множествено четене на думи
            m_WriteBuffer[0] = 1;
            //Destination station T
            m_WriteBuffer[1] = hwAddress.Destination;
            //Watchdog
            m_WriteBuffer[2] = (byte)(m_DriverParameters.WatchDog & 0xff);
            m_WriteBuffer[3] = (byte)((m_DriverParameters.WatchDog & 0xff00) >> 8);
            //Starting adress(point) low byte, High byte and high+1 byte
            int basics_adress = hwAddress.BaseAddress;
            m_WriteBuffer[4] = (byte)(basics_adress & 0xff);
            m_WriteBuffer[5] = (byte)((basics_adress & 0xFF00) >> 8);
            m_WriteBuffer[6] = (byte)((basics_adress & 0xFF0000) >> 16);
            m_WriteBuffer[7] = (byte)((basics_adress & 0xFF000000) >> 24);
            //Device code low and High byte
            m_WriteBuffer[8] = (byte)((hwAddress.DeviceCode) & 0xff);
            m_WriteBuffer[9] = (byte)((hwAddress.DeviceCode & 0xFF00) >> 8);
            //Brой точки(битове или думи) за четене
            byte reading_length_mask = maxPointCountInResponse;
            if (hwAddress.CurrentDeviceType == DeviceType.Bit)
            {
                // For bit devices each requested point is treated as 16 bit addresses when testing
                // the end. Example: base 7184 gives an end of 8208, an excess of 17, 17 / 16 =
                // 1, so 63 points are requested.
                Int32 current_end_buffer_address = basics_adress + 16 * maxPointCountInResponse;
                Int32 error_address = current_end_buffer_address - maxDeviceAddress;
                if (error_address > 0)
                {
                    reading_length_mask = (byte)((Int32)maxPointCountInResponse - error_address / 16);
                }
            }
            if (hwAddress.CurrentDeviceType == DeviceType.Word)
            {
                // For word devices each requested point is treated as 1 address when testing the
                // end. Example: base 8150 gives an end of 8214, an excess of 22, so 42 points are
                // requested.
                Int32 current_end_buffer_address = basics_adress + maxPointCountInResponse;
                Int32 error_address = current_end_buffer_address - (maxDeviceAddress + 1);
                if (error_address > 0)
                {
                    reading_length_mask = (byte)(maxPointCountInResponse - error_address);
                }
            }
            m_WriteBuffer[10] = reading_length_mask;
            m_WriteBuffer[11] = 0;
            // The reply length is two header bytes plus two per point: 64 points expect 130 bytes,
            // and the 42 points of the word example expect 86.
            return 2 * reading_length_mask + 2;
        }





        /// <summary>
        /// Requires SortDevicesViaAddress to have just filled m_tempAddressSortArray for the same
        /// device code, and uses only its first sameDeviceCount entries. Walking in ascending
        /// address order, each item not yet in a block starts one, with its address as the base,
        /// rounded down to a multiple of 16 for bits. Following items below base plus span then
        /// share that base. Example with bit addresses 5, 20, 1030, 1040: base 0 takes 20, and 1030
        /// starts base 1024, which takes 1040.
        /// </summary>
        public void CalculateBaseAddressesForDeviceVariables(ushort deviceCode, int sameDeviceCount)
        {
            for (int j = 0; j < sameDeviceCount; j++)
            {

                Int32 hwCurrAddress = (Int32)(((this.m_RegisteredItems[m_tempAddressSortArray[j]].CommVariable.CommunicationParameters) as MelsecHWAddress).Address);
                MelsecHWAddress currParams = ((this.m_RegisteredItems[m_tempAddressSortArray[j]].CommVariable.CommunicationParameters) as MelsecHWAddress);
                if (currParams.CurrentDeviceType == DeviceType.Bit)
                {
                    int extraBits = (hwCurrAddress % 16);
                    hwCurrAddress = hwCurrAddress - extraBits;
                }
                currParams.BaseAddress = (hwCurrAddress);

                //В кузова на пакета се имат 128 байта(64 думи, 1024 бита) данни.
                /*Масива от регистрирани елементи е сортиран в ред растящ по адрес
                за да не се създават повторни пакети ако адреса на поредния вече четен
                елемент е в обсегате на бройката четени елементи.*/

                int offsetMask = 1;
                // The span comes from the type of the block's first item; a type other than Bit or
                // Word keeps a span of 1.
                if (currParams.CurrentDeviceType == DeviceType.Bit)
                {
                    offsetMask = 1024;
                }
                if (currParams.CurrentDeviceType == DeviceType.Word)
                {
                    offsetMask = maxPointCountInResponse;
                }
                for (int i = j + 1; i < sameDeviceCount; i++)
                {
                    MelsecHWAddress currParams2 = ((this.m_RegisteredItems[m_tempAddressSortArray[i]].CommVariable.CommunicationParameters) as MelsecHWAddress);
                    // Because the order is sorted, the scan can stop at the first address beyond
                    // the span. Word example: base 10 takes address 73 but not 74, which starts
                    // its own block.
                    if (currParams2.Address >= hwCurrAddress + offsetMask)
                    {
                        break;
                    }
                    // Advancing j past the grouped items means the outer loop's increment moves on
                    // to the first item not yet in a block.
                    j = i;

                    //Ако имат по същия адрес запис 
                    // за по кратко драйвер а по след това ще се дублират
                    // при парсирането на отговора
                    (currParams2 as MelsecHWAddress).BaseAddress = (hwCurrAddress);
                }
            }
        }
        /// <summary>
        /// Collects the indices of items with the given device code into m_tempAddressSortArray,
        /// then insertion-sorts them by Address in ascending order and returns how many there are.
        /// Equal addresses keep their registration order, because only strictly greater addresses
        /// are shifted.
        /// </summary>
        private int SortDevicesViaAddress(ushort deviceCode)
        {
            //Сортира елементите по address за четене

            int dev_code_keeper = 0;

            //Подрежда ги в масив. Наличием на междинен масив, подсигурява винаги начален индекс 
            for (int i = 0; i < this.m_RegisteredItems.Count; i++)
            {
                UpdaterItem itemToSort = this.m_RegisteredItems[i];
                MelsecHWAddress hwAddr = itemToSort.CommVariable.CommunicationParameters as MelsecHWAddress;
                if (deviceCode == hwAddr.DeviceCode)
                {
                    // RegisterData sized the array to the whole list, so even a device code shared
                    // by every item fits.
                    m_tempAddressSortArray[dev_code_keeper++] = i;
                }
            }

            //Сортира ги
            for (int j = 1; j < dev_code_keeper; j++)
            {
                int key = m_tempAddressSortArray[j];
                int i = j - 1;
                while (i >= 0 && compareItemAddress(m_tempAddressSortArray[i], key))
                {

                    m_tempAddressSortArray[i + 1] = m_tempAddressSortArray[i];
                    i--;
                }
                m_tempAddressSortArray[i + 1] = key;
            }


            return dev_code_keeper;
        }
        /// <summary>
        /// Returns true only when the first item's address is strictly greater, for example 40
        /// against 12; equal addresses return false.
        /// </summary>
        public bool compareItemAddress(int item1Index, int item2Index)
        {
            Int32 item1Address = ((this.m_RegisteredItems[item1Index].CommVariable.CommunicationParameters) as MelsecHWAddress).Address;
            Int32 item2Address = ((this.m_RegisteredItems[item2Index].CommVariable.CommunicationParameters) as MelsecHWAddress).Address;
            if (item1Address > item2Address)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Updates every registered item with the same device code, destination and BaseAddress as
        /// itemToUpdate, itemToUpdate included, from the reply now in m_ReadBuffer. Items sharing a
        /// base address but belonging to another station are left untouched.
        /// </summary>
        public void ParseResponse(UpdaterItem itemToUpdate, int length)
        {
            UpdaterItem first_item = itemToUpdate;
            MelsecHWAddress hwAddr = first_item.CommVariable.CommunicationParameters as MelsecHWAddress;
            for (int j = 0; j < m_RegisteredItems.Count; j++)
            {
                MelsecHWAddress item2_hwAddr = m_RegisteredItems[j].CommVariable.CommunicationParameters as MelsecHWAddress;
                if (item2_hwAddr.DeviceCode == hwAddr.DeviceCode && item2_hwAddr.Destination == hwAddr.Destination)
                {
                    if(item2_hwAddr.BaseAddress == hwAddr.BaseAddress)
                    {
                        UpdateValue(m_RegisteredItems[j], item2_hwAddr.BaseAddress);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true when the reply is bad. The first byte must equal the request's command code
        /// plus 0x80 (0x81 for a batch read, 0x82 or 0x83 for writes), and the second byte must be
        /// 0.
        /// </summary>
        private bool CheckResponseHeader()
        {
            if (m_ReadBuffer[0] != (m_WriteBuffer[0] + 0x80))
            {
                return true;
            }
            if (m_ReadBuffer[1] != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Extracts one item's value from m_ReadBuffer, where data starts at byte 2 with two
        /// little-endian bytes per word, and stores it as the actual value marked as current and
        /// good.
        /// </summary>
        private void UpdateValue(UpdaterItem itemToUpdate, int baseAddress)
        {
            MelsecHWAddress hwAddr = itemToUpdate.CommVariable.CommunicationParameters as MelsecHWAddress;
            if (hwAddr.CurrentDeviceType == DeviceType.Word)
            {
                Int32 sydatum_offset = hwAddr.Address - baseAddress;
                // Word example: address 12 with base 10 is offset 2, so bytes 6 (low) and 7 (high)
                // are used, and 0xFF, 0xFF is stored as -1 after the signed 16-bit cast.
                UInt16 read_value = (UInt16)(m_ReadBuffer[2 + sydatum_offset * 2 + 1] << 8);
                read_value |= (UInt16)(m_ReadBuffer[2 + sydatum_offset * 2]);
                Int16 read_value2 = (Int16)read_value;
                itemToUpdate.CommVariable.SetInt64Value(ValueSelection.Actual, read_value2, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformation);
            }

            if (hwAddr.CurrentDeviceType == DeviceType.Bit)
            {
                // Bit example: address 37 with base 32 gives word 0 and bit 5, so bytes 2 and 3
                // form the word and its bit 5, as 0 or 1, is stored.
                Int32 byte_offset = (hwAddr.Address - baseAddress) / 16;
                Int32 bit_offset = (hwAddr.Address  - baseAddress) % 16;
                UInt16 read_value = (UInt16)(m_ReadBuffer[2 + 2 * byte_offset]);
                read_value |= (UInt16)(m_ReadBuffer[2 + 2 * byte_offset  + 1] << 8);
                read_value = (UInt16)((read_value >> bit_offset) & 1);
                itemToUpdate.CommVariable.SetInt64Value(ValueSelection.Actual, read_value, RuntimeValueAttributes.NowAndGood, ValueTransformation.NoTransformation);
            }
        }
        #endregion







    }
    /// <summary>
    /// Driver parameters
    /// </summary>
    public class MelsecDriverParameters : IDriverParameters
    {
        /// <summary>
        /// XML loading and saving of these parameters are delegated to the shared legacy helper,
        /// which is given a new MelsecDriver alongside this object.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.LoadParameters(new MelsecDriver(), this, reader);
        public void SaveToXML(System.Xml.XmlWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.SaveParameters(new MelsecDriver(), this, writer);
        public string DefaultName => "melsecDriverParameters";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        private UInt16 m_watchDog;
        private Int32 m_answerTimeout;

        /// <summary>
        /// Sent little-endian in bytes 2 and 3 of every read and write telegram.
        /// </summary>
        public UInt16 WatchDog
        {
            get
            {
                return m_watchDog;
            }
            set
            {
                m_watchDog = value;
            }
        }

        /// <summary>
        /// Used as seconds when UpdateItem waits for a read reply; WriteItem uses its own fixed 500
        /// ms instead.
        /// </summary>
        public Int32 AnswerTimeout
        {
            get
            {
                return m_answerTimeout;
            }
            set
            {
                m_answerTimeout = value;
            }
        }

        /// <summary>
        /// The defaults are a watchdog of 512 and an answer timeout of 30 seconds.
        /// </summary>
        public MelsecDriverParameters()
        {
            m_watchDog = 0x200;
            m_answerTimeout = 0x1E;
        }
    }

    /// <summary>
    /// slave's station address
    /// </summary>
    public class MelsecHWAddress : ICommunicationParameters
    {
        public string DefaultName => "melsecHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private Int32 m_address; /// target adress
        private byte m_destination; /// target station
        private UInt16 m_deviceCode; /// device access class W A1S only
        /// <summary>
        /// Selects bit or word handling in telegram building, block grouping and value extraction.
        /// </summary>
        private DeviceType m_currentDeviceType;
        private Int32 m_baseAddress; /// address from which are read size 1024 for bit sized 128 for word for A1S PCL

        public int Address
        {
            set
            {
                m_address = value;
            }
            get
            {
                return m_address;
            }
        }

        public byte Destination
        {
            set
            {
                m_destination = value;
            }
            get
            {
                return m_destination;
            }
        }

        public UInt16 DeviceCode
        {
            set
            {
                m_deviceCode = value;
            }
            get
            {
                return m_deviceCode;
            }
        }

        public DeviceType CurrentDeviceType
        {
            get
            {
                return m_currentDeviceType;
            }
            set
            {
                m_currentDeviceType = value;
            }
        }

        /// <summary>
        /// Set by RegisterData and not saved to XML; every item read by the same telegram shares
        /// this value.
        /// </summary>
        public Int32 BaseAddress
        {
            get
            {
                return m_baseAddress;
            }
            set
            {
                m_baseAddress = value;
            }
        }

        public MelsecHWAddress()
        {
            SetDefaultValues();
        }
        /// <summary>
        /// These defaults also apply before XML loading, so any element that is absent or fails to
        /// parse keeps them.
        /// </summary>
        private void SetDefaultValues()
        {
            m_address = 0;
            m_currentDeviceType = DeviceType.Bit;
            m_deviceCode = (ushort)(DeviceCodes.B);
            m_destination = 0xFF;
            m_baseAddress = 0x0;
        }
        /// <summary>
        /// Codes B and W show base and address in hexadecimal, M and D show them in decimal, each
        /// formatted as base, device name, address; any other code shows only the hexadecimal
        /// address. Example: B at address 37 with base 32 gives "20 #B 25".
        /// </summary>
        public override string ToString()
        {
            if (m_deviceCode == (ushort)DeviceCodes.B || m_deviceCode == (ushort)DeviceCodes.W)
            {
                return string.Format(CultureInfo.InvariantCulture, "{2:X} #{0} {1:X}", Enum.GetName(typeof(DeviceCodes), (DeviceCodes)m_deviceCode), m_address, m_baseAddress);
            }
            if (m_deviceCode == (ushort)DeviceCodes.M || m_deviceCode == (ushort)DeviceCodes.D)
            {
                return string.Format(CultureInfo.InvariantCulture, "{2} #{0} {1}", Enum.GetName(typeof(DeviceCodes), (DeviceCodes)m_deviceCode), m_address,  m_baseAddress);
            }
            else
             return string.Format(CultureInfo.InvariantCulture, "#{0:X}", m_address);

        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return MelsecDriver.DriverGUID; }
        }

        /// <summary>
        /// The read and write address strings are the same text.
        /// </summary>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = write_address = this.ToString();
        }

        public string ReadAddressString
        {
            get { return this.ToString(); }
        }

        public string WriteAddressString
        {
            get { return this.ToString(); }
        }
       

        /// <summary>
        /// DeviceCode is saved as its number and BaseAddress is not saved at all, because
        /// RegisterData recomputes it.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_address));
            text_writer.WriteElementString("Destination", XmlConvert.ToString(m_destination));
            text_writer.WriteElementString("DeviceCode", XmlConvert.ToString(m_deviceCode));
            text_writer.WriteElementString("DeviceType", Enum.GetName(typeof(DeviceType), m_currentDeviceType));
           
        }

        /// <summary>
        /// Resets to defaults first, so absent or unparsable elements keep them; reading stops at
        /// the CommParams end element or at the end of input.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            this.SetDefaultValues();
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if (comm_params_reader.NodeType == XmlNodeType.Element &&
                               !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            try
                            {
                                this.m_address = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        case "Destination":
                            try
                            {
                                this.m_destination = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch { }
                            break;
                        case "DeviceCode":
                            try
                            {
                               // Enum.Parse accepts the saved number as well as a case-insensitive
                               // name such as "d", and a number is accepted even if no enum member
                               // has that value.
                               m_deviceCode = (UInt16)(Enum.Parse(
                                   typeof(DeviceCodes),
                                   comm_params_reader.ReadString(),
                                   true));
                            }
                            catch { }
                            break;
                        case "DeviceType":
                            try
                            {
                                m_currentDeviceType = (DeviceType)(Enum.Parse(
                                    typeof(DeviceType),
                                    comm_params_reader.ReadString(),
                                    true));
                            }
                            catch { }
                            break;
                    }

                }
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        #endregion

        #region ICommunicationParameters Members

        /// <summary>
        /// Copies all five fields, BaseAddress included, so a clone keeps its block until
        /// RegisterData runs again.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            MelsecHWAddress clone = new MelsecHWAddress();
            clone.Address = m_address;
            clone.Destination = m_destination;
            clone.DeviceCode = m_deviceCode;
            clone.CurrentDeviceType = m_currentDeviceType;
            clone.BaseAddress = m_baseAddress;

            return clone;
        }

        /// <summary>
        /// Returns a newly constructed description on every call.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion
    }


    /// <summary>
    /// Тип на устройствата,екстрагиран от http://www.domoticaforum.eu/attachment.php?attachmentid=90300;
    /// </summary>
    public enum DeviceCodes : ushort
    {
        /// <summary>
        /// These values are sent as the two device code bytes of each telegram, low byte first, and
        /// RegisterData builds its blocks separately for each of them.
        /// </summary>
        W = 0x5720, // A1S Only link memory - word access
        B = 0x4220, // readbale bits standard CPU
        D = 0x4420, //  store registers
        M = 0x4d20 //internal cpu coils m0-9999 m10000-35535 special function m8000-8511 

    }
    /// <summary>
    /// Chooses whether a point is one bit inside a 16-bit word or a whole signed 16-bit word; saved
    /// XML stores the member name.
    /// </summary>
    public enum DeviceType
    {
        Bit = 0,
        Word = 1,
    }

}

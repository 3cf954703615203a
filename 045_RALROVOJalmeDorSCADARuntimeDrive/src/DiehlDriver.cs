/*
 * Polls inverters over a client channel for register values and sends them power-limit or
 * phase-shift set-points as binary telegrams. Each telegram starts with sync, DLE and STX, carries
 * a big-endian 4-byte address and 4-byte type, then a payload, DLE ETX and a CRC; data bytes equal
 * to 0x10 are doubled before sending and undoubled on receipt. On its first call after InitDriver,
 * UpdateItem splits the registered items into request groups per serial number, sends one telegram
 * per group, waits in ReceiveResponse and spreads the decoded values back into the variables; the
 * semicolon-text read type is parsed as a list instead. WriteItem builds a set-point telegram and
 * sends it three times without reading a reply. The 128-byte read and write buffers are reused by
 * every call, so calls must not overlap, and the channel and registered items must be assigned
 * before polling starts.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Diehl
{
    /// <summary>
    /// Драйвер для Diehl Platinum SE/SL.
    /// </summary>
    public class DiehlDriver : IClientUpdatesDriver
    {
        /// <summary>
        /// These interface members adapt the synchronous driver: there is nothing to cancel, the
        /// async wrappers run UpdateItem and WriteItem inline and return completed tasks, and
        /// persistence goes through SaveToXML and LoadFromXML.
        /// </summary>
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new DiehlDriverParameters();
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public string DefaultName => "diehlDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// Канал обмена.
        /// </summary>
        private IClientDataUpdateChannel m_ClientChannel = null;

        /// <summary>
        /// Список зарегистрированных тегов (атрибутов).
        /// </summary>
        private UpdaterItemsList m_RegisteredItems = null;

        /// <summary>
        /// Supplies ReceiveTimeout, which ReceiveResponse compares with elapsed milliseconds;
        /// SaveToXML and LoadFromXML persist it.
        /// </summary>
        private DiehlDriverParameters m_DriverParameters = null;

        /// <summary>
        /// Set by InitDriver and cleared by the first UpdateItem after grouping, so request groups
        /// are rebuilt only after another InitDriver; a later RegisterData alone does not regroup.
        /// </summary>
        private bool m_FirstRun;
        
        /// <summary>
        /// Словарь групп запросов.
        /// </summary>
        private Dictionary<uint, CommunicationVariable[][]> m_StandardGroups =
            new Dictionary<uint, CommunicationVariable[][]>();

        /// <summary>
        /// Буфер для приема данных.
        /// </summary>
        private byte[] m_ReadBuffer = new byte[128];

        /// <summary>
        /// Буфер для передачи данных.
        /// </summary>
        private byte[] m_WriteBuffer = new byte[128];

        /// <summary>
        /// Its decimal separator is set to "." in InitDriver so that numbers in the text response
        /// parse the same under any current culture.
        /// </summary>
        private NumberFormatInfo m_FormatInfo = new NumberFormatInfo();

        /// <summary>
        /// GUID драйвера.
        /// </summary>
        public static readonly Guid DriverGUID = new Guid("c060a243-7ff7-4b66-950e-949cbd42e6b3");

        /// <summary>
        /// Same value as the static DriverGUID and TypeId.
        /// </summary>
        public Guid DriverGuid
        {
            get { return DriverGUID; }
        }

        #region Public methods

        /// <summary>
        /// Default parameters exist from construction, so SaveToXML and ReceiveResponse have a
        /// timeout before any LoadFromXML.
        /// </summary>
        public DiehlDriver()
        {
            m_DriverParameters = new DiehlDriverParameters();
        }

        /// <summary>
        /// Записывает значение тэга в канал связи (ограничение мощности или cosphi).
        /// Параметр itemToWrite содержит ссылку на тэг.
        /// </summary>
        /// <param name="itemToWrite"> Содержит данные для записи </param>
        /// <returns> true, если телеграмма отправлена </returns>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            // The outer catch turns any exception, including a bad parameter cast or an
            // out-of-range cos phi from BuildCosPhiTelegram, into an error event and a false
            // result.
            try
            {
                //Открываем канал, если он закрыт
                try
                {
                    // The channel is reopened lazily; ClearInput discards stale bytes so the next
                    // ReceiveResponse starts at a fresh sync byte.
                    if (m_ClientChannel.Opened == false)
                    {
                        m_ClientChannel.Open();
                        m_ClientChannel.ClearInput();
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                string.Format("UpdateItem: Channel reopened.")));
                        }
                    }
                }
                catch (ClientDataUpdateChannelException e)
                {
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                            string.Format("WriteItem: Channel open error. {0}", e.Message)));
                    }

                    // Input is cleared here only when a handler is attached; either way the write
                    // is abandoned with false.
                    if (OnCommunicationError != null)
                    {
                        m_ClientChannel.ClearInput();
                        OnCommunicationError(this, itemToWrite);
                    }

                    return false;
                }

                DiehlAddress addr = (DiehlAddress)itemToWrite.CommVariable.CommunicationParameters;
                RuntimeValueAttributes attribs;
                double written_value;
                int length;

                // Only the two set-point types send anything; an item of any other communication
                // type falls through and still returns true.
                switch (((DiehlAddress)itemToWrite.CommVariable.CommunicationParameters).CommunicationType)
                {
                    case CommunicationType.WritePowerLimit:

                        //Получаем значение мощности
                        written_value = itemToWrite.CommVariable.GetDouble(ValueSelection.UpdateValue, out attribs,
                            ValueTransformation.StructureValue);


                        //Заполняем буфер записи
                        length = BuildPowerLimitTelegram((int)written_value);

                        //Отправляем телеграмму 3 раза
                        m_ClientChannel.Write(m_WriteBuffer, 0, length);
                        // No reply is read, so true means only that three writes returned without
                        // throwing; the two 500 ms pauses block the caller for about one second
                        // per write.
                        Thread.Sleep(500);
                        m_ClientChannel.Write(m_WriteBuffer, 0, length);
                        Thread.Sleep(500);
                        m_ClientChannel.Write(m_WriteBuffer, 0, length);

                        break;

                    // Same path as the power limit, but the double value is passed on unrounded so
                    // BuildCosPhiTelegram can convert it to an angle.
                    case CommunicationType.WriteCosPhi:
                        
                        //Получаем значение cosphi
                        written_value = itemToWrite.CommVariable.GetDouble(ValueSelection.UpdateValue, out attribs,
                            ValueTransformation.StructureValue);

                        //Заполняем буфер записи
                        length = BuildCosPhiTelegram(written_value);

                        //Отправляем телеграмму 3 раза
                        m_ClientChannel.Write(m_WriteBuffer, 0, length);
                        Thread.Sleep(500);
                        m_ClientChannel.Write(m_WriteBuffer, 0, length);
                        Thread.Sleep(500);
                        m_ClientChannel.Write(m_WriteBuffer, 0, length);

                        break;
                }

                return true;
            }
            catch (Exception e)
            {
                // This message is sent whether or not the port monitor is active.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + e.Message));
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToWrite);
                }
            }

            return false;
        }

        /// <summary>
        /// Set-point items are mirrored locally, every other item triggers a read of its whole
        /// inverter; results go into variables through the response parsers, and a failed open or
        /// response raises OnCommunicationError for the item that triggered the poll.
        /// </summary>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            try
            {
                //Открываем канал, если он закрыт
                try
                {
                    if (m_ClientChannel.Opened == false)
                    {
                        m_ClientChannel.Open();
                        m_ClientChannel.ClearInput();
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                string.Format("UpdateItem: Channel reopened.")));
                        }
                    }
                }
                catch (ClientDataUpdateChannelException e)
                {
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                            string.Format("UpdateItem: Channel open error. {0}", e.Message)));
                    }

                    if (OnCommunicationError != null)
                    {
                        m_ClientChannel.ClearInput();
                        OnCommunicationError(this, itemToUpdate);
                    }

                    return;
                }


                /** ИСХОДЯЩИЕ: ПРОВЕРЯЕМ ПРИНАДЛЕЖНОСТЬ К КОМАНДАМ **/

                DiehlAddress adr = itemToUpdate.CommVariable.CommunicationParameters as DiehlAddress;
                // Set-point items are never polled: the last update value is copied to the current
                // value with its attributes, so the tag shows the last commanded set-point.
                if (adr.CommunicationType == CommunicationType.WritePowerLimit)
                {
                    RuntimeValueAttributes srcve_attr;
                    object value = itemToUpdate.CommVariable.GetValue(ValueSelection.UpdateValue, out srcve_attr, ValueTransformation.None);
                    itemToUpdate.CommVariable.SetValue(ValueSelection.Value, value, srcve_attr, ValueTransformation.None);

                    return;
                }
                if (adr.CommunicationType == CommunicationType.WriteCosPhi)
                {
                    RuntimeValueAttributes srcve_attr;
                    object value = itemToUpdate.CommVariable.GetValue(ValueSelection.UpdateValue, out srcve_attr, ValueTransformation.None);
                    itemToUpdate.CommVariable.SetValue(ValueSelection.Value, value, srcve_attr, ValueTransformation.None);

                    return;
                }



                /** ВХОДЯЩИЕ **/
                if (m_FirstRun)
                {
                    // Grouping waits for the first poll so it sees the registered items; a
                    // non-address parameter leaves adr null and the resulting exception goes to
                    // the outer catch.
                    PrecalculateGroups();
                    m_FirstRun = false;
                }

                //Easy Connect
                if (adr.CommunicationType == CommunicationType.EasyConnect)
                {

                    //Заполняем буфер запроса
                    int length = BuildReadTelegramEasyConnect(adr);
                    // The text request asks for one object type; its reply fills every registered
                    // item of that serial number and object type, not only itemToUpdate.
                    m_ClientChannel.Write(m_WriteBuffer, 0, length);

                    int responseLength = 0;

                    if (ReceiveResponse(out responseLength))
                    {
                        UpdateValuesFromEasyConnectResponse(adr.SerialNumber, adr.ObjectType, responseLength);
                    }
                    else
                    {
                        // The error is reported for the item that triggered the poll, and no value
                        // is changed.
                        if (OnCommunicationError != null)
                        {
                            OnCommunicationError(this, itemToUpdate);
                        }
                        return;
                    }
                }

                //Стандартные запросы
                if (((DiehlAddress)itemToUpdate.CommVariable.CommunicationParameters).CommunicationType ==
                    CommunicationType.Standard)
                {

                    //Получаем массив групп запросов
                    CommunicationVariable[][] groups = m_StandardGroups[adr.SerialNumber];

                    //Выполняем все группы запросов
                    for (int i = 0; i < groups.GetLength(0); i++)
                    {
                        //Заполняем буфер запроса
                        int length = BuildReadTelegram(adr.SerialNumber, groups[i]);
                        // Groups run one request and one reply at a time. A serial number missing
                        // from m_StandardGroups, for example one registered after grouping, makes
                        // the lookup throw KeyNotFoundException, which the outer catch reports.
                        m_ClientChannel.Write(m_WriteBuffer, 0, length);

                        int responseLength = 0;

                        // The first failed group stops the loop; groups already answered keep
                        // their new values and later groups keep their old ones.
                        if (ReceiveResponse(out responseLength))
                        {
                            UpdateValuesFromStandardResponse(groups[i]);
                        }
                        else
                        {
                            if (OnCommunicationError != null)
                            {
                                OnCommunicationError(this, itemToUpdate);
                            }
                            return;
                        }
                    } //конец цикла по группам запросов
                }
            }
            catch (Exception e)
            {
                // The exception text is sent whether or not the port monitor is active.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Exception: " + e.Message));
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
            }
        }

        /// <summary>
        /// Resets m_FirstRun so the next UpdateItem regroups the registered items, and fixes the
        /// decimal separator used by the text parser.
        /// </summary>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                if (m_DriverParameters == null)
                {
                    m_DriverParameters = new DiehlDriverParameters();
                }

                m_FormatInfo.NumberDecimalSeparator = ".";

                m_FirstRun = true;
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
        /// For the CommVariable relation, returns every registered item with the same serial number
        /// as item, of any communication type and including item itself; any other relation gives
        /// an empty array. RegisterData must have been called first.
        /// </summary>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            //перечень связанных элементов для обновления после обновления item
            List<UpdaterItem> result = new List<UpdaterItem>();
            DiehlAddress addr, current_addr;
            int i;

            switch (relation)
            {
                //если обновляем один из регистров данных, обновляем остальные регистры данных этого инвертора
                case ItemRelation.CommVariable:
                    addr = item.CommVariable.CommunicationParameters as DiehlAddress;
                    for (i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        current_addr = m_RegisteredItems[i].CommVariable.CommunicationParameters as DiehlAddress;
                        // Only serial numbers are compared, so one poll of an inverter covers both
                        // its register items and its set-point items.
                        if (current_addr.SerialNumber == addr.SerialNumber)
                        {
                            result.Add(m_RegisteredItems[i]);
                        }
                    }
                    break;
            }

            return result.ToArray();
        }

        /// <summary>
        /// Сохраняет список зарегистрированных атрибутов.
        /// </summary>
        public void RegisterData(UpdaterItemsList items_list)
        {
            // Request groups built from this list are refreshed only on the first UpdateItem after
            // the next InitDriver.
            m_RegisteredItems = items_list;
        }

        /// <summary>
        /// Специальные функции. 
        /// </summary>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            // No special functions exist; the output is always null.
            out_params = null;
        }

        /// <summary>
        /// Останавливает драйвер, закрывая канал.
        /// </summary>
        public void StopDriver()
        {
            // Only closes the channel; the next UpdateItem or WriteItem reopens it.
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }


        /// <summary>
        /// Raised with the affected item on a failed open, failed response or exception, and with
        /// null from InitDriver.
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;


        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
            {
                // A fresh variable gets a default address, which
                // LoadCommunicationParametersFromXML later replaces.
                variable.CommunicationParameters = new DiehlAddress();
            }
        }

        public void SaveToXML(XmlWriter writer)
        {
            if (m_DriverParameters == null)
            {
                m_DriverParameters = new DiehlDriverParameters();
            }

            // These element names must match the cases in LoadFromXML for the values to survive a
            // round trip.
            writer.WriteElementString("ReceiveTimeout", XmlConvert.ToString(m_DriverParameters.ReceiveTimeout));
            writer.WriteElementString("PauseBetweenRequests",
                XmlConvert.ToString(m_DriverParameters.PauseBetweenRequests));
        }

        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // A channel that does not implement the client interface is stored as null.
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
                // Parameters of any other type are stored as null.
                m_DriverParameters = value as DiehlDriverParameters;
            }
        }

        public string DriverDescription
        {
            get
            {
                return @"Diehl - Platinum inverters";
            }
        }

        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Only one channel type, identified by this fixed GUID, is accepted.
            return channel_type_guid == new Guid("2974506A-1C82-4423-ACA9-761A6629E2DE");
        }

        public void LoadFromXML(XmlReader reader)
        {
            // Parameters start from defaults, so a missing or unparsable element keeps its default
            // value.
            m_DriverParameters = new DiehlDriverParameters();

            // Unknown elements are passed over; the loop ends at the closing DriverParams element
            // or when the reader runs out of content.
            while (Auxiliary.ReadAndMoveToContent(reader))
            {        
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    switch (reader.LocalName)
                    {
                        case "ReceiveTimeout":
                            // A value that is not an Int32 is ignored without an error, leaving
                            // the default.
                            try { m_DriverParameters.ReceiveTimeout = XmlConvert.ToInt32(reader.ReadString()); }
                            catch { }
                            break;
                        case "PauseBetweenRequests":
                            try { m_DriverParameters.PauseBetweenRequests = XmlConvert.ToInt32(reader.ReadString()); }
                            catch { }
                            break;
                    }
                }
    

                // Stopping at the closing DriverParams tag keeps the reader from consuming content
                // that follows the driver block.
                if (reader.LocalName == "DriverParams" && reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
        }

        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, XmlReader comm_params_reader)
        {
            DiehlAddress addr = new DiehlAddress();
            // The address object reads its own fields from the reader.
            addr.LoadCommunicationParametersFromXML(comm_params_reader);

            variable.CommunicationParameters = addr;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Формирует телеграмму для записи новой мощности
        /// </summary>
        /// <param name="value">Требуемая мощность, %</param>
        /// <returns>Текущий размер буфера записи</returns>
        private int BuildPowerLimitTelegram(int value)
        {
            // Layout before escaping: bytes 0-2 header, 3-6 address, 7-10 telegram type, 11
            // opcode, 12-20 object and its data, 21-22 DLE ETX, 23-24 CRC, giving 25 bytes.
            m_WriteBuffer[0] = 0x16; //sync
            m_WriteBuffer[1] = 0x10; //DLE
            m_WriteBuffer[2] = 0x02; //STX

            DiehlHelpers.SetUInt32ToBufferBE(0xfffffffd, m_WriteBuffer, 3); //Адрес
            DiehlHelpers.SetUInt32ToBufferBE(0x430D3003, m_WriteBuffer, 7); //Тип телеграммы

            m_WriteBuffer[11] = 0xD6; //Код операции
            m_WriteBuffer[12] = 0x00; //Длина объекта
            
            // The value 100 selects a different pair of bytes at 14 and 15 than every other
            // percentage.
            if (value == 100)
            {
                m_WriteBuffer[13] = 0x02;
                m_WriteBuffer[14] = 0x00;
                m_WriteBuffer[15] = 0x00; //100 - без ограничения
            }
            else
            {
                m_WriteBuffer[13] = 0x02;
                m_WriteBuffer[14] = 0x02;
                m_WriteBuffer[15] = 0x58;
            }

            // Only the low byte of the percentage is sent, so 300 would go out as 44.
            m_WriteBuffer[16] = (byte)value; //Требуемая мощность %

            DiehlHelpers.SetUInt32ToBufferBE(0x00000000, m_WriteBuffer, 17); //Время восстановления . 0 - бессрочное
            m_WriteBuffer[21] = 0x10; //DLE
            m_WriteBuffer[22] = 0x03; //ETX

            //Считаем контрольную сумму
            ushort crc = CalculateCrc(m_WriteBuffer, 3, 18);
            DiehlHelpers.SetUInt16ToBufferBE(crc, m_WriteBuffer, 23);

            int response_length = 25;
            // Each 0x10 in bytes 3 to 20 grows the telegram by one byte, so the returned length is
            // 25 or more.
            EscapeDLE(m_WriteBuffer, ref response_length);

            return response_length;
        }

        /// <summary>
        /// Формирует телеграмму для записи cosphi
        /// </summary>
        /// <param name="value">Значение cosphi</param>
        /// <returns>Текущий размер буфера записи</returns>
        private int BuildCosPhiTelegram(double value)
        {
            // cos phi becomes the phase angle in hundredths of a degree: 0.9 gives acos 25.8419
            // degrees, so 2584, and -0.9 gives -2584. A magnitude above 1 makes Acos return NaN
            // and triggers the exception below.
            double phi = Math.Round(Math.Acos(Math.Abs(value)) * (180.0 / Math.PI) * 100.0, 0, MidpointRounding.AwayFromZero);
            if (value < 0)
            {
                phi = phi * (-1.0);
            }

            if (double.IsNaN(phi) || double.IsInfinity(phi))
            {
                // WriteItem catches this exception, reports it and returns false without sending.
                throw new ArgumentException(string.Format("Unexpected cosphi value {0}", value));
            }
            m_WriteBuffer[0] = 0x16; //sync
            m_WriteBuffer[1] = 0x10; //DLE
            m_WriteBuffer[2] = 0x02; //STX

            DiehlHelpers.SetUInt32ToBufferBE(0xfffffffd, m_WriteBuffer, 3); //Адрес
            DiehlHelpers.SetUInt32ToBufferBE(0x430D3003, m_WriteBuffer, 7); //Тип телеграммы

            m_WriteBuffer[11] = 0x4E; //Код операции
            m_WriteBuffer[12] = 0x00; //Длина объекта
            m_WriteBuffer[13] = 0x02; //Тип объекта ComHlM
            m_WriteBuffer[14] = 0x00; //ComHlM.IOM
            m_WriteBuffer[15] = 0x02; //id 0058
            m_WriteBuffer[16] = 0x58;
            m_WriteBuffer[17] = 0x00; //Offset

            // Bytes 18-19 hold the angle in hundredths of a degree, the same scale
            // UpdateValuesFromStandardResponse divides by 100.
            DiehlHelpers.SetUInt16ToBufferBE((ushort)phi, m_WriteBuffer, 18); //Required shift phase angle

            m_WriteBuffer[20] = 0x00; //Время восстановления . 0 - бессрочное
            m_WriteBuffer[21] = 0x00;
            m_WriteBuffer[22] = 0x10; //DLE
            m_WriteBuffer[23] = 0x03; //ETX

            //Считаем контрольную сумму
            ushort crc = CalculateCrc(m_WriteBuffer, 3, 19);
            DiehlHelpers.SetUInt16ToBufferBE(crc, m_WriteBuffer, 24);

            int response_length = 26;
            EscapeDLE(m_WriteBuffer, ref response_length);

            return response_length;
        }

        /// <summary>
        /// Заполняет буфер для стандартного запроса
        /// </summary>
        /// <param name="serialNumber">Серийный номер инвертора</param>
        /// <param name="commVars">Группа запрашиваемых регистров</param>
        /// <returns>Текущий размер буфера записи</returns>
        private int BuildReadTelegram(uint serialNumber, CommunicationVariable[] commVars)
        {
            // Each variable takes a 2-byte object type from offset 13. With 3 variables the object
            // types fill bytes 13-18, DLE ETX 19-20 and the CRC 21-22, so 23 bytes go to
            // EscapeDLE.
            m_WriteBuffer[0] = 0x16; //sync
            m_WriteBuffer[1] = 0x10; //DLE
            m_WriteBuffer[2] = 0x02; //STX

            DiehlHelpers.SetUInt32ToBufferBE(serialNumber, m_WriteBuffer, 3); //Address
            DiehlHelpers.SetUInt32ToBufferBE(0x430B0C15, m_WriteBuffer, 7); //Тип телеграммы

            //Формирование запроса
            m_WriteBuffer[11] = 0xF2; //Function code
            m_WriteBuffer[12] = 0x00; //Channel

            for (int i = 0; i < commVars.Length; i++)
            {
                // A variable whose CommunicationBlock has its low bit set writes no object type,
                // yet its two-byte slot still counts in the length and the CRC.
                if (((int)commVars[i].CommunicationBlock & 0x1) != 1)
                {
                    DiehlAddress addr = (DiehlAddress)commVars[i].CommunicationParameters;
                    DiehlHelpers.SetUInt16ToBufferBE((ushort) addr.ObjectType, m_WriteBuffer, (i*2 + 13));
                }
            }
            int request_index = commVars.Length * 2 + 13;
            m_WriteBuffer[request_index++] = 0x10; //DLE
            m_WriteBuffer[request_index++] = 0x03; //ETX
            // The CRC spans 2n+10 bytes from offset 3, ending just before DLE ETX.
            ushort crc = CalculateCrc(m_WriteBuffer, 3, commVars.Length * 2 + 10);
            // The helper returns the number of bytes it wrote, which moves request_index past the
            // CRC.
            request_index += DiehlHelpers.SetUInt16ToBufferBE(crc, m_WriteBuffer, request_index);

            EscapeDLE(m_WriteBuffer, ref request_index); //Escape DLE

            return request_index;
        }

        /// <summary>
        /// Asks for one object type at a fixed 19 bytes before escaping: CRC over bytes 3-14, DLE
        /// ETX at 15-16, CRC at 17-18.
        /// </summary>
        private int BuildReadTelegramEasyConnect(DiehlAddress address)
        {
            m_WriteBuffer[0] = 0x16; //sync
            m_WriteBuffer[1] = 0x10; //DLE
            m_WriteBuffer[2] = 0x02; //STX

            DiehlHelpers.SetUInt32ToBufferBE(address.SerialNumber, m_WriteBuffer, 3); //Address
            DiehlHelpers.SetUInt32ToBufferBE(0x430B0C15, m_WriteBuffer, 7); //Тип телеграммы

            //Формирование запроса
            m_WriteBuffer[11] = 0xF2; //Function code
            m_WriteBuffer[12] = 0x00; //Channel

            DiehlHelpers.SetUInt16ToBufferBE((ushort)address.ObjectType, m_WriteBuffer, 13);

            m_WriteBuffer[15] = 0x10; //DLE
            m_WriteBuffer[16] = 0x03; //ETX
            ushort crc = CalculateCrc(m_WriteBuffer, 3, 12);
            DiehlHelpers.SetUInt16ToBufferBE(crc, m_WriteBuffer, 17);

            int length = 19;
            EscapeDLE(m_WriteBuffer, ref length); //Escape DLE
            return length;
        }

        /// <summary>
        /// Добавляет 0x10 после 0x10 при передаче данных.
        /// </summary>
        /// <param name="buffer"> стандартный, "обычный" буфер для записи </param>
        /// <param name="length">Длина сообщения</param>
        private void EscapeDLE(byte[] buffer, ref int length)
        {
            // Scans from the address byte up to, but not into, the final DLE ETX and the two CRC
            // bytes, so those four are never doubled. The bound is recomputed as length grows.
            for (int i = 3; i < Math.Min(length - 4, buffer.Length - 1); )
            {
                if (buffer[i] == 0x10 /* DLE */)
                {
                    // The rest of the telegram is shifted right by one while a second 0x10 is put
                    // after the first; with 25 bytes and one 0x10 at index 16 the result is 26
                    // bytes.
                    byte cur = buffer[i + 1];

                    buffer[i + 1] = 0x10;

                    length++;
                    for (int j = i + 2; j < Math.Min(length, buffer.Length - 1); j++)
                    {
                        byte tmp = buffer[j];
                        buffer[j] = cur;
                        cur = tmp;
                    }

                    // Skipping both copies keeps the inserted 0x10 from being doubled again.
                    i = i + 2;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Поиск и исключение двойных байтов 0x10. Внутри пакета байт 0x10 в данных передается удвоенным,
        /// т.к. протокол не текстовый - надо отделять данные от команд. Поэтому двойные DLE убираются 
        /// </summary>
        /// <param name="buffer"> Буфер ответа </param>
        /// <param name="length">Длина только что принятого ответа</param>
        private void RemoveDoubleDLE(byte[] buffer, ref int length)
        {
            // Each pair of 0x10 loses its second byte as the tail shifts left; the scan then moves
            // past the kept byte, so a run of four becomes two. The header's 0x10 0x02 and the
            // closing 0x10 0x03 are left alone.
            for (int i = 0; i < length - 3 && i + 1 < buffer.Length; i++)
            {
                if (buffer[i] == 0x10 /* DLE */ && buffer[i + 1] == 0x10)
                {
                    for (int j = i + 1; j < Math.Min(length, buffer.Length - 1); j++)
                    {
                        buffer[j] = buffer[j + 1];
                    }
                    
                    length--;
                }
            }
        }

        /// <summary>
        /// Формировние контрольной суммы CRC16
        /// </summary>
        private ushort CalculateCrc(byte[] buffer, int offset, int length)
        {
            // CRC-16 over buffer[offset] to buffer[offset+length-1], processed most significant
            // bit first with polynomial 0x1021, starting at 0xFFFF and inverted at the end.
            ushort crc = 0xFFFF;

            for (int i = offset; i < offset + length; i++)
            {
                crc ^= (ushort) (buffer[i] << 8);

                for (int j = 0; j < 8; j++)
                {
                    crc = ((crc & 0x8000) == 0x8000) ? (ushort) ((crc << 1) ^ 0x1021) : (ushort) (crc << 1);
                }
            }

            return (ushort) (crc ^ 0xFFFF);
        }

        /// <summary>
        /// Проверка контрольной суммы в ответе
        /// </summary>
        /// <param name="responseLength">Длина ответа</param>
        private bool CheckCrc(int responseLength)
        {
            // The received CRC is the last two bytes, big-endian. It is computed over the same
            // span the builders use, bytes 3 to responseLength-5; for a 20-byte reply that is
            // bytes 3 to 15. It must run after RemoveDoubleDLE.
            ushort crc1 = DiehlHelpers.GetUInt16ToBufferBE(m_ReadBuffer, responseLength - 2);
            ushort crc2 = CalculateCrc(m_ReadBuffer, 3, responseLength - 7);

            if (crc1 == crc2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Распределяет регистры данных по группам стандартных запросов.
        /// Группа запросов заполняется до тех пор, пока общий размер регистров данных
        /// не достигнет 64 байт, или пока не достигнут лимит в 32 регистра данных.
        /// </summary>
        private void PrecalculateGroups()
        {
            // Each serial number is grouped once, at its first registered item, by scanning
            // forward from there for its standard items in registration order. A serial with no
            // standard items still gets an entry with zero groups.
            if (m_RegisteredItems == null)
            {
                return;
            }

            m_StandardGroups.Clear();

            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                CommunicationVariable commVar = m_RegisteredItems[i].CommVariable;
                DiehlAddress addr = (DiehlAddress)commVar.CommunicationParameters;

                int curGroupLength = 0;
                int curVarCount = 0;

                // The ContainsKey test ensures later items of an already-grouped serial number are
                // skipped.
                if (!m_StandardGroups.ContainsKey(addr.SerialNumber))
                {
                    //Список текущих групп запросов
                    List<List<CommunicationVariable>> lstVars = new List<List<CommunicationVariable>>();

                    //Текущая группа запросов
                    List<CommunicationVariable> curGroup = new List<CommunicationVariable>();

                    for (int j = i; j < m_RegisteredItems.Count; j++)
                    {
                        CommunicationVariable commVar2 = m_RegisteredItems[j].CommVariable;
                        DiehlAddress addr2 = (DiehlAddress)commVar2.CommunicationParameters;

                        if ((addr2.SerialNumber == addr.SerialNumber) && (addr2.CommunicationType == CommunicationType.Standard))
                        {
                            //Учитываем только стандартные регистры (есть еще Easy Connect)

                            //проверка на кол-во регистров и длину ответа (с учетом ID объекта)
                            if ((curVarCount + 2 >= 64) || (curGroupLength + addr2.DataLength >= 64))
                            {
                                curVarCount = 0;
                                curGroupLength = 0;

                                lstVars.Add(curGroup);

                                curGroup = new List<CommunicationVariable>();
                            }

                            curGroup.Add(commVar2);
                            curVarCount += 2;
                            curGroupLength += addr2.DataLength;
                        }
                    }

                    // The last, partly filled group is kept; an empty one is dropped.
                    if (curGroup.Count > 0)
                    {
                        lstVars.Add(curGroup);
                    }

                    CommunicationVariable[][] vars2 = new CommunicationVariable[lstVars.Count][];
                    for (int j = 0; j < vars2.GetLength(0); j++)
                    {
                        vars2[j] = lstVars[j].ToArray();
                    }
                    m_StandardGroups.Add(addr.SerialNumber, vars2);
                }
            }
        }

        #region Чтение ответа

        /// <summary>
        /// Осуществляет попытку чтения ответа от инвертора.
        /// Сначала проверяет признак ответа - 0x16 0x10 0x02, затем дожидается DLE ETX,
        /// удаляет двойные DLE и проверяет CRC.
        /// </summary>
        /// <param name="responseLength">Длина ответа</param>
        /// <returns></returns>
        private bool ReceiveResponse(out int responseLength)
        {
            // Bytes are read one at a time into m_ReadBuffer at offset responseLength; an empty
            // read sleeps 30 ms. The timeout counts from the start of the call, not from the last
            // byte received.
            responseLength = 0;
            DateTime start_time = DateTime.UtcNow;

            bool received = false;
            do
            {
                if ((DateTime.UtcNow - start_time).TotalMilliseconds > m_DriverParameters.ReceiveTimeout)
                {
                    // Таймаут приема ответа
                    if (m_ClientChannel.PortMonitorActive)
                    {
                        m_ClientChannel.LaunchDataTransmissionEvent(
                            new TransmittedDataDescription("Error: Response timeout"));
                    }

                    return false;
                }

                //Получить ответ
                int recv = m_ClientChannel.Read(m_ReadBuffer, responseLength, 1);
                if (recv == 0)
                {
                    Thread.Sleep(30);
                }

                responseLength += recv;

                // Once three bytes have arrived, anything other than sync, DLE and STX clears the
                // input and fails at once instead of waiting for the timeout.
                if (responseLength >= 3)
                {
                    //Проверяем первые 3 байта
                    if (!((m_ReadBuffer[0] == 0x16) &&
                          (m_ReadBuffer[1] == 0x10) &&
                          (m_ReadBuffer[2] == 0x02)))
                    {
                        if (m_ClientChannel.PortMonitorActive)
                        {
                            m_ClientChannel.LaunchDataTransmissionEvent(
                                new TransmittedDataDescription(
                                    "Error: Receive timeout. Calling ClearInput()"));
                        }

                        m_ClientChannel.ClearInput();
                        return false;
                    }
                }

                //Проверка "DLE ETX"
                if (responseLength >= 17)
                {
                    //Пришел DLE ETX
                    if ((m_ReadBuffer[responseLength - 3] == 0x03) && (m_ReadBuffer[responseLength - 4] == 0x10))
                    {
                        //Теперь нам нужно проверить полноту принятого сообщения
                        int dle = 0;
                        // Counts the 0x10 bytes just before the final DLE, stopping at index 4. An
                        // odd count means that DLE is part of an escaped pair: data ending 0x10
                        // 0x10 0x03 has one DLE before the marker, so reading continues.
                        for (int i = responseLength - 5; i > 3; i--)
                        {
                            if (m_ReadBuffer[i] != 0x10)
                            {
                                break;
                            }

                            dle++;
                        }

                        //Четное число идущих подряд байтов DLE
                        received = (dle%2 == 0);

                        // The result is reported whether or not the port monitor is active.
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                            String.Format("Response validated: {0}", received)));
                    }
                }
            } while (!received);


            //Удаляем двойной байт DLE перед сличением CRC
            RemoveDoubleDLE(m_ReadBuffer, ref responseLength);

            //Проверяем CRC
            if (CheckCrc(responseLength))
            {
                return true;
            }
            if (m_ClientChannel.PortMonitorActive)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: Bad CRC"));
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Обновляет значения регистров данных, основываясь на ответе от устройства.
        /// Здесь производится преобразование каждого регистра данных с учетом знака и коэффициента.
        /// </summary>
        /// <param name="commVars"></param>
        private void UpdateValuesFromStandardResponse(CommunicationVariable[] commVars)
        {
            // Values start at offset 13 and follow one another in group order, each DataLength
            // bytes long, so the reply must list them in the order BuildReadTelegram asked for
            // them.
            int pos = 13;
            for (int i = 0; i < commVars.Length; i++)
            {
                DiehlAddress addr = commVars[i].CommunicationParameters as DiehlAddress;
                // Variables with the low bit of CommunicationBlock set are skipped and take no
                // bytes from the reply.
                if (((int)commVars[i].CommunicationBlock & 0x1) != 1)
                {
                    double temp = DiehlHelpers.GetValueFromBuffer(m_ReadBuffer, pos, addr.DataLength,
                                                                                addr.K, addr.Signed);
                    // The angle is taken as hundredths of a degree, the reverse of
                    // BuildCosPhiTelegram: 2584 gives cos 25.84 degrees, about 0.9000, rounded to
                    // 0.9, and -2584 gives -0.9.
                    if (addr.ObjectType == ObjectType.PhaseShiftAngle)
                    {
                        //Сдвиг фаз записан как угол (-90 до +90), а нам нужно значение cosphi
                        temp = Math.Cos(temp / 100.0 * (Math.PI / 180.0)) * (temp < 0 ? -1.0 : 1.0);
                        temp = Math.Round(temp, 2, MidpointRounding.AwayFromZero);
                    }

                    commVars[i].SetDoubleValue(ValueSelection.Value, temp,
                        RuntimeValueAttributes.NowAndGood, ValueTransformation.AddScaling1);
                    pos += addr.DataLength;
                }
            }
        }

        private void UpdateValuesFromEasyConnectResponse(uint serialNumber, ObjectType objectType,
            int length)
        {
            // The ASCII text runs from offset 13 up to the final DLE ETX, leaving out 13 leading
            // and 4 trailing bytes; a 30-byte reply gives 13 characters.
            string inputString = Encoding.ASCII.GetString(m_ReadBuffer, 13, length - 17);

            // Fields are numbered from zero in the order they appear, and each item picks its
            // field by DataOrder.
            string[] values = inputString.Split(';');

            for (int i = 0; i < m_RegisteredItems.Count; i++)
            {
                CommunicationVariable commVar = m_RegisteredItems[i].CommVariable;
                DiehlAddress addr = (DiehlAddress)commVar.CommunicationParameters;

                if (addr.CommunicationType == CommunicationType.EasyConnect)
                {
                    if (((DiehlAddress)commVar.CommunicationParameters).ObjectType == objectType 
                        && ((DiehlAddress)commVar.CommunicationParameters).SerialNumber == serialNumber)
                    {
                        // An item whose field is absent keeps its previous value and quality.
                        if (addr.DataOrder >= values.Length)
                        {
                            //В ответе нет значения с таким порядковым номером
                            continue;
                        }
                        
                        if (addr.DataType == DataType.NUMBER)
                        {
                            // A field that is not a number throws FormatException, which
                            // UpdateItem's catch reports; items after it in the list are then left
                            // unchanged.
                            double value = Convert.ToDouble(values[addr.DataOrder], m_FormatInfo);

                            commVar.SetDoubleValue(ValueSelection.Value, value, 
                                RuntimeValueAttributes.NowAndGood, ValueTransformation.AddScaling1);
                        }

                        if (addr.DataType == DataType.STRING)
                        {
                            // Text fields are stored exactly as received, without trimming.
                            commVar.SetStringValue(ValueSelection.Value, values[addr.DataOrder],
                                RuntimeValueAttributes.NowAndGood, ValueTransformation.AddScaling1);    
                        }
                        
                    }
                }
            }
        }

        #endregion
    }
}

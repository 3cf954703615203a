using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Threading;

/// <summary>
/// Приемо-передающие каналы передачи данных, 
///     поддерживаемые драйвером Solutronic
/// </summary>
[Flags]
public enum SolutronicChannelAction
{
    /// <summary> Запись параметров </summary>
    Write = 0x8000,
    /// <summary> Чтение параметров </summary>
    Read = 0x4000,
    /// <summary> Признак "master" для протоколирования </summary>
    MasterBit = 0x2000,
    /// <summary> Ответ содержит ошибку </summary>
    Error = 0x1000,
    /// <summary> Ответ содержит параметры файловой передачи </summary>
    FileTtransfer = 0x0800,
    /// <summary> Параметр VDEW outside de protocol definition </summary>
    VDEW = 0x0400,
    /// <summary> Empty </summary>
    Empty = 0x0000
}

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic
{
    /// <summary>
    /// Драйвер протокола Solutronic
    /// </summary>
    public class SolutronicDriver : IClientUpdatesDriver
    {
        public void CancelAllAsyncOperations() { }
        public bool SupportsAsync => false;
        public System.Threading.Tasks.Task UpdateItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_update) { UpdateItem(item_to_update); return System.Threading.Tasks.Task.FromResult(true); }
        public System.Threading.Tasks.Task<bool> WriteItemAsync(RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.UpdaterItem item_to_write) => System.Threading.Tasks.Task.FromResult(WriteItem(item_to_write));
        public RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.IDriverParameters CreateDriverParameters() => new SolutronicDriverParameters();
        public string DefaultName => "solutronicDriver";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadFromXML);
        public System.Guid TypeId => DriverGUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveToXML);
        /// <summary>
        /// The length of Solutronic telegram
        /// </summary>
        public const int SolutronicTelegramLength = 13;
        /// <summary>
        /// Driver GUID
        /// </summary>
        public static readonly System.Guid DriverGUID = new Guid("e979d833-412c-45cd-b4f2-7797907a921a");

        /// <summary>
        /// Параметры драйвера
        /// </summary>
        private SolutronicDriverParameters m_DriverParameters;

        #region Переменные драйвера

        /// <summary>
        /// Буфер приема сообщений
        /// </summary>
        public byte[] m_ReadBuffer = new byte[300];
        /// <summary>
        /// Буфер передачи сообщений
        /// </summary>
        public byte[] m_WriteBuffer = new byte[300];

        /// <summary>
        /// Канал для обмена данными
        /// </summary>
        private IClientDataUpdateChannel m_ClientChannel;

        /// <summary>
        /// Список всех регистрированных переменных
        /// </summary>
        private UpdaterItemsList m_RegisteredItems;

        #endregion Переменные драйвера

        /// <summary>
        /// Конструктор
        /// </summary>
        public SolutronicDriver()
        {
            // Created here so DriverParameters and SaveToXML have defaults before any XML is
            // loaded.
            m_DriverParameters = new SolutronicDriverParameters();
        }

        /// <summary>
        /// Выполняет чтение параметра, устанавливает время и качество обновления значения
        /// </summary>
        /// <param name="itemToUpdate">Обновляемый параметр</param>
        public void UpdateItem(UpdaterItem itemToUpdate)
        {
            // Any exception after the channel check is logged and reported through
            // OnCommunicationError, so a failed poll never escapes to the caller.
            try
            {
                // Убедимся, что канал открыт
                try
                {
                    // A closed channel is reopened per poll; stale input is cleared so an old
                    // reply is not taken as the answer to this request.
                    if (!m_ClientChannel.Opened)
                    {
                        m_ClientChannel.Open();
                        m_ClientChannel.ClearInput();
                        m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel reopened.")));
                    }
                }
                catch (ClientDataUpdateChannelException ex)
                {
                    m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Channel open error. {0}", ex.Message)));
                    // The error event is raised when the channel cannot be opened.
                    if (OnCommunicationError != null)
                    {
                        OnCommunicationError(this, itemToUpdate);
                    }
                    return;
                }

                // Адрес параметра
                SolutronicHWAddress adr = itemToUpdate.CommVariable.CommunicationParameters as SolutronicHWAddress;

                // Отправка запроса
                int reqLength = BuildRequest(adr.Address, 0, adr.ParameterNo, SolutronicChannelAction.Read, 0);
                // Each attempt resends the same telegram because the write buffer is not touched
                // between attempts; three attempts with a 1000 ms read timeout each bound a failed
                // poll to roughly three seconds.
                int cycle = 0;
                // 3 попытки
                while (cycle < 3)
                {
                    cycle++;
                    m_ClientChannel.Write(m_WriteBuffer, 0, reqLength);

                    // Получение ответа
                    if (ReceiveResponseTelegram(1000))
                    {
                        // A reply that fails validation counts as a failed attempt and triggers a
                        // resend.
                        if (ParseReadResponse(itemToUpdate.CommVariable))
                        {
                            // SUCCESS
                            return;
                        }
                    }
                }

                // удачное завершение всех итераций - нет успешного ответа
                if (OnCommunicationError != null)
                {
                    // Input is cleared only when a handler is attached, so a late reply can remain
                    // queued otherwise.
                    m_ClientChannel.ClearInput();
                    OnCommunicationError(this, itemToUpdate);
                }
            }
            catch (Exception ex)
            {
                m_ClientChannel.ClearInput();
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("UpdateItem: Unhandled exception {0}", ex.Message)));

                // Ошибка обновления параметра. 
                // Качество и статус не применяются по умолчанию.
                // Время применяется по умолчанию.
                if (OnCommunicationError != null)
                {
                    OnCommunicationError(this, itemToUpdate);
                }
            }
        }

        /// <summary>
        /// Интерпретирует телеграмму, посланную на запрос чтения
        /// В случае успеха устанавливает значение и флаги параметра commVar
        /// </summary>
        /// <param name="commVar">параметр для установки значения</param>
        /// <returns>true при успехе</returns>
        private bool ParseReadResponse(CommunicationVariable commVar)
        {
            ushort destAdr;
            ushort sourceAdr;
            ushort paramNo;
            SolutronicChannelAction channelAction;
            
            double rawVal = 0;
            // Fields are read from m_ReadBuffer, so this is only meaningful right after
            // ReceiveResponseTelegram returned true.
            ParseTelegram(out destAdr, out sourceAdr, out paramNo, out channelAction, out rawVal);

            SolutronicHWAddress adr = commVar.CommunicationParameters as SolutronicHWAddress;

            // destination address must be 0
            if (destAdr != 0)
            {
                // Replies are addressed to the master, which uses address zero in the destination
                // field.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ParseReadResponse: Bad destination address. Expected 0. Got {0}.", 
                                destAdr)));
                return false;
            }

            // source address must be found device's address
            if (sourceAdr != adr.Address)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ParseReadResponse: Bad source address. Expected {0}. Got {1}.",
                                adr.Address, sourceAdr)));
                return false;
            }

            // check error
            if ((channelAction & SolutronicChannelAction.Error) == SolutronicChannelAction.Error)
            {
                // On an error reply the value field holds the device error code, not a reading.
                ParseError((uint)rawVal);
                return false;
            }

            // ParamNo

            if (paramNo != adr.ParameterNo)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ParseReadResponse: Unexpected parameter number. Expected {0}. Got {1}.",
                                adr.ParameterNo, paramNo)));
                return false;
            }

            // Value
            // Это - особые значения
            if (adr.ParameterNo == 84) // Out efficiency
            {
                // The device reports the complement of efficiency; a raw 3 becomes 97.
                commVar.SetInt64Value(ValueSelection.Device, 100 - (int)rawVal,
                                        RuntimeValueAttributes.NowAndGood, ValueTransformation.AsIs);
            }
            else if (adr.ParameterNo == 388 || adr.ParameterNo == SolutronicDriver.SolutronicTelegramLength) // Reactive Power const., Cos
            {
                // Raw value is thousandths away from 1 with the sign kept; raw 50 gives 0.95.
                // The sign of rawVal gives the sign of the result.
                commVar.SetDoubleValue(ValueSelection.Device,
                                        ((rawVal >= 0) ? 1 : -1) * (1000 - Math.Abs(rawVal)) / 1000,
                                        RuntimeValueAttributes.NowAndGood, ValueTransformation.AsIs);
            }

            // Стандартный случай
            else
            {
                commVar.SetInt64Value(ValueSelection.Device, (int)rawVal,
                                        RuntimeValueAttributes.NowAndGood, ValueTransformation.AsIs);
            }

            // SUCCESS
            return true;
        }

        /// <summary>
        /// Checks that a reply echoes the device and parameter just written; returns false on any
        /// mismatch or device error code.
        /// </summary>
        private bool ParseWriteResponse(ushort reqAddress, ushort reqParameterNo)
        {
            ushort destAdr;
            ushort sourceAdr;
            ushort paramNo;
            SolutronicChannelAction channelAction;
            double rawVal;
            ParseTelegram(out destAdr, out sourceAdr, out paramNo, out channelAction, out rawVal);

            // destination address must be the configured source address used for writes
            if (destAdr != m_DriverParameters.SourceAddress)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ParseWriteResponse: Bad destination address. Expected {0}. Got {1}.",
                    m_DriverParameters.SourceAddress, destAdr)));
                return false;
            }

            // source address must be found device's address
            if (sourceAdr != reqAddress)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ParseWriteResponse: Bad source address. Expected {0}. Got {1}.",
                    reqAddress, sourceAdr)));
                return false;
            }

            // ParamNo
            if (paramNo != reqParameterNo)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("ParseWriteResponse: Unexpected parameter number. Expected {0}. Got {1}.",
                        reqParameterNo, paramNo)));
                return false;
            }

            // check error
            if ((channelAction & SolutronicChannelAction.Error) == SolutronicChannelAction.Error)
            {
                ParseError((uint)rawVal);
                return false;
            }

            // SUCCESS
            return true;

        }

        /// <summary>
        /// Receives response telegram
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private bool ReceiveResponseTelegram(int timeout)
        {
            // Считывание ответа
            int bytesRead = m_ClientChannel.ReadBlock(m_ReadBuffer, 0, SolutronicDriver.SolutronicTelegramLength, 
                                                TimeSpan.FromMilliseconds(timeout));

            // 1. Нет ответа
            if (bytesRead == 0)
            {
                // Zero bytes means the device did not answer within the timeout, logged separately
                // from a short reply.
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format(
                                "ReceiveResponseTelegram: Response tinmeout. (No response). Expected {0} bytes.", 
                                SolutronicDriver.SolutronicTelegramLength)));
                return false;
            }

            // 2. Неправильная длина телеграммы
            if (bytesRead != SolutronicDriver.SolutronicTelegramLength)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format(
                                "ReceiveResponseTelegram: Unexpected length of response. Expected {0}. Got {1}.",
                                SolutronicDriver.SolutronicTelegramLength, bytesRead)));

                // Short or long frames are rejected before the STX and ETX checks so index 12 is
                // only trusted on a full frame.
                return false;
            }

            // 3. STX отсутствует
            if (m_ReadBuffer[0] != 0x02)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                "ReceiveResponseTelegram: Missing STX."));
                return false;
            }

            // 4. ETX отсутствует
            if (m_ReadBuffer[12] != 0x03)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(
                                "ReceiveResponseTelegram: Missing ETX."));
                return false;
            }

            // The checksum byte at index 11 is not verified on receive; only framing and length
            // are checked.
            return true;
        }

        /// <summary>
        /// Собирает телеграмму запроса
        /// </summary>
        /// <param name="destAddress">req address</param>
        /// <param name="sourceAddress">our address</param>
        /// <param name="parameterNo"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private int BuildRequest(ushort destAddress, ushort sourceAddress, ushort parameterNo, 
                                SolutronicChannelAction channelAction, uint value)
        {
            // STX
            m_WriteBuffer[0] = 0x02;
            // Destination address
            SetUInt16ToBuffer(m_WriteBuffer, 1, destAddress);
            // Source address
            SetUInt16ToBuffer(m_WriteBuffer, 3, sourceAddress);
            // ParamNo & Action
            ushort ch = (ushort)( (parameterNo & 0x3ff) | (ushort)channelAction);
            // Parameter numbers are limited to 10 bits (0 to 1023); higher bits are lost and the
            // top six bits carry the action flags.
            SetUInt16ToBuffer(m_WriteBuffer, 5, ch);
            // Value
            SetUInt32ToBuffer(m_WriteBuffer, 7, value);
            // CRC
            m_WriteBuffer[11] = CalculateCrc(1, 10, m_WriteBuffer);
            // ETX
            m_WriteBuffer[12] = 0x03;

            // Длина телеграммы
            return SolutronicDriver.SolutronicTelegramLength;
        }

        /// <summary>
        /// Вычисляет CRC
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private byte CalculateCrc(int offset, int length, byte[] buffer)
        {
            // XOR over bytes 1 through 10, that is addresses, parameter word and value, excluding
            // STX, the checksum and ETX.
            byte crc = 0;
            for (int i = offset; i < offset + length; i++)
            {
                crc ^= buffer[i];
            }
            return crc;
        }


        /// <summary>
        /// Интерпретация ответа на запрос
        /// </summary>
        /// <param name="destAddress"></param>
        /// <param name="sourceAddress"></param>
        /// <param name="paramNo"></param>
        /// <param name="channelAction"></param>
        /// <param name="rawValue"></param>
        private void ParseTelegram(out ushort destAddress, out ushort sourceAddress, out ushort parameterNo,
                                                out SolutronicChannelAction channelAction, out double rawValue)
        {
            destAddress = GetUInt16FromBuffer(m_ReadBuffer, 1);
            sourceAddress = GetUInt16FromBuffer(m_ReadBuffer, 3);
            int tmp = GetUInt16FromBuffer(m_ReadBuffer, 5);
            // Splits the 16-bit word the same way BuildRequest packs it: low 10 bits parameter,
            // high 6 bits flags.
            parameterNo = (ushort)(tmp & 0x3ff);
            channelAction = (SolutronicChannelAction)(tmp & 0xfc00);
            rawValue = unchecked((int)GetUInt32FromBuffer(m_ReadBuffer, 7));
        }

        /// <summary>
        /// Разбор ошибки
        /// </summary>
        /// <param name="value"></param>
        private void ParseError(uint value)
        {
            // Codes outside 1 to 11 are logged as "Error: " with no text.
            string errStr = string.Empty;
            switch (value)
            {
                case 1:
                    errStr = "Parameter non-existent (for read and write commands)";
                    break;
                case 2:
                    errStr = "Parameter password-protected (only for write commands)";
                    break;
                case 3:
                    errStr = "Parameter value too large as transferred (higher than maximum) (for write commands only)";
                    break;
                case 4:
                    errStr = "Parameter value too small as transferred (lowerthan minimum) (for write commands only)";
                    break;
                case 5:
                    errStr = "Parameter cannot be changed (i.e. an actual value) (only for write commands)";
                    break;
                case 6:
                    errStr = "Access code 1 (parameter is protected by accesscode 1)";
                    break;
                case 7:
                    errStr = "Access code 2 (parameter is protected by accesscode 2)";
                    break;
                case 8:
                    errStr = "No valid command (for example, neither read norwrite specified)";
                    break;
                case 9:
                    errStr = "Parameter value invalid (e.g. invalid date)";
                    break;
                case 10:
                    errStr = "No answer (to a protocol sent to another device)";
                    break;
                case 11:
                    errStr = "No valid firmware file";
                    break;
            }
            m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription("Error: " + errStr));
        }

        /// <summary>
        /// Записывает одно значение
        /// </summary>
        /// <param name="address"></param>
        /// <param name="parameterNo"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool WriteSingleValue(ushort address, ushort parameterNo, uint value)
        {
            // Unlike reads, writes use the configured source address.
            int reqLength = BuildRequest(address, m_DriverParameters.SourceAddress, parameterNo, 
                                        SolutronicChannelAction.Write, value);
            bool isSuccess = false;

            // Широковещательный запрос
            if (address == 0)
            {
                // Broadcast writes get no reply, so success is assumed after a fixed 100 ms pause.
                m_ClientChannel.Write(m_WriteBuffer, 0, reqLength);
                Thread.Sleep(100);
                // Широковещательный запрос не обслуживается как штатный
                isSuccess = true;
            }

            // Обычный запрос
            else
            {
                // 3 попытки
                int cycle = 0;
                while (cycle < 3)
                {
                    cycle++;
                    m_ClientChannel.Write(m_WriteBuffer, 0, reqLength);

                    // Ответ, среагировавший в timeout
                    if (ReceiveResponseTelegram(1000))
                    {
                        if (ParseWriteResponse(address, parameterNo))
                        {
                            // SUCCESS
                            isSuccess = true;
                            break;
                        }
                    }
                }
            }
            return isSuccess;
        }

        #region Драйвер протокола данных реального времени

        /// <summary>
        /// Передает драйверу значение и атрибуты параметра, полученного по идентификатору, в канал обмена
        /// В случае успешной отправки возвращает true
        /// </summary>
        /// <param name="itemToWrite"></param>
        /// <returns></returns>
        public bool WriteItem(UpdaterItem itemToWrite)
        {
            try
            {
                SolutronicHWAddress sd = itemToWrite.CommVariable.CommunicationParameters as SolutronicHWAddress;

                RuntimeValueAttributes atrs;
                double value = itemToWrite.CommVariable.GetDouble(ValueSelection.Requested, out atrs,
                                            ValueTransformation.Inverse);

                // Out efficiency
                if (sd.ParameterNo == 84)
                {
                    // Inverse of the efficiency read conversion: requesting 97 sends 3. Values
                    // above 100 give a negative number that the cast to uint does not preserve.
                    if (!WriteSingleValue(sd.Address, 84, (uint)(100.0 - value)))
                        return false;
                }

                // Cos
                else if (sd.ParameterNo == 388)
                {
                    // Inverse of the cos read conversion: 0.95 becomes 50. Negative requests
                    // produce a negative number whose cast to uint does not keep the sign.
                    double newValue = ((value >= 0) ? 1 : -1) * (1000 - Math.Abs(value) * 1000);
                    if (!WriteSingleValue(sd.Address, 388, (uint)newValue))
                        return false;
                }

                // Стандартный случай
                else
                {
                    if (!WriteSingleValue(sd.Address, sd.ParameterNo, (uint)value))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                m_ClientChannel.LaunchDataTransmissionEvent(new TransmittedDataDescription(String.Format("WriteItem: Unhandled exception. {0}", ex.Message)));
                return false;
            }
        }

        /// <summary>
        /// Запускает драйвер протокола данных реального времени, передает в качестве параметров допонительную информацию, необходимую для его работы
        /// </summary>
        /// <param name="init_data"></param>
        public void InitDriver(IDriverInitializationData init_data)
        {
            try
            {
                // Failure to open at start is reported with a null item, so handlers must accept
                // null.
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
        /// Отмена регистрации параметров в драйвере
        /// </summary>
        public void StopDriver()
        {
            if (m_ClientChannel != null)
            {
                m_ClientChannel.Close();
            }
        }

        /// <summary>
        /// Связанный канал обмена данными
        /// </summary>
        public IDataUpdateChannel AssociatedChannel
        {
            get
            {
                return m_ClientChannel;
            }
            set
            {
                // Only client channels are accepted because the driver writes and reads blocks
                // synchronously.
                if (!(value is IClientDataUpdateChannel))
                    throw new ArgumentException("Solutronic driver: Channel must implement IClientDataUpdateChannel");

                m_ClientChannel = value as IClientDataUpdateChannel;
            }
        }

        /// <summary>
        /// Обработка специальной функции драйвера протокола данных реального времени
        /// </summary>
        /// <param name="in_params"></param>
        /// <param name="out_params"></param>
        public void SpecialFunction(ISpecialFunctionInParameters in_params, out ISpecialFunctionOutParameters out_params)
        {
            out_params = null;
        }

        /// <summary>
        /// Параметры драйвера
        /// </summary>
        public IDriverParameters DriverParameters
        {
            get
            {
                return m_DriverParameters;
            }
            set
            {
                // A parameters object of another type becomes null here; SaveToXML recreates
                // defaults in that case.
                m_DriverParameters = value as SolutronicDriverParameters;
            }
        }

        /// <summary>
        /// Guid драйвера
        /// </summary>
        public System.Guid DriverGuid
        {
            // The same GUID is returned by SolutronicHWAddress, tying stored addresses to this
            // driver.
            get { return SolutronicDriver.DriverGUID; }
        }

        /// <summary>
        /// Описание драйвера (для отображения в конфигураторе)
        /// </summary>
        public string DriverDescription { get { return "Solutronic Solplus inverters"; } }

        #endregion Драйвер протокола данных реального времени

        #region Регистрация каналов и параметров

        /// <summary>
        /// Проверяет поддержку каналом заданного типа
        /// </summary>
        /// <param name="channel_type_guid"></param>
        /// <returns></returns>
        public bool SupportsChannel(Guid channel_type_guid)
        {
            // Класс SerialChannel, реализующий последовательный порт, имеет Guid 2974506a-1c82-4423-aca9-761a6629e2de
            return channel_type_guid == new Guid("2974506a-1c82-4423-aca9-761a6629e2de");
        }

        /// <summary>
        /// Регистрация параметров, связанных с драйвером. 
        /// Предоставляет компоненту определения параметров список переменных, связанных с данным драйвером.
        /// </summary>
        /// <param name="items_list"></param>
        public void RegisterData(UpdaterItemsList items_list)
        {
            m_RegisteredItems = items_list;
        }

        /// <summary>
        /// Возвращает параметры, удовлетворяющие запросу
        /// </summary>
        /// <param name="item"></param>
        /// <param name="relation"></param>
        /// <returns></returns>
        public UpdaterItem[] GetRelatedItems(UpdaterItem item, ItemRelation relation)
        {
            ArrayList array = new ArrayList();

            SolutronicHWAddress addr = item.CommVariable.CommunicationParameters as SolutronicHWAddress;

            switch (relation)
            {
                // Параметры с одинаковым адресом
                case ItemRelation.SameAddress:
                    // Items whose parameters are not SolutronicHWAddress cause a null dereference;
                    // every registered item is expected to carry one.
                    for (int i = 0; i < m_RegisteredItems.Count; i++)
                    {
                        UpdaterItem itm = m_RegisteredItems[i];
                        SolutronicHWAddress a = itm.CommVariable.CommunicationParameters as SolutronicHWAddress;
                        if (a.Address == addr.Address)
                        {
                            array.Add(itm);
                        }
                    }
                    break;
            }

            // Relations other than SameAddress return an empty array.
            UpdaterItem[] result = new UpdaterItem[array.Count];
            array.CopyTo(result);

            return result;
        }

        /// <summary>
        /// Создает контейнер для информации об адресе параметра, соответствующий типу параметров, 
        /// поддерживаемых драйвером
        /// </summary>
        /// <param name="variable"></param>
        public void CreateCommunicationParameters(CommunicationVariable variable)
        {
            if (variable != null)
                variable.CommunicationParameters = (ICommunicationParameters)new SolutronicHWAddress();
        }

        /// <summary>
        /// Событие возникает, когда истекло время ожидания ответа от устройства
        /// </summary>
        public event CommunicationErrorDelegate OnCommunicationError;
        #endregion Регистрация каналов и параметров

        #region Сохранение в XML

        /// <summary>
        /// Загружает параметры из XML
        /// </summary>
        /// <param name="reader"></param>
        public void LoadFromXML(XmlReader reader)
        {
            // Settings are rebuilt from defaults each load so values from a previous load do not
            // survive.
            m_DriverParameters = new SolutronicDriverParameters();
            while (Auxiliary.ReadAndMoveToContent(reader))
            {
                // Empty elements are skipped, leaving the default value.
                if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    switch (reader.LocalName)
                    {
                        case "ResponseTimeout":
                            try { m_DriverParameters.ResponseTimeout = XmlConvert.ToUInt16(reader.ReadString()); }
                            catch { }
                            break;
                        
                        case "SourceAddress":
                            try { m_DriverParameters.SourceAddress = XmlConvert.ToUInt16(reader.ReadString()); }
                            catch { }
                            break;
                        
                        case "PauseBetweenRequests":
                            try { m_DriverParameters.PauseBetweenRequests = XmlConvert.ToUInt16(reader.ReadString()); }
                            catch { }
                            break;
                    }
                }
                // Reading stops at the closing DriverParams element so the caller's reader is left
                // after this block.
                if ((reader.LocalName == "DriverParams") &&
                    (reader.NodeType == XmlNodeType.EndElement))
                    return;
            }
        }

        /// <summary>
        /// Сохраняет параметры в XML
        /// </summary>
        /// <param name="writer"></param>
        public void SaveToXML(XmlWriter writer)
        {
            // Ensures the three elements are always written, even if parameters were replaced by
            // an unsupported type.
            if (m_DriverParameters == null)
                m_DriverParameters = new SolutronicDriverParameters();
            // Element names must match the names LoadFromXML switches on.
            writer.WriteElementString("ResponseTimeout", m_DriverParameters.ResponseTimeout.ToString());
            writer.WriteElementString("PauseBetweenRequests", m_DriverParameters.PauseBetweenRequests.ToString());
            writer.WriteElementString("SourceAddress", m_DriverParameters.SourceAddress.ToString());
        }

        /// <summary>
        /// Загрузка параметров из файла с параметрами конфигурации
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="comm_params_reader"></param>
        public void LoadCommunicationParametersFromXML(CommunicationVariable variable, System.Xml.XmlReader comm_params_reader)
        {
            // A fresh address object is always assigned, so a failed or partial load yields
            // defaults rather than the previous address.
            SolutronicHWAddress commParams = new SolutronicHWAddress();
            commParams.LoadCommunicationParametersFromXML(comm_params_reader);
            variable.CommunicationParameters = commParams;
        }

        #endregion Сохранение в XML

        #region Приватные и вспомогательные функции

        /// <summary>
        /// Считывает unsigned int из буфера
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private UInt16 GetUInt16FromBuffer(byte[] buffer, int offset)
        {
            // Big-endian: first byte is the high byte; bytes 0x01 0x54 give 340.
            return (UInt16)((buffer[offset + 0] << 8) | (buffer[offset + 1] << 0));
        }

        /// <summary>
        /// Считывает unsigned int из буфера
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private UInt32 GetUInt32FromBuffer(byte[] buffer, int offset)
        {
            UInt32 tmp = 0;
            // Big-endian 32-bit read, most significant byte first, matching SetUInt32ToBuffer.
            tmp |= ((UInt32)buffer[offset + 0] << 24) | ((UInt32)buffer[offset + 1] << 16);
            tmp |= ((UInt32)buffer[offset + 2] << 8) | ((UInt32)buffer[offset + 3] << 0);
            return tmp; 
        }

        /// <summary>
        /// Записывает unsigned int в буфер
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private void SetUInt32ToBuffer(byte[] buffer, int offset, UInt32 value)
        {
            // Writes most significant byte first; 340 becomes 00 00 01 54.
            buffer[offset + 0] = (byte)((value >> 24) & 0x000000ff);
            buffer[offset + 1] = (byte)((value >> 16) & 0x000000ff);
            buffer[offset + 2] = (byte)((value >> 8) & 0x000000ff);
            buffer[offset + 3] = (byte)((value >> 0) & 0x000000ff);
        }

        /// <summary>
        /// Записывает unsigned int в буфер
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private void SetUInt16ToBuffer(byte[] buffer, int offset, UInt16 value)
        {
            // High byte first, matching GetUInt16FromBuffer.
            buffer[offset + 0] = (byte)((value >> 8) & 0x00ff);
            buffer[offset + 1] = (byte)((value >> 0) & 0x00ff);
        }

        #endregion Приватные и вспомогательные функции
    }
}

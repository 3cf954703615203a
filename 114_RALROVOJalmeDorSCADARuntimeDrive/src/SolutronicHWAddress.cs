using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Globalization;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Solutronic
{
    /// <summary>
    /// Адрес параметра для Solutronic
    /// </summary>
    public class SolutronicHWAddress : ICommunicationParameters
	{
        public string DefaultName => "solutronicHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// A new address points at device zero, parameter zero until set or loaded.
        /// </summary>
        public SolutronicHWAddress()
        {
            SetDefaultValues();
        }

        private void SetDefaultValues()
        {
            m_Address = 0;
            m_ParameterNo = 0;
        }

        #region Стандартные функции

        /// <summary>
        /// Возвращает строку, отображающую адрес
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Zero-padded to five digits for the address and four for the parameter, so 7 and 84
            // give "Adr00007.P0084".
            return string.Format(CultureInfo.InvariantCulture, "Adr{0:#####00000}.P{1:####0000}",
                    m_Address, m_ParameterNo);
        }

        #endregion

        #region ICommParams

        /// <summary>
        /// GUID драйвера
        /// </summary>
        public Guid DriverGuid
        {
            get { return SolutronicDriver.DriverGUID; }
        }

        /// <summary>
        /// Строка с адресом (для чтения параметра)
        /// </summary>
        public string ReadAddressString
        {
            get { return ToString(); }
        }
        
        /// <summary>
        /// Строка с адресом (для записи параметра)
        /// </summary>
        public string WriteAddressString
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Возвращает строки с адресами чтения и записи. 
        /// Вызов этого метода может выполняться на критичном по времени потоке, 
        /// поэтому метод не должен выполнять никакой работы помимо заполнения переменных
        /// </summary>
        /// <param name="read_address"></param>
        /// <param name="write_address"></param>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            // Only copies the formatted strings, since this may run on a time-critical thread.
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Сохранение данных в xml-файл
        /// </summary>
        /// <param name="text_writer"></param>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // Element names must match those read by LoadCommunicationParametersFromXML.
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("ParameterNo", XmlConvert.ToString(m_ParameterNo));
        }

        /// <summary>
        /// Загрузка данных из xml-файла
        /// </summary>
        /// <param name="comm_params_reader"></param>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Чтение значений по-умолчанию
            SetDefaultValues();
            // Defaults are restored first so elements missing from the file do not keep earlier
            // values.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && (!comm_params_reader.IsEmptyElement))
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // Values that fail to parse as UInt16 are ignored and the default zero
                            // stays.
                            try { m_Address = XmlConvert.ToUInt16(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "ParameterNo":
                            try { m_ParameterNo = XmlConvert.ToUInt16(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                    }
                }
                // Stops at the closing CommParams element so the caller's reader is positioned
                // after this block.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                    return;
            }
        }

        /// <summary>
        /// Возвращает копию текущего объекта
        /// </summary>
        /// <returns></returns>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            // Copies the fields directly, so the clone is independent of this instance.
            SolutronicHWAddress result = new SolutronicHWAddress();
            result.m_Address = this.m_Address;
            result.m_ParameterNo = this.m_ParameterNo;
            return result;
        }

        /// <summary>
        /// Метод предназначен для предоставления информации о типе данных, связанных с информацией об адресе
        /// </summary>
        /// <returns></returns>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion ICommParams

		#region Свойства
        
        /// <summary>
        /// Адрес устройства
        /// </summary>
        private UInt16 m_Address;
        /// <summary>
        /// Адрес устройства
        /// </summary>
        public UInt16 Address
        {
            get
            {
                return m_Address;
            }
            set
            {
                m_Address = value;
            }
        }

        /// <summary>
        /// Идентификатор параметра
        /// </summary>
        private UInt16 m_ParameterNo;
        /// <summary>
        /// Идентификатор параметра
        /// </summary>
        public UInt16 ParameterNo
        {
            get
            {
                return m_ParameterNo;
            }
            set
            {
                m_ParameterNo = value;
            }
        }
        #endregion Свойства
	}
}

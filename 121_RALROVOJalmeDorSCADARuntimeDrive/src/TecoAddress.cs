/*
 * Describes one polled point of a Teco station and converts it to an address string, to XML and to
 * an independent copy. The properties hold the unit address, register type, data type, register
 * address, bit index and schedule (TPG) settings. ToString builds the text that ReadAddressString,
 * WriteAddressString and GetAddressStrings all return. ReadFrom and WriteTo pass the XML save and
 * load methods to the legacy serializer, so the element layout that
 * SaveCommunicationParametersToXML writes must match what LoadCommunicationParametersFromXML
 * parses. TecoTPGDayStruct holds one day's start and end addresses in the day array.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Teco
{
    using System;
    using System.Xml;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
    using RALROVO.JalmeDor.SCADA.Runtime.Shared;

    /// <summary>
    /// Определяет адрес одного КП (точки опроса) для драйвера TecoDriver
    /// </summary>
    public class TecoAddress : ICommunicationParameters
    {
        public string DefaultName => "tecoAddress";
        /// <summary>
        /// The serializer is given LoadCommunicationParametersFromXML as a callback, so all parsing
        /// happens in that method; WriteTo hands over SaveCommunicationParametersToXML in the same
        /// way.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// The identifier comes from Type.GUID of the runtime type, so a derived class would report
        /// its own GUID rather than this class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        /// <summary>
        /// Уникальный идентификатор драйвера, который поддерживает данные параметры связи
        /// </summary>
        public Guid DriverGuid
        {
            // Every instance returns the same fixed driver identifier, whatever its field values.
            get { return TecoDriver.DriverGUID; }
        }

        private byte mUnitAddress;
        /// <summary>
        /// Возвращает или устанавливает адрес узла (станции)
        /// </summary>
        public byte UnitAddress
        {
            get { return mUnitAddress; }
            set { mUnitAddress = value; }
        }
        
        private TecoRegisterType mRegisterType;
        /// <summary>
        /// Тип регистра для опроса
        /// </summary>
        public TecoRegisterType RegisterType
        {
            get { return mRegisterType; }
            set { mRegisterType = value; }
        }

        /// <summary>
        /// The field starts as typeLong, the same value LoadCommunicationParametersFromXML resets
        /// it to.
        /// </summary>
        private TecoDataType mDataType = TecoDataType.typeLong;
        /// <summary>
        /// Тип данных, которые необходимо опрашивать
        /// </summary>
        public TecoDataType DataType
        {
            get { return mDataType; }
            set { mDataType = value; }
        }

        private int mAddress;
        /// <summary>
        /// Базовый адрес регистра для опроса
        /// </summary>
        public int Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }

        /// <summary>
        /// The bit index is always saved, but ToString shows it only when DataType is typeBool.
        /// </summary>
        private byte mBitIndex;
        /// <summary>
        /// Индекс бита
        /// </summary>
        public byte BitIndex
        {
            get { return mBitIndex; }
            set { mBitIndex = value; }
        }

        private TecoTPGType mTpgType;
        /// <summary>
        /// Тип расписания
        /// </summary>
        public TecoTPGType TPGType
        {
            get { return mTpgType; }
            set { mTpgType = value; }
        }

        /// <summary>
        /// The array is created with seven entries. Its elements are structs, so each slot holds
        /// its own values. The loader writes into the slot whose index equals a Day element's Id,
        /// so slot i matches the Day value that the constructor sets.
        /// </summary>
        private TecoTPGDayStruct[] mTpgDays = new TecoTPGDayStruct[7];
        /// <summary>
        /// Массив информации о адресах начала и конца расписания на день
        /// </summary>
        public TecoTPGDayStruct[] TPGDays
        {
            get { return mTpgDays; }
            set { mTpgDays = value; }
        }

        /// <summary>
        /// Starts at 1. The loader does not reset it, so it keeps its current value when the
        /// TpgCount attribute is missing.
        /// </summary>
        private int mTpgCount = 1;
        /// <summary>
        /// Количество расписаний
        /// </summary>
        public int TpgCount
        {
            get { return mTpgCount; }
            set { mTpgCount = value; }
        }

        /// <summary>
        /// Конструктор 
        /// </summary>
        public TecoAddress()
        {
            // mTpgDays[i] refers to the array element itself, so assigning Day here updates the
            // struct stored in the array and not a copy; slot i gets day value i.
            for (int i = 0; i < mTpgDays.Length; i++)
            {
                mTpgDays[i].Day = (TecoTPGDayOfWeek)i;
            }
        }

        #region ICommunicationParameters Members

        /// <summary>
        /// Read and write use the same address text, so both outputs are the same ToString result.
        /// </summary>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = this.ToString();
            write_address = this.ToString();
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
        /// Сохранение информации об адресе в XML
        /// </summary>
        /// <param name="text_writer">Текстовый поток, в который необходимо сохранить информацию</param>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // Enums are written by name with ToString, which is the form the loader's EnumParse
            // calls expect. Numbers go through XmlConvert so the text does not depend on culture.
            text_writer.WriteElementString("Station", XmlConvert.ToString(mUnitAddress));
            text_writer.WriteElementString("RegisterType", mRegisterType.ToString());
            text_writer.WriteElementString("DataType", mDataType.ToString());
            text_writer.WriteElementString("Address", XmlConvert.ToString(mAddress));
            text_writer.WriteElementString("BitIndex", XmlConvert.ToString(mBitIndex));

            // TPGType and TpgCount are attributes of TPGParams. TPGDaysAddresses is nested inside
            // it, with one Day element per array entry.
            text_writer.WriteStartElement("TPGParams");

            text_writer.WriteAttributeString("TPGType", mTpgType.ToString());
            text_writer.WriteAttributeString("TpgCount", XmlConvert.ToString(mTpgCount));

            text_writer.WriteStartElement("TPGDaysAddresses");
            // Every entry is written, including days that were never set, which are saved with
            // StartAddress and EndAddress of 0.
            foreach (TecoTPGDayStruct day in mTpgDays)
            {
                text_writer.WriteStartElement("Day");
                text_writer.WriteAttributeString("Id", XmlConvert.ToString((int)day.Day));
                text_writer.WriteAttributeString("StartAddress", XmlConvert.ToString(day.StartAddress));
                text_writer.WriteAttributeString("EndAddress", XmlConvert.ToString(day.EndAddress));
                text_writer.WriteEndElement();
            }
            text_writer.WriteEndElement();

            text_writer.WriteEndElement();
        }

        /// <summary>
        /// Загрузка параметров связи из XML
        /// </summary>
        /// <param name="comm_params_reader">Текстовый поток, из которого необходимо загрузить информацию</param>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Сброс к значениям по умолчанию
            mUnitAddress = 0;
            // Only these five fields are reset. BitIndex, TpgCount and the day entries keep their
            // previous values when their elements or attributes are missing.
            mRegisterType = TecoRegisterType.regX;
            mDataType = TecoDataType.typeLong;
            mAddress = 0;
            mTpgType = TecoTPGType.tpgHoursSequential;

            // Разбор XML-данных
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Station/> are skipped, so their fields keep the reset
                // values.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        // Each value is parsed inside a try with an empty catch. Text that does
                        // not parse, or a number out of range for a byte (for example "300"),
                        // leaves the field at its reset value.
                        case "Station":
                            // Адрес станции в сети
                            try { mUnitAddress = XmlConvert.ToByte(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "RegisterType":
                            // Тип регистра
                            try { mRegisterType = (TecoRegisterType)RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof(TecoRegisterType), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DataType":
                            // Тип передаваемых данных
                            try { mDataType = (TecoDataType)RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof(TecoDataType), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Address":
                            // Адрес первого регистра
                            try { mAddress = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "BitIndex":
                            // Индекс бита
                            try { mBitIndex = XmlConvert.ToByte(comm_params_reader.ReadString()); }
                            catch { }
                            break;

                        // The attributes have to be read here, while the reader is still on the
                        // TPGParams start element. Once the inner loop advances the reader, those
                        // attributes can no longer be reached.
                        case "TPGParams":
                            // Параметры расписания
                            try { mTpgType = (TecoTPGType)RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.EnumParse(typeof(TecoTPGType), RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute(comm_params_reader, "TPGType")); }
                            catch { }

                            try { mTpgCount = XmlConvert.ToInt32(RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary.StringFromXMLAttribute(comm_params_reader, "TpgCount")); }
                            catch { }

                            // This loop walks the children of TPGParams until its end element, so
                            // the outer loop can then carry on with any sibling elements.
                            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                            {
                                if (comm_params_reader.NodeType == XmlNodeType.Element &&
                                    !comm_params_reader.IsEmptyElement)
                                {
                                    if (comm_params_reader.LocalName == "TPGDaysAddresses" &&
                                        comm_params_reader.IsStartElement())
                                    {
                                        // This loop reads Day elements until the closing
                                        // TPGDaysAddresses tag; it does not skip empty elements,
                                        // because Day carries its data only in attributes.
                                        while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
                                        {
                                            if (comm_params_reader.NodeType == XmlNodeType.Element)
                                            {
                                                switch (comm_params_reader.LocalName)
                                                {
                                                    case "Day":
                                                        try
                                                        { 
                                                            // Id is used directly as the array index. With Id
                                                            // "3", StartAddress "100" and EndAddress "110", slot
                                                            // 3 becomes 100..110 and its Day field is left
                                                            // unchanged. An Id that does not parse or is out of
                                                            // range throws, and the catch skips that day.
                                                            int day = Int32.Parse(Auxiliary.StringFromXMLAttribute(comm_params_reader, "Id"));
                                                            mTpgDays[day].StartAddress = Int32.Parse(Auxiliary.StringFromXMLAttribute(comm_params_reader, "StartAddress"));
                                                            mTpgDays[day].EndAddress = Int32.Parse(Auxiliary.StringFromXMLAttribute(comm_params_reader, "EndAddress"));
                                                        }
                                                        catch { }
                                                        break;
                                                }
                                            }

                                            // Leaving at this end element returns control to the
                                            // TPGParams loop.
                                            if (comm_params_reader.LocalName == "TPGDaysAddresses" &&
                                                comm_params_reader.NodeType == XmlNodeType.EndElement)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Reaching the end of TPGParams ends the schedule parsing, and the
                                // outer switch then breaks.
                                if (comm_params_reader.LocalName == "TPGParams" &&
                                    comm_params_reader.NodeType == XmlNodeType.EndElement)
                                {
                                    break;
                                }
                            }

                            break;
                    }
                }
                // Parsing stops at the closing CommParams element, or earlier when
                // ReadAndMoveToContent returns false.
                if (comm_params_reader.LocalName == "CommParams" &&
                    comm_params_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        /// <summary>
        /// Возвращает объект ICommunicationParameters с тем же содержимым, что и данный
        /// </summary>
        /// <returns>Объект, реализующий интерфейс ICommunicationParameters</returns>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            // A fresh instance starts with its own seven-day array; every field is then
            // overwritten from this one.
            TecoAddress new_address = new TecoAddress();
            new_address.UnitAddress = mUnitAddress;
            new_address.RegisterType = mRegisterType;
            new_address.DataType = mDataType;
            new_address.Address = mAddress;
            new_address.BitIndex = mBitIndex;
            new_address.TPGType = mTpgType;
            // Array.Clone copies the elements one by one, and because they are structs, the copy
            // and the original share no day data. A null array stays null.
            new_address.TPGDays = mTpgDays == null ? null : (TecoTPGDayStruct[])mTpgDays.Clone();
            new_address.TpgCount = mTpgCount;
            return new_address;
        }

        /// <summary>
        /// Возвращает строковое представление адреса
        /// </summary>
        public override string ToString()
        {
            // The result starts with "%", then a register letter, then "B" and the address. For
            // example, regR with Address 12, typeBool and BitIndex 3 gives "%MB12.3 BOOL", and
            // regDB with Address 100 and typeLong gives "%DB100 UDINT".
            string ret = "%";

            // A register type not listed here adds no letter, which gives text such as "%B12".
            switch (mRegisterType)
            {
                case TecoRegisterType.regX:
                    ret += "I";
                    break;
                case TecoRegisterType.regY:
                    ret += "Q";
                    break;
                case TecoRegisterType.regR:
                    ret += "M";
                    break;
                case TecoRegisterType.regS:
                    ret += "S";
                    break;
                case TecoRegisterType.regDB:
                    ret += "D";
                    break;
            }

            ret += "B";

            ret += mAddress.ToString();

            // The ".bit" suffix is added only for boolean points; for other data types BitIndex
            // does not appear.
            if (mDataType == TecoDataType.typeBool)
            {
                ret += "." + mBitIndex.ToString();
            }

            ret += " ";

            // Each data type is shown by its IEC-style name. A data type not listed here leaves
            // the string ending in a space.
            switch (mDataType)
            {
                case TecoDataType.typeBool:
                    ret += "BOOL";
                    break;
                case TecoDataType.typeByte:
                    ret += "USINT";
                    break;
                case TecoDataType.typeInt:
                    ret += "UINT";
                    break;
                case TecoDataType.typeLong:
                    ret += "UDINT";
                    break;
                case TecoDataType.typeReal:
                    ret += "REAL";
                    break;
                case TecoDataType.typeTpg:
                    ret += "TPG";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Возвращает описание типа данных
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // The default value of the description type is returned, whatever DataType is set to.
            return default(CommunicationDataTypeDescription);
        }

        #endregion
    }

    /// <summary>
    /// Stores one schedule day and the range of register addresses that holds its schedule; it is
    /// saved as one Day element with Id, StartAddress and EndAddress attributes.
    /// </summary>
    public struct TecoTPGDayStruct
    {
        public TecoTPGDayOfWeek Day;
        public int StartAddress;
        public int EndAddress;

        public TecoTPGDayStruct(TecoTPGDayOfWeek day, int startAddress, int endAddress)
        {
            Day = day;
            StartAddress = startAddress;
            EndAddress = endAddress;
        }
    }

}

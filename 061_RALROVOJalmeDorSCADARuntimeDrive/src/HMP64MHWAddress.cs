/*
 * Describes where one variable lives for this driver: communication type, variable type, memory
 * destination and address, a byte offset and length, and a bit offset and length. The address is
 * persisted as flat XML child elements, and ReadFrom and WriteTo are wrappers around that XML
 * pair. Loading first resets the defaults. It then overwrites a field for each recognised,
 * non-empty element, keeps the previous value when a value fails to parse, and stops at the
 * closing CommParams element. ToString yields "type.offset.length", which serves as both the read
 * and the write address string. Cloning copies all eight fields.
 */
using System;
using System.Globalization;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.HMP64M
{
    public class HMP64MHWAddress : ICommunicationParameters
    {
        public string DefaultName => "hMP64MHWAddress";
        /// <summary>
        /// Reading and writing use the same element names as the XML methods below, so both
        /// persistence paths share one layout.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);

        // Private members
        private CommunicationType	m_CommunicationType;
        private VariableType	    m_VariableType;
        private MemoryDestination	m_MemoryDestination;
        private ushort				m_MemoryAddress;
        private int					m_Offset;
        /// <summary>
        /// SetDefaultValues never assigns m_Length, so a new instance holds 0, while a reload keeps
        /// the earlier length unless the XML supplies one.
        /// </summary>
        private int					m_Length;

        private int					m_BitOffset;
        private int					m_BitLength;

        // Реализация интерфейса ICommunicationParameters

        public CommunicationType CommunicationType {
            get { return m_CommunicationType; }
            set { m_CommunicationType = value; }
        }

        public VariableType VariableType
        {
            get { return m_VariableType; }
            set { m_VariableType = value; }
        }

        public MemoryDestination MemoryDestination
        {
            get { return m_MemoryDestination; }
            set { m_MemoryDestination = value; }
        }

        public ushort MemoryAddress
        {
            get { return m_MemoryAddress; }
            set { m_MemoryAddress = value; }
        }

        public int Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public int Length
        {
            get { return m_Length; }
            set { m_Length = value; }


        }

        public int BitOffset
        {
            get { return m_BitOffset; }
            set { m_BitOffset = value; }


        }

        public int BitLength
        {
            get { return m_BitLength; }
            set { m_BitLength = value; }
        }


        public HMP64MHWAddress()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Called by the constructor and at the start of every XML load. It resets every field
        /// except m_Length.
        /// </summary>
        private void SetDefaultValues()
        {
            m_MemoryAddress	= (ushort) 0;
            m_CommunicationType  = CommunicationType.Querry;
            m_VariableType = VariableType.Outputs;
            m_MemoryDestination = MemoryDestination.EEPROM_DATA;

            m_Offset = 6;


            m_BitOffset = 0;
            m_BitLength = 0;
        }

        #region Методы, переопределенные из класса object

        public override string ToString()
        {
			// With the defaults (Querry, offset 6, length 0) this gives "Querry.6.0". Address,
			// destination, variable type and bit fields are left out, so addresses differing only
			// in those produce the same string. InvariantCulture keeps the digits independent of
			// the current culture.
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", 
                m_CommunicationType.ToString(),m_Offset,m_Length);
        }

        #endregion (Методы, переопределенные из класса object)
        #region Реализация интерфейса ICommunicationParameters

        public Guid DriverGuid
        {
            get
            {
                // Every address of this class reports the driver's static GUID, not a per-instance
                // value.
                return HMP64MDriver.DriverGUID;
            }
        }

        public string ReadAddressString
        {
            get
            {
                return ToString();
            }
        }

        public string WriteAddressString
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Both outputs come from ToString, so read and write strings are always equal.
        /// </summary>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = this.ReadAddressString;
            write_address = this.WriteAddressString;
        }

        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // Enums are written by name and numbers through XmlConvert, which matches the parsing
            // in LoadCommunicationParametersFromXML. The loader switches on the element name, so
            // the order of elements here does not matter to it.
            text_writer.WriteElementString("CommunicationType",	Enum.GetName(typeof(CommunicationType),	m_CommunicationType));
            text_writer.WriteElementString("VariableType",	Enum.GetName(typeof(VariableType), m_VariableType));
            text_writer.WriteElementString("MemoryAddress",		XmlConvert.ToString(m_MemoryAddress));
            text_writer.WriteElementString("MemoryDestination",	Enum.GetName(typeof(MemoryDestination), m_MemoryDestination));
            text_writer.WriteElementString("Length",			XmlConvert.ToString(m_Length));
            text_writer.WriteElementString("Offset",			XmlConvert.ToString(m_Offset));

            text_writer.WriteElementString("BitLength",			XmlConvert.ToString(m_BitLength));
            text_writer.WriteElementString("BitOffset",			XmlConvert.ToString(m_BitOffset));

        }

        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resetting first means an element absent from the XML leaves its field at the default
            // rather than at a value from an earlier load.
            SetDefaultValues();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Offset/> are skipped, so their fields keep the value set
                // by SetDefaultValues.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "CommunicationType":
                            // Enum.Parse is called with ignoreCase true, so "querry" becomes
                            // Querry. An unknown name throws, and the exception is swallowed,
                            // leaving the field unchanged. The same pattern applies to every case
                            // below.
                            try { m_CommunicationType = (CommunicationType)Enum.Parse(typeof(CommunicationType), comm_params_reader.ReadString(), true); }
                            catch { }
                            break;
                        case "VariableType":
                            try { m_VariableType = (VariableType)Enum.Parse(typeof(VariableType), comm_params_reader.ReadString(), true); }
                            catch { }
                            break;
                        case "MemoryDestination":
                            try { m_MemoryDestination = (MemoryDestination)Enum.Parse(typeof(MemoryDestination), comm_params_reader.ReadString(), true); }
                            catch { }
                            break;
                        case "MemoryAddress":
                            // XmlConvert.ToUInt16 throws for text outside 0..65535, such as
                            // "70000", and the field then keeps its default.
                            try { m_MemoryAddress = XmlConvert.ToUInt16(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Offset":
                            try { m_Offset = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Length":
                            try { m_Length = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "BitOffset":
                            try { m_BitOffset = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "BitLength":
                            try { m_BitLength = XmlConvert.ToInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                    }
                }

                // Checked after every node, so reaching the CommParams end tag ends the load.
                // Otherwise the loop runs until ReadAndMoveToContent returns false.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                {
                    return;
                }
            }
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // The constructor fills in defaults, and each of the eight fields, m_Length included,
            // is then overwritten. The clone therefore matches the source field for field and
            // shares no mutable state with it.
            HMP64MHWAddress clone = new HMP64MHWAddress();
            clone.VariableType = this.m_VariableType;
            clone.CommunicationType = this.m_CommunicationType;
            clone.MemoryAddress = this.m_MemoryAddress;
            clone.MemoryDestination = this.m_MemoryDestination;
            clone.Offset = this.m_Offset;
            clone.Length = this.m_Length;
            clone.BitOffset = this.m_BitOffset;
            clone.BitLength = this.m_BitLength;
            return clone;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // Returns the default value of CommunicationDataTypeDescription, which is null for a
            // reference type or all-zero for a struct, and never a filled-in description.
            return default(CommunicationDataTypeDescription);
        }

        #endregion
    }
}

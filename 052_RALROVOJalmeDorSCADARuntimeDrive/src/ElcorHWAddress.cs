/*
 * Holds one Elcor address: a network address, group and offset, each a byte, plus the value type
 * and variable type chosen for it. Its text form, "#address group offset", serves as both the read
 * and the write address string. Persistence goes through the legacy XML helper: WriteTo calls
 * SaveCommunicationParametersToXML, and ReadFrom calls LoadCommunicationParametersFromXML. The
 * loader first resets every field to a default, so elements that are missing, empty or can't be
 * parsed keep that default. Cloning copies all five fields.
 */
using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elcor94
{
    public class ElcorHWAddress : ICommunicationParameters
    {
        public string DefaultName => "elcorHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// GetType() gives the runtime type, so a derived class would report its own GUID, not this
        /// class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        byte m_Address; /// network address of Elcor unit
        byte m_Group; /// group number
        byte m_Offset; /// offset inside the group
        ElcorValueTypes m_ElcorValueType;
        ElcorVariableTypes m_ElcorVariableType;
        #region public properties

        public byte Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }
        public byte Group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }
        public byte Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
        public ElcorValueTypes ElcorValueType
        {
            get { return m_ElcorValueType; }
            set { m_ElcorValueType = value; }
        }
        public ElcorVariableTypes ElcorVariableType
        {
            get { return m_ElcorVariableType; }
            set { m_ElcorVariableType = value; }
        }
        #endregion

        #region  ICommunicationParameters Members
        /// <summary>
        /// convert to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, address 5, group 13 and offset 2 give "#5 13 2". The invariant culture
            // keeps the text the same under any locale. The two type fields are left out, so
            // addresses that differ only in type give the same string.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "#{0} {1} {2}", m_Address,m_Group, m_Offset);
        }

        public Guid DriverGuid
        {
            get { return ElcorDriver.DriverGUID; }
        }

        /// <summary>
        /// get string address for read and for write
        /// </summary>
        /// <param name="read_address"></param>
        /// <param name="write_address"></param>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            // Reading and writing use the same address, so both out parameters get the same text.
            read_address = write_address = ToString();
        }
        public string ReadAddressString
        {
            get { return ToString(); }
        }
        public string WriteAddressString
        {
            get { return ToString(); }
        }

        /// <summary>
        /// XML serialization
        /// </summary>
        /// <param name="text_writer"></param>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("Group", XmlConvert.ToString(m_Group));
            text_writer.WriteElementString("Offset", XmlConvert.ToString(m_Offset));
            // Enum members are written by name and read back with Enum.Parse, so renaming a member
            // stops saved addresses from loading it.
            text_writer.WriteElementString("ValueType", m_ElcorValueType.ToString());
            text_writer.WriteElementString("VariableType", m_ElcorVariableType.ToString());
        }
        /// <summary>
        /// XML deserialization
        /// </summary>
        /// <param name="comm_params_reader"></param>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            // Resetting first means a reused instance keeps no old values. Defaults are 0, 0, 0,
            // Real and TransformedVolume.
            m_Address = 0;m_Group = 0;m_Offset = 0;
            m_ElcorValueType = ElcorValueTypes.Real;
            m_ElcorVariableType = ElcorVariableTypes.TransformedVolume;
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Self-closing elements such as <Offset/> are skipped, so that field keeps its
                // default.
                if (comm_params_reader.NodeType == XmlNodeType.Element && !comm_params_reader.IsEmptyElement)
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // XmlConvert.ToByte throws on text that isn't a number or is outside
                            // 0–255, for example "300". The empty catch then leaves the default 0
                            // in place.
                            try { m_Address = XmlConvert.ToByte(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Group":
                            try { m_Group = XmlConvert.ToByte(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "Offset":
                            try { m_Offset = XmlConvert.ToByte(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "ValueType":
                            // Enum.Parse here is case-sensitive, so a name with the wrong case
                            // throws and the value stays Real.
                            try { m_ElcorValueType = (ElcorValueTypes)Enum.Parse(typeof(ElcorValueTypes), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "VariableType":
                            try { m_ElcorVariableType = (ElcorVariableTypes)Enum.Parse(typeof(ElcorVariableTypes), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                    }
                }
                // The loop stops at the closing CommParams tag, or earlier when
                // ReadAndMoveToContent returns false.
                if (comm_params_reader.LocalName == "CommParams" && comm_params_reader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        /// <summary>
        /// clone
        /// </summary>
        /// <returns></returns>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            // Every field is a byte or an enum value, so the clone shares no state with this
            // instance.
            ElcorHWAddress res = new ElcorHWAddress();
            res.Address = m_Address;
            res.Group = m_Group;
            res.Offset = m_Offset;
            res.m_ElcorValueType = m_ElcorValueType;
            res.m_ElcorVariableType = m_ElcorVariableType;
            return res;
        }
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // No description is built from the value or variable type; callers always get the
            // default value of CommunicationDataTypeDescription.
            CommunicationDataTypeDescription res = default(CommunicationDataTypeDescription);
            return res;
        }
        #endregion
    }
}

/*
 * Describes where one variable lives on an SSCP device and how its raw bytes are typed. CommId,
 * Offset and Length form the VariableDefinition sent in requests; the other fields carry the
 * elementary type, parent type family, slave id and time-program data. There are three persistence
 * paths. The XML element pair SaveCommunicationParametersToXML and
 * LoadCommunicationParametersFromXML covers all twelve fields. The attribute pair WriteTo and
 * ReadFrom covers seven of them. CloneCommunicationParameters copies all twelve properties into a
 * new instance. ToString supplies both the read and the write address string.
 */
using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using System.Globalization;
using RALROVO.Drivers.SscpParser;
using RALROVO.JalmeDor.SCADA.Runtime.Channels.ClientUpdateChannels;
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SSCP
{
    /// <summary>
    /// The XML path stores these values by name, through ToString and Enum.Parse, so renaming a
    /// member stops older stored names from loading.
    /// </summary>
    public enum ParentTypeFamilyKind
    {
        None = 0,
        Simple = 1,
        Fb = 2,
        Struct = 3,
        Array = 4

    }
    /// <summary>
    /// TypeId reads this GUID back through SerializationGuidAttribute, so it identifies the type in
    /// stored data.
    /// </summary>
    [SerializationGuid("28BBFC1D-9F90-4339-9F9A-8B3EBD3488CD")]
    public class SSCPHWAddress : ICommunicationParameters, IRalrovoSerializable
    {


        /// <summary>
        /// SetDefaultValues starts this at 1 and ReadFrom always resets it to 1, so only the XML
        /// element path loads any other value.
        /// </summary>
        int m_Address;
        uint m_CommId;
        uint m_Length;
        uint m_Offset;
        /// <summary>
        /// The default differs between paths: BYTE from SetDefaultValues, but BOOL when ReadFrom
        /// finds no elementaryType attribute.
        /// </summary>
        ElementarySTType m_ElementaryType;
        bool m_TimeIsSytemRtc;
        string m_VListName;
        ParentTypeFamilyKind m_ParentTypeFamily;
        /// <summary>
        /// The three Tpg fields are not reset by SetDefaultValues, and neither ReadFrom nor WriteTo
        /// touches them. Only the XML element path and the clone carry them.
        /// </summary>
        uint m_TpgExceptionsLength;
        uint m_TpgExceptionsOffset;
        ushort m_TpgVersion;
        byte m_SlaveId;

        public int Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        public uint CommId
        {
            get { return m_CommId; }
            set { m_CommId = value; }
        }

        public uint Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        public uint Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public ElementarySTType ElementaryType
        {
            get { return m_ElementaryType; }
            set { m_ElementaryType = value; }
        }

        public bool TimeIsSystemRtc
        {
            get { return m_TimeIsSytemRtc; }
            set { m_TimeIsSytemRtc = value; }
        }

        public string VListName
        {
            get { return m_VListName; }
            set { m_VListName = value; }
        }

        public ParentTypeFamilyKind ParentTypeFamily
        {
            get { return m_ParentTypeFamily; }
            set { m_ParentTypeFamily = value; }
        }

        public uint TpgExceptionsLength
        {
            get { return m_TpgExceptionsLength; }
            set { m_TpgExceptionsLength = value; }
        }

        public uint TpgExceptionsOffset
        {
            get { return m_TpgExceptionsOffset; }
            set { m_TpgExceptionsOffset = value; }
        }

        public ushort TpgVersion
        {
            get { return m_TpgVersion; }
            set { m_TpgVersion = value; }
        }

        public byte SlaveId
        {
            get { return m_SlaveId; }
            set { m_SlaveId = value; }
        }

        /// <summary>
        /// Every new instance, including the one built by CloneCommunicationParameters, begins from
        /// the values set in SetDefaultValues.
        /// </summary>
        public SSCPHWAddress()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Resets nine of the twelve fields. TpgExceptionsLength, TpgExceptionsOffset and
        /// TpgVersion keep whatever they held before the call.
        /// </summary>
        private void SetDefaultValues()
        {
            m_Address = 1;
            m_Offset = 0;
            m_Length = 0;
            m_ElementaryType = ElementarySTType.BYTE;
            m_CommId = 0;
            m_TimeIsSytemRtc = false;
            m_VListName = "";
            m_ParentTypeFamily = ParentTypeFamilyKind.None;
            m_SlaveId = 0x00;
        }

        /// <summary>
        /// Gives Address.CommId.ElementaryType.Length.Offset. For example, Address 1, CommId 5,
        /// INT, Length 2 and Offset 10 give "1.5.INT.2.10". InvariantCulture keeps the number
        /// format the same on every thread culture.
        /// </summary>
        public override string ToString()
        {

            return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}.{4}",
                                 Address, CommId, ElementaryType, Length, Offset);

        }

        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            // Ties these parameters to the SSCP driver by returning that driver's GUID.
            get { return SSCPDriver.DriverGUID; }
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
        /// Both outputs come from ToString, so the read and write addresses are always identical.
        /// </summary>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }



        #endregion

        #region IXMLLoadSave Members
        /// <summary>
        /// Writes sibling elements only. The loader stops at the end of a CommParams element, so
        /// the caller is expected to wrap these elements in one. The element names must match the
        /// case labels in LoadCommunicationParametersFromXML.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {

            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("CommId", XmlConvert.ToString(CommId));
            text_writer.WriteElementString("Length", XmlConvert.ToString(Length));
            text_writer.WriteElementString("Offset", XmlConvert.ToString(Offset));
            // Enums are written by name, which Enum.Parse reads back in the loader.
            text_writer.WriteElementString("ElementaryType", m_ElementaryType.ToString());
            text_writer.WriteElementString("TimeIsSystemRtc", XmlConvert.ToString(m_TimeIsSytemRtc));
            text_writer.WriteElementString("VListName", m_VListName);
            text_writer.WriteElementString("ParentTypeFamily", m_ParentTypeFamily.ToString());
            text_writer.WriteElementString("TpgExceptionsLength", XmlConvert.ToString(TpgExceptionsLength));
            text_writer.WriteElementString("TpgExceptionsOffset", XmlConvert.ToString(TpgExceptionsOffset));
            text_writer.WriteElementString("TpgVersion", XmlConvert.ToString(TpgVersion));
            text_writer.WriteElementString("SlaveId", XmlConvert.ToString(SlaveId));
        }

        /// <summary>
        /// Starts from the defaults, then overwrites each field whose element is found. Elements
        /// that are missing, unknown or fail to parse leave the default in place, because every
        /// parse error is caught and ignored.
        /// </summary>
        public void LoadCommunicationParametersFromXML(XmlReader comm_params_reader)
        {
            SetDefaultValues();

            // Keeps reading nodes until the helper reports no more content or the closing
            // CommParams tag is reached.
            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                //Root element
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && !comm_params_reader.IsEmptyElement)
                {
                    // Empty elements such as <Offset/> are excluded by the check above, so they
                    // keep the default value.
                    switch (comm_params_reader.LocalName)
                    {

                        case "Address":
                            try
                            {
                                m_Address = XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "CommId":
                            try
                            {
                                // The text is parsed as Int32 and then cast. "-1" becomes
                                // 4294967295 through the unchecked cast. A saved value above
                                // int.MaxValue, such as 3000000000, fails to parse, so CommId
                                // stays 0.
                                CommId = (UInt32)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "Offset":
                            try
                            {
                                Offset = (UInt32)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "Length":
                            try
                            {
                                Length = (UInt32)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "ElementaryType":
                            try
                            {
                                // Enum.Parse matches member names case-sensitively and also
                                // accepts numeric text; any other text leaves BYTE.
                                m_ElementaryType = (ElementarySTType)Enum.Parse(typeof(ElementarySTType), comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "TimeIsSystemRtc":
                            try
                            {
                                m_TimeIsSytemRtc = XmlConvert.ToBoolean(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;
                        case "VListName":
                            try
                            {
                                m_VListName = comm_params_reader.ReadString();
                            }
                            catch
                            {

                            }
                            break;

                        case "ParentTypeFamily":
                            try
                            {
                                m_ParentTypeFamily = (ParentTypeFamilyKind)Enum.Parse(typeof(ParentTypeFamilyKind), comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "TpgExceptionsOffset":
                            try
                            {
                                TpgExceptionsOffset = (UInt32)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "TpgExceptionsLength":
                            try
                            {
                                TpgExceptionsLength = (UInt32)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "TpgVersion":
                            try
                            {
                                // The Int32 is narrowed without a check. For example, "70000" is
                                // stored as 4464, which is 70000 minus 65536.
                                TpgVersion = (UInt16)XmlConvert.ToInt32(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;

                        case "SlaveId":
                            try
                            {
                                // ToByte throws for anything outside 0 to 255. The error is
                                // swallowed, so SlaveId stays 0.
                                SlaveId = XmlConvert.ToByte(comm_params_reader.ReadString());
                            }
                            catch
                            {

                            }
                            break;


                    }
                }
                // Runs for every node, not only elements, so the loop ends on the closing
                // CommParams tag even when it is reached right after a value is read.
                if (comm_params_reader.LocalName == "CommParams" &&
                                                        comm_params_reader.NodeType == XmlNodeType.EndElement)
                    break;

            }
        }

        #endregion

        #region ICommunicationParameters Members

        /// <summary>
        /// The object initializer replaces all twelve properties after the constructor has applied
        /// the defaults, so the clone matches the source field for field.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            var clone = new SSCPHWAddress
                                      {
                                          Address = Address,
                                          ElementaryType = ElementaryType,
                                          CommId = CommId,
                                          Length = Length,
                                          Offset = Offset,
                                          TimeIsSystemRtc = TimeIsSystemRtc,
                                          VListName = VListName,
                                          ParentTypeFamily = ParentTypeFamily,
                                          TpgExceptionsLength = TpgExceptionsLength,
                                          TpgExceptionsOffset = TpgExceptionsOffset,
                                          TpgVersion = TpgVersion,
                                          SlaveId = SlaveId,

                                      };
            return clone;
        }

        /// <summary>
        /// Returns a new default description and does not depend on this address's type or length.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return new CommunicationDataTypeDescription();
        }

        #endregion

        #region Custom Members


        /// <summary>
        /// SSCPVariableGroup puts this triple into its request list and later uses Equals to find
        /// which reply value belongs to this address. A change to CommId, Offset or Length between
        /// request and reply stops the value from matching.
        /// </summary>
        public VariableDefinition GetVariableDefinition()
        {
            return new VariableDefinition(m_CommId, m_Offset, m_Length);
        }

        #endregion


        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "sscpHwAddr"; }
        }

        public System.Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        /// <summary>
        /// Reads the seven attributes, falling back to the given default when one is absent.
        /// Address is forced to 1, and VListName and the Tpg fields keep their prior values.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            Address = 1;
            CommId = reader.ReadValueAsAttribute<uint>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "commId", 0);
            Offset = reader.ReadValueAsAttribute<uint>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "offset", 0);
            Length = reader.ReadValueAsAttribute<uint>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "length", 0);
            // A missing attribute yields BOOL here, not the BYTE that SetDefaultValues uses.
            ElementaryType = reader.ReadValueAsAttribute<ElementarySTType>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "elementaryType", ElementarySTType.BOOL);
            TimeIsSystemRtc = reader.ReadValueAsAttribute<bool>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "timeIsSystemRtc", false);
            ParentTypeFamily = reader.ReadValueAsAttribute<ParentTypeFamilyKind>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "parentTypeFamily", ParentTypeFamilyKind.None);
            SlaveId = reader.ReadValueAsAttribute<byte>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "slaveId", 0);
        }

        /// <summary>
        /// Writes only seven attributes. Address, VListName and the three Tpg fields do not survive
        /// a save and load through this path.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<uint>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "commId", CommId);
            writer.WriteValueAsAttribute<uint>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "offset", Offset);
            writer.WriteValueAsAttribute<uint>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "length", Length);
            writer.WriteValueAsAttribute<ElementarySTType>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "elementaryType", ElementaryType);
            writer.WriteValueAsAttribute<bool>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "timeIsSystemRtc", TimeIsSystemRtc);
            writer.WriteValueAsAttribute<ParentTypeFamilyKind>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "parentTypeFamily", ParentTypeFamily);
            writer.WriteValueAsAttribute<byte>(TcpClientUpdateChannel.AlvoTixXmlNamespace, "slaveId", SlaveId);
        }

        #endregion
    }

    /// <summary>
    /// Members before ALARM_POINT are numbered from 0 in declaration order (BOOL 0, SINT 1 …
    /// BASIC_BOOL_TPG 22), so inserting or moving one changes every later number.
    /// </summary>
    public enum ElementarySTType
    {
        BOOL,
        SINT, INT, DINT, LINT, USINT, UINT, UDINT, ULINT, BYTE, WORD, DWORD, LWORD,
        REAL, LREAL,
        TIME, DATE, TOD, DT,
        STRING,
        BASIC_INT_TPG, BASIC_REAL_TPG, BASIC_BOOL_TPG,
        /// <summary>
        /// None of the SSCPHelpers switches handles this value: GetTypeSizeInBits gives -1,
        /// GetAlvoTixType and ParseValue give null, and encoding leaves the buffer unchanged.
        /// </summary>
        ALARM_POINT = 999
    }

}

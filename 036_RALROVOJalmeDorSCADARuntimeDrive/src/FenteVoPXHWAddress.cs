/*
 * Holds the addressing settings of one FenteVoPX data point as plain fields behind get/set
 * properties. ToString joins the address, CommId and data type into "address.commId.type", and
 * both the read and write address strings reuse that result, so they are always identical. Saving
 * writes the values as XML child elements. Loading first restores defaults, then fills fields from
 * matching elements until the closing CommParams element, and silently keeps the prior value when
 * an entry fails to parse. Cloning creates a new instance through the default constructor, which
 * applies the defaults, and then copies values onto it.
 */
using System;
using System.Xml;
using System.Globalization;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.FenteVoPX
{
    /// <summary>
    /// Addressing settings for one data point of the FenteVoPX driver. They are shown as
    /// "address.commId.type", saved to and loaded from XML, and copied.
    /// </summary>
    public class FenteVoPXHWAddress : ICommunicationParameters
    {
        /// <summary>
        /// Leading segment of the address string; SetDefaultValues sets it to 128.
        /// </summary>
        private int m_Address;
        private ushort m_CommId;
        private ushort m_DBF_Id;
        private int m_Length;
        /// <summary>
        /// Trailing segment of the address string. It is saved by enum name and parsed back without
        /// regard to case.
        /// </summary>
        private FenteVoCommObjectDataType m_CommObjectDataType;
        private ushort m_WriteCommandCommId;
        private int m_DecimalPlaces;
        private PXVariableCategory m_VariableCategory;

        private ushort m_VersionCommId;
        private ushort m_FirmwareVersion;
        private ushort m_ConfigurationCrc;
        private int m_GroupId;

		#region Properties
		public int Address
		{
			get { return m_Address; }
			set { m_Address = value; }
		}

		public ushort CommId
		{
			get { return m_CommId; }
			set { m_CommId = value; }
		}

		public ushort DBF_Id
		{
			get { return m_DBF_Id; }
			set { m_DBF_Id = value; }
		}

		public int Length
		{
			get { return m_Length; }
			set { m_Length = value; }
		}

		public FenteVoCommObjectDataType CommObjectDataType
		{
			get { return m_CommObjectDataType; }
			set { m_CommObjectDataType = value; }
		}

        public ushort WriteCommandCommId
        {
            get { return m_WriteCommandCommId; }
            set { m_WriteCommandCommId = value; }
        }

		public int DecimalPlaces
		{
			get { return m_DecimalPlaces; }
			set { m_DecimalPlaces = value; }
		}

        public PXVariableCategory VariableCategory
        {
            get { return m_VariableCategory; }
            set { m_VariableCategory = value; }
        }

        public ushort VersionCommId
        {
            get { return m_VersionCommId; }
            set { m_VersionCommId = value; }
        }

        public ushort FirmwareVersion
        {
            get { return m_FirmwareVersion; }
            set { m_FirmwareVersion = value; }
        }

        public ushort ConfigurationCrc
        {
            get { return m_ConfigurationCrc; }
            set { m_ConfigurationCrc = value; }
        }

        public int GroupId
        {
            get { return m_GroupId; }
            set { m_GroupId = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Starts every new instance from the same values that LoadCommunicationParametersFromXML
        /// resets to before it reads.
        /// </summary>
        public FenteVoPXHWAddress()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Defaults are Address 128, data type UINT16, category Value and zero for the other fields
        /// assigned here. Fields this method does not assign keep their current value, which is
        /// zero on a freshly constructed instance.
        /// </summary>
        private void SetDefaultValues()
        {
            m_Address = 128;
            m_CommId = 0;
            m_DBF_Id = 0;
            m_Length = 0;
            m_CommObjectDataType = FenteVoCommObjectDataType.UINT16;
            m_WriteCommandCommId = 0;
            m_DecimalPlaces = 0;
            m_VariableCategory = PXVariableCategory.Value; 
            m_VersionCommId = 0;
            m_VariableCategory = PXVariableCategory.Value;
        }

        #endregion

        /// <summary>
        /// For example, Address 128, CommId 5 and UINT16 give "128.5.UINT16". The invariant culture
        /// keeps the numbers free of locale formatting. An enum value with no defined name is
        /// printed as its number.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}.{1}.{2}",
                m_Address, m_CommId, m_CommObjectDataType.ToString());
        }

        #region ICommunicationParameters Members

        /// <summary>
        /// Ties these parameters to the FenteVoPX driver.
        /// </summary>
        public Guid DriverGuid
        {
            get { return FenteVoPXDriver.DriverGUID; }
        }

        /// <summary>
        /// Same text as WriteAddressString, because both call ToString.
        /// </summary>
        public string ReadAddressString
        {
            get { return ToString(); }
        }

        public string WriteAddressString
        {
            get { return ToString(); }
        }

        /// <summary>
        /// Returns the two address strings together; with this class they are equal.
        /// </summary>
        public void GetAddressStrings( out string read_address, out string write_address )
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Writes only the child elements, in a fixed order; the caller provides the enclosing
        /// element. XmlConvert writes numbers in culture-independent form, which is the form the
        /// XmlConvert parsers in the load method expect.
        /// </summary>
        public void SaveCommunicationParametersToXML( XmlWriter text_writer )
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("CommId", XmlConvert.ToString(m_CommId));
            text_writer.WriteElementString("DBFId", XmlConvert.ToString(m_DBF_Id));
            text_writer.WriteElementString("Length", XmlConvert.ToString(m_Length));
            text_writer.WriteElementString("CommObjectDataType", Enum.GetName(typeof(FenteVoCommObjectDataType), m_CommObjectDataType));
            text_writer.WriteElementString("WriteCommandCommId", XmlConvert.ToString(m_WriteCommandCommId));
            text_writer.WriteElementString("DecimalPlaces", XmlConvert.ToString(m_DecimalPlaces));
            text_writer.WriteElementString("VersionCommId", XmlConvert.ToString(m_VersionCommId));
            text_writer.WriteElementString("VariableCategory", Enum.GetName(typeof(PXVariableCategory), m_VariableCategory));
            text_writer.WriteElementString("ConfigurationCrc", XmlConvert.ToString(m_ConfigurationCrc));
            text_writer.WriteElementString("FirmwareVersion", XmlConvert.ToString(m_FirmwareVersion));
        }

        /// <summary>
        /// Resetting first means any element that is missing from the XML leaves its field at the
        /// default, not at a value from an earlier load on this instance.
        /// </summary>
        public void LoadCommunicationParametersFromXML( XmlReader comm_params_reader )
        {
            SetDefaultValues();

            // The loop also ends when Auxiliary.ReadAndMoveToContent returns false, so input that
            // ends before the closing CommParams tag still returns without throwing.
            while ( Auxiliary.ReadAndMoveToContent(comm_params_reader) == true )
            {   
                // Self-closing elements such as <Address/> are skipped, so their fields keep their
                // defaults. Element names that match no case are ignored.
                if ( comm_params_reader.NodeType == XmlNodeType.Element && comm_params_reader.IsEmptyElement == false )
                {
                    switch ( comm_params_reader.LocalName )
                    {
                    // A value that cannot be parsed, such as "abc" or a number beyond the int
                    // range, is dropped by the empty catch, and the field keeps its default.
                    case "Address":
                        try
                        {
                            m_Address = XmlConvert.ToInt32(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    // ToUInt16 accepts only 0 to 65535, so a value such as "70000" throws and is
                    // ignored here.
                    case "CommId":
                        try
                        {
                            m_CommId = XmlConvert.ToUInt16(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    case "DBFId":
                        try
                        {
                            m_DBF_Id = XmlConvert.ToUInt16(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    case "Length":
                        try
                        {
                            m_Length = XmlConvert.ToInt32(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    // Parsing ignores case, so "uint16" matches UINT16. Enum.Parse also accepts
                    // numeric strings, including numbers that have no named value.
                    case "CommObjectDataType":
                        try
                        {
                            m_CommObjectDataType = (FenteVoCommObjectDataType) Enum.Parse(typeof(FenteVoCommObjectDataType), comm_params_reader.ReadString(), ignoreCase: true);
                        }
                        catch { }
                        break;
                    case "WriteCommandCommId":
                        try
                        {
                            m_WriteCommandCommId = XmlConvert.ToUInt16(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    case "DecimalPlaces":
                        try
                        {
                            m_DecimalPlaces = XmlConvert.ToInt32(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    case "VersionCommId":
                        try
                        {
                            m_VersionCommId = XmlConvert.ToUInt16(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    // Uses the same case-insensitive parse as CommObjectDataType, and an
                    // unreadable name likewise leaves the Value default in place.
                    case "VariableCategory":
                        try
                        {
                            m_VariableCategory = (PXVariableCategory) Enum.Parse(typeof(PXVariableCategory), comm_params_reader.ReadString(), ignoreCase: true);
                        }
                        catch { }
                        break;
                    case "ConfigurationCrc":
                        try
                        {
                            m_ConfigurationCrc = XmlConvert.ToUInt16(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    case "FirmwareVersion":
                        try
                        {
                            m_FirmwareVersion = XmlConvert.ToUInt16(comm_params_reader.ReadString());
                        }
                        catch { }
                        break;
                    }
                }
                // The check runs on every pass, including passes after ReadString has moved the
                // reader. This lets the load stop on the closing CommParams tag without reading
                // past it.
                if ( comm_params_reader.LocalName == "CommParams" )
                    if ( comm_params_reader.NodeType == XmlNodeType.EndElement )
                        break;
            }
        }

        /// <summary>
        /// The constructor applies the defaults first. Each assignment below then overwrites one of
        /// those defaults with this instance's value.
        /// </summary>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            FenteVoPXHWAddress params_clone = new FenteVoPXHWAddress();
            params_clone.Address = m_Address;
            params_clone.CommId = m_CommId;
            params_clone.CommObjectDataType = m_CommObjectDataType;
            params_clone.Length = m_Length;
            params_clone.WriteCommandCommId = m_WriteCommandCommId;
            params_clone.DecimalPlaces = DecimalPlaces;
            params_clone.VersionCommId = VersionCommId;
            params_clone.VariableCategory = VariableCategory;
            params_clone.ConfigurationCrc = ConfigurationCrc;
            params_clone.FirmwareVersion = FirmwareVersion;
            return params_clone;
        }

        /// <summary>
        /// Returns the default value of CommunicationDataTypeDescription, which is null if that
        /// type is a class and zero-filled if it is a struct.
        /// </summary>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            return default(CommunicationDataTypeDescription);
        }

        #endregion
    }
}

/*
 * Describes where one Xtender value lives: destination address, object id, data format and whether
 * it may be written. ToString joins the first three as "Address.ObjectId.DataFormat". That string
 * is the read address, and also the write address when the value is writable; a read-only value
 * gets "#" as its write address. ReadFrom and WriteTo route through LegacyXmlSerialization to the
 * XML save and load methods. Loading resets every field to its default before reading, so elements
 * that are missing or cannot be parsed keep their default values.
 */
using System;
using System.Globalization;
using System.Xml;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;


namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Xtender
{
    /// <summary>
    /// Numbering skips 4. XML storage writes the member name, not its number.
    /// </summary>
    public enum XtenderDataFormat
    {
        Bool = 1,
        Int16 = 2,
        Enum = 3,
        Int32 = 5,
        Float = 6
    };

    public class XtenderHWAddress : ICommunicationParameters
    {
        public string DefaultName => "xtenderHWAddress";
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        private uint m_Address;
        public uint Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }

        private uint m_ObjectId;
        public uint ObjectId
        {
            get { return m_ObjectId; }
            set { m_ObjectId = value; }
        }

        private XtenderDataFormat m_DataFormat;
        public XtenderDataFormat DataFormat
        {
            get { return m_DataFormat; }
            set { m_DataFormat = value; }
        }

        private bool m_IsWritableParameter;
        public bool IsWritableParameter
        {
            get { return m_IsWritableParameter; }
            set { m_IsWritableParameter = value; }
        }

        public XtenderHWAddress()
        {
            SetDefaultValues();
        }

        private void SetDefaultValues()
        {
            m_Address = 1; //DestinationAddress
            m_ObjectId = 3000;
            m_DataFormat = XtenderDataFormat.Bool;
            m_IsWritableParameter = false;
        }

        /// <summary>
        /// With the defaults this yields "1.3000.Bool". The invariant culture keeps the numbers
        /// free of locale-specific formatting.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", m_Address, m_ObjectId, m_DataFormat.ToString());
        }


        #region ICommunicationParameters Members

        public Guid DriverGuid
        {
            get { return XtenderDriver.DriverGUID; }
        }

        public string ReadAddressString
        {
            get { return ToString(); }
        }

        public string WriteAddressString
        {
            get 
            {
                // A non-writable value reports "#" instead of an address, so a caller gets a write
                // string either way.
                if (m_IsWritableParameter)
                    return ToString();
                else
                    return "#"; 
            }
        }

        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// These element names must match the case labels in LoadCommunicationParametersFromXML, or
        /// the saved value is ignored on load.
        /// </summary>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            text_writer.WriteElementString("Address", XmlConvert.ToString(m_Address));
            text_writer.WriteElementString("ObjectId", XmlConvert.ToString(m_ObjectId));
            text_writer.WriteElementString("DataFormat", m_DataFormat.ToString());
            text_writer.WriteElementString("IsWritableParameter", XmlConvert.ToString(m_IsWritableParameter));
        }

        public void LoadCommunicationParametersFromXML(System.Xml.XmlReader comm_params_reader)
        {
            // Resetting first means a field absent from the XML takes its default, not whatever an
            // earlier load left behind.
            SetDefaultValues();

            while (Auxiliary.ReadAndMoveToContent(comm_params_reader))
            {
                // Empty elements such as <Address/> are skipped, so that field keeps its default.
                if ((comm_params_reader.NodeType == XmlNodeType.Element) && (!comm_params_reader.IsEmptyElement))
                {
                    switch (comm_params_reader.LocalName)
                    {
                        case "Address":
                            // Each field is parsed in its own try block, so bad text, e.g. "abc"
                            // for Address, leaves only that field at its default and reading
                            // continues.
                            try { m_Address = XmlConvert.ToUInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "ObjectId":
                            try { m_ObjectId = XmlConvert.ToUInt32(comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "DataFormat":
                            // Enum.Parse here is case-sensitive and matches the member names
                            // written by SaveCommunicationParametersToXML, e.g. "Float".
                            try { m_DataFormat = (XtenderDataFormat)Enum.Parse(typeof(XtenderDataFormat), comm_params_reader.ReadString()); }
                            catch { }
                            break;
                        case "IsWritableParameter":
                            try { m_IsWritableParameter = XmlConvert.ToBoolean(comm_params_reader.ReadString()); }
                            catch { }
                            break;

                    }
                }

                // Reading stops at the closing CommParams tag, so elements after it are not
                // consumed; otherwise the loop ends when ReadAndMoveToContent returns false.
                if ((comm_params_reader.LocalName == "CommParams") && (comm_params_reader.NodeType == XmlNodeType.EndElement))
                    return;
            }
        }

        public ICommunicationParameters CloneCommunicationParameters()
        {
            // The constructor's defaults are immediately overwritten by copying all four fields,
            // giving an independent copy.
            XtenderHWAddress return_value = new XtenderHWAddress();

            return_value.m_Address = this.m_Address;
            return_value.m_DataFormat = this.m_DataFormat;
            return_value.m_IsWritableParameter = this.m_IsWritableParameter;
            return_value.m_ObjectId = this.m_ObjectId;

            return return_value;
        }

        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // Returns a default-constructed description; nothing from this address is placed in
            // it.
            return new CommunicationDataTypeDescription();
        }
        #endregion
    }
}

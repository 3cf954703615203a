/*
 * Holds the SNMP address of one communication variable: an OID, a host, a port and two flags. The
 * SNMP client driver attaches one instance to each variable. Every instance starts from fixed
 * defaults, and loading resets to those defaults before overwriting each field it finds, so an
 * element that is absent or fails to parse keeps its default. SaveCommunicationParametersToXML and
 * LoadCommunicationParametersFromXML use the same element names, and WriteTo and ReadFrom route
 * the host's serializer through them. Reads and writes share one address string, and it is built
 * from the OID alone.
 */
using System;
using System.Xml;
using SnmpSharpNet;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SNMPClient
{
    /// <summary>
    /// This class represents the address of SNMP PLC or SNMP Agent and the structure of its data.
    /// </summary>
    public class SNMPClientAddress : ICommunicationParameters
    {
        public string DefaultName => "sNMPClientAddress";
        /// <summary>
        /// Deserialization goes through the legacy XML adapter, which hands an XmlReader to
        /// LoadCommunicationParametersFromXML. WriteTo pairs it with
        /// SaveCommunicationParametersToXML, so the element names in those two methods must stay in
        /// step.
        /// </summary>
        public void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.ReadFrom(reader, LoadCommunicationParametersFromXML);
        /// <summary>
        /// The type id is the GUID of the runtime type, so a subclass would report its own GUID
        /// instead of this class's.
        /// </summary>
        public System.Guid TypeId => GetType().GUID;
        public void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer) => RALROVO.JalmeDor.SCADA.Runtime.Shared.DataUpdating.LegacyXmlSerialization.WriteTo(writer, SaveCommunicationParametersToXML);
        #region Fields
        /// <summary>
        /// The variable to store the object identifier used to access data in SNMP Client address.
        /// </summary>
        Oid m_OID;

        /// <summary>
        /// The variable to store the named or IP address of host of SNMP Client address.
        /// </summary>
        string m_Host;

        /// <summary>
        /// The variable to store port value of SNMP Client address.
        /// </summary>
        int m_Port;
        
        /// <summary>
        /// The variable to store flag determining whether the variable is a SNMP trap.
        /// </summary>
        bool m_IsTrap;

        /// <summary>
        /// The variable to store flag determining whether string value should be chopped to the longest double.
        /// </summary>
        bool m_ParseStringTypeAsDouble;
        #endregion Fields

        #region Accessors
        /// <summary>
        /// Gets or sets the value denoting the object identifier used to access data in SNMP Client address.
        /// </summary>
        public Oid OID
        {
            get { return m_OID; }
            set { m_OID = value; }
        }

        /// <summary>
        /// Gets or sets the string denoting named or IP address of host of SNMP Client address.
        /// </summary>
        public string Host
        {
            get { return m_Host; }
            set { m_Host = value; }
        }

        /// <summary>
        /// Gets or sets the value denoting port of SNMP Client address.
        /// </summary>
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        /// <summary>
        /// Gets or sets the value determining whether the variable is a SNMP trap.
        /// </summary>
        public bool IsTrap
        {
            get { return m_IsTrap; }
            set { m_IsTrap = value; }
        }

        /// <summary>
        /// Gets or sets the value determining whether string value should be chopped to the longest double.
        /// </summary>
        public bool ParseStringTypeAsDouble
        {
            get { return m_ParseStringTypeAsDouble; }
            set { m_ParseStringTypeAsDouble = value; }
        }
        #endregion Accessors

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the SNMPClientAddress class.
        /// </summary>
        public SNMPClientAddress()
        {
            // Every new instance starts from the defaults, including those made by
            // CloneCommunicationParameters and by the driver's CreateCommunicationParameters and
            // LoadCommunicationParametersFromXML.
            SetDefaultParameters();
        }
        #endregion Constructors

        #region Implementation of ICommunicationParameters
        /// <summary>
        /// Gets ID of SNMP Client Driver built into RapidControl.
        /// </summary>
        public Guid DriverGuid
        {
            // Every address reports the driver's static GUID, which ties it to SNMPClientDriver
            // whatever OID or host it holds.
            get { return SNMPClientDriver.DriverGUID; }
        }

        /// <summary>
        /// Gets the addresses for reading and writing the variable.
        /// </summary>
        /// <param name="read_address">The address for reading the variable.</param>
        /// <param name="write_address">The address for writing the variable.</param>
        public void GetAddressStrings(out string read_address, out string write_address)
        {
            read_address = ReadAddressString;
            write_address = WriteAddressString;
        }

        /// <summary>
        /// Gets the string denoting the address for reading the variable.
        /// </summary>
        public string ReadAddressString
        {
            get
            {
                return string.Format("{0}", m_OID.ToString());
            }
        }

        /// <summary>
        /// Gets the string denoting the address for writing the variable.
        /// </summary>
        public string WriteAddressString
        {
            // Writes use the same OID-only string as reads.
            get { return ReadAddressString; }
        }

        /// <summary>
        /// Saves current parameters of SNMPClientAddress instance to XML file.
        /// </summary>
        /// <param name="text_writer">The XmlWriter to save SNMPClientAddress to.</param>
        public void SaveCommunicationParametersToXML(XmlWriter text_writer)
        {
            // ToString is called on the OID, so it must be set when saving. The constructor and
            // the loader always leave one, because a failed OID parse keeps the default.
            text_writer.WriteElementString("OID", m_OID.ToString());
            text_writer.WriteElementString("Host", m_Host);
            // XmlConvert writes culture-independent text such as 161 or true, and the XmlConvert
            // calls in the loader parse that text back.
            text_writer.WriteElementString("Port", XmlConvert.ToString(m_Port));
            text_writer.WriteElementString("IsTrap", XmlConvert.ToString(m_IsTrap));
            text_writer.WriteElementString("ParseStringTypeAsDouble", XmlConvert.ToString(m_ParseStringTypeAsDouble));
        }

        /// <summary>
        /// Loads parameters of SNMPClientAddress instance from XmLReader.
        /// </summary>
        /// <param name="commParamsReader">The XmlReader to load SNMPClientAddress from.</param>
        public void LoadCommunicationParametersFromXML(XmlReader commParamsReader)
        {
            // Resetting first means values from before this load never survive. A missing Port
            // element gives 161, not whatever the port was before.
            SetDefaultParameters();
            while (Auxiliary.ReadAndMoveToContent(commParamsReader))
            {
                // Empty elements such as <Host/> are skipped, so they also leave the default.
                if (commParamsReader.NodeType == XmlNodeType.Element && !commParamsReader.IsEmptyElement)
                {
                    switch (commParamsReader.LocalName)
                    {
                        case "OID":
                            try
                            {
                                // If constructing the Oid throws, the empty catch keeps the value
                                // set by SetDefaultParameters.
                                m_OID = new Oid(commParamsReader.ReadString());
                            }
                            catch{}
                            break;

                        case "Host":
                            try
                            {
                                m_Host = commParamsReader.ReadString();
                            }
                            catch { }
                            break;

                        case "Port":
                            try
                            {
                                // Text such as "abc" or "161.5" makes ToInt32 throw, and the port
                                // stays 161. No range check is made, so 0 or 70000 are stored as
                                // given.
                                m_Port = XmlConvert.ToInt32(commParamsReader.ReadString());
                            }
                            catch { }
                            break;

                        case "IsTrap":
                            try
                            {
                                // XmlConvert.ToBoolean accepts true, false, 1 and 0. Any other
                                // text throws and leaves false.
                                m_IsTrap = XmlConvert.ToBoolean(commParamsReader.ReadString());
                            }
                            catch { }
                            break;

                        case "ParseStringTypeAsDouble":
                            try
                            {
                                m_ParseStringTypeAsDouble = XmlConvert.ToBoolean(commParamsReader.ReadString());
                            }
                            catch { }
                            break;
                    }
                }
                // The loop ends at the closing CommParams tag, so the reader does not move into
                // the XML that follows. Without that tag it continues until ReadAndMoveToContent
                // returns false.
                if(commParamsReader.LocalName == "CommParams" && commParamsReader.NodeType == XmlNodeType.EndElement)
                    break;
            }
        }

        /// <summary>
        /// Clones communication parameters to separate instance.
        /// </summary>
        /// <returns>The new instance of communication parameters.</returns>
        public ICommunicationParameters CloneCommunicationParameters()
        {
            // The constructor first sets defaults, and then each field is overwritten by direct
            // assignment, so the clone ends with the source's values.
            SNMPClientAddress address_template = new SNMPClientAddress();
            address_template.m_OID = m_OID;
            address_template.m_Host = m_Host;
            address_template.m_Port = m_Port;
            address_template.m_IsTrap = m_IsTrap;
            address_template.m_ParseStringTypeAsDouble = m_ParseStringTypeAsDouble;
            return address_template;
        }

        /// <summary>
        /// Gets the type description degree (UserData)
        /// </summary>
        /// <returns>The type description.</returns>
        public CommunicationDataTypeDescription GetTypeDescription()
        {
            // A new description is returned with nothing set on it. No data type information is
            // given for SNMP variables.
            CommunicationDataTypeDescription type_description = new CommunicationDataTypeDescription();
            return type_description;
        }

        /// <summary>
        /// The constructor and the loader share this method so both start from the same values.
        /// Port 161 is the standard SNMP agent port.
        /// </summary>
        private void SetDefaultParameters()
        {
            m_OID = new Oid("1");
            m_Host = "127.0.0.1";
            m_Port = 161;
            m_IsTrap = false;
            m_ParseStringTypeAsDouble = false;
        }
        #endregion Implementation of ICommunicationParameters
    };
}

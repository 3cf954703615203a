/*
 * Describes the OPC server client type to the configurator: fixed identifiers, the XML document,
 * namespace and node names that store its settings, and factories for its common and
 * connection-specific configuration objects. Connection-specific settings are edited in one static
 * OPCServerProperties control that every instance shares, and no common edit control is offered.
 */
using RALROVO.AlvoTix.Client.Configurator.Clients.Properties;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    public class OPCServerClientProperties : IClientConfigurationProperties
    {
        #region static fields and constant values

        public const string OPC_SERVER_ID = "OPC";
        public const string OPC_SERVER_DESCRIPTION = "OPC server";        

        /// <summary>
        /// Name written for new documents; AcceptsXmlDocumentName also accepts the older name below
        /// when reading.
        /// </summary>
        public const string OPC_SERVER_XML_DOCUMENT_NAME = "opcServerConfig";

        //defined for backwards compatibility
        public const string OPC_SERVER_XML_DOCUMENT_NAME_OLD = "OPCServerConfiguration";

        /// <summary>
        /// Must equal the element name that OPCServerConnectionSpecificConfiguration.SaveToXML
        /// writes, because its LoadFromXML only parses the current format when the node's local
        /// name matches this value.
        /// </summary>
        public const string OPC_SERVER_XML_CONNECTION_SPECIFIC_NODE_NAME = "opc";
        public const string OPC_SERVER_XML_COMMON_NODE_NAME = "opcServerCommonProperties";
        public const string OPC_SERVER_XMLNS = "http://dev.jalmedor.net/xml/config/client/opc";

        public const int OPC_SERVER_MAX_ALLOWED_CLIENTS = -1;

        /// <summary>
        /// Created once when the type initializes, so every instance of this class returns this
        /// same control object from ConnectionSpecificEditControl.
        /// </summary>
        private static OPCServerProperties OPCServerProperties = new OPCServerProperties();

        #endregion static fields and constant values

        #region constructors

        public OPCServerClientProperties()
        {
        }

        #endregion constructors

        #region IRalrovoClientProperties Member

        public string ID
        {
            get { return OPC_SERVER_ID; }
        }

        public string Description
        {
            get { return OPC_SERVER_DESCRIPTION; }
        }

        public string XmlDocumentName
        {
            get { return OPC_SERVER_XML_DOCUMENT_NAME; }
        }

        /// <summary>
        /// Plain case-sensitive string equality against both names; a null name matches neither and
        /// yields false.
        /// </summary>
        public bool AcceptsXmlDocumentName(string documentName)
        {
            return documentName == OPC_SERVER_XML_DOCUMENT_NAME || documentName == OPC_SERVER_XML_DOCUMENT_NAME_OLD;
        }

        public string XmlNameSpace
        {
            get { return OPC_SERVER_XMLNS; }
        }

        public string XmlConnectionSpecificNodeName
        {
            get { return OPC_SERVER_XML_CONNECTION_SPECIFIC_NODE_NAME; }
        }

        public string XmlCommonNodeName
        {
            get { return OPC_SERVER_XML_COMMON_NODE_NAME; }
        }

        public IClientCommonConfiguration CreateCommonConfiguration()
        {
            return new OPCServerCommonConfiguration();
        }

        public IClientConnectionSpecificConfiguration CreateConnectionSpecificConfiguration()
        {
            return new OPCServerConnectionSpecificConfiguration();
        }

        Control IClientConfigurationProperties.CommonEditControl
        {
            // Returns null: this client type offers no editor for common settings.
            get { return null; }
        }

        Control IClientConfigurationProperties.ConnectionSpecificEditControl
        {
            get { return OPCServerProperties; }
        }

        /// <summary>
        /// Returns the description, so anything that formats the object as text shows it.
        /// </summary>
        public override string ToString()
        {
            return OPC_SERVER_DESCRIPTION;
        }

        public int MaxAllowedConnections
        {
            get {return OPC_SERVER_MAX_ALLOWED_CLIENTS;}
        }

        #endregion IRalrovoClientProperties Member
    }
}

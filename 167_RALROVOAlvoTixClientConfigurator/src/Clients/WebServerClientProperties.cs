/*
 * Describes the web server client type to the configurator through fixed names and factories. It
 * supplies the ID, description, XML document, node and namespace names, factories for the common
 * and connection-specific configurations, and the edit controls. Only the common settings have an
 * edit control; the connection-specific one is null. MaxAllowedConnections is -1, so
 * CanAddConnection allows unlimited connections for this type.
 */
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    //Used to define the properties for the client. When a new client type is implemented,
    //a class implementing IClientConfigurationProperties has to be created to the client, and
    //used in the configurator control
    public class WebServerClientProperties : IClientConfigurationProperties
    {
        public const string WEB_SERVER_ID = "Web";
        public const string WEB_SERVER_DESCRIPTION = "Web server";
        public const string WEB_SERVER_XML_DOCUMENT_NAME = "webServerConfig";
        public const string WEB_SERVER_XML_NODE_NAME = "webServer";
        /// <summary>
        /// Static, so one edit control is created when the type is first used, and
        /// CommonEditControl returns that same control for every instance.
        /// </summary>
        static Properties.WebServerCommonProperties WebServerCommonProperties = new Properties.WebServerCommonProperties();

        /// <summary>
        /// Matches the login element name written by WebServerCommonConfiguration.SaveToXML.
        /// </summary>
        public const string WEB_SERVER_XML_COMMON_NODE_NAME = "login";

        public const string WEB_SERVER_XMLNS = "http://dev.jalmedor.net/xml/config/client/ws";



        #region IClientConfigurationProperties Members

        public string ID
        {
            get { return (WEB_SERVER_ID); }
        }

        public string Description
        {
            get { return (WEB_SERVER_DESCRIPTION); }
        }

        public string XmlDocumentName
        {
            get { return (WEB_SERVER_XML_DOCUMENT_NAME); }
        }

        /// <summary>
        /// Exact, case-sensitive comparison; only this one document name is accepted.
        /// </summary>
        public bool AcceptsXmlDocumentName(string documentName)
        {
            return (documentName == WEB_SERVER_XML_DOCUMENT_NAME);
        }

        public string XmlNodeName
        {
            get { return (WEB_SERVER_XML_NODE_NAME); }
        }

        public string XmlNameSpace
        {
            get { return (WEB_SERVER_XMLNS); }
        }

        /// <summary>
        /// Returns the same name as XmlNodeName.
        /// </summary>
        public string XmlConnectionSpecificNodeName
        {
            get { return (WEB_SERVER_XML_NODE_NAME); }
        }

        public string XmlCommonNodeName
        {
            get { return (WEB_SERVER_XML_COMMON_NODE_NAME); }
        }

        /// <summary>
        /// Each call gives a new object with default values, so setting
        /// ClientConfigurationProperties always starts from defaults.
        /// </summary>
        public IClientCommonConfiguration CreateCommonConfiguration()
        {
            return (new WebServerCommonConfiguration());
        }


        public IClientConnectionSpecificConfiguration
            CreateConnectionSpecificConfiguration()
        {
            return (new WebServerConnectionSpecificConfiguration());
        }

        public Control CommonEditControl
        {
            get { return (WebServerCommonProperties); }
        }

        public Control ConnectionSpecificEditControl
        {
            get { return (null); }
        }

        public override string ToString()
        {
            return (WEB_SERVER_DESCRIPTION);
        }

        public int MaxAllowedConnections
        {
            get { return (-1); }
        }

        #endregion

    }
}

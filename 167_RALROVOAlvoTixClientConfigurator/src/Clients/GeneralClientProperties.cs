/*
 * Defines the "General" client type, which reports fixed identifiers and XML names and creates
 * configuration objects whose load, save, fill, read and validate methods do nothing. Validation
 * always passes and the change check always reports no change. Both edit-control properties return
 * null. The only state is the connection ID held in memory by the connection-specific object.
 */
using System;
using System.Xml;
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
    /// <summary>
    /// This class describes a set of variables which are not client specific.
    /// </summary>
    public class GeneralClientCommonConfiguration : IClientCommonConfiguration
    {
        #region IClientCommonConfiguration Members

        /// <summary>
        /// Writes no elements, so a saved general client carries no settings of its own.
        /// </summary>
        public void SaveToXML(System.Xml.XmlWriter writer)
        {

        }

        /// <summary>
        /// Both arguments are ignored, so loading never fails and never changes this object.
        /// </summary>
        public void LoadFromXML(ClientConfiguration clientConfiguration, System.Xml.XmlNode node)
        {

        }

        public void FillValues(System.Windows.Forms.Control edit_control)
        {
        }

        public void GetValues(System.Windows.Forms.Control edit_control)
        {
        }

        /// <summary>
        /// Returns true whatever show_info is, so no message is ever shown from here.
        /// </summary>
        public bool ValidateValues(System.Windows.Forms.Control edit_control, bool show_info)
        {
            return true;
        }

        /// <summary>
        /// Reports no unsaved edits for any control, because no values are ever read from one.
        /// </summary>
        public bool ValuesChanged(System.Windows.Forms.Control edit_control)
        {
            return false;
        }
        #endregion
    }

    /// <summary>
    /// This class describes a set of variables which are client specific.
    /// </summary>
    public class GeneralClientConnectionSpecificConfiguration : IClientConnectionSpecificConfiguration
    {
        /// <summary>
        /// Not written by SaveToXML or read by LoadFromXML, so it lives only in memory and is null
        /// until the setter runs.
        /// </summary>
        private String m_connection_id;

        /// <summary>
        /// This property holds the connection ID for which these properties are intended.
        /// </summary>
        public string ConnectionID
        {
            get { return m_connection_id; }
            set { m_connection_id = value; }
        }

        #region IClientConnectionSpecificConfiguration Members

        /// <summary>
        /// Writes nothing, and ConnectionID is not included either.
        /// </summary>
        public void SaveToXML(System.Xml.XmlWriter writer)
        {
        }

        public void LoadFromXML(System.Xml.XmlNode node)
        {
        }

        public void FillValues(System.Windows.Forms.Control edit_control)
        {
        }

        public void GetValues(System.Windows.Forms.Control edit_control)
        {

        }

        public bool ValidateValues(System.Windows.Forms.Control edit_control, bool show_info)
        {
            return true;
        }

        public bool ValuesChanged(System.Windows.Forms.Control edit_control)
        {
            return false;
        }

        #endregion
    }

    /// <summary>
    /// This class describes a general client configuration that doesn't fall into any other category
    /// </summary>
    public class GeneralClientProperties : IClientConfigurationProperties
    {
        public const String GENERAL_CLIENT_ID = "General";
        public const String GENERAL_CLIENT_DESCRIPTION = "General client";
        public const String GENERAL_CLIENT_XML_DOCUMENT_NAME = "generalClientConfig";
        /// <summary>
        /// Same text as GENERAL_CLIENT_XML_COMMON_NODE_NAME, and XmlConnectionSpecificNodeName also
        /// returns this constant, so the node name, connection-specific node name and common node
        /// name are all "generalClient".
        /// </summary>
        public const String GENERAL_CLIENT_XML_NODE_NAME = "generalClient";
        public const String GENERAL_CLIENT_XML_COMMON_NODE_NAME = "generalClient";
        public const String GENERAL_CLIENT_XMLNS = "http://config.example/xml/config/client/general";
       
        /// <summary>
        /// This constructor doesn't do anything since all the inherited classes have to have a 
        /// default constructor
        /// </summary>
        public GeneralClientProperties()
        {
        }

        #region IClientConfigurationProperties Members

        public String ID
        {
            get { return GENERAL_CLIENT_ID; }
        }

        public string Description
        {
            get { return GENERAL_CLIENT_DESCRIPTION; }
        }

        public string XmlDocumentName
        {
            get { return GENERAL_CLIENT_XML_DOCUMENT_NAME; }
        }

        /// <summary>
        /// Exact, case-sensitive comparison with GENERAL_CLIENT_XML_DOCUMENT_NAME, so
        /// "GeneralClientConfig" or null gives false.
        /// </summary>
        public bool AcceptsXmlDocumentName(String documentName)
        {
            return documentName == GENERAL_CLIENT_XML_DOCUMENT_NAME;
        }

        public string XmlNodeName
        {
            get { return GENERAL_CLIENT_XML_NODE_NAME; }
        }

        public string XmlNameSpace
        {
            get { return GENERAL_CLIENT_XMLNS; }
        }

        public string XmlConnectionSpecificNodeName
        {
            get { return GENERAL_CLIENT_XML_NODE_NAME; }
        }

        public string XmlCommonNodeName
        {
            get { return GENERAL_CLIENT_XML_COMMON_NODE_NAME; }
        }

        /// <summary>
        /// Each call returns a new instance, so callers never share configuration state.
        /// </summary>
        public IClientCommonConfiguration CreateCommonConfiguration()
        {
            return new GeneralClientCommonConfiguration();
        }

        public IClientConnectionSpecificConfiguration CreateConnectionSpecificConfiguration()
        {
            return new GeneralClientConnectionSpecificConfiguration();
        }

        /// <summary>
        /// Both edit controls are null, so FillValues and GetValues have no control to work on for
        /// this type.
        /// </summary>
        public Control CommonEditControl
        {
            get { return null; }
        }

        public Control ConnectionSpecificEditControl
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the same text as Description.
        /// </summary>
        public override string ToString()
        {
            return GENERAL_CLIENT_DESCRIPTION;
        }

        public int MaxAllowedConnections
        {
            get { return -1; }
        }

        #endregion
    }
}

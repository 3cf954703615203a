/*
 * Describes the communication server client kind to the configurator. It gives the kind's ID and
 * label, the root, node and namespace names used in its XML file, factories for its settings
 * objects, and the control for editing client-wide settings. ClientConfigurationManager picks this
 * kind when a file's root element is exactly communicationServerConfig.
 */
using System.Windows.Forms;

namespace RALROVO.AlvoTix.Client.Configurator.Clients
{
	public class CommServerClientProperties : IClientConfigurationProperties
	{
		public const string COMM_SERVER_ID							 = "CommServer";
		public const string COMM_SERVER_DESCRIPTION      			 = "Communication server";
		public const string COMM_SERVER_XML_DOCUMENT_NAME			 = "communicationServerConfig";
		public const string COMM_SERVER_XML_NODE_NAME                = "commServer";
		public const string COMM_SERVER_XML_COMMON_NODE_NAME				 = "commServerCommonProperties";
		public const string COMM_SERVER_XMLNS						 = "http://dev.jalmedor.net/xml/config/client/commServer";	

		/// <summary>
		/// Static, so every instance hands out the same edit control rather than building a new
		/// one.
		/// </summary>
		private static Properties.CommServerCommonProperties CommServerCommonProperties = new Properties.CommServerCommonProperties();
		
		public CommServerClientProperties()
		{
		}
		
		public string ID
		{
			get { return COMM_SERVER_ID; }
		}

		public string Description
		{
			get { return COMM_SERVER_DESCRIPTION; }
		}
		
		public string XmlDocumentName
		{
			get { return COMM_SERVER_XML_DOCUMENT_NAME; }
		}
		
		/// <summary>
		/// Plain ordinal comparison, so case must match exactly.
		/// </summary>
		public bool AcceptsXmlDocumentName(string documentName)
		{
			return documentName == COMM_SERVER_XML_DOCUMENT_NAME;
		}
		
		public string XmlNodeName
		{
			get { return COMM_SERVER_XML_NODE_NAME; }
		}
		
		public string XmlNameSpace
		{
			get { return COMM_SERVER_XMLNS; }
		}
		
		public string XmlConnectionSpecificNodeName
		{
			get { return COMM_SERVER_XML_NODE_NAME; }
		}
		
		public string XmlCommonNodeName
		{
			get { return COMM_SERVER_XML_COMMON_NODE_NAME; }
		}
		
		public IClientCommonConfiguration CreateCommonConfiguration()
		{
			return new CommServerCommonConfiguration();
		}
		
		public IClientConnectionSpecificConfiguration CreateConnectionSpecificConfiguration()
		{
			return new CommServerConnectionSpecificConfiguration();
		}
		
		public Control CommonEditControl
		{
			get { return CommServerCommonProperties; }
		}
		
		public Control ConnectionSpecificEditControl
		{
			// No per-connection editor; the per-connection object for this kind stores only the
			// connection ID.
			get { return null; }
		}

		public override string ToString()
		{
			// Returning Description lets list and combo boxes holding these objects show the
			// label.
			return Description;
		}

		public int MaxAllowedConnections
		{
			get { return -1; }
		}
	}
}

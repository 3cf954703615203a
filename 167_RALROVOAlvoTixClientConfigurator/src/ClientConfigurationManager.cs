/*
 * Keeps the list of supported client kinds and the configuration being edited, and moves that
 * configuration between an XML file and memory. On load, the root element name chooses the client
 * kind, an IClientConfigurationProperties. That kind then supplies the objects holding client-wide
 * and per-connection settings. Those objects are tied to ClientConfig and to each ConnectionConfig
 * through save delegates, so a single ClientConfig.SaveToXML call writes them too.
 * SetClientAvailability narrows which kinds a load can pick, and CreateNewConnection adds nothing
 * until a kind has been chosen.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using System.Windows.Forms;

using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.AlvoTix.Client.Configurator.Clients;

namespace RALROVO.AlvoTix.Client.Configurator
{
	public class ClientConfigurationManager
	{
		private ClientConfiguration			m_client_configuration;
		/// <summary>
		/// Registered client kinds, in the order a load tries them; GetClients hands out this same
		/// list, not a copy.
		/// </summary>
		private ArrayList					m_client_specific_properties;
	
		public ClientConfiguration ClientConfiguration
		{
			get { return m_client_configuration; }
			set { m_client_configuration = value; }
		}


		public ClientConfigurationManager()
		{
			m_client_configuration = new ClientConfiguration();
			m_client_specific_properties = new ArrayList();
			InitializeClientSpecific();
		}
		
		public void InitializeClientSpecific()
		{
			// Order matters because LoadConfiguration takes the first kind whose
			// AcceptsXmlDocumentName returns true. Items are added without clearing, so a second
			// call registers each kind twice.
			m_client_specific_properties.Add(new TouchscreenClientProperties());
			m_client_specific_properties.Add(new OPCServerClientProperties());
			m_client_specific_properties.Add(new WebServerClientProperties());
			m_client_specific_properties.Add(new CommServerClientProperties());
			m_client_specific_properties.Add(new GeneralClientProperties());
		}
		
		/// <summary>
		/// Keeps only the kinds whose ID appears in a semicolon-separated list, compared without
		/// case and with spaces (not tabs) trimmed. For example, "touchscreen; CommServer" keeps
		/// the Touchscreen and CommServer kinds and drops every kind whose ID is neither. Entries
		/// that match no ID are ignored, and a null string throws.
		/// </summary>
		public void SetClientAvailability(string param_string)
		{
			ArrayList remove_list = new ArrayList();
			string[]  params_array = param_string.Split(';');
			bool      found;

			foreach(IClientConfigurationProperties prop in m_client_specific_properties)
			{
				found = false;

				foreach(string entry in params_array)
				{
					if(entry.Trim(' ').ToUpper() == prop.ID.ToUpper())
					{
						found = true;
						break;
					}
				}

				if(!found)
				{
					remove_list.Add(prop);
				}
			}

			// Removal waits for this second loop because changing an ArrayList while a foreach
			// walks it throws.
			foreach(IClientConfigurationProperties prop in remove_list)
			{
				m_client_specific_properties.Remove(prop);
			}
		}
		
		private void ClearClientConfiguration()
		{
			m_client_configuration.ClientCommon = null;
			m_client_configuration.ClientConfigurationProperties = null;
		}
		
		public ArrayList GetClients()
		{
			return m_client_specific_properties;
		}
		
		public ArrayList GetConnections()
		{
			ArrayList connections = new ArrayList();
			// Returns connection IDs in ClientConfig order, as a new list on each call.
			for(int i = 0; i < m_client_configuration.ClientConfig.Count; ++i)
			{
				connections.Add(m_client_configuration.ClientConfig[i].CID);
			}
			return connections;
		}
		
		public void CreateNewConnection(	string cid,
			string host,
			int    port)
		{
			CreateNewConnection(cid, host, port, "", "");
		}
		
		public void CreateNewConnection(	string cid,
			string host,
			int    port,
			string login,
			string password)
		{
			// Without a chosen client kind there is no factory for the per-connection object, so
			// the call silently adds nothing.
			if(m_client_configuration.ClientConfigurationProperties != null)
			{
				ConnectionConfig cc = new ConnectionConfig(host, port, cid);
				cc.Credentials.User = login;
				cc.Credentials.Password = password;
					
				IClientConnectionSpecificConfiguration ccs = m_client_configuration.ClientConfigurationProperties.CreateConnectionSpecificConfiguration();
				ccs.ConnectionID = cc.CID;
					
				// Binding SaveToXML to this connection's delegate makes the per-connection object
				// write its element whenever the connection is saved. The object is also stored
				// with the same CID, which RemoveConnection later uses to find it.
				cc.SaveClientConnectionSpecificToXml += new ConnectionConfig.SaveToXMLDelegate(ccs.SaveToXML);
					
				m_client_configuration.ClientConfig.AddConnection(cc);
				m_client_configuration.AddClientConnectionSpecific(ccs);				
			}
		}
		
		public void RemoveConnection(string cid)
		{
			// Both removals use the same cid, so connections and their client-specific objects
			// stay paired.
			m_client_configuration.ClientConfig.RemoveConnection(cid);
			m_client_configuration.RemoveClientConnectionSpecific(cid);
		}
		
		public bool LoadConfiguration(string file_name)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops the parser from fetching external DTDs or entities named
				// in the file.
				doc.XmlResolver = null;
				doc.Load(file_name);
				
				// Clearing only after the XML has parsed means a file that fails to parse leaves
				// the current configuration untouched.
				m_client_configuration.Clear();
				
				//determine client specific properties
				foreach(IClientConfigurationProperties ccp in m_client_specific_properties)
				{
					// The qualified Name is compared, so a prefixed root element matches no kind.
					if(ccp.AcceptsXmlDocumentName(doc.DocumentElement.Name))
					{
						m_client_configuration.ClientConfigurationProperties = ccp;
						break;
					}
				}
				
				if(m_client_configuration.ClientConfigurationProperties != null)
				{
					//parse client config data
					ClientConfig cc = m_client_configuration.ClientConfig;
					cc.FillConfig(doc);
					
					//look for unknown client specific information
					for(int i = 0; i < cc.ClientSpecificNodesCount; ++i)		
					{
						XmlNode node = cc.GetClientSpecificNode(i);
						// Every client-level client-specific node is offered to the common
						// settings object. Like CommServerCommonConfiguration, it ignores nodes
						// whose name it does not expect.
						m_client_configuration.ClientCommon.LoadFromXML(m_client_configuration, node);
					}
					
					// From here on, saving ClientConfig also writes the common settings.
					cc.SaveClientCommonSpecificToXml += new ConnectionConfig.SaveToXMLDelegate(m_client_configuration.ClientCommon.SaveToXML);
					
					//parse client connections
					for(int i = 0; i < cc.Count; ++i)
					{
						ConnectionConfig conn = cc[i];
						for(int j = 0; j < conn.ClientSpecificNodesCount; ++j)
						{
							XmlNode node = conn.GetClientSpecificNode(j);
							// Both local name and namespace must match the chosen kind, so
							// elements of other kinds are left alone. Each match gets its own
							// object, tied to that connection's save delegate.
							if(node.LocalName == m_client_configuration.ClientConfigurationProperties.XmlConnectionSpecificNodeName &&
								node.NamespaceURI == m_client_configuration.ClientConfigurationProperties.XmlNameSpace)
							{
								IClientConnectionSpecificConfiguration ccs = m_client_configuration.ClientConfigurationProperties.CreateConnectionSpecificConfiguration();
								ccs.ConnectionID = conn.CID;
								ccs.LoadFromXML(node);
							
								conn.SaveClientConnectionSpecificToXml += new ConnectionConfig.SaveToXMLDelegate(ccs.SaveToXML);
								
								m_client_configuration.AddClientConnectionSpecific(ccs);
							}
						}
					}
					
					return true;
				}
				else
				{
					// Reached when no registered kind accepts the root name, which includes kinds
					// removed by SetClientAvailability.
					MessageBox.Show("Unknown file format. Please create a new file or open a correct configuration file.", "JalmeDor Client Configurator", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch(Exception e)
			{
				// Any failure while reading or parsing is shown to the user and reported as false.
				MessageBox.Show(string.Format("Error during loading config file: {0}", e.Message));
			}
			return false;
		}
		
		public bool SaveConfiguration(string file_name)
		{
			bool ret_val = true;
			// The writer is created before the try, so an error opening the file reaches the
			// caller instead of producing false.
			XmlTextWriter writer = new XmlTextWriter(file_name, System.Text.Encoding.UTF8);
			try
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				// Reading the document name needs a chosen client kind; without one, the resulting
				// exception is caught and false is returned.
				writer.WriteStartElement(m_client_configuration.ClientConfigurationProperties.XmlDocumentName, "http://dev.jalmedor.net/xml/config/client/tcp");

				writer.WriteAttributeString("xmlns", "esgid", "http://www.w3.org/2000/xmlns/", "http://dev.jalmedor.net/xml/esgid");

				//Client common properties are saved
				//through RALROVO.AlvoTix.DataAccess.Client.ConnectionConfig.SaveClientCommonSpecificToXml
				m_client_configuration.ClientConfig.SaveToXML(writer);
				
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			catch
			{
				ret_val = false;
			}
			finally
			{
				writer.Close();
			}
			return ret_val;
		}
	}
}

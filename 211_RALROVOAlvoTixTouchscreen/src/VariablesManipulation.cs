using System;
using System.Xml;
using System.Collections;
using System.Windows.Forms;

using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.DataAccess;
using RALROVO.AlvoTix.GeneralRuntimeAccessor;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class VariablesManipulation
	{
		/// <summary>
		/// Key is "connection/sId"; the value is the variable's Guid.
		/// </summary>
		private Hashtable m_variable_name_guid_mapping;
		private Hashtable m_variable_connection_mapping;
		public const string RALROVO_ID_NAMESPACE = @"http://dev.jalmedor.net/xml/esgid";

		public VariablesManipulation()
		{
			m_variable_name_guid_mapping = new Hashtable();
			m_variable_connection_mapping = new Hashtable();
		}

		/// <summary>
		/// The first value stored for a key wins, and later duplicates are silently ignored.
		/// </summary>
		public void AddVariable(string simple_id, Guid guid)
		{
			if (!m_variable_name_guid_mapping.ContainsKey(simple_id))
			{
				m_variable_name_guid_mapping.Add(simple_id, guid);
			}
		}

		public void AddVariable(string svc_id, RuntimeConnection runtimeConnection)
		{
			if (!m_variable_connection_mapping.ContainsKey(svc_id))
			{
				m_variable_connection_mapping.Add(svc_id, runtimeConnection);
			}
		}

		/// <summary>
		/// The Hashtable indexer gives null for an unknown id, so the unboxing cast throws for a
		/// missing id.
		/// </summary>
		public Guid GetVariableGuid(string id)
		{
			return (Guid)m_variable_name_guid_mapping[id];
		}

		/// <summary>
		/// Returns null for an address that was never added.
		/// </summary>
		public RuntimeConnection GetVariableRuntime(string svc_id)
		{
			return (RuntimeConnection)m_variable_connection_mapping[svc_id];
		}

		public string GetVariableSVC(string connection_id, string variable_name)
		{
			try
			{
				// An empty connection id is looked up as "DefaultConnection".
				if (connection_id == "")
				{
					connection_id = "DefaultConnection";
				}
				string strGuid = Guid.Empty.ToString();
				try
				{
					// For a missing key, ToString on null throws and is swallowed, so strGuid
					// stays the empty-guid text.
					strGuid = m_variable_name_guid_mapping[string.Format("{0}/{1}",connection_id,variable_name)].ToString();
				}
				catch{}

				if(!ConnectionExists(connection_id))
				{
					connection_id = GetFirstConnection();
				}

				if(strGuid != Guid.Empty.ToString())
                    return string.Format("svc://{0}/{1}", connection_id, strGuid);

                // An unknown variable comes back unchanged as its plain name.
                return variable_name;
			}
			catch
			{
			}
			return variable_name;
		}

		internal bool ConnectionExists(string connectionId)
		{
			if(TouchscreenConfiguration.CurrentConfiguration.ClientsConfig != null)
			{
				for(int i=0; i<TouchscreenConfiguration.CurrentConfiguration.ClientsConfig.Count; ++i)
				{
					if(TouchscreenConfiguration.CurrentConfiguration.ClientsConfig[i].CID == connectionId)
						return true;
				}
			}
			return false;
		}
		internal string GetFirstConnection()
		{
			if(TouchscreenConfiguration.CurrentConfiguration.ClientsConfig != null && TouchscreenConfiguration.CurrentConfiguration.ClientsConfig.Count > 0)
			{
				return TouchscreenConfiguration.CurrentConfiguration.ClientsConfig[0].CID;
			}
			else
				return "DefaultConnection";
		}

		/// <summary>
		/// The reader must be on a v element. A missing or malformed guid throws and skips the
		/// whole variable, and if the connection lookup throws, neither table gets an entry.
		/// </summary>
		public void LoadVariableFromXML(XmlReader reader, string connection_name, ConnectionsManager connectionsManager)
		{
			if(reader != null)
			{
                try
                {
                    string simple_id = Auxiliary.StringFromXMLAttribute(reader, "sId", RALROVO_ID_NAMESPACE);
                    Guid guid = new Guid(Auxiliary.StringFromXMLAttribute(reader, "guid", RALROVO_ID_NAMESPACE));
					Guid connectionGuid;
					string svc_id = string.Format("svc://{0}/{1}", connection_name, guid.ToString());
                    AddVariable(svc_id, connectionsManager.GetConnectionFromSVC(svc_id, out connectionGuid));
                    AddVariable(string.Format("{0}/{1}", connection_name, simple_id), guid);
                }
                catch { }
			}
		}
        /// <summary>
        /// The reader must start on the root element. Each nested loop breaks on its own end tag
        /// and hands control back to the loop above it.
        /// </summary>
        public void LoadVariablesFromXML(XmlReader reader, ConnectionsManager connectionsManager)
		{
			if(reader != null && !reader.IsEmptyElement)
			{
				while (Auxiliary.ReadAndMoveToContent(reader) )
				{
					if (reader.NodeType != XmlNodeType.EndElement)
					{
						switch(reader.LocalName)
						{
							case "connection":
								if(!reader.IsEmptyElement)
								{
									// If cId is missing, connection_name stays empty, so this
									// connection's keys begin with "/".
									string connection_name="";
                                    // получаем имя агента для сопоставления переменных
                                    try
                                    {
                                        connection_name = Auxiliary.StringFromXMLAttribute(reader, "cId", RALROVO_ID_NAMESPACE);
                                    }
                                    catch { }

									while(Auxiliary.ReadAndMoveToContent(reader))
									{
										if (reader.NodeType != XmlNodeType.EndElement)
										{
											switch(reader.LocalName)
											{
												// Nothing is done here, so the loop reads on through
												// the providerSettings child nodes without using
												// them.
												case "providerSettings":
													break;
												case "variables":
													if(!reader.IsEmptyElement)
													{
														while(Auxiliary.ReadAndMoveToContent(reader))
														{
															if (reader.NodeType != XmlNodeType.EndElement)
															{
																switch(reader.LocalName)
																{
																	case "v":
																		LoadVariableFromXML(reader, connection_name, connectionsManager);
																		break;
																}
															}
															else if(reader.LocalName == "variables" && reader.NodeType == XmlNodeType.EndElement)
															{
																break;
															}
														}
													}
													break;
											}
										}
										if (reader.LocalName == "connection" && reader.NodeType == XmlNodeType.EndElement)
										{
											break;
										}
									}
								}
								break;
						}
					}
					// Loading ends at the end tag of alvoTixVariables.
					if(reader.LocalName == "alvoTixVariables" && reader.NodeType == XmlNodeType.EndElement)
						return;
				}
			}
		}
	}
}

/*
 * Holds the list of VariablesConnection objects and raises VariablesRetrieved whenever connections
 * or variables are added or removed through it. AddConnection keeps connection names unique by
 * appending a counter and subscribes the container to each connection's own VariablesRetrieved
 * event, so changes inside a connection reach the container's listeners. Lookups match a
 * connection by its provider's ConnectionString and a variable by Name. CreateVariable falls back
 * to a new remote connection when the name is unknown. SaveToXML and LoadFromXML wrap each
 * connection's own serialization.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace RALROVO.AlvoTix.VariablesManager
{
	public class VariablesConnectionsContainer:IEnumerable<VariablesConnection>
	{
		/// <summary>
		/// Udalosť vyvolaná pri zmene stavu premenných (prišli nové alebo odišli stare).
		/// </summary>
		public event VariablesConnection.VariablesRetrievedHandler VariablesRetrieved;

		/// <summary>
		/// Recomputed on every read by walking all connections, so the cost grows with the number
		/// of connections.
		/// </summary>
		public int TotalVariablesCount
		{
			get
			{
				int tot_count = 0;
				foreach (VariablesConnection vc in this)
				{
					tot_count += vc.Variables.Count;
				}
				return tot_count;
			}
		}

		public int InvalidVariablesCount
		{
			get
			{
				int invalid_count = 0;
				foreach(VariablesConnection vc in this)
				{
					invalid_count += vc.InvalidVariablesCount;
				}
				return invalid_count;
			}
		}

		#region List operations - List<VariablesConnection>
		public int Count
		{
			get
			{
				return m_variablesConnections.Count;
			}
		}
        List<VariablesConnection> m_variablesConnections;
		public VariablesConnectionsContainer()
		{
			m_variablesConnections = new List<VariablesConnection>();
		}
		
		/// <summary>
		/// The setter replaces an entry directly. It skips the renaming and event subscription done
		/// by AddConnection.
		/// </summary>
		public VariablesConnection this[int index]
		{
			get
			{
				return m_variablesConnections[index];
			}
			set
			{
				m_variablesConnections[index] = value;
			}
		}

		public bool IsEmpty()
		{
			return (m_variablesConnections.Count == 0);
		}

		public VariablesConnection AddConnection(IVariablesProvider connectionSettings)
		{
			return AddConnection(new VariablesConnection(connectionSettings));
        }
        
        /// <summary>
        /// Renames a clashing connection by appending 1, 2 and so on to the original name. For
        /// example, with "A" and "A1" present, adding "A" tries "A", then "A1", then settles on
        /// "A2" and tells the user. The event is raised once the connection is added.
        /// </summary>
        public VariablesConnection AddConnection(VariablesConnection variables)
		{
            string original_name = variables.VariablesProvider.ConnectionString;
            string actual_name = variables.VariablesProvider.ConnectionString;
            int ix = 1;

            while (ExistsVariablesConnectionName(actual_name))
            {
                actual_name = original_name + ix.ToString();
                ix++;
            }

            if (actual_name != original_name)
            {
                variables.VariablesProvider.ConnectionString = actual_name;

                MessageBox.Show(String.Format("Name {0} already exists, connection will be renamed to {1}", original_name, actual_name),
                    "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            m_variablesConnections.Add(variables);

            // Relays each connection's own VariablesRetrieved event to this container's listeners.
            // RemoveConnection does not detach this handler.
            variables.VariablesRetrieved += new VariablesConnection.VariablesRetrievedHandler(CallVariablesRetrievedEvent);
            CallVariablesRetrievedEvent();


			return variables;
		}

        private void variables_ConnectionStringChanged(IVariablesProvider variablesProvider)
        {
        }

        public bool ExistsVariablesConnectionName(string new_name)
		{
            // The comparison is exact and case-sensitive.
            return (m_variablesConnections.Find(vc=>vc.VariablesProvider.ConnectionString==new_name) !=null);
        }

		public void CallVariablesRetrievedEvent()
		{
			if (VariablesRetrieved != null)
			{
				VariablesRetrieved();
			}
		}

        public void RemoveConnection(VariablesConnection variables, bool call_variables_retrieved_event)
		{
			// Does nothing if the connection is not in the list. The event is raised only when
			// requested, even if nothing was removed.
			m_variablesConnections.Remove(variables);

            if (call_variables_retrieved_event)
            {
                CallVariablesRetrievedEvent();
            }
		}

		public void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("alvoTixVariables");
            foreach (VariablesConnection vc in this)
			{
				vc.SaveToXML(xmlWriter);
			}
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Each "connection" child goes through AddConnection, so duplicate names in the file are
		/// renamed with a message box shown to the user.
		/// </summary>
		public static VariablesConnectionsContainer LoadFromXML(XmlNode node)
		{
			VariablesConnectionsContainer vcc = new VariablesConnectionsContainer();

			foreach (XmlNode subNode in node.ChildNodes)
			{
				if (subNode.Name == "connection")
				{
					vcc.AddConnection(VariablesConnection.LoadFromXML(subNode));
				}
			}
			return vcc;
		}
		#endregion

		#region variables finding
		/// <summary>
		/// Najde variable podla nazvu pripojenia a nazvu variable (ak neexistuje vrati empty).
		/// </summary>
		/// <param name="connectionString">Meno pripojenia.</param>
		/// <param name="variableName">Meno variable.</param>
		/// <returns>Nájdená variable.</returns>
		public VariableDescriptor FindVariable(string connectionString, string variableName)
		{
            // Returns the first variable with a matching name in the first connection with a
            // matching name. The fallback is a new Empty descriptor, never null.
            foreach (VariablesConnection vc in m_variablesConnections)
			{
				if (vc.VariablesProvider.ConnectionString == connectionString)
				{
					foreach (VariableDescriptor vd in vc)
					{
						if (vd.Name == variableName)
						{
							return vd;
						}
					}
				}
			}
			return VariableDescriptor.Empty;
		}

		/// <summary>
		/// Nájde variable s určitým menom v určitom variables connection. Ak variables connection neexistuje
		/// vytvorí nový, ak variable neexistuje, vytvorí variable s empty GUID.
		/// </summary>
		/// <param name="connectionString">Meno variables connection.</param>
		/// <param name="variableName">Meno variable.</param>
		/// <returns>Nájdená alebo vytvorená variable.</returns>
		public VariableDescriptor CreateVariable(string connectionString, string variableName, bool raise_variable_retrieved_event)
		{
            foreach (VariablesConnection vc in m_variablesConnections)
			{
				if (vc.VariablesProvider.ConnectionString == connectionString)
				{
					foreach (VariableDescriptor vd in vc)
					{
						if (vd.Name == variableName)
						{
							return vd;
						}
					}

					// variable not found in the variables connection, create it
					VariableDescriptor new_variable = new VariableDescriptor(connectionString, variableName, Guid.Empty, null, false);
					// The new variable has Guid.Empty, so it reports IsEmpty until a GUID is
					// assigned.
					vc.Variables.Add(new_variable);

                    if (raise_variable_retrieved_event)
                    {
                        CallVariablesRetrievedEvent();
                    }

					return new_variable;
				}
			}

            // not found, create new SVC
            VariablesConnection new_variables_connection = new VariablesConnection(RemoteVariablesProvider.GetDefaultInstance());
			new_variables_connection.VariablesProvider.ConnectionString = connectionString;

			VariableDescriptor new_var_desc = new VariableDescriptor(connectionString, variableName, Guid.Empty, null, false);
			new_variables_connection.Variables.Add(new_var_desc);

			// AddConnection already raises VariablesRetrieved, so listeners are notified twice on
			// this path.
			this.AddConnection(new_variables_connection);
			this.CallVariablesRetrievedEvent();

			return new_var_desc;
		}

		/// <summary>
		/// Odstrani variable zo zoznamu varaibles. Ak nenajde varaible, nevykona nič.
		/// </summary>
		/// <param name="variable">Variable na odstránenie.</param>
		public void RemoveVariable(VariableDescriptor variable)
		{
			RemoveVariable(variable, true);
		}

		public void RemoveVariable(VariableDescriptor variable, bool callVariablesRetrievedEvent)
		{
		    // Contains and Remove use VariableDescriptor.Equals, so the match is on GUID, name and
		    // connection, not on the reference. The event fires once for each connection that
		    // removed the variable.
		    foreach(VariablesConnection vc in m_variablesConnections)
			{
				if (vc.VariablesProvider.ConnectionString == variable.ConnectionString &&
					vc.Variables.Contains(variable))
				{
					vc.Variables.Remove(variable);
                    if (callVariablesRetrievedEvent)
                    {
                        CallVariablesRetrievedEvent();
                    }
				}
			}
		}
		#endregion

		#region IEnumerable<VariablesConnection> Members
		public IEnumerator<VariablesConnection> GetEnumerator()
		{
			return m_variablesConnections.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return m_variablesConnections.GetEnumerator();
		}
		#endregion
	}
}

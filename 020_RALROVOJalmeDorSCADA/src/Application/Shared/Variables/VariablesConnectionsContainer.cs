/*
 * Keeps an insertion-ordered list of VariablesConnection objects, each wrapping an
 * IVariablesProvider, and guarantees that their connection names are unique. Enumerating the
 * container yields the connections. Adding connections, and creating or removing variables, can
 * raise VariablesRetrieved, and every added connection's own VariablesRetrieved is forwarded to
 * it, so a single subscription here observes all connections. Variables are found by connection
 * name plus variable name, and lookups that fail return the shared VariableDescriptor.Empty.
 * LoadFromXML rebuilds the container through AddConnection, so duplicate names in a file are
 * renamed and a message box is shown.
 */
using System;
using System.Collections.Generic;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using System.Collections;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Application.Shared.Variables;
using System.Windows.Forms;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    /// <summary>
    /// Container holding the variables connections.
    /// </summary>
    public class VariablesConnectionsContainer : IEnumerable<VariablesConnection>, IEnumerable
    {
        /// <summary>
        /// Event rised when the variables are retrieved from any RemoteVariablesProvider.
        /// </summary>
        public event VariablesConnection.VariablesRetrievedHandler VariablesRetrieved;
         
        /// <summary>
        /// Only AddConnection adds to this list, and that keeps every provider ConnectionString
        /// distinct. The indexer setter bypasses that check.
        /// </summary>
        private List<VariablesConnection> m_variablesConnections;

        /// <summary>
        /// Creates new default container.
        /// </summary>
        public VariablesConnectionsContainer()
        {
            m_variablesConnections = new List<VariablesConnection>();
        }

        /// <summary>
        /// Gets the Connectionscount.
        /// </summary>
        public int ConnectionsCount
        {
            get
            {
                return m_variablesConnections.Count;
            }
        }

        /// <summary>
        /// Gets the total variables count.
        /// </summary>
        public int TotalVariablesCount
        {
            get
            {
                int varCount = 0;
                // Iterates through this container's enumerator, so the total comes from the live
                // connections.
                foreach (VariablesConnection connection in this)
                    varCount += connection.Variables.Count;

                return varCount;
            }
        }

        /// <summary>
        /// Gets the invalid variables count.
        /// </summary>
        public int InvalidVariablesCount
        {
            get
            {
                int varCount = 0;
                foreach (VariablesConnection connection in this)
                    varCount += connection.InvalidVariablesCount;

                return varCount;
            }
        }

        /// <summary>
        /// Gets a variable connection stored in container on the specified index.
        /// </summary>
        /// <param name="index">Index to get the variable connection on.</param>
        /// <returns>Variable connection on the specified index.</returns>
        public VariablesConnection this [int index]
        {
            get
            {
                // An index at or past the end yields null. A negative index still throws from the
                // list indexer.
                return (index < m_variablesConnections.Count) ? m_variablesConnections[index] : null;
            }
            set
            {
                // Replaces the entry without a name check or event subscription, and throws for an
                // index outside the list.
                m_variablesConnections[index] = value;
            }
        }

        /// <summary>
        /// Checks if container is empty.
        /// </summary>
        /// <returns><c>true</c> if container is empty, otherwise <c>false</c>.</returns>
        public bool IsEmpty()
        {
            return (m_variablesConnections.Count == 0);
        }

        /// <summary>
        /// Adds a variables connection into this container.
        /// </summary>
        /// <param name="connectionSettings">Variables connection to add.</param>
        /// <returns>The added variables connection.</returns>
        public VariablesConnection AddConnection(IVariablesProvider connectionSettings)
        {
            return AddConnection(new VariablesConnection(connectionSettings));
        }

        /// <summary>
        /// Variables connection to add.
        /// </summary>
        /// <param name="variables">Variables connection to add.</param>
        /// <returns>The added variables connection.</returns>
        public VariablesConnection AddConnection(VariablesConnection variables)
        {
            // Suffixes are appended to the original name, not stacked. If "Plant" and "Plant1"
            // already exist, the loop tries "Plant1" and then settles on "Plant2".
            string origName = variables.VariablesProvider.ConnectionString;
            string new_name = variables.VariablesProvider.ConnectionString;

            int i = 1;
            while (ExistsVariablesConnectionName(new_name))
            {
                new_name = origName + i.ToString();
                i++;
            }

            if (new_name != origName)
            {
                // The rename is written into the provider itself, before the connection is stored.
                variables.VariablesProvider.ConnectionString = new_name;
                // Shown for every rename, including renames made while loading from XML.
                MessageBox.Show(String.Format("Name {0} already exists, connection will be renamed to {1}", origName, new_name), "JalmeDor HMI Editor", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }



            m_variablesConnections.Add(variables);
            // Forwards the connection's own event. Subscribers are then notified once for the
            // addition itself.
            variables.VariablesRetrieved +=
                new VariablesConnection.VariablesRetrievedHandler(this.CallVariablesRetrievedEvent);
            CallVariablesRetrievedEvent();
            return variables;
        }

        /// <summary>
        /// Checkes if variables connection with the specified name exist.
        /// </summary>
        /// <param name="new_name">Name to be tested for existence.</param>
        /// <returns><c>true</c> if exist, otherwise <c>false</c>.</returns>
        public bool ExistsVariablesConnectionName(string new_name)
        {
            // Exact, case-sensitive comparison against each provider's current ConnectionString.
            return (m_variablesConnections.Find(delegate(VariablesConnection vc)
            {
                return vc.VariablesProvider.ConnectionString == new_name;
            }) != null);
        }

        /// <summary>
        /// Calls variables connections retrieved event.
        /// </summary>
        public void CallVariablesRetrievedEvent()
        {
            // Does nothing when there are no subscribers.
            if (VariablesRetrieved != null)
                VariablesRetrieved();
        }

        /// <summary>
        /// Removes variables connection from the container.
        /// </summary>
        /// <param name="variables">Variables connection to be removed.</param>
        /// <param name="call_variables_retrieved_event"><c>true</c> if event call is to be raised, otherwise <c>false</c>.</param>
        public void RemoveConnection(VariablesConnection variables, bool call_variables_retrieved_event)
        {
            // A connection that is not in the list is ignored.
            m_variablesConnections.Remove(variables);
            if (call_variables_retrieved_event)
                CallVariablesRetrievedEvent();
        }

        #region SAVE & LOAD
        /// <summary>
        /// Saves this container into XML.
        /// </summary>
        /// <param name="xmlWriter">XmlWriter to save into.</param>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            // Each connection writes its own element. LoadFromXML only reads children named
            // "connection".
            xmlWriter.WriteStartElement("alvoTixVariables");
            foreach (VariablesConnection con in this)
                con.SaveToXML(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Loads container from XML.
        /// </summary>
        /// <param name="node">The node from where the container is to be loaded.</param>
        /// <returns>The loaded container.</returns>
        public static VariablesConnectionsContainer LoadFromXML(XmlNode node)
        {
            VariablesConnectionsContainer connectionsContainer = new VariablesConnectionsContainer();
            // Other child elements are skipped. Each AddConnection raises VariablesRetrieved, so
            // loading n connections raises it n times on the new container.
            foreach (XmlNode xmlConnectedVariableSettings in node.ChildNodes)
                if (xmlConnectedVariableSettings.Name == "connection")
                    connectionsContainer.AddConnection(VariablesConnection.LoadFromXML(xmlConnectedVariableSettings));
            return connectionsContainer;
        }
        #endregion

        /// <summary>
        /// Finds the variable in this container.
        /// </summary>
        /// <param name="connectionString">Connection string of the variable's provider.</param>
        /// <param name="variableName">Variable's name.</param>
        /// <returns>Founded variable if the variable is found, otherwise empty descriptor.</returns>
        public VariableDescriptor FindVariable(string connectionString, string variableName)
        {
            // The first connection whose name matches decides the result, and within it the first
            // variable with that exact name is returned.
            foreach (VariablesConnection vc in m_variablesConnections)
                if (vc.VariablesProvider.ConnectionString == connectionString)
                    foreach (VariableDescriptor vd in vc)
                        if (vd.Name == variableName)
                            return vd;
            return VariableDescriptor.Empty;
        }

        /// <summary>
        /// Counts the entries that FindVariable cannot resolve. For example, three names with one
        /// found gives 2. The comparison uses ==, which matches Empty by GUID, name and connection
        /// string.
        /// </summary>
        public int GetNonexistentVariablesCount(List<VariableStrings> variables)
        {
            int count = 0;
            foreach (VariableStrings vs in variables)
                if (FindVariable(vs.ConnectionString, vs.VariableName) == VariableDescriptor.Empty)
                    count++;
            return count;
        }

        /// <summary>
        /// Creates a variables with the specified variable name on the variable provider specified with the connection string.
        /// </summary>
        /// <param name="connectionString">Connection string of the variable's provider.</param>
        /// <param name="variableName">Variable name.</param>
        /// <param name="raise_variable_retrieved_event">Whether to raise variables retrieved event.</param>
        /// <returns>Created variable.</returns>
        public VariableDescriptor CreateVariable(string connectionString, string variableName, bool raise_variable_retrieved_event)
        {
            // 2. find variables connection
            foreach (VariablesConnection vc in m_variablesConnections)
                if (vc.VariablesProvider.ConnectionString == connectionString)
                {
                    // An existing variable is returned without raising any event.
                    foreach (VariableDescriptor v_ in vc)
                        if (v_.Name == variableName)
                            return v_;
                    // The placeholder carries Guid.Empty, a null value, type Undefined and is
                    // marked valid.
                    VariableDescriptor vd = new VariableDescriptor(
                       connectionString,
                       variableName,
                       System.Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
                    vc.Variables.Add(vd);
                    if (raise_variable_retrieved_event)
                        CallVariablesRetrievedEvent();
                    return vd;

                }

            // 3. variables connection not found - create it
            VariablesConnection variables_connection = new VariablesConnection(RemoteVariablesProvider.GetDefaultInstance());
            // The requested name is set before AddConnection. No connection with this name exists
            // at this point, because the loop above would have returned, so AddConnection keeps
            // the name unchanged.
            variables_connection.VariablesProvider.ConnectionString = connectionString;
            VariableDescriptor variableFull = new VariableDescriptor(
                    connectionString,
                    variableName,
                    System.Guid.Empty, null, VariableDescriptor.AlvoTixVariableType.Undefined);
            variables_connection.Variables.Add(variableFull);
            AddConnection(variables_connection);
            // Raised regardless of raise_variable_retrieved_event, and AddConnection has already
            // raised it once, so subscribers see two notifications here.
            CallVariablesRetrievedEvent();
            return variableFull;


        }

        /// <summary>
        /// Remove variable from container.
        /// </summary>
        /// <param name="variable">Variable to be removed.</param>
        public void RemoveVariable(VariableDescriptor variable)
        {
            // Always notifies subscribers after a removal.
            RemoveVariable(variable, true);
        }

        /// <summary>
        /// Remove variable from container.
        /// </summary>
        /// <param name="variable">Variable to be removed.</param>
        /// <param name="callVariablesRetrievedEvent">Call variables retrieved event.</param>
        public void RemoveVariable(VariableDescriptor variable, bool callVariablesRetrievedEvent)
        {
            // Matching uses the descriptor's own ConnectionString field, and every connection with
            // that name is checked. The event fires once per connection the variable is removed
            // from.
            foreach (VariablesConnection vc in m_variablesConnections)
                if (vc.VariablesProvider.ConnectionString == variable.ConnectionString)
                    if (vc.Variables.Contains(variable))
                    {
                        vc.Variables.Remove(variable);
                        if (callVariablesRetrievedEvent)
                            this.CallVariablesRetrievedEvent();
                    }
        }

        #region IEnumerable<VariablesConnection> Members

        /// <summary>
        /// Returns the internal list's enumerator, so adding or removing connections during a
        /// foreach over the container throws InvalidOperationException.
        /// </summary>
        public IEnumerator<VariablesConnection> GetEnumerator()
        {
            return m_variablesConnections.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_variablesConnections.GetEnumerator();
        }

        #endregion
    }
}

/*
 * Keeps a list of variable descriptors for one provider and merges freshly retrieved variables
 * into it, matching by name. Retrieve clears every stored Guid, asks the provider for its list,
 * then either fills in a stored entry with the same name that is empty or appends the new one. It
 * shows a summary box and raises VariablesRetrieved afterwards. SaveToXML and LoadFromXML
 * round-trip the connection as a "connection" element: a namespaced cId attribute carrying the
 * connection string, then a "variables" element with one child per descriptor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;


namespace RALROVO.AlvoTix.VariablesManager
{
    public class VariablesConnection : IEnumerable<VariableDescriptor>
    {
        public delegate void VariablesRetrievedHandler();

        public event VariablesRetrievedHandler VariablesRetrieved;

        /// <summary>
        /// Not null after either constructor, but the VariablesProvider setter accepts null.
        /// </summary>
        IVariablesProvider m_variablesProvider = null;
        /// <summary>
        /// Contains the variables of the connection
        /// </summary>
        List<VariableDescriptor> m_variables = null;

        /// <summary>
        /// The setter copies the new provider's connection string onto every non-null stored
        /// variable, so a null value throws once the list has a non-null entry.
        /// </summary>
        public IVariablesProvider VariablesProvider
        {
            get { return m_variablesProvider; }
            set
            {
                m_variablesProvider = value;
                for (int k = 0; k < m_variables.Count; k++)
                {
                    VariableDescriptor vdt = m_variables[k];
                    if (vdt != null)
                    {
                        vdt.ConnectionString = value.ConnectionString;
                        m_variables[k] = vdt;
                    }
                }
            }
        }

        void m_variablesProvider_ConnectionStringChanged(IVariablesProvider variablesProvider)
        {
        }

        public List<VariableDescriptor> Variables
        {
            get { return m_variables; }
            set { m_variables = value; }
        }

        /// <summary>
        /// Counts stored variables whose IsEmpty is true; a null entry in the list would throw
        /// here.
        /// </summary>
        public int InvalidVariablesCount
        {
            get
            {
                return m_variables.FindAll(delegate(VariableDescriptor vd) { return vd.IsEmpty; }).Count;
            }
        }

        /// <summary>
        /// Starts from RemoteVariablesProvider.GetDefaultInstance(), while GetDefaultInstance below
        /// uses RemoteVariablesProvider.LocalHost instead.
        /// </summary>
        public VariablesConnection()
            : this(RemoteVariablesProvider.GetDefaultInstance())
        {
        }

        /// <summary>
        /// The variable list always starts empty; the provider is kept as given.
        /// </summary>
        public VariablesConnection(IVariablesProvider connectionSettings)
        {
            m_variablesProvider = connectionSettings;
            m_variables = new List<VariableDescriptor>();
        }

        /// <summary>
        /// Save connection to XML node provided
        /// </summary>
        /// <param name="xmlWriter"></param>
        public void SaveToXML(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("connection");
            // LoadFromXML reads this attribute by the same local name and namespace URI.
            xmlWriter.WriteAttributeString("cId", "http://xmlns.example/xml/connid", VariablesProvider.ConnectionString);
            // The provider writes its own content inside the connection element, before the
            // variables element.
            VariablesProvider.SaveToXML(xmlWriter);
            xmlWriter.WriteStartElement("variables");
            foreach (VariableDescriptor vd in this)
            {
                vd.SaveToXML(xmlWriter);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Load connection from XML node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static VariablesConnection LoadFromXML(XmlNode node)
        {
            // The result always uses the LocalHost provider; the cId attribute only replaces that
            // provider's connection string.
            VariablesConnection vcnn = VariablesConnection.GetDefaultInstance();
            XmlAttribute xa = node.Attributes["cId", "http://xmlns.example/xml/connid"];
            if (xa != null)
            {
                vcnn.VariablesProvider.ConnectionString = xa.InnerText;
            }
            foreach (XmlNode n in node.ChildNodes)
            {
                // Child elements other than "variables" are skipped, including whatever the
                // provider wrote in SaveToXML.
                switch (n.Name)
                {
                    case "variables":
                        foreach (System.Xml.XmlNode child in n.ChildNodes)
                        {
                            if (child.Name == "v")
                            {
                                VariableDescriptor vd = VariableDescriptor.LoadFromXML(child);
                                // Each loaded variable takes the connection string from the cId
                                // attribute, or the default provider's string if the attribute is
                                // absent.
                                vd.ConnectionString = vcnn.VariablesProvider.ConnectionString;
                                vcnn.Variables.Add(vd);
                            }
                        }
                        break;
                }
            }
            return vcnn;
        }

        /// <summary>
        /// Create new instace with default values
        /// </summary>
        /// <returns></returns>
        public static VariablesConnection GetDefaultInstance()
        {
            return new VariablesConnection(RemoteVariablesProvider.LocalHost);
        }

        /// <summary>
        /// Retrieve variables from the variables provider
        /// </summary>
        /// <returns></returns>
        public bool Retrieve()
        {
            // With no provider nothing is changed, no event is raised and the method returns
            // false.
            if (m_variablesProvider != null)
            {
                //First mark all symbols as clear
                for (int k = 0; k < m_variables.Count; k++)
                {
                    VariableDescriptor vdt = m_variables[k];
                    if (vdt != null)
                    {
                        // Clears each stored Guid before merging, so entries the provider no
                        // longer reports keep Guid.Empty.
                        vdt.Guid = Guid.Empty;
                        m_variables[k] = vdt;
                    }
                }

                int addedVariables = 0;
                int duplicatedVariables = 0;
                int updatedVariables = 0;
                int invalidVariables = 0;
                {
                    // A null list skips the merge, but the summary check, the event and the true
                    // result still follow.
                    List<VariableDescriptor> ls = m_variablesProvider.Retrieve();
                    if (ls != null)
                    {
                        foreach (VariableDescriptor vd in ls)
                        {
                            bool m_updated = false;
                            // Scans the stored list for a name equal to the retrieved variable's
                            // name.
                            for (int k = 0; k < m_variables.Count; k++)
                            {
                                VariableDescriptor vdt = m_variables[k];
                                if (vdt != null && vdt.Name == vd.Name)
                                {
                                    // A stored entry that is not empty counts as a name clash and
                                    // the scan goes on. A later empty entry with that name can
                                    // still be filled in. If none is found, the retrieved variable
                                    // is appended, so two clashes on one name add 2 to the
                                    // duplicate count and still add 1 entry.
                                    if (!vdt.IsEmpty)
                                    {
                                        //Variable name duplication found
                                        duplicatedVariables++;
                                        // Moves on to the next stored entry, not the next
                                        // retrieved variable.
                                        continue;
                                    }
                                    else
                                    {
                                        vdt.Guid = vd.Guid;
                                        vdt.IsAlarm = vd.IsAlarm;
                                        vdt.Value = vd.Value;
                                        vdt.ConnectionString = vd.ConnectionString;
                                        m_variables[k] = vdt;
                                        m_updated = true;
                                        updatedVariables++;
                                        break;
                                    }
                                }
                            }
                            // Example: three retrieved variables where one fills an empty stored
                            // entry and two are new give updated 1 and added 2.
                            if (!m_updated)
                            {
                                //If there is no existing variable, that corresponds to the 
                                //the allocated variable, then addes it to the variables
                                m_variables.Add(vd);
                                addedVariables++;
                            }
                            // Invalid ones are counted whether they were added or used to update a
                            // stored entry.
                            if (vd.IsEmpty)
                                invalidVariables++;
                        }
                    }
                    // No summary is shown when nothing was added or updated, even if duplicates or
                    // invalid entries were counted.
                    if ((addedVariables > 0) || (updatedVariables > 0))
                    {
                        string retMsg = String.Format("Variables added:\t{0}\n" +
                            "Duplicated names:\t{1}\n" +
                            "Variables updated:\t{2}\n" +
                            "Invalid vaiables:\t{3}",
                            addedVariables, duplicatedVariables, updatedVariables, invalidVariables);
                        MessageBox.Show(retMsg, "Variables retrieve summary", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // Raised after the merge and after the summary box is closed, each time a
                    // provider exists.
                    if (VariablesRetrieved != null)
                    {
                        VariablesRetrieved();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a new list holding only the stored variables whose IsAlarm is true.
        /// </summary>
        public List<VariableDescriptor> GetAllAlarms()
        {
            return m_variables.FindAll(delegate(VariableDescriptor vd) { return vd.IsAlarm; });
        }

        #region IEnumerable<VariableDescriptor> Members

        /// <summary>
        /// Hands out the list's own enumerator, so adding or removing variables during a foreach
        /// over this connection throws.
        /// </summary>
        public IEnumerator<VariableDescriptor> GetEnumerator()
        {
            return m_variables.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_variables.GetEnumerator();
        }

        #endregion
    }
}

/*
 * Groups the variables of one data connection with the provider that supplies them, keeping each
 * variable's connection string in step with the provider's. LoadFromXML rebuilds a connection from
 * a connection element, replacing the provider when the settings say Remote and stamping every
 * loaded variable with the provider's connection string. Retrieve merges a fresh list from the
 * provider into the held list, marking missing ones invalid, reports counts and raises
 * VariablesRetrieved. Enumeration walks the underlying list directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using RALROVO.AlvoTix.DataAccess.Client;
using RALROVO.JalmeDor.SCADA.Application.Shared.Projects;

namespace RALROVO.JalmeDor.SCADA.Application.Shared.Variables
{
    public class VariablesConnection : IEnumerable<VariableDescriptor>
    {
        #region VariablesRetrieved service

        public delegate void VariablesRetrievedHandler();

        public event VariablesRetrievedHandler VariablesRetrieved;

        #endregion

        #region Fields

        private IVariablesProvider m_variablesProvider;
		private List<VariableDescriptor> m_variables;

		#endregion

		#region Properties

		#region Browsable properties
        public IVariablesProvider VariablesProvider
        {
            get { return m_variablesProvider; }
            set
            {
                m_variablesProvider = value;

                // Replacing the provider rewrites the connection string of every non-null variable
                // to the new provider's, so variables always point at their current source.
                for (int count = 0; count < m_variables.Count; count++)
                {
                    if (m_variables[count] != null)
                    {
                        m_variables[count].ConnectionString = value.ConnectionString;
                    }
                }
            }
        }

		public List<VariableDescriptor> Variables
		{
			get { return m_variables; }
			set { m_variables = value; }
		}

		#endregion

		#region Non-Browsable

		public int InvalidVariablesCount
		{
			get
			{
				int invalidCount = 0;
				foreach (VariableDescriptor var in m_variables)
				{
					if (!var.IsValid)
					{
						invalidCount++;
					}
				}
				return invalidCount;
			}
		}
		#endregion

		#endregion

		#region Constructors
        
        /// <summary>
        /// This parameterless constructor uses the AlvoTix project provider, while
        /// GetDefaultInstance and LoadFromXML start from the remote local-host provider.
        /// </summary>
        public VariablesConnection() : this(AlvoTixProjectVariablesProvider.GetDefaultInstance())
	    {
            
	    }

	    public VariablesConnection(IVariablesProvider connectionSettings)
		{
			m_variablesProvider = connectionSettings;
            m_variables = new List<VariableDescriptor>();
		}

		#endregion

		#region Serialization/deseralization

		public void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("connection");
			// The connection string is stored as a cId attribute in the id namespace, which
			// LoadFromXML looks up by name and namespace.
			xmlWriter.WriteAttributeString("cId","http://xml.example/ns/id",VariablesProvider.ConnectionString);
			VariablesProvider.SaveToXML(xmlWriter);
			xmlWriter.WriteStartElement("variables");
			foreach (VariableDescriptor var in this)
			{
				var.SaveToXML(xmlWriter);
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		public static VariablesConnection LoadFromXML(XmlNode node)
		{
			// Starts from the local-host remote provider and overwrites its connection string from
			// cId when present.
			VariablesConnection variablesConnection = GetDefaultInstance();
			XmlAttribute connectionStringAttribute = node.Attributes["cId", "http://xml.example/ns/id"];
			if (connectionStringAttribute != null)
			{
                variablesConnection.VariablesProvider.ConnectionString = connectionStringAttribute.InnerText;
			}


			foreach (XmlNode childNode in node.ChildNodes)
			{
				switch (childNode.Name)
				{
                    case "providerSettings":
                        if (childNode.Attributes["providerType"] != null && childNode.Attributes["providerType"].Value!=null)
                        {
                            // An unknown providerType value is handed to EnumParse; for the
                            // AlvoTixProject type the current provider is kept.
                            VariablesProviderTypeEnum type = (VariablesProviderTypeEnum)Runtime.Shared.Auxiliary.EnumParse(typeof(VariablesProviderTypeEnum), childNode.Attributes["providerType"].Value);
                            switch (type)
                            {
                                case VariablesProviderTypeEnum.Remote:
                                    // Goes through the setter, so any variables already loaded
                                    // take the new provider's connection string.
                                    variablesConnection.VariablesProvider = RemoteVariablesProvider.LoadFromXML(childNode);
                                    break;
                                case VariablesProviderTypeEnum.AlvoTixProject:
                                    break;
                            }
                        }
                        break;
                    case "variables":
				    {
				        foreach (XmlNode varNode in childNode.ChildNodes)
				        {
				            if (varNode.Name == "v")
				            {
                                VariableDescriptor vd = VariableDescriptor.LoadFromXML(varNode);
                                // Each variable takes the current provider's connection string, so
                                // providerSettings must precede variables, as SaveToXML writes
                                // them.
                                vd.ConnectionString = variablesConnection.VariablesProvider.ConnectionString;
                                variablesConnection.Variables.Add( vd );
				            }
				        }
				    }
				        break;
				}
			}
			return variablesConnection;
		}

		#endregion

		public static VariablesConnection GetDefaultInstance()
		{
            return new VariablesConnection(RemoteVariablesProvider.LocalHost);
		}

        /// <summary>
        /// Returns false only when no provider is set; a null list from the provider changes
        /// nothing, but the event still fires and true is returned.
        /// </summary>
        public bool Retrieve()
        {
            if (m_variablesProvider != null)
            {
                int added = 0;
                int updated = 0;
                int invalid = 0;
                List<VariableDescriptor> variables = m_variablesProvider.Retrieve();
                if (variables != null)
                {
                    // First pass: held variables whose GUID is absent from the fresh list are
                    // marked invalid and counted.
                    foreach(VariableDescriptor varDesc in m_variables)
                    {
                        if(variables.Find(vd => vd.GUID == varDesc.GUID) == null)
                        {
                            varDesc.IsValid = false;
                            invalid++;
                            continue;
                        }
                    }

                    // Second pass matches by GUID or name, copies the fresh fields and
                    // revalidates; unmatched entries are appended. E.g. held B with guid2, fresh B
                    // with guid9: pass one counts B invalid, pass two matches the name, sets guid9
                    // and counts one update.
                    foreach (VariableDescriptor varDesc in variables)
                    {
                        bool found = false;
                        for(int count = 0; count < m_variables.Count; count++)
                        {
                            VariableDescriptor vd = m_variables[count];
                            if (vd != null)
                            {
                                if (vd.GUID == varDesc.GUID || vd.Name == varDesc.Name)
                                {
                                    vd.GUID = varDesc.GUID;
                                    vd.Name = varDesc.Name;
                                    vd.Value = varDesc.Value;
                                    vd.Type = varDesc.Type;
                                    vd.ConnectionString = varDesc.ConnectionString;
                                    vd.IsValid = true;
                                    m_variables[count] = vd;
                                    found = true;
                                    updated++;
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            m_variables.Add(varDesc);
                            added++;
                        }
                    }
                }
                // The summary box appears only when something was added or updated, not for
                // invalid marks alone.
                if(added!=0 || updated!=0)
                {
                    string resultStr = string.Format("Variables added:\t{0}\nVariables updated:\t{1}\nInvalid vaiables:\t{2}",added ,updated, invalid );
                    MessageBox.Show(resultStr,"Variables retrieve summary", MessageBoxButtons.OK, MessageBoxIcon.Information );
                }
                if(VariablesRetrieved != null)
                {
                    VariablesRetrieved();
                }
                return true;
            }
            return false;
        }

        public List<VariableDescriptor> GetAllAlarms()
        {
            // FindAll returns a new list, so changes to it do not alter the held variables.
            return m_variables.FindAll(vd => vd.Type == VariableDescriptor.AlvoTixVariableType.Alarm);
        }

        #region Implementation of IEnumerable

        public IEnumerator<VariableDescriptor> GetEnumerator()
        {
            // Enumerates the live list, so adding or removing variables during a foreach throws
            // InvalidOperationException.
            return m_variables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_variables.GetEnumerator();
        }

	    #endregion
    }
}

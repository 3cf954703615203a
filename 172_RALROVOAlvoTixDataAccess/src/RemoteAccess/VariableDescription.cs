/*
 * Describes a variable by GUID, name, name prefix, unit and type, and carries such descriptions
 * over a binary stream. VariableDescriptionList collects them in one of two ways: by filtering a
 * VariablesStorage through AddAllDescriptions, or by reading a count-prefixed sequence. It keeps
 * them ordered by CompleteName through CompareTo. Both classes hold a remote runtime version,
 * which decides whether a description's Read expects the unit string, and the list hands its own
 * version to every description it reads.
 */
using System;
using System.Collections;
using System.IO;
using RALROVO.AlvoTix.DataAccess.Server;
using RALROVO.AlvoTix.DataAccess.RemoteAccess;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.DataAccess.RemoteAccess
{
	#region VariableDescription class

	[Serializable]
	public class VariableDescription : IComparable
	{
        private RemoteVersion m_remote_runtime_version;
		// members
		private Guid m_guid;
		private string m_name;
		private string m_name_prefix;
        private string m_unit;
		private VariableType m_variable_type;

		// properties
		public Guid GUID { get { return m_guid; } }
		public string Name { get { return m_name; } set { m_name = value; } }
		public string NamePrefix { get { return m_name_prefix; } set { m_name_prefix = value; } }
        public string Unit { get { return m_unit; } set { m_unit = value; } }
		public VariableType VariableType { get { return m_variable_type; } set { m_variable_type = value; } }

		/// <summary>
		/// Joins prefix and name with a dot, e.g. prefix "Pump" and name "Speed" give "Pump.Speed";
		/// a null or empty prefix gives the bare name. Sorting and CompareTo both order by this
		/// value.
		/// </summary>
		public string CompleteName
		{
			get
			{
				string name;
				if (m_name_prefix != null && m_name_prefix != "")
					name = m_name_prefix + "." + m_name;
				else name = m_name;

				return name;
			}
		}

		// constructor
        public VariableDescription(RemoteVersion remote_version) : this(remote_version, Guid.Empty, string.Empty, string.Empty, string.Empty, VariableType.VT_None)
		{
		}

		public VariableDescription(RemoteVersion remote_version, Guid guid, string name, string name_prefix, string unit, VariableType variable_type)
		{
            m_remote_runtime_version = remote_version;
			m_guid = guid;
			m_name = name;
			m_name_prefix = name_prefix;
            m_unit = unit;
			m_variable_type = variable_type;
		}

		// reader
		public void Read(BinaryReader reader)
		{
			// Field order must match Send: 16 GUID bytes, name, prefix, type as Int32, then the
			// unit.
			m_guid = new Guid(reader.ReadBytes(16));
			m_name = reader.ReadString();
			m_name_prefix = reader.ReadString();
			m_variable_type = (VariableType)reader.ReadInt32();
            if (m_remote_runtime_version > new RemoteVersion(0, 2, 0, 0))
                m_unit = reader.ReadString();
		}

		// writer
		public void Send(BinaryWriter writer)
		{
			writer.Write(m_guid.ToByteArray());
			writer.Write(m_name);
			writer.Write(m_name_prefix);
			writer.Write((int)m_variable_type);
            writer.Write(m_unit);
		}

		#region IComparable Members

		/// <summary>
		/// Orders by CompleteName with string.CompareTo, which is culture-sensitive; any object
		/// that is not a VariableDescription, null included, compares as equal.
		/// </summary>
		public int CompareTo(Object obj)
		{
			VariableDescription description = obj as VariableDescription;
			if (description != null)
				return CompleteName.CompareTo(description.CompleteName);
			else return 0;
		}

		#endregion
	};

	#endregion

	#region VariableDescriptionList

	[Serializable]
	public class VariableDescriptionList : IEnumerable
	{
        /// <summary>
        /// Handed to each description created in Read so they all decide the unit question the same
        /// way.
        /// </summary>
        private RemoteVersion m_remote_runtime_version;
		// members
		private ArrayList m_descriptions;

		// properties
		public int Count { get { return m_descriptions.Count; } }
		public VariableDescription this[int index] { get { return m_descriptions[index] as VariableDescription; } }

		// constructor
        public VariableDescriptionList(RemoteVersion remote_runtime_version)
		{
            m_remote_runtime_version = remote_runtime_version;
			m_descriptions = new ArrayList();
		}

		// methods
		public void AddAllDescriptions(VariableSelection selection, VariablesStorage storage)
		{
            // Descriptions are appended to what the list already holds; entries whose value is not
            // a VariableItem are skipped.
            foreach (DictionaryEntry entry in storage)
            {
                EvaluationEngine.FBD.Variables.VariableItem variable_item = entry.Value as EvaluationEngine.FBD.Variables.VariableItem;

				EvaluationEngine.FBD.Variables.IVariable variable = null;
				if (variable_item != null)
				{
					bool pass = false;
					switch (selection)
					{
						// Input, output and local variables pass only when they have a parent node
						// and their extracted output terminal reports Used; a missing parent or
						// terminal leaves them out. Variables of any other origin always pass.
						case VariableSelection.Used:
							if (variable_item.VariableOrigin == VariableOrigin.InputVariable ||
								variable_item.VariableOrigin == VariableOrigin.OutputVariable ||
                                variable_item.VariableOrigin == VariableOrigin.LocalVariable)
							{
								if (variable_item.EngineVariable.ParentNode != null)
								{
									EvaluationEngine.FBD.Terminals.OutputTerminal ter = EvaluationEngine.FBD.Variables.VariableItem.ExtractOutputTerminal(variable_item.EngineVariable, variable_item.VariableOrigin);
									if (ter != null)
										pass = ter.Status == EvaluationEngine.FBD.Terminals.TerminalStatus.Used;
								}
							}
							else pass = true;
							break;
						case VariableSelection.OPC:
							pass = variable_item.OPCVisible;
							break;
						case VariableSelection.Alarms:
							// Only alarm state variables are listed.
							pass = (variable_item.EngineVariable as EvaluationEngine.FBD.Variables.AlarmStateVariable) != null;
							break;
						default:
							pass = true;
							break;
					}
					if (pass)
					{
						variable = variable_item.EngineVariable;
						if (variable != null)
						{
							AddDescription(new VariableDescription(new RemoteVersion(0, 3, 0, 0), variable.GUID, variable.Name, variable_item.VariableNamePrefix, variable_item.EngineVariable.Unit, VariableImage.GetVariableType(variable)));
						}
					}
				}
			}
			// Re-sorts the whole list, including entries added before this call.
			AlphabeticallySort();
		}

		public void AddDescription(VariableDescription description)
		{
			m_descriptions.Add(description);
		}

		public void AlphabeticallySort()
		{
			m_descriptions.Sort();
		}

		/// <summary>
		/// Linear search that returns the first description with that GUID, or null when none
		/// matches.
		/// </summary>
		public VariableDescription this[Guid variable_guid]
		{
			get
			{
				foreach (VariableDescription description in m_descriptions)
					if (description.GUID == variable_guid)
						return description;
				return null;
			}
		}

		// reader
		public void Read(BinaryReader reader)
		{
			// Items are appended without clearing the list first.
			int cnt = reader.ReadInt32();
			for (int i = 0; i < cnt; i++)
			{
				VariableDescription description = new VariableDescription(m_remote_runtime_version);
				description.Read(reader);
				m_descriptions.Add(description);
			}
		}

		// writer
		public void Send(BinaryWriter writer)
		{
			// Count prefix, then each description in list order, the layout Read consumes.
			writer.Write((Int32)m_descriptions.Count);
			foreach (Object obj in m_descriptions)
			{
				((VariableDescription)obj).Send(writer);
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return m_descriptions.GetEnumerator();
		}

		#endregion
	}

	#endregion
}

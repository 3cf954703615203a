using System;
using System.Xml;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// A schema's access to one engine variable: a variable of its left or right ladder (the
	/// variable lists at the schema's sides) or a variable placed on the schema. An accessor whose
	/// variable the engine doesn't have (yet) is fake: it keeps the GUID and name it was saved with.
	/// </summary>
	public class VariableAccessor : IVariableAccessor
	{
		private VariableItem m_item;
		private Guid m_guid;
		private string m_name;
		private bool m_left_side;
		private bool m_in_ladder;
		private GadgetsStore m_store;
		private int m_reference_count;
		private int m_applied_reference_count;

		public event VariableAccessorChangedDelegate OnVariableAccessorChanged;
		public event VariableAccessorChangedDelegate VariableAccessorChanged;

		public VariableAccessor(VariableItem item, bool left_side, bool in_ladder, Guid guid, GadgetsStore store)
		{
			m_item = item;
			m_left_side = left_side;
			m_in_ladder = in_ladder;
			m_guid = guid;
			m_store = store;
			m_name = item != null ? item.EngineVariable.Name : guid.ToString();
		}

		public void Changed()
		{
			if (OnVariableAccessorChanged != null)
				OnVariableAccessorChanged(this);
			if (VariableAccessorChanged != null)
				VariableAccessorChanged(this);
		}

		public void SetGuid(Guid guid) { m_guid = guid; }
		public void SetName(string name) { m_name = name; }

		public VariableItem AccessedVariableItem { get { return m_item; } }
		public string Name { get { return m_item != null ? m_item.EngineVariable.Name : m_name; } }
		public Guid GUID { get { return m_guid; } }
		public Type UnderlyingType { get { return m_item != null ? m_item.EngineVariable.UnderlyingType : null; } }
		public Type GetVariableType() { return UnderlyingType; }
		public VariableOrigin VariableOrigin { get { return m_item != null ? m_item.VariableOrigin : VariableOrigin.SW; } }
		public IVariable EngineVariable { get { return m_item != null ? m_item.EngineVariable : null; } }
		public bool Fake { get { return m_item == null; } }
		public bool Flag { get; set; }
		public int EvaluationOrder { get; set; }
		public bool LeftSide { get { return m_left_side; } }
		/// <summary>A ladder variable holds a reference on its engine variable while the schema has it.</summary>
		public bool IsInLadder { get { return m_in_ladder; } }

		public ValueQuality VariableValueQuality
		{
			get
			{
				if (m_item == null)
					return ValueQuality.Bad;
				ValueAttributes attribs;
				m_item.EngineVariable.GetValue(out attribs);
				return attribs.RuntimeAttributes.Quality;
			}
		}

		/// <summary>The schema's references, passed on to the engine variable by ApplyReferenceChanges.</summary>
		public int IncrementReferenceCount() { return ++m_reference_count; }
		public int DecrementReferenceCount() { return --m_reference_count; }

		public void ApplyReferenceChanges()
		{
			if (EngineVariable != null)
			{
				for (; m_applied_reference_count < m_reference_count; m_applied_reference_count++)
					EngineVariable.IncrementReferenceCount();
				for (; m_applied_reference_count > m_reference_count; m_applied_reference_count--)
					EngineVariable.DecrementReferenceCount();
			}
		}

		/// <summary>Manual mode: the variable keeps the value set by hand (its quality carries Manual).</summary>
		public void SetManualMode(bool how)
		{
			if (EngineVariable != null)
				EngineVariable.SetValue(EngineVariable.GetValue(), how ? ValueAttributes.NowAndGoodManual : ValueAttributes.NowAndGood);
			Changed();
		}

		public bool IsInManualMode
		{
			get { return (VariableValueQuality & ValueQuality.Manual) == ValueQuality.Manual; }
		}

		public string GetValue() { return EngineVariable != null ? EngineVariable.GetStringValue(null) : ""; }
		public bool GetBoolValue() { return EngineVariable != null && EngineVariable.GetBoolValue(); }
		public double GetDoubleValue() { return EngineVariable != null ? EngineVariable.GetDoubleValue() : 0; }
		public long GetInt64Value() { return EngineVariable != null ? EngineVariable.GetInt64Value() : 0; }
		public string GetStringValue() { return GetValue(); }

		/// <summary>The hardware address of a variable read from a device; empty for a software variable.</summary>
		public string HWAddress
		{
			get
			{
				return m_item != null && m_item.CommunicationVariable != null && m_item.CommunicationVariable.CommunicationParameters != null
					? m_item.CommunicationVariable.CommunicationParameters.ToString() : "";
			}
		}

		public bool SaveToXML(XmlTextWriter writer)
		{
			return SaveToXML(writer, null);
		}

		/// <summary>Saves the GUID, the name (relative to the schema's full name when given) and the side.</summary>
		public bool SaveToXML(XmlTextWriter writer, string fullSchemaName)
		{
			string name = Name;
			if (!String.IsNullOrEmpty(fullSchemaName) && name.StartsWith(fullSchemaName + "."))
				name = name.Substring(fullSchemaName.Length + 1);
			writer.WriteElementString("GUID", m_guid.ToString());
			writer.WriteElementString("Name", name);
			writer.WriteElementString("LeftSide", XmlConvert.ToString(m_left_side));
			writer.WriteElementString("InLadder", XmlConvert.ToString(m_in_ladder));
			return true;
		}

		/// <summary>Reads the elements of a VariableAccessor element; stops on its end tag.</summary>
		public bool LoadFromXML(XmlReader reader)
		{
			reader.Read();
			while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "VariableAccessor"))
			{
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}
				switch (reader.LocalName)
				{
					case "GUID": m_guid = new Guid(reader.ReadElementContentAsString()); break;
					case "Name": m_name = reader.ReadElementContentAsString(); break;
					case "LeftSide": m_left_side = XmlConvert.ToBoolean(reader.ReadElementContentAsString()); break;
					case "InLadder": m_in_ladder = XmlConvert.ToBoolean(reader.ReadElementContentAsString()); break;
					default: reader.Skip(); break;
				}
			}
			return m_guid != Guid.Empty;
		}

		/// <summary>
		/// Reads an accessor saved by SaveToXML and ties it to the engine's variable of that GUID
		/// (the GUID it has after an import); fake when the engine has none.
		/// </summary>
		public static VariableAccessor LoadFromXML(XmlReader reader, VariablesStorage variables, GadgetsStore store, object import_special_options)
		{
			VariableAccessor accessor = new VariableAccessor(null, true, true, Guid.Empty, store);
			if (!accessor.LoadFromXML(reader))
				return null;
			accessor.m_item = variables.GetVariableItem(accessor.m_guid);
			return accessor;
		}
	}
}

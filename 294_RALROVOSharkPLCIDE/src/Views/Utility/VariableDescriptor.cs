using System;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Views.Utility
{
	/// <summary>
	/// Descrittore di una variabile dell'applicazione AlvoTix.
	/// </summary>
	public class VariableDescriptor
	{
		/// <summary>
		/// Undefined is the fallback for unknown type names, object and failed parsing.
		/// </summary>
		public enum AlvoTixVariableType
		{
			Double,
			Bool,
			Int64,
			String,
			DateTime,
			TPG,
			ByteArray,
			Alarm,
			Undefined
		}

		/// <summary>
		/// Stringa di connessione attraverso cui è stata prelevata l'informazione
		/// </summary>
		public string ConnectionString;
		/// <summary>
		/// Nome della variabile
		/// </summary>
		public string Name;
		/// <summary>
		/// GUID della variabile
		/// </summary>
		public Guid GUID;
		/// <summary>
		/// Il valore inizale della variabile, presente solo se disponibile dalla fonte che ha generato il descritto
		/// </summary>
		public object Value;
		/// <summary>
		/// Il tipo della variabile.
		/// </summary>
		public AlvoTixVariableType Type;

		/// <summary>
		/// Proprietà per flaggare il descrittore come valido.
		/// </summary>
		private bool m_valid = true;
		/// <summary>
		/// Defaults to true when the constructor without the flag is used or the isValid attribute
		/// is absent.
		/// </summary>
		public bool IsValid
		{
			get { return m_valid; }
			set { m_valid = value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public VariableDescriptor(string connectionString, string name, Guid guid, object value, AlvoTixVariableType variableType)
			: this(connectionString, name, guid, value, variableType, true)
		{
		}

		public VariableDescriptor(string connectionString, string name, Guid guid, object value, AlvoTixVariableType variableType, bool valid)
		{
			ConnectionString = connectionString;
			Name = name;
			GUID = guid;
			Value = value;
			Type = variableType;
			m_valid = valid;
		}

		/// <summary>
		/// Effettua il parsing di un nodo XML in un descrittore di variabile.
		/// </summary>
		public static VariableDescriptor LoadFromXML(XmlNode xmlnode)
		{
			string name = string.Empty;
			Guid guid = Guid.Empty;
			string value = null;
			AlvoTixVariableType variableType = AlvoTixVariableType.Undefined;
			bool valid = true;

			XmlAttribute attribute = null;

			// Attributes are matched by namespace URI as well as local name, so a prefix alone is
			// not enough.
			attribute = xmlnode.Attributes.GetNamedItem("sId", "http://dev.xml.example/xml/esgid") as XmlAttribute;
			if (attribute != null)
			{
				name = attribute.Value;
			}

			attribute = xmlnode.Attributes.GetNamedItem("guid", "http://dev.xml.example/xml/esgid") as XmlAttribute;
			if (attribute != null)
			{
				// Unlike the type attribute, a malformed guid or isValid value throws out of this
				// method.
				guid = XmlConvert.ToGuid(attribute.Value);
			}
			attribute = xmlnode.Attributes.GetNamedItem("isValid", "http://dev.xml.example/xml/esgid") as XmlAttribute;
			if (attribute != null)
			{
				valid = XmlConvert.ToBoolean(attribute.Value);
			}
			attribute = xmlnode.Attributes.GetNamedItem("type", "http://dev.xml.example/xml/esghmi") as XmlAttribute;
			if (attribute != null)
			{
				// The conversion only compares strings, so this catch is a guard that the shown
				// mapping never needs.
				try
				{
					variableType = SystemTypeToAlvoTixVariableType(attribute.Value);
				}
				catch
				{
					variableType = AlvoTixVariableType.Undefined;
				}
			}


			// nelle variabili CONST il valore iniziale ci viene fornito
			attribute = xmlnode.Attributes.GetNamedItem("value", "http://dev.xml.example/xml/esghmi") as XmlAttribute;
			if (attribute != null)
			{
				value = attribute.Value;
			}

			// A value child element overrides the value attribute, and if several exist the last
			// one wins.
			foreach (XmlNode child in xmlnode.ChildNodes)
			{
				if (child.LocalName == "value")
				{
					value = child.InnerText;
				}
			}



			// The value is kept as raw text and not converted to the declared type; the connection
			// string is left empty.
			return new VariableDescriptor(string.Empty, name, guid, value, variableType, valid);
		}

		public override string ToString()
		{
			return string.Format("svc://{0}/{1}", this.ConnectionString, this.Name);
		}

		public static AlvoTixVariableType SystemTypeToAlvoTixVariableType(string typeFullName)
		{
			// Matching is exact and case-sensitive on full type names, such as "System.Double".
			if (typeFullName == "RALROVO.EvaluationEngine.FBD.Variables.AlarmState")
				return AlvoTixVariableType.Alarm;
			else if (typeFullName == typeof(System.Boolean).FullName)
				return AlvoTixVariableType.Bool;
			else if (typeFullName == "RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.ByteArrayValue")
				return AlvoTixVariableType.ByteArray;
			else if (typeFullName == typeof(System.DateTime).FullName)
				return AlvoTixVariableType.DateTime;
			else if (typeFullName == typeof(System.Double).FullName)
				return AlvoTixVariableType.Double;
			else if (typeFullName == typeof(System.Int64).FullName)
				return AlvoTixVariableType.Int64;
			else if (typeFullName == typeof(System.String).FullName)
				return AlvoTixVariableType.String;
			else if (typeFullName == "RALROVO.JalmeDor.SCADA.Runtime.Shared.Data.TPGValue")
				return AlvoTixVariableType.TPG;
			else if (typeFullName == ((typeof(System.Object)).FullName))
				return AlvoTixVariableType.Undefined;
			else
				return AlvoTixVariableType.Undefined;
		}
	}
}

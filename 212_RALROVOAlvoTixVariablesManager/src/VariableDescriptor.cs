using System;
using System.Xml;
using System.Text.RegularExpressions;

namespace RALROVO.AlvoTix.VariablesManager
{
	/// <summary>
	/// Trieda popisujúca AlvoTix variable pre registrovanie monitor variables v HMI editore a non-direct prepojenia
	/// cez drag&amp;drop v RALROVO.
	/// </summary>
	[Serializable()]
	public class VariableDescriptor
	{
		/// <summary>
		/// Meno pripojenia (atribut @connectionName tagu svc).
		/// </summary>
		string mConnectionString;
		public string ConnectionString
		{
            get { return mConnectionString; }
            set { mConnectionString = value; }
		}

		/// <summary>
		/// Meno variable.
		/// </summary>
		string mName;
		public string Name
		{
            get { return mName; }
            set { mName = value; }
		}

		/// <summary>
		/// GUID variable.
		/// </summary>
		Guid mGuid;
		public Guid Guid
		{
            get { return mGuid; }
            set { mGuid = value; }
		}

		/// <summary>
		/// Primárna hodnota variable.
		/// </summary>
		object mValue;
		public object Value
		{
            get { return mValue; }
            set { mValue = value; }
		}

		/// <summary>
		/// Udáva či je variable typu stav alarmu.
		/// </summary>
		bool mIsAlarm;
		public bool IsAlarm
		{
            get { return mIsAlarm; }
            set { mIsAlarm = value; }
		}

		string mType;
		public string Type
		{
			get { return mType; }
			set { mType = value; }
		}

		public string svcAddress
		{
			get
			{
				return string.Format("svc://{0}/{1}", ConnectionString, XmlConvert.ToString(Guid));
			}
		}

		#region Empty
		static public VariableDescriptor Empty
		{
			get
			{
                // Each access builds a new instance, so changes made to one Empty result do not
                // affect later ones.
                return new VariableDescriptor(String.Empty, String.Empty, Guid.Empty, null, false);
			}
		}

		public bool IsEmpty
		{
			get
			{
				// Only the GUID is checked, so a descriptor with a name but Guid.Empty still
				// counts as empty.
				return this.Guid == System.Guid.Empty;
			}
		}
		#endregion
		
		public VariableDescriptor(string connectionString, string name, Guid guid, object value, bool isAlarm)
		{
            this.mConnectionString = connectionString; this.mName = name; this.mGuid = guid;
            this.mValue = value; this.mIsAlarm = isAlarm;
		}

		#region Equals
		/// <summary>
		/// Two nulls compare equal and one null compares unequal. Otherwise Value, IsAlarm and Type
		/// are ignored.
		/// </summary>
		public static bool operator ==(VariableDescriptor vd1, VariableDescriptor vd2)
		{
			if ((object)vd1 == null && (object)vd2 == null) { return true; }
			if ((object)vd1 == null || (object)vd2 == null) { return false; }

			return (vd1.Guid == vd2.Guid && vd1.Name == vd2.Name && vd1.ConnectionString == vd2.ConnectionString);
		}

		public static bool operator !=(VariableDescriptor vd1, VariableDescriptor vd2)
		{
			if ((object)vd1 == null && (object)vd2 == null) { return false; }
			if ((object)vd1 == null || (object)vd2 == null) { return true; }

			return (vd1.Guid != vd2.Guid || vd1.Name != vd2.Name || vd1.ConnectionString != vd2.ConnectionString);
		}

		public override bool Equals(object obj)
		{
			VariableDescriptor vd = obj as VariableDescriptor;
			if(vd != null)
			{
				return vd.Guid.Equals(this.Guid) && vd.Name.Equals(this.Name) && vd.ConnectionString.Equals(this.ConnectionString);
			}
			else
			{
				return base.Equals(obj);
			}
		}

		/// <summary>
		/// Hashes the GUID only. This stays consistent with Equals because equal descriptors always
		/// share a GUID.
		/// </summary>
		public override int GetHashCode()
		{
			return Guid.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Each attribute is optional: a missing sId gives an empty name, a missing guid gives
		/// Guid.Empty, and a missing alarm gives false. A present but malformed guid or alarm value
		/// throws from XmlConvert.
		/// </summary>
		public static VariableDescriptor LoadFromXML(XmlNode xmlnode)
		{
			string sid = string.Empty;
			Guid guid = Guid.Empty;
			bool ialarm = false;

			string val = null, rctype = null;

            XmlAttribute atrib = null;
            atrib = (XmlAttribute)xmlnode.Attributes.GetNamedItem("sId", "http://dev.jalmedor.net/xml/esgid");
            if (atrib != null)
            {
                sid = atrib.Value;
            }

            atrib = (XmlAttribute)xmlnode.Attributes.GetNamedItem("guid", "http://dev.jalmedor.net/xml/esgid");
            if (atrib != null)
            {
                guid = XmlConvert.ToGuid(atrib.Value);
            }

            atrib = (XmlAttribute)xmlnode.Attributes.GetNamedItem("alarm", "http://dev.jalmedor.net/xml/esghmi");
            if (atrib != null)
            {
                ialarm = XmlConvert.ToBoolean(atrib.Value);
            }

            atrib = (XmlAttribute)xmlnode.Attributes.GetNamedItem("type", "http://dev.jalmedor.net/xml/esghmi");
            if (atrib != null)
            {
                rctype = atrib.Value;
            }

            // Only a child named "value" is read. If several are present, the last one wins.
            foreach (XmlNode node in xmlnode.ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "value":
                        val = node.InnerText;
                        break;
                }
            }
            



            // A variable is also treated as an alarm when its type name is the AlarmState type,
            // even if the alarm attribute is false or absent.
            ialarm = ialarm || (rctype == "RALROVO.EvaluationEngine.FBD.Variables.AlarmState");

			VariableDescriptor retval = new VariableDescriptor(string.Empty, sid, guid, val, ialarm);
			if (retval != null)
			{
				retval.Type = rctype;
			}

			return retval;
		}

		/// <summary>
		/// Writes name, GUID, alarm flag and type only. Value and ConnectionString are not saved,
		/// so a round trip through LoadFromXML loses them.
		/// </summary>
		public void SaveToXML(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("v");
			xmlWriter.WriteAttributeString("sId", "http://dev.jalmedor.net/xml/esgid", this.mName);
			xmlWriter.WriteAttributeString("guid", "http://dev.jalmedor.net/xml/esgid", XmlConvert.ToString(this.mGuid));
			xmlWriter.WriteAttributeString("alarm", "http://dev.jalmedor.net/xml/esghmi", XmlConvert.ToString(this.mIsAlarm));
			xmlWriter.WriteAttributeString("type", "http://dev.jalmedor.net/xml/esghmi", this.mType);
			xmlWriter.WriteEndElement();
		}

		public static VariableDescriptor GetDefaultInstance()
		{
			return Empty;
		}

		public VariableDescriptor VirtualClone()
		{
            return new VariableDescriptor(this.ConnectionString, this.Name, this.Guid, this.Value, this.IsAlarm);
		}

		public override string ToString()
		{
			if (IsEmpty)
			{
				return "empty";
			}
			else
			{
				// Uses Name where svcAddress uses the GUID, so this text is for display. Passing
				// it to ParseSVC would throw when the name is not a GUID.
				return string.Format("svc://{0}/{1}", this.ConnectionString, this.Name);
			}
		}

		public static bool ParseSVC(string svcName, out string connectionName, out Guid guid)
		{
			Match reMatch = Regex.Match(svcName, "^svc://(?<con>.*)/(?<guid>.*)$");
			if (reMatch != null && reMatch.Success)
			{
				connectionName = reMatch.Groups["con"].Value;
				guid = XmlConvert.ToGuid(reMatch.Groups["guid"].Value);

				return true;
			}
			else
			{
				guid = Guid.Empty;
				connectionName = string.Empty;
				return false;
			}
		}

        public void DetachVariable()
        {
            // After this the descriptor reports IsEmpty true but keeps its name and connection.
            this.Guid = System.Guid.Empty;
        }
	}
}

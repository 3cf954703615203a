/*
 * Defines a list of alarm texts as a value type and exposes it as a server-side data point value
 * property. AlarmStringRecord wraps one text and compares by that text. AlarmStrings holds an
 * array of records with element-wise equality, copying and an exact-match IsAlarm lookup.
 * AlarmStringsValueProperty stores one AlarmStrings, replaces it with a copy only when an incoming
 * value differs, raises the property-changed notification and returns copies on reads. Both
 * structs persist through the framework reader and writer, and the description class creates the
 * property from a name and a parent data point.
 */
using RALROVO.SCADA.Shared.Data;
using System;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.Core.Persistence.Serialization;
using SerializableAttribute = System.SerializableAttribute;
using ISerializable = System.Runtime.Serialization.ISerializable;
using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
using StreamingContext = System.Runtime.Serialization.StreamingContext;
using RALROVO.SCADA.Shared.Runtime;
using System.Linq;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[SerializationGuid("C4EEA269-2525-45BF-83BC-6666A0AB82E0")]
	public struct AlarmStringRecord : IRalrovoSerializable
	{
		/// <summary>
		/// The default record, whose Text is null.
		/// </summary>
		public static readonly AlarmStringRecord Empty;

		static AlarmStringRecord()
		{
		}

		public string Text;

		public AlarmStringRecord(string text)
		{
			this.Text = text;
		}

		/// <summary>
		/// Compares Text with string ==, which is ordinal and case-sensitive; two null texts are
		/// equal.
		/// </summary>
		public static bool operator ==(AlarmStringRecord x, AlarmStringRecord y)
		{
			return x.Text == y.Text;
		}

		public static bool operator !=(AlarmStringRecord x, AlarmStringRecord y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			if(obj == null)
				return false;
			if(obj.GetType() != typeof(AlarmStringRecord))
				return false;
			return this == (AlarmStringRecord)obj;
		}

		/// <summary>
		/// A null Text hashes to 0, matching == treating two nulls as equal.
		/// </summary>
		public override int GetHashCode()
		{
			if (this.Text == null)
				return 0;
			return this.Text.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}", Text);
		}

		#region IRalrovoSerializable implementation

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public string DefaultName
		{
			get { return "alrStrRec"; }
		}

		public void ReadFrom(IReader reader)
		{
			Text = reader.ReadValueAsElement<string>("http://scada.example/basic-props", "text", "???");

		}

		public void WriteTo(IWriter writer)
		{
			writer.WriteValueAsElement<string>("http://scada.example/basic-props", "text", Text);
		}

		#endregion
	}

	[SerializationGuid("69B81F6D-F6DB-4DD5-B2CC-B33C19BCAC6B")]
	public struct AlarmStrings : IRalrovoSerializable
	{
		/// <summary>
		/// May be null; under ==, null and an empty array count as different.
		/// </summary>
		public AlarmStringRecord[] AlarmStringRecords;

		/// <summary>
		/// Copies the records into a new array so the stored array and the caller's never share
		/// slots; null stays null.
		/// </summary>
		public AlarmStrings Clone()
		{
			AlarmStrings res;
			if (AlarmStringRecords != null)
			{
				var len = AlarmStringRecords.Length;
				res.AlarmStringRecords = new AlarmStringRecord[len];
				for (int i = 0; i < len; i++)
					res.AlarmStringRecords[i] = AlarmStringRecords[i];
			}
			else
				res.AlarmStringRecords = null;
			return res;
		}

		/// <summary>
		/// Null equals only null. Otherwise the lengths must match and the Text must be equal at
		/// every index in order, so ["High","Low"] differs from ["Low","High"].
		/// </summary>
		public static bool operator ==(AlarmStrings x, AlarmStrings y)
		{
			if (x.AlarmStringRecords == null && y.AlarmStringRecords == null)
				return true;
			if (x.AlarmStringRecords == null && y.AlarmStringRecords != null)
				return false;
			if (x.AlarmStringRecords != null && y.AlarmStringRecords == null)
				return false;
			int len;
			if ((len = x.AlarmStringRecords.Length) != y.AlarmStringRecords.Length)
				return false;
			for(int i = 0; i < len; ++i)
				if (x.AlarmStringRecords[i] != y.AlarmStringRecords[i])
					return false;
			return true;
		}

		public static bool operator !=(AlarmStrings x, AlarmStrings y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (obj.GetType() != typeof(AlarmStrings))
				return false;
			return this == (AlarmStrings)obj;
		}

		/// <summary>
		/// The hash is the array length, or 0 when null. This is consistent with == because equal
		/// values have equal lengths.
		/// </summary>
		public override int GetHashCode()
		{
			if (AlarmStringRecords != null)
				return AlarmStringRecords.Length;
			return 0;
		}

		/// <summary>
		/// A linear, exact, case-sensitive match on Text that returns false for a null or empty
		/// array. With records "HH" and "LL", IsAlarm("LL") is true and IsAlarm("ll") is false.
		/// </summary>
		public bool IsAlarm(string text)
		{
			if(AlarmStringRecords != null)
				for (int i = 0; i < AlarmStringRecords.Length; ++i)
					if (AlarmStringRecords[i].Text == text)
					return true;
			return false;
		}

		#region IRalrovoSerializable implementation

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}

		public string DefaultName
		{
			get { return "alrStrs"; }
		}

		/// <summary>
		/// A null list leaves AlarmStringRecords null; otherwise the list is copied into a new
		/// array.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			var alarmStringRecords = reader.ReadListOfObjects<AlarmStringRecord>("http://scada.example/basic-props", "a", "ar");
			if (alarmStringRecords != null)
				AlarmStringRecords = alarmStringRecords.ToArray();
			else
				AlarmStringRecords = null;
		}

		/// <summary>
		/// Writes nothing for a null or empty array, so both persist the same way.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
			if (AlarmStringRecords != null && AlarmStringRecords.Length > 0)
				writer.WriteListOfObjects<AlarmStringRecord>("http://scada.example/basic-props", "a", "ar", AlarmStringRecords);
		}

		#endregion
	}

	[SerializationGuid("5D550991-D8D7-40F9-9426-C5234757E563")]
	public class AlarmStringsValueProperty : DPValueProperty
	{
		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(AlarmStrings) };
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(AlarmStrings) };

		private AlarmStrings m_Value;

		public AlarmStringsValueProperty(DataPoint parentDataPoint)
			: this("???", String.Empty, parentDataPoint)
		{
		}

		public AlarmStringsValueProperty(string name, string unit, DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint)
		{
		}

		public override bool IsServerProperty
		{
			get
			{
				return true;
			}
		}

		public override bool IsDefinitionProperty
		{
			get
			{
				return false;
			}
		}

		public override Type[] SupportedGetTypes
		{
			get
			{
				return m_SupportedGetTypes;
			}
		}

		public override Type[] SupportedSetTypes
		{
			get
			{
				return m_SupportedSetTypes;
			}
		}

		/// <summary>
		/// The event flag starts from what SetAndIndicateChange reports for the attributes and is
		/// forced on when the records differ. The stored value becomes a clone, so later edits to
		/// the caller's array cannot leak in.
		/// </summary>
		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(
			object value,
			ValuePropertyAttributes attributes, 
			bool initOnly)
		{
			base.CheckSetValue(value);
			var launchEvent = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
			var val = (AlarmStrings)value;
			if (m_Value != val)
			{
				launchEvent = true;
				m_Value = val.Clone();
			}
			if (launchEvent)
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		/// <summary>
		/// Cloning on every read keeps callers from editing the stored array in place.
		/// </summary>
		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return m_Value.Clone();
		}

		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			base.CheckGetValue(t);
			if (t == typeof(AlarmStrings))
				return m_Value.Clone();
			else
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		public override string DefaultName
	    {
	        get { return "alrStrsValue"; }
	    }

	    /// <summary>
	    /// Reads the base content first and then the "v" element; WriteContent writes in the same
	    /// order under the same name.
	    /// </summary>
	    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
	    {
	        base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
			m_Value = reader.ReadObject<AlarmStrings>("http://scada.example/basic-props", "v");
	    }

	    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
	    {
	        base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
			writer.WriteObject("http://scada.example/basic-props", "v", m_Value);
	    }
	}

	public class AlarmStringsValuePropertyDescription : DPPropertyDescription
	{
		public AlarmStringsValuePropertyDescription()
			: base("Alarm strings variable")
		{
		}
		public override bool IsActionProperty
		{
			get
			{
				return false;
			}
		}


		/// <summary>
		/// Index 0 must be the name string and index 1 the parent DataPoint, otherwise a cast
		/// throws InvalidCastException. The unit is always empty.
		/// </summary>
		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			return new AlarmStringsValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
		}
	}
}

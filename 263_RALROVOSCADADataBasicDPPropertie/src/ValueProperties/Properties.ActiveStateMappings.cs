/*
 * Holds a list of active-state mappings as one value and exposes it as a data point value
 * property. ActiveStateMappings compares element by element, copies into a fresh array, looks up
 * entries by Id, and persists through both the framework reader/writer and .NET binary
 * serialization. ActiveStatesValueProperty keeps one such value. When an incoming value differs,
 * it stores a copy and raises the property-changed notification, and it returns copies on reads so
 * callers never share its array.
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
using System.Linq;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[SerializableAttribute]
	[SerializationGuid("36B50C0D-8F92-48C8-BD13-D4C9AC9EE784")]
	public struct ActiveStateMappings : IRalrovoSerializable, ISerializable
	{
		/// <summary>
		/// May be null. For equality, null and an empty array are different values, though WriteTo
		/// writes nothing for either.
		/// </summary>
		public ActiveStateMapping[] ActiveMappings;

		/// <summary>
		/// Null equals only null. Otherwise the lengths must match and each pair at the same index
		/// must compare equal, so order matters: [A,B] is not equal to [B,A].
		/// </summary>
		public static bool operator ==(ActiveStateMappings x, ActiveStateMappings y)
		{
			if (x.ActiveMappings == null && y.ActiveMappings == null)
				return true;
			if (x.ActiveMappings == null && y.ActiveMappings != null)
				return false;
			if (x.ActiveMappings != null && y.ActiveMappings == null)
				return false;
			int len;
			if ((len = x.ActiveMappings.Length) != y.ActiveMappings.Length)
				return false;
			for (int i = 0; i < len; ++i)
				if (x.ActiveMappings[i] != y.ActiveMappings[i])
					return false;
			return true;
		}

		public static bool operator !=(ActiveStateMappings x, ActiveStateMappings y)
		{
			return !(x == y);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (obj.GetType() != typeof(ActiveStateMappings))
				return false;
			return this == (ActiveStateMappings)obj;
		}

		/// <summary>
		/// Uses only the array length (0 for null). This stays consistent with == because equal
		/// values always have equal lengths.
		/// </summary>
		public override int GetHashCode()
		{
			if (ActiveMappings != null)
				return ActiveMappings.Length;
			return 0;
		}

		/// <summary>
		/// Allocates a new array and assigns each element into it, so replacing slots in the copy
		/// leaves the source array untouched; a null array stays null.
		/// </summary>
		public ActiveStateMappings Clone()
		{
			ActiveStateMappings res;
			if (ActiveMappings != null)
			{
				var len = ActiveMappings.Length;
				res.ActiveMappings = new ActiveStateMapping[len];
				for (int i = 0; i < len; ++i)
					res.ActiveMappings[i] = ActiveMappings[i];
			}
			else
				res.ActiveMappings = null;
			return res;
		}

		/// <summary>
		/// Joins the elements with ", " and then trims trailing commas and spaces: mappings
		/// printing A and B give "A, B, " and then "A, B". An empty array gives an empty string and
		/// null gives "null".
		/// </summary>
		public override string ToString()
		{
			if (ActiveMappings != null)
			{
				var res = string.Empty;
				ActiveMappings.ToList().ForEach(n => res += n.ToString() + ", ");
				return res.TrimEnd(new char[] { ',', ' ' });
			}
			return "null";
		}

		/// <summary>
		/// When the array is null, the lifted comparison with a null length is false, so the loop
		/// never runs and the result is false. Otherwise this is a linear scan for an exact Id
		/// match.
		/// </summary>
		public bool Contains(string state)
		{
			for (int i = 0; i < ActiveMappings?.Length; ++i)
				if (ActiveMappings[i].Id == state)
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
			get { return "activeStateMappings"; }
		}

		/// <summary>
		/// A null list from the reader leaves the array null; otherwise the list is copied into a
		/// new array.
		/// </summary>
		public void ReadFrom(IReader reader)
		{
			var activeMappings = reader.ReadListOfObjects<ActiveStateMapping>("http://scada.example/basic-props", "a", "as");
			if (activeMappings != null)
				ActiveMappings = activeMappings.ToArray();
			else
				ActiveMappings = null;
		}

		/// <summary>
		/// Nothing is written for a null or empty array, so both persist the same way.
		/// </summary>
		public void WriteTo(IWriter writer)
		{
			if (ActiveMappings != null && ActiveMappings.Length > 0)
				writer.WriteListOfObjects<ActiveStateMapping>("http://scada.example/basic-props", "a", "as", ActiveMappings);
		}

		#endregion

		#region Support for BinaryFormatter

		/// <summary>
		/// The key "am" must match the one read by the deserialization constructor below.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("am", ActiveMappings, typeof(ActiveStateMapping[]));
		}

		public ActiveStateMappings(SerializationInfo info, StreamingContext context)
		{
			ActiveMappings = (ActiveStateMapping[])info.GetValue("am", typeof(ActiveStateMapping[]));
		}

		#endregion
	}

	[SerializationGuid("FB0F1359-BB77-4A8F-B423-E30148520836")]
	public class ActiveStatesValueProperty : DPValueProperty
	{
		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(ActiveStateMappings) };
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(ActiveStateMappings) };

		private ActiveStateMappings m_Value;

		public ActiveStatesValueProperty(DataPoint parentDataPoint)
			: this("???", String.Empty, parentDataPoint)
		{
		}

		public ActiveStatesValueProperty(string name, string unit, DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint)
		{
		}

		public override bool IsServerProperty
		{
			get
			{
				return false;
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
		/// forced on when the mappings differ under ==. A clone is stored so later edits to the
		/// caller's array cannot reach the stored value, and the notification fires at most once
		/// per call.
		/// </summary>
		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(
			object value,
			ValuePropertyAttributes attributes,
			bool initOnly)
		{
			base.CheckSetValue(value);
			var launchEvent = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
			var val = (ActiveStateMappings)value;
			if (m_Value != val)
			{
				launchEvent = true;
				m_Value = val.Clone();
			}
			if (launchEvent)
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		/// <summary>
		/// Returns a clone so a caller editing the returned array cannot change the stored value
		/// without going through SetValue.
		/// </summary>
		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return m_Value.Clone();
		}

		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			base.CheckGetValue(t);
			if (t == typeof(ActiveStateMappings))
				return m_Value.Clone();
			else
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		public override string ToString()
		{
			return m_Value.ToString();
		}

		public override string DefaultName
		{
			get { return "activeStatesValue"; }
		}

		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
			m_Value = reader.ReadObject<ActiveStateMappings>("http://scada.example/basic-props", "v");
		}

		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
			writer.WriteObject("http://scada.example/basic-props", "v", m_Value);
		}
	}

	public class ActiveStatesValuePropertyDescription : DPPropertyDescription
	{
		public ActiveStatesValuePropertyDescription()
			: base("Active states property")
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
		/// Expects the name at index 0 and the parent DataPoint at index 1; the unit is always
		/// empty.
		/// </summary>
		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			return new ActiveStatesValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
		}
	}

}

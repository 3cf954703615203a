using System;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// A value property for a StateMappings struct.
	/// </summary>
	[SerializationGuid("67815FC4-00AE-418b-BD2B-99A7114DA8F8")]
	public class StateMappingValueProperty :
		DPValueProperty
	{
		/// <summary>
		/// Every set and get goes through Clone, so callers never hold the stored array.
		/// </summary>
		private StateMappings m_Value;

		#region construction

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		public StateMappingValueProperty(DataPoint parentDataPoint)
			: this("???", string.Empty, parentDataPoint)
		{ }

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="name">The name of the value collection.</param>
		/// <param name="unit">The unit, if any.</param>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		public StateMappingValueProperty(string name, string unit, DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint)
		{ }

		#endregion

		#region DPValueProperty Members

		/// <summary>
		/// Indicates that this is a server-only property.
		/// </summary>
		public override bool IsServerProperty { get { return true; } }

		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(StateMappings) };

		public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }

		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(StateMappings) };

		public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			CheckSetValue(value);
			bool launchChanged = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

			// Just do the equality comparison
			var other = (StateMappings)value;
			if (m_Value != (StateMappings)value)
			{
				launchChanged = true;
				// The value is cloned on the way in, so a caller changing its array afterwards
				// does not alter the stored value or any history.
				m_Value = other.Clone();
			}

			if (launchChanged)
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			// The value is cloned on the way out as well, so callers cannot modify the stored
			// array.
			return m_Value.Clone();
		}

		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			CheckGetValue(t);
			if (t == typeof(StateMappings))
				return m_Value.Clone();
			else
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		public override string DefaultName
		{
			get { return "stateMappingValue"; }
		}

		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			//
			// First read the base
			//
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			// The value read here is stored without a clone; the reader's list is already copied
			// into a fresh array.
			m_Value = reader.ReadObject<StateMappings>("http://dev.example/scada/basic-props", "v");
		}

		/// <summary>
		/// Writes any remaining values contained by the inheriting type.
		/// 
		/// These would typically be written after the BaseObjectWriteTo method.
		/// </summary>
		/// <param name="writer">The location to where the data is written.</param>
		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
			//
			// First do the base.
			//
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			// Now the value itself
			writer.WriteObject("http://dev.example/scada/basic-props", "v", m_Value);
		}

		#endregion
	}

	/// <summary>
	/// State mapping describer.
	/// </summary>
	public class StateMappingValuePropertyDescription
		: DPPropertyDescription
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		public StateMappingValuePropertyDescription()
			: base("State mapping variable")
		{ }

		#region DPPropertyDescription Members

		public override bool IsActionProperty { get { return false; } }

		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			// The unit is always empty; creationParameters must hold a string name at index 0 and
			// a DataPoint at index 1.
			return new StateMappingValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
		}

		#endregion
	}
}

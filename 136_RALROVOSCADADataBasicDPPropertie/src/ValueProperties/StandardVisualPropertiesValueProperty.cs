using System;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// A value property for a StandardVisualPropertiesValue struct.
	/// </summary>
	[SerializationGuid("B0DB7BD7-0375-4830-90F2-6D918BAC41EE")]
	public class StandardVisualPropertiesValueProperty
		: DPValueProperty
	{
		/// <summary>
		/// Name of the standard visual properties value property.
		/// </summary>
		public const string PropertyName = "StdVis_V1";

		/// <summary>
		/// The struct is stored as a copy, but its Properties array is shared with whoever supplied
		/// it.
		/// </summary>
		private StandardVisualPropertiesValue m_Value;

		/// <summary>
		/// Gets/sets the value of the state mapping.
		/// </summary>
		public StandardVisualPropertiesValue Value
		{
			get { return m_Value; }
			private set { m_Value = value; }
		}

		#region construction

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="parentDataPoint">The data point this property will be its parent.</param>
		public StandardVisualPropertiesValueProperty(DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{ }

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="name">Name of the state mappings value property.</param>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		public StandardVisualPropertiesValueProperty(string name, DataPoint parentDataPoint)
			: this(name, parentDataPoint, new StandardVisualPropertiesValue())
		{ }

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="name">Name of the state mappings value property.</param>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		/// <param name="standardVisualPropertiesValue">The state mappings value struct to use.</param>
		public StandardVisualPropertiesValueProperty(string name, DataPoint parentDataPoint, StandardVisualPropertiesValue standardVisualPropertiesValue)
			: base(name, string.Empty, parentDataPoint)
		{
			this.Value = standardVisualPropertiesValue;
		}

		#endregion

		#region DPValueProperty Members

		/// <summary>
		/// Indicates that this is not a server-only property.
		/// </summary>
		public override bool IsServerProperty { get { return false; } }

		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(StandardVisualPropertiesValue) };

		public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }

		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(StandardVisualPropertiesValue) };

		public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			CheckGetValue(t);
			if (t == typeof(StandardVisualPropertiesValue))
				return this.m_Value;
			else
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			CheckSetValue(value);
			// Attribute changes alone can trigger the notification, even when the value itself
			// stays the same.
			bool launchChanged = this.m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes);

			// Just do the equality comparison
			var other = (StandardVisualPropertiesValue)value;
			// The == operator compares array references, so a new array with equal contents still
			// counts as a change.
			if (this.m_Value != (StandardVisualPropertiesValue)value)
			{
				launchChanged = true;
				// The array is not cloned, unlike StateMappingValueProperty, so callers keep a
				// reference to the stored data.
				this.m_Value = other;
			}

			if (launchChanged)
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return this.m_Value;
		}

		public override string DefaultName
		{
			get { return "stdVisValueProp"; }
		}

		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			//
			// First read the base
			//
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			// The base content is read first, mirroring the write order in WriteContent.
			this.m_Value = reader.ReadObject<StandardVisualPropertiesValue>("http://dev.example/scada/basic-props", "v");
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
			writer.WriteObject("http://dev.example/scada/basic-props", "v", this.m_Value);
		}

		public override string ToString()
		{
			return this.m_Value.ToString();
		}

		#endregion
	}

	/// <summary>
	/// Standard visual properties describer.
	/// </summary>
	public class StandardVisualPropertiesValuePropertyDescription
		: DPPropertyDescription
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		public StandardVisualPropertiesValuePropertyDescription()
			: base("Standard visual properties")
		{ }

		#region DPPropertyDescription Members

		public override bool IsActionProperty { get { return false; } }

		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			// creationParameters must hold a string name at index 0 and a DataPoint at index 1;
			// otherwise the casts throw.
			return new StandardVisualPropertiesValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
		}

		#endregion
	}
}

/*
 * Wraps a BasicTpgValue as a data point value property that is neither a server nor a definition
 * property. Every read, including the public GetValue override, returns a clone of the stored
 * value. SetValue compares with Equals, stores a clone on change and raises the property-changed
 * notification. The value persists as element "v" after the base content, and the description
 * class builds the property from a name and a parent data point.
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
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	[SerializationGuid("C465FB50-8806-4F4F-A666-9AE200A57E2A")]
	public class BasicTpgValueProperty : DPValueProperty
	{
		public const string PropertyName = "BasicTpg";

		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(BasicTpgValue) };
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(BasicTpgValue) };

		private BasicTpgValue m_Value;

		public BasicTpgValueProperty(DataPoint parentDataPoint)
			: this("???", String.Empty, parentDataPoint)
		{
		}

		public BasicTpgValueProperty(string name, string unit, DataPoint parentDataPoint)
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

		protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
		{
			return m_Value.Clone();
		}

		/// <summary>
		/// After base.CheckGetValue, only BasicTpgValue is served; any other type reaching this
		/// branch throws ApplicationException.
		/// </summary>
		protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
		{
			base.CheckGetValue(t);
			if (t == typeof(BasicTpgValue))
				return m_Value.Clone();
			else
				throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
		}

		/// <summary>
		/// Overrides the public getter to return a clone of the stored value directly, without
		/// calling GetValue_AlreadyLockedBySyncLockForDPPropertyAccess.
		/// </summary>
		public override object GetValue()
		{
			return m_Value.Clone();
		}

		/// <summary>
		/// Compares with Equals rather than ==. The flag from SetAndIndicateChange on the
		/// attributes is forced on when the values differ, and a clone of the incoming value is
		/// stored.
		/// </summary>
		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value,
			ValuePropertyAttributes attributes,
			bool initOnly)
		{
			base.CheckSetValue(value);
			var launchEvent = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
			var val = (BasicTpgValue)value;
			if (!m_Value.Equals(val))
			{
				launchEvent = true;
				m_Value = val.Clone();
			}
			if (launchEvent)
				LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
		}

		public override string DefaultName
	    {
	        get { return "basicTpg"; }
	    }

	    /// <summary>
	    /// Reads the base content and then the "v" element, in the same order WriteContent writes
	    /// them.
	    /// </summary>
	    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
	    {
	        base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
			m_Value = reader.ReadObject<BasicTpgValue>("http://scada.example/basic-props", "v");
	    }

	    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
	    {
	        base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
			writer.WriteObject("http://scada.example/basic-props", "v", m_Value);
	    }

		public override string ToString()
		{
			return m_Value.ToString();
		}
	}

	public class BasicTpgValuePropertyDescription : DPPropertyDescription
	{
		public BasicTpgValuePropertyDescription()
			: base("Tpg variable")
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
		/// Takes the name at index 0 and the parent DataPoint at index 1; the unit is always empty.
		/// </summary>
		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			return new BasicTpgValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
		}
	}
}

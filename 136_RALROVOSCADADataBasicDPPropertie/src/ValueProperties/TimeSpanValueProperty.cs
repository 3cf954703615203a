using System;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	/// <summary>
	/// A value property for a <see cref="TimeSpan"/> value.
	/// </summary>
	[SerializationGuid("D7B4961A-46C8-4395-B3D3-562E155EECD2")]
	public class TimeSpanValueProperty
		: SimpleValueProperty<TimeSpan>
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		public TimeSpanValueProperty(DataPoint parentDataPoint)
			: this("???", string.Empty, parentDataPoint)
		{ }

		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="name">The name of the value collection.</param>
		/// <param name="unit">The unit, if any.</param>
		/// <param name="parentDataPoint">The containing datapoint.</param>
		public TimeSpanValueProperty(string name, string unit, DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint)
		{ }

		/// <summary>
		/// Supports 1 type.
		/// </summary>
		private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(TimeSpan) };

		/// <summary>
		/// Supports 1 type.
		/// </summary>
		public override Type[] SupportedGetTypes { get { return m_SupportedGetTypes; } }

		/// <summary>
		/// Supports 1 type.
		/// </summary>
		private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(TimeSpan) };

		/// <summary>
		/// Supports 1 type.
		/// </summary>
		public override Type[] SupportedSetTypes { get { return m_SupportedSetTypes; } }

		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			CheckSetValue(value);
			// After CheckSetValue the value is unboxed and boxed again before the base class casts
			// it to TimeSpan.
			base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((TimeSpan)value, attributes, initOnly);
		}

		protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(TimeSpan newValue)
		{
			// TimeSpan equality compares ticks exactly.
			return this.m_Value == newValue;
		}

		public override string DefaultName
		{
			get { return "timeSpanValue"; }
		}
	}
}

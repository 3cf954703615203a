/*
 * Holds a TimeSpan value on a data point, building on SimpleValueProperty<TimeSpan> and allowing
 * TimeSpan as the only type for reading and writing. Setting runs the base check, unboxes the
 * value and passes it to the base setter, while equality is a direct comparison with the stored
 * value.
 */
namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
	using RALROVO.Core.Persistence.Serialization;
	using RALROVO.SCADA.Shared.Data;
	using System;
	[SerializationGuid("D7B4961A-46C8-4395-B3D3-562E155EECD2")]
	public class TimeSpanValueProperty : SimpleValueProperty<TimeSpan>
	{
		public TimeSpanValueProperty(RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: this("???", string.Empty, parentDataPoint)
		{
		}
		public TimeSpanValueProperty(string name, string unit, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: base(name, unit, parentDataPoint)
		{
		}
		public override System.Type[] SupportedGetTypes
		{
			get
			{
				return m_SupportedGetTypes;
			}
		}
		public override System.Type[] SupportedSetTypes
		{
			get
			{
				return m_SupportedSetTypes;
			}
		}
		protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
		{
			base.CheckSetValue(value);
			// The unboxing cast throws for null or for any value that is not a boxed TimeSpan.
			base.SetValue_AlreadyLockedBySyncLockForDPPropertyAccess((object)(TimeSpan)value, attributes, initOnly);
		}
		protected override bool ValuesEqual_AlreadyLockedBySyncLockForDPPropertyAccess(TimeSpan newValue)
		{
			// TimeSpan equality compares ticks, so FromMinutes(1) and FromSeconds(60) are equal
			// here.
			return this.m_Value == newValue;
		}
		public override string DefaultName
		{
			get
			{
				return "timeSpanValue";
			}
		}
		
		/// <summary>
		/// Both type lists are static, shared by every instance, and contain only TimeSpan.
		/// </summary>
		private static readonly System.Type[] m_SupportedGetTypes = new System.Type[]
		{
			typeof(TimeSpan)
		};
		private static readonly System.Type[] m_SupportedSetTypes = new System.Type[]
		{
			typeof(TimeSpan)
		};
	}
}

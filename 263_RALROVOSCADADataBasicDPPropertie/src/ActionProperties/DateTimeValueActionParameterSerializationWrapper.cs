/*
 * Wraps a DateTime action parameter for the shared simple-value wrapper base. Incoming objects are
 * converted with Convert.ToDateTime, and DateTimeHelper.UtcMin serves as both the initial value
 * and the default.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;
using RALROVO.SCADA.Shared.Data;
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	[SerializationGuidAttribute("7558785C-B35E-444C-97D9-6900E05C825B")]
	public class DateTimeValueActionParameterSerializationWrapper : SimpleValueActionParameterSerializationWrapper<DateTime>
	{

		public DateTimeValueActionParameterSerializationWrapper()
			: base(DateTimeHelper.UtcMin)
		{
		}

		public DateTimeValueActionParameterSerializationWrapper(DateTime value)
			: base(value)
		{
		}

		/// <summary>
		/// Convert.ToDateTime returns DateTime.MinValue for null, not UtcMin, and throws for values
		/// it cannot convert.
		/// </summary>
		public override DateTime ConvertValue(object value)
		{
			return Convert.ToDateTime(value);
		}

		public override DateTime GetDefaultValue()
		{
			return DateTimeHelper.UtcMin;
		}
	}
}

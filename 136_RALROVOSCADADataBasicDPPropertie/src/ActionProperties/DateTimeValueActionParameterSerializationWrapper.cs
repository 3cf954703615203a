/*
 * Action parameter wrapper that holds a DateTime. DateTimeHelper.UtcMin is both its initial value
 * and the value GetDefaultValue reports.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Time;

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
        /// Convert.ToDateTime parses strings with the current culture and returns DateTime.MinValue
        /// for null. It throws for values it cannot convert.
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

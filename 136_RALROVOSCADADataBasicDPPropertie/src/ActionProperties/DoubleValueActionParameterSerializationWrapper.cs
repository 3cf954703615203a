/*
 * Action parameter wrapper that holds a double, starting at 0 and defaulting to 0.
 * AnalogValueInitActionProperty hands it out for interactive input.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    [SerializationGuidAttribute("495C9644-EED1-4b94-933B-3FAE702A9ACA")]
    public class DoubleValueActionParameterSerializationWrapper : SimpleValueActionParameterSerializationWrapper<double>
    {
        public DoubleValueActionParameterSerializationWrapper()
            : this(0d)
        {
        }

        public DoubleValueActionParameterSerializationWrapper(double value)
            : base(value)
        {
        }

        public override double ConvertValue(object value)
        {
            return Convert.ToDouble(value);
        }

        public override double GetDefaultValue()
        {
            return 0d;
        }
    }
}

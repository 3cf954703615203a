/*
 * Holds a numeric range rule for planning calendar event values: inclusive minimum and maximum
 * bounds plus a flag for whether non-integer values may pass. IsValueValid checks a
 * PlanningCalendarEventValueDefinition against the rule. ReadFrom and WriteTo persist the three
 * fields as attributes, and defaults fill any that are absent.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    [SerializationGuid("108BEA4D-71CD-44D1-852F-907C92590D7F")]
    public struct PlanninCalendarDynamicItem : IRalrovoSerializable
    {
        public double MinValue;
        public double MaxValue;
        public bool DecimalAllowed;

        public readonly string DefaultName { get => "dyni"; }
        public readonly System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// Accepts only a definition with exactly one of IntValue or DoubleValue set, inside the
        /// inclusive bounds. An Index-only or empty definition fails. For example, with Min 0, Max
        /// 10 and DecimalAllowed false, IntValue 5 passes and DoubleValue 5.0 fails.
        /// </summary>
        public readonly bool IsValueValid(PlanningCalendarEventValueDefinition value)
        {
            if ((value.IntValue.HasValue && value.DoubleValue.HasValue))
                return false;
            if (value.IntValue.HasValue)
                return value.IntValue.Value >= MinValue && value.IntValue.Value <= MaxValue;
            if (value.DoubleValue.HasValue)
                return DecimalAllowed && (value.DoubleValue.Value >= MinValue) && (value.DoubleValue.Value <= MaxValue);
            return false;
        }

        /// <summary>
        /// Missing attributes fall back to the whole double range with decimals allowed, so an
        /// element without attributes accepts every int or double.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            MinValue = reader.ReadValueAsAttribute<double>("http://dev.jalmedor.eu/scada/basic-props", "min", double.MinValue);
            MaxValue = reader.ReadValueAsAttribute<double>("http://dev.jalmedor.eu/scada/basic-props", "max", double.MaxValue);
            DecimalAllowed = reader.ReadValueAsAttribute<bool>("http://dev.jalmedor.eu/scada/basic-props", "decimalAllowed", true);
        }

        public readonly void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "min", MinValue);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "max", MaxValue);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "decimalAllowed", DecimalAllowed);
        }
    }
}

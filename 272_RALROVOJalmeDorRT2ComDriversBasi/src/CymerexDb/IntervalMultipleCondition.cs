/*
 * Decides whether a value item has gone stale. The condition holds once the current UTC time
 * reaches the item's GoodThrough time, pushed forward by a configurable number of the item's
 * intervals. The evaluator supplies the time and the item in a ValueAndTimeEvalContextData carried
 * by the evaluation context, and the multiple is persisted as a single attribute.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

using RALROVO.Db.Server.Shared;


namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
    /// <summary>
    /// Evaluation input: the moment to test against and the value item whose freshness is checked.
    /// </summary>
    internal class ValueAndTimeEvalContextData
    {
        public System.DateTime UtcNow;
        public ValueItem ValueItem;
    }

    [SerializationGuid("F1BECB39-2F49-45C9-8740-8463E449E48E")]
    public class IntervalMultipleCondition : RALROVO.SCADA.Shared.Data.Condition
    {
        public override string DefaultName => "imc";

        private int m_IntervalMultiple;

        public int IntervalMultiple
        {
            get => m_IntervalMultiple;
            set => m_IntervalMultiple = value;
        }

        public IntervalMultipleCondition()
            : base()
        {
        }

        public IntervalMultipleCondition(int intervalMultiple)
            : base()
        {
            m_IntervalMultiple = intervalMultiple;
        }

        public override bool ConditionHolds(RALROVO.SCADA.Shared.Data.ConditionList.EvaluationContext context)
        {
            // context.Data must hold a ValueAndTimeEvalContextData; the as-cast yields null for
            // any other type.
            var data = context.Data as ValueAndTimeEvalContextData;

            if (data.ValueItem != null)
            {
                // The interval is treated as seconds by AddSeconds below; e.g. Interval 60 and
                // multiple 3 move the limit 180 s past GoodThrough.
                double offset = data.ValueItem.Interval * m_IntervalMultiple;
                System.DateTime goodThrough;
                try
                {
                    goodThrough = data.ValueItem.GoodThrough.AddSeconds(offset);
                }
                catch
                {
                    // AddSeconds throws when the result leaves the DateTime range, so the limit is
                    // clamped: a positive offset becomes MaxValue and is effectively never
                    // reached, while a negative one becomes MinValue and is already passed.
                    if (offset > 0)
                        goodThrough = System.DateTime.MaxValue;
                    else
                        goodThrough = System.DateTime.MinValue;
                }

                return (data.UtcNow >= goodThrough);
            }

            // Without a value item the condition does not hold.
            return false;
        }

        public override void ReadFrom(IReader reader)
        {
            // A missing attribute reads as 0, so the condition then holds from GoodThrough itself.
            m_IntervalMultiple = reader.ReadValueAsAttribute<int>(
                "http://dev.jalmedor.eu/scada/datapoints",
                "im",
                0);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "im",
                m_IntervalMultiple);
        }
    }
}

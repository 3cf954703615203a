/*
 * Describes the interval settings property as a non-action property named "Interval settings" and
 * creates instances from a name and a parent data point.
 */
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class IntervalSettingsValuePropertyDescription : DPPropertyDescription
    {
        public IntervalSettingsValuePropertyDescription()
            : base("Interval settings")
        { }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Index 0 must be the string name and index 1 the parent DataPoint.
            return new IntervalSettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}

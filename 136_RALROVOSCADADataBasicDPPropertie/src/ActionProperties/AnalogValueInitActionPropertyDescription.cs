/*
 * Describes the "Analog init" action property and builds AnalogValueInitActionProperty instances
 * from untyped creation parameters.
 */
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    public class AnalogValueInitActionPropertyDescription : DPPropertyDescription
    {
        public AnalogValueInitActionPropertyDescription()
            : base("Analog init")
        {
        }

        public override bool IsActionProperty
        {
            get { return true; }
        }

        /// <summary>
        /// Expects the name string at index 0 and the parent DataPoint at index 1. Fewer items
        /// throw IndexOutOfRangeException, and items of other types throw InvalidCastException.
        /// </summary>
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new AnalogValueInitActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}

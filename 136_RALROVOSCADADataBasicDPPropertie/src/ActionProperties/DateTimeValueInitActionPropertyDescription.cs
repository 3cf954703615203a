/*
 * Describes the "DateTime init" action property and builds DateTimeValueInitActionProperty
 * instances from untyped creation parameters.
 */
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
    public class DateTimeValueInitActionPropertyDescription : DPPropertyDescription
    {
        public DateTimeValueInitActionPropertyDescription()
            : base("DateTime init")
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
            return new DateTimeValueInitActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
        }
    }
}

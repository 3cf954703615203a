/*
 * Describes the TimeSpan communication property and builds instances from the name at index 0 and
 * the parent data point at index 1, with an empty unit.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    public class TimeSpanCommunicationValuePropertyDescription : DPPropertyDescription
    {
        public TimeSpanCommunicationValuePropertyDescription()
            : base("TimeSpan comm variable")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Too few parameters or parameters of the wrong type make the array access or the
            // casts throw.
            return new TimeSpanCommunicationValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}

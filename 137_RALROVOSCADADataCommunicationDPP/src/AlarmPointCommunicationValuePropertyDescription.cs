/*
 * Registers the alarm-point comm variable as a creatable property that is not an action property,
 * under the display name "Alarm point comm variable".
 */
namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins.DPProperties;

    public class AlarmPointCommunicationValuePropertyDescription : DPPropertyDescription
    {
        public AlarmPointCommunicationValuePropertyDescription()
            : base("Alarm point comm variable")
        {
        }

        public override bool IsActionProperty => false;

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // The name string must be at index 0 and the parent DataPoint at index 1. Fewer
            // arguments throw IndexOutOfRangeException, wrong types throw InvalidCastException,
            // and the unit is always empty.
            return new AlarmPointCommunicationValueProperty((string)creationParameters[0],
                    string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}

/*
 * Registers the basic TPG comm variable as a creatable property that is not an action property,
 * under the display name "Basic TPG comm variable".
 */
namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins.DPProperties;

    public class BasicTpgCommunicationValuePropertyDescription : DPPropertyDescription
    {
        public BasicTpgCommunicationValuePropertyDescription()
            : base("Basic TPG comm variable")
        {
        }

        public override bool IsActionProperty => false;

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Index 0 must be the name string and index 1 the parent DataPoint. Missing entries
            // throw IndexOutOfRangeException, wrong types throw InvalidCastException, and the unit
            // is always empty.
            return new BasicTpgCommunicationValueProperty((string)creationParameters[0],
                    string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}

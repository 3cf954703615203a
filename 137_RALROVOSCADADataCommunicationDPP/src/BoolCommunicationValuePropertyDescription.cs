/*
 * Registers the bool comm variable as a creatable property under the display name "Bool comm
 * variable".
 */
namespace RALROVO.SCADA.Data.CommunicationDPProperties
{
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.Plugins.DPProperties;

    public class BoolCommunicationValuePropertyDescription : DPPropertyDescription
    {
        public BoolCommunicationValuePropertyDescription()
            : base("Bool comm variable")
        {
        }

        public override bool IsActionProperty => false; // This is not an action property

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Index 0 must be the name string and index 1 the parent DataPoint. Missing entries
            // throw IndexOutOfRangeException, wrong types throw InvalidCastException, and the unit
            // is always empty.
            return new BoolCommunicationValueProperty((string)creationParameters[0],
                    string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
    public class BoolRt2CommunicationValuePropertyDescription : DPPropertyDescription
    {

        public BoolRt2CommunicationValuePropertyDescription()
            : base("Bool RT 2 Comm Variable")
        {
        }

        /// <summary>
        /// This property holds a value rather than triggering an action.
        /// </summary>
        public override bool IsActionProperty { get { return false; } }


        /// <summary>
        /// creationParameters must hold at least two items, a string name followed by a DataPoint;
        /// fewer items or other types throw here.
        /// </summary>
        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // First creationParameter is the full name of the variable, second creationParameter is the parent datapoint
            return new BoolRt2CommunicationValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }

    }
}

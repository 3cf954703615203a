/*
 * Registers the reference value property under the display name "Reference value property".
 * Instances get a name and parent but an empty unit and no referenced data point or property, so
 * InitializeReferenceData and Initialize must follow before values are read.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class ReferenceValuePropertyDescription : DPPropertyDescription
    {
        public ReferenceValuePropertyDescription()
            : base("Reference value property")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new ReferenceValueProperty(
                (string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1], Guid.Empty, null);
        }
    }
}

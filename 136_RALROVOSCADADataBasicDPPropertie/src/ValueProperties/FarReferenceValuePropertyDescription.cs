/*
 * Registers the far-reference property kind under "Far reference value property". It builds
 * instances from a name at index 0 and a parent DataPoint at index 1, with an empty unit, empty
 * Guids and a null property name.
 */
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class FarReferenceValuePropertyDescription : DPPropertyDescription
    {
        public FarReferenceValuePropertyDescription()
            : base("Far reference value property")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new FarReferenceValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1], Guid.Empty, Guid.Empty, null);
        }
    }
}

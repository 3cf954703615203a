/*
 * Describes the Int64 property as a non-action property named "Int64 variable" and creates
 * instances with an empty unit.
 */
using System;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class Int64ValuePropertyDescription : DPPropertyDescription
    {
        public Int64ValuePropertyDescription()
            : base("Int64 variable")
        { }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            // Expects the name at index 0 and the parent DataPoint at index 1. The unit is always
            // empty here.
            return new Int64ValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}

/*
 * Registers the Int64 property kind under "Int64 variable". It builds instances from a name at
 * index 0 and a parent DataPoint at index 1, with an empty unit.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    public class Int64ValuePropertyDescription : DPPropertyDescription
    {
        public Int64ValuePropertyDescription()
            : base("Int64 variable")
        {
        }

        public override bool IsActionProperty
        {
            get { return false; }
        }

        public override DPProperty CreateInstance(params object[] creationParameters)
        {
            return new Int64ValueProperty((string)creationParameters[0], string.Empty, (DataPoint)creationParameters[1]);
        }
    }
}

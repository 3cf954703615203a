/*
 * Groups the settings and five data-point references for one graph. The settings are a
 * description, units, a required value, an interval length and two fixed flags. ReadFrom and
 * WriteTo use matching element names and defaults: 0.0 for r, true for rf and ilf, and 900 for il.
 * The five references are written and read in the same order after the value elements. The struct
 * has no constructor, so default(GraphQhParams) holds IntervalLength 0 and false for both flags.
 * Those values differ from the 900 and true that ReadFrom assigns when the elements are missing.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("98AA5121-DC60-4E67-B90C-4D66DA7B924A")]
    public struct GraphQhParams : IRalrovoSerializable
    {
        public ResourceReference QhDp;
        public ResourceReference QhReqdDp;
        public ResourceReference QhTimerDp;
        public ResourceReference QhIntLengthDp;
        public ResourceReference QhActLoadDp;

        public string Description;
        public string Units;
        public double Reqd;
        public bool ReqdFixed;
        public int IntervalLength;
        public bool IntervalFixed;

        public string DefaultName => "qhParams";

        public void ReadFrom(IReader reader)
        {
            // A missing d or u element reads as string.Empty. Both strings pass through
            // StringHelper.InternSafe.
            Description = StringHelper.InternSafe(reader.ReadValueAsElement("http://schemas.example/scada/schemas", "d", string.Empty));
            Units = StringHelper.InternSafe(reader.ReadValueAsElement("http://schemas.example/scada/schemas", "u", string.Empty));
            Reqd = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "r", 0.0);
            ReqdFixed = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "rf", true);
            IntervalLength = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "il", 900);
            IntervalFixed = reader.ReadValueAsElement("http://schemas.example/scada/schemas", "ilf", true);
            QhDp = reader.ReadObject<ResourceReference>("http://schemas.example/scada/schemas", "qhDp");
            QhReqdDp = reader.ReadObject<ResourceReference>("http://schemas.example/scada/schemas", "qhReqdDp");
            QhTimerDp = reader.ReadObject<ResourceReference>("http://schemas.example/scada/schemas", "qhTimerDp");
            QhIntLengthDp = reader.ReadObject<ResourceReference>("http://schemas.example/scada/schemas", "qhIntLengthDp");
            QhActLoadDp = reader.ReadObject<ResourceReference>("http://schemas.example/scada/schemas", "qhActLoadDp");
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void WriteTo(IWriter writer)
        {
            // A null Description or Units writes no element, and that field reads back as
            // string.Empty rather than null.
            if (Description != null)
                writer.WriteValueAsElement("http://schemas.example/scada/schemas", "d", Description, string.Empty);
            if (Units != null)
                writer.WriteValueAsElement("http://schemas.example/scada/schemas", "u", Units, string.Empty);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "r", Reqd, 0.0);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "rf", ReqdFixed, true);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "il", IntervalLength, 900);
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "ilf", IntervalFixed, true);
            // The five references are passed to WriteObject with no null or default check.
            writer.WriteObject("http://schemas.example/scada/schemas", "qhDp", QhDp);
            writer.WriteObject("http://schemas.example/scada/schemas", "qhReqdDp", QhReqdDp);
            writer.WriteObject("http://schemas.example/scada/schemas", "qhTimerDp", QhTimerDp);
            writer.WriteObject("http://schemas.example/scada/schemas", "qhIntLengthDp", QhIntLengthDp);
            writer.WriteObject("http://schemas.example/scada/schemas", "qhActLoadDp", QhActLoadDp);
        }
    }
}

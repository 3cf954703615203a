/*
 * A value type holding five resource references, a description, units, a numeric reqd value with a
 * fixed flag, and an interval length with a fixed flag, persisted as element "qhParams". It has no
 * constructor, so values are set field by field. ReadFrom and WriteTo use the same element names
 * and the same defaults for every scalar.
 */
namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    using System;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;

    [SerializationGuidAttribute("98AA5121-DC60-4E67-B90C-4D66DA7B924A")]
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

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get
            {
                return "qhParams";
            }
        }

        /// <summary>
        /// Every scalar is read as a child element rather than an attribute. Missing elements give
        /// string.Empty, string.Empty, 0.0, true, 900 and true, in order.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.Description = StringHelper.InternSafe(reader.ReadValueAsElement<string>("http://dev.scada.example/scada/schemas", "d", string.Empty));
            this.Units = StringHelper.InternSafe(reader.ReadValueAsElement<string>("http://dev.scada.example/scada/schemas", "u", string.Empty));
            this.Reqd = reader.ReadValueAsElement<double>("http://dev.scada.example/scada/schemas", "r", 0.0);
            // new GraphQhParams() has ReqdFixed and IntervalFixed false and IntervalLength 0, so a
            // default-constructed value differs from one read from an empty element, which gets
            // true, 900 and true.
            this.ReqdFixed = reader.ReadValueAsElement<bool>("http://dev.scada.example/scada/schemas", "rf", true);
            this.IntervalLength = reader.ReadValueAsElement<int>("http://dev.scada.example/scada/schemas", "il", 900);
            this.IntervalFixed = reader.ReadValueAsElement<bool>("http://dev.scada.example/scada/schemas", "ilf", true);
            // The five resource references are read after the scalars, in the same order WriteTo
            // emits them.
            this.QhDp = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "qhDp");
            this.QhReqdDp = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "qhReqdDp");
            this.QhTimerDp = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "qhTimerDp");
            this.QhIntLengthDp = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "qhIntLengthDp");
            this.QhActLoadDp = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "qhActLoadDp");
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Description and Units are skipped when null, so they read back as string.Empty. The
        /// scalars pass the same defaults ReadFrom uses, and all five resource references are
        /// written unconditionally.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            if (this.Description != null)
            {
                writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "d", this.Description, string.Empty);
            }

            if (this.Units != null)
            {
                writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "u", this.Units, string.Empty);
            }

            writer.WriteValueAsElement<double>("http://dev.scada.example/scada/schemas", "r", this.Reqd, 0.0);
            writer.WriteValueAsElement<bool>("http://dev.scada.example/scada/schemas", "rf", this.ReqdFixed, true);
            writer.WriteValueAsElement<int>("http://dev.scada.example/scada/schemas", "il", this.IntervalLength, 900);
            writer.WriteValueAsElement<bool>("http://dev.scada.example/scada/schemas", "ilf", this.IntervalFixed, true);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "qhDp", (IRalrovoSerializable)this.QhDp);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "qhReqdDp", (IRalrovoSerializable)this.QhReqdDp);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "qhTimerDp", (IRalrovoSerializable)this.QhTimerDp);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "qhIntLengthDp", (IRalrovoSerializable)this.QhIntLengthDp);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "qhActLoadDp", (IRalrovoSerializable)this.QhActLoadDp);
        }

        #endregion
    }
}

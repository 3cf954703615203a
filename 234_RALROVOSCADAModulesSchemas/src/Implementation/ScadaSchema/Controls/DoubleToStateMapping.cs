/*
 * A value type pairing a comparison operation, a reference value, an epsilon and a resulting
 * integer state. It is stored as four attributes on one element named "m".
 */
namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    using System;
    using RALROVO.Core.Persistence.Serialization;

    [SerializationGuidAttribute("2DCFA262-1C2D-4DCF-830A-3488E74F655B")]
    public struct DoubleToStateMapping : IRalrovoSerializable
    {
        /// <summary>
        /// Public fields on a struct, so copies passed to AddMapping or obtained from StateMappings
        /// are independent of the stored entries.
        /// </summary>
        public ComparisonOperation Operation;
        public double Value;
        public double Epsilon;
        public int State;

        public DoubleToStateMapping(ComparisonOperation operation, double value, double epsilon, int state)
        {
            this.Operation = operation;
            this.Value = value;
            this.Epsilon = epsilon;
            this.State = state;
        }

        #region overrides IRalrovoSerializable
        public string DefaultName
        {
            get
            {
                return "m";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Absent attributes fall back to Eq, 0.0, 0.0 and 0, so an empty element reads as a
        /// mapping built with (ComparisonOperation.Eq, 0.0, 0.0, 0).
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            this.Operation = reader.ReadValueAsAttribute<ComparisonOperation>("http://dev.scada.example/scada/schemas", "op", ComparisonOperation.Eq);
            this.Value = reader.ReadValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "v", 0.0);
            this.Epsilon = reader.ReadValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "eps", 0.0);
            this.State = reader.ReadValueAsAttribute<int>("http://dev.scada.example/scada/schemas", "s", 0);
        }

        /// <summary>
        /// Writes all four attributes unconditionally and passes no default values, unlike the
        /// defaulted writes in GraphLine and GraphQhParams.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<ComparisonOperation>("http://dev.scada.example/scada/schemas", "op", this.Operation);
            writer.WriteValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "v", this.Value);
            writer.WriteValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "eps", this.Epsilon);
            writer.WriteValueAsAttribute<int>("http://dev.scada.example/scada/schemas", "s", this.State);
        }
        #endregion

    }

}

/*
 * Holds a single comparison rule made of an operation, a reference value, an epsilon and the
 * resulting integer state. It persists as the four attributes op, v, eps and s. WriteTo always
 * writes all four, and ReadFrom falls back to Eq, 0, 0 and 0 for any missing attribute. Because
 * this is a struct, adding it to a list stores a copy, so later changes to the caller's variable
 * do not affect the stored mapping.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("2DCFA262-1C2D-4DCF-830A-3488E74F655B")]
    public struct DoubleToStateMapping : IRalrovoSerializable
    {
        public ComparisonOperation Operation;
        public double Value;
        public double Epsilon;
        public int State;


        public DoubleToStateMapping(ComparisonOperation operation, double value, double epsilon, int state)
        {
            Operation = operation;
            Value = value;
            Epsilon = epsilon;
            State = state;
        }

        public string DefaultName => "m";

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            Operation = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "op", ComparisonOperation.Eq);
            Value = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "v", 0d);
            Epsilon = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "eps", 0d);
            State = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "s", 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "op", Operation);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "v", Value);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "eps", Epsilon);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "s", State);
        }
    }
}

/*
 * A value type that maps a span given by Start and Duration to an integer state, serialized as an
 * element named "m" with attributes start, dur and s. For example, the values 10, 5 and 2 are
 * written as start="10" dur="5" s="2", and each missing attribute reads back as 0.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("3A7A0DC1-9116-48A6-B984-5B9A806B9D97")]
    public struct TimeSpanToStateMapping : IRalrovoSerializable
    {
        public ulong Start;
        public ulong Duration;
        public int State;

        public TimeSpanToStateMapping(ulong start, ulong duration, int state)
        {
            this.Start = start;
            this.Duration = duration;
            this.State = state;
        }

        #region IRalrovoSerializable Members

        public string DefaultName
        {
            get { return "m"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            this.Start = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "start", (ulong)0);
            this.Duration = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "dur", (ulong)0);
            this.State = reader.ReadValueAsAttribute("http://dev.vendor.example/scada/schemas", "s", 0);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "start", Start);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "dur", this.Duration);
            writer.WriteValueAsAttribute("http://dev.vendor.example/scada/schemas", "s", this.State);
        }

        #endregion
    }
}

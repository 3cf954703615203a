/*
 * Ties a time span, given by an unsigned start and duration, to an integer state. It serializes
 * the three values as the attributes start, dur and s on an element named m. Missing attributes
 * read back as zero. As a struct it is copied by value whenever it is stored or passed.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("3A7A0DC1-9116-48A6-B984-5B9A806B9D97")]
    public struct TimeSpanToStateMapping : IRalrovoSerializable
    {
        /// <summary> The start</summary>
        public ulong Start;

        /// <summary> The duration</summary>
        public ulong Duration;

        /// <summary> The state</summary>
        public int State;

        /// <summary> 
        ///     Initializes a new instance of the <see cref="TimeSpanToStateMapping"/> struct.</summary>
        /// <param name="start">The start.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="state">The state.</param>
        public TimeSpanToStateMapping(ulong start, ulong duration, int state)
        {
            // The values are taken as given. Start plus duration is neither computed nor checked,
            // so any pair of ulong values is accepted.
            Start = start;
            Duration = duration;
            State = state;
        }

        #region Serialization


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
            // The ulong casts make the default, and with it the value type read, match the ulong
            // fields. A bare 0 would be typed as int.
            Start = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "start", (ulong)0);
            Duration = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "dur", (ulong)0);
            // The state keeps a plain int default, so a missing s attribute gives state 0.
            State = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "s", 0);

        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "start", Start);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "dur", Duration);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "s", State);
        }

        #endregion
    }
}

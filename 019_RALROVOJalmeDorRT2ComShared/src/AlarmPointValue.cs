/*
 * Holds the value of one alarm point: a numeric state, a priority and four timestamps. Equality
 * and hashing cover all six fields. ReadFrom and WriteTo persist each field as a named attribute
 * under one namespace URI. Missing attributes fall back to zero or DateTime.MinValue. The
 * attribute names in the two methods must stay identical for a written value to read back
 * unchanged.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    [SerializationGuid("D735A8B9-3FC1-4314-899D-4D0EA3CFC5B5")]
    public struct AlarmPointValue : IRalrovoSerializable
    {
        #region ->Fields & Properties

        public uint State;
        public byte Priority;
        public System.DateTime RaiseTime;
        public System.DateTime CancelTime;
        public System.DateTime AckedTime;
        public System.DateTime ResetTime;

        #endregion

        #region ->GetHashCode, Equals, DefaultName

        /// <summary>
        /// Never assigned, so it holds the struct defaults: State and Priority 0 and every time
        /// DateTime.MinValue. These are the same fallbacks ReadFrom passes, so a record with none
        /// of the attributes reads back equal to Empty.
        /// </summary>
        public static readonly AlarmPointValue Empty;

        /// <summary>
        /// Sums the six field hashes. Values that Equals treats as equal have equal fields, so they
        /// give equal sums.
        /// </summary>
        public override int GetHashCode() => State.GetHashCode() +
                                                Priority.GetHashCode() +
                                                RaiseTime.GetHashCode() +
                                                CancelTime.GetHashCode() +
                                                AckedTime.GetHashCode() +
                                                ResetTime.GetHashCode();

        /// <summary>
        /// Returns false for any object that is not an AlarmPointValue, null included. Otherwise
        /// all six fields must match exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is AlarmPointValue) {
                var value = (AlarmPointValue)obj;
                return value.State == State &&
                       value.Priority == Priority &&
                       value.RaiseTime == RaiseTime &&
                       value.CancelTime == CancelTime &&
                       value.AckedTime == AckedTime &&
                       value.ResetTime == ResetTime;
            }
            return false;
        }

        public string DefaultName => nameof(AlarmPointValue);

        /// <summary>
        /// Reads the GUID from the SerializationGuid attribute on the runtime type.
        /// </summary>
        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        #endregion

        #region -> IRalrovoSerializable

        public void ReadFrom(IReader reader)
        {
            // The third argument is the fallback value, typed to match the field.
            State = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "state", 0u);
            Priority = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "prior", byte.MinValue);
            RaiseTime = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "raise", System.DateTime.MinValue);
            CancelTime = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "cancel", System.DateTime.MinValue);
            AckedTime = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "acked", System.DateTime.MinValue);
            ResetTime = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/rt2com", "reset", System.DateTime.MinValue);
        }

        /// <summary>
        /// Writes in the same order and under the same names that ReadFrom reads.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "state", State);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "prior", Priority);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "raise", RaiseTime);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "cancel", CancelTime);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "acked", AckedTime);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/rt2com", "reset", ResetTime);
        }

        #endregion

        /// <summary>
        /// Every field is a value type, so the copy shares nothing with the original and Equals
        /// returns true for the pair.
        /// </summary>
        public AlarmPointValue Clone() => new AlarmPointValue
        {
            State = State,
            Priority = Priority,
            RaiseTime = RaiseTime,
            CancelTime = CancelTime,
            AckedTime = AckedTime,
            ResetTime = ResetTime
        };
    }
}

/*
 * Holds one key/value string pair used as calendar event metadata, with content equality: two
 * instances with the same Key and Value are equal under ==, != and Equals and give the same hash.
 * It reads and writes itself as two attributes through the serialization reader and writer. The
 * read side passes an empty string as the default for each field.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
    /// <summary>
    /// Key-Value pair storing extra information about planning calendar events.
    /// </summary>
    [SerializationGuid("7a70c256-3bc0-47dc-b61d-a69ffc7cfedf")]
    public class EventMetadata : IRalrovoSerializable
    {
        /// <summary>
        /// Key also serves as the dictionary key when PlanningCalendarEventDefinition rebuilds its
        /// Metadata map on read.
        /// </summary>
        public string Key;
        public string Value;
        
        /// <summary>
        /// Deep copy
        /// </summary>
        public EventMetadata Clone()
        {
            // Strings are immutable, so copying the two references gives a copy that cannot be
            // changed through the original.
            return new EventMetadata()
            {
                Key = this.Key,
                Value = this.Value
            };
        }

        public static bool operator ==(EventMetadata x, EventMetadata y)
        {
            // Two null references are equal; a null and a non-null reference are not.
            if (ReferenceEquals(x, y))
                return true;
            // Reached only when the references differ, so a single null operand means unequal and
            // the field access below never sees null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            return
                x.Key == y.Key &&
                x.Value == y.Value;
        }

        public static bool operator !=(EventMetadata x, EventMetadata y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            // An argument of any other type yields false instead of an invalid cast.
            if (obj == null || !(obj is EventMetadata)) // type checking
                return false;
            return (this == (EventMetadata)obj);
        }

        public override int GetHashCode()
        {
            // Equal pairs build the same string and so the same hash. A null part concatenates as
            // empty, so a null Key with Value "x" hashes the string "-x".
            return (Key + "-" + Value).GetHashCode();
        }

        #region IRalrovoSerializable Members

        public Guid TypeId
        {
            // Reads the GUID from the SerializationGuid attribute on the runtime type.
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public string DefaultName
        {
            // Matches the "item" element name that PlanningCalendarEventDefinition uses when it
            // writes its metadata list.
            get { return "item"; }
        }

        public void ReadFrom(IReader reader)
        {
            Key = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "key", "");
            Value = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "value", "");
        }

        public void WriteTo(IWriter writer)
        {
            // Writes attributes in the same order ReadFrom reads them.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "key", Key);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "value", Value);
        }

        #endregion
    }
}

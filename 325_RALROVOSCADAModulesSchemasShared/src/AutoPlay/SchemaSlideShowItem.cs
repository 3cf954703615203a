/*
 * One slide show entry: which schema to show, its position, how long it stays and whether it takes
 * part, read and written as four attributes.
 */
using RALROVO.Core.Persistence.Serialization;

using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared.AutoPlay
{
    /// <summary>
    /// As a struct, an entry taken from a List is a copy. To change one, read it, edit the copy and
    /// assign it back to the list slot.
    /// </summary>
    [SerializationGuid("F5DE6045-3FCF-443B-86CF-D6FD06BD349E")]
    public struct SchemaSlideShowItem : IRalrovoSerializable
    {
        public Guid SchemaId;
        public int Index;
        public TimeSpan Duration;
        public bool IsIncluded;

        public string DefaultName => "schemaSlideShowItem";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            // Missing attributes fall back to Guid.Empty, 0, TimeSpan.Zero and false, so an empty
            // element gives an excluded entry with no duration.
            SchemaId = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "schemaId", Guid.Empty);
            Index = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "index", 0);
            Duration = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "duration", TimeSpan.Zero);
            IsIncluded = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "included", false);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "schemaId", SchemaId);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "index", Index);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "duration", Duration);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/schemas", "included", IsIncluded);
        }
    }
}

/*
 * Holds one group record (Name, Id and the integers Eq, Gr, Nm) and maps it to and from XML
 * attributes through the IRalrovoSerializable reader and writer. ReadFrom and WriteTo use the same
 * five attribute names, name, id, eq, gr and nm, all in one shared namespace.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.Groups
{
    [SerializationGuid ("D5D8A9D4-7403-4380-B208-C67DEB99ACAA")]
    public struct Group: IRalrovoSerializable
    {
        public string Name;
        public Guid Id;
        public int Eq, Gr, Nm;

        public string DefaultName => "group";

        /// <summary>
        /// Each read passes a default to the reader: an empty string for name, Guid.Empty for id
        /// and 0 for each integer.
        /// </summary>
        public void ReadFrom (IReader reader)
        {
            Name = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "name", string.Empty);
            Id = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "id", Guid.Empty);
            Eq = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "eq", 0);
            Gr = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "gr", 0);
            Nm = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "nm", 0);
        }
        /// <summary>
        /// The type id is looked up from the SerializationGuid attribute above, on the runtime
        /// type.
        /// </summary>
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid (GetType());
        public void WriteTo (IWriter writer)
        {
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "name", Name);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "id", Id);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "eq", Eq);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "gr", Gr);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "nm", Nm);
        }
    }
}

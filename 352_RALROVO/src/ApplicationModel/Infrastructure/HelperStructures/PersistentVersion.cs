/*
 * Holds a two-part version number that the serializer stores as two attributes on a "version"
 * element, identified by the type's SerializationGuid. Equality compares only Major and Minor, and
 * ToString joins them with a dot.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.ApplicationModel.Infrastructure.HelperStructures
{
    /// <summary>
    /// A major.minor version saved with a document (written from its caller, 419's
    /// solution VersionProperty, which reads 1.0 where none was saved).
    /// </summary>
    [SerializationGuid("5B0F3C56-9E54-4B8E-9C61-2F4C8D0A7E13")]
    public class PersistentVersion : IRalrovoSerializable, IEquatable<PersistentVersion>
    {
        /// <summary>
        /// Both attributes are read and written under this one namespace. Attributes written under
        /// any other namespace do not match and fall back to the defaults in ReadFrom.
        /// </summary>
        private const string Namespace = "http://dev.jalmedor.eu/shark-ide-2";

        public int Major { get; private set; }
        public int Minor { get; private set; }

        public PersistentVersion() { }

        public PersistentVersion(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        string IRalrovoSerializable.DefaultName { get { return "version"; } }

        Guid IRalrovoSerializable.TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        void IRalrovoSerializable.ReadFrom(IReader reader)
        {
            // A missing attribute reads as 0, so an element with only major 2 loads as 2.0.
            Major = reader.ReadValueAsAttribute(Namespace, "major", 0);
            Minor = reader.ReadValueAsAttribute(Namespace, "minor", 0);
        }

        void IRalrovoSerializable.WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespace, "major", Major);
            writer.WriteValueAsAttribute(Namespace, "minor", Minor);
        }

        public bool Equals(PersistentVersion other)
        {
            return other != null && other.Major == Major && other.Minor == Minor;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PersistentVersion);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR: for 2.3, 2*397 = 794, and 794 ^ 3 = 793.
            return Major * 397 ^ Minor;
        }

        public override string ToString()
        {
            return Major + "." + Minor;
        }
    }
}

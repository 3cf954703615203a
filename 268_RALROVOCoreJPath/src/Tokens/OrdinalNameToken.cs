/*
 * Matches a path step by exact property name, comparing the stored UTF-8 bytes with the name of
 * the node at the current depth. The name is serialized with a one-byte length prefix.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System;
using System.IO;
using System.Text;

namespace RALROVO.Core.JPath.Tokens
{
    public class OrdinalNameToken : JPathTokenBase
    {
        public ReadOnlyMemory<byte> Name;
        public override string DebugString => "." + Encoding.UTF8.GetString(Name.Span);

        public OrdinalNameToken(ReadOnlyMemory<byte> name)
        {
            Name = name;
        }

        [Obsolete("Deserialization only")]
        public OrdinalNameToken() { }

        public override bool Match(MatcherState state)
        {
            // Only the node at the current depth is examined, so root and other non-property nodes
            // never match a name.
            var node = state.Stack[state.Depth];
            if (node.Type == NameType.Property)
            {
                var propertyName = node.GetPropertyName(state.Document);
                return CompareNames(Name.Span, propertyName);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Only the length is hashed, so names such as "ab" and "cd" share a hash while staying
            // consistent with the byte-wise Equals.
            return HashCode.Combine("name", Name.Length);
        }

        public override bool Equals(object obj) => obj is OrdinalNameToken other && Name.Span.SequenceEqual(other.Name.Span);


        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext)
        {
            // The length byte caps names read back at 255 bytes.
            var length = GenericBitConverter.ReadUInt8(endian, br);
            Name = GenericBitConverter.ReadBytes(br, length);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext)
        {
            // Ignore too long
            var span = Name;
            // A 300-byte name is written as length 255 plus its first 255 bytes, so it reloads as
            // a different, shorter name.
            var length = (byte)Math.Min(255, span.Length);

            GenericBitConverter.WriteUInt8(endian, length, bw);
            GenericBitConverter.WriteBytes(span.Slice(0, length), bw);
        }
    }
}

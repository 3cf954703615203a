/*
 * Matches any node at the current depth whose type is not None, and is used as a single shared
 * instance with no serialized payload.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.Core.JPath.Tokens
{
    public class WildcardToken : JPathTokenBase
    {
        public static JPathTokenBase Instance { get; } = new WildcardToken();

        public override string DebugString => ".*";

        /// <summary>
        /// The constructor is private, so Instance is the only object and reference equality is
        /// enough for Equals.
        /// </summary>
        WildcardToken() { }

        public override bool Match(MatcherState state)
        {
            var node = state.Stack[state.Depth];
            // Property, root and every other type except None are accepted, so the root node
            // matches as well.
            return node.Type != NameType.None;
        }

        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext)
        {
            // No bytes are read or written for this token.
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext)
        {
        }

        public override int GetHashCode()
        {
            return "wildcard".GetHashCode();
        }

        public override bool Equals(object obj) => ReferenceEquals(obj, this);
    }
}

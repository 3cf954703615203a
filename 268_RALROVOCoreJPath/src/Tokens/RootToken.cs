/*
 * Matches only a root node at the current depth, and is used as a single shared instance with no
 * serialized payload.
 */
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;
using System.IO;

namespace RALROVO.Core.JPath.Tokens
{
    public class RootToken : JPathTokenBase
    {
        public static RootToken Instance { get; } = new RootToken();

        public override string DebugString => "$";

        /// <summary>
        /// The private constructor leaves Instance as the only object, which is why Equals can rely
        /// on reference identity.
        /// </summary>
        RootToken() { }

        public override bool Match(MatcherState state)
        {
            return state.Stack[state.Depth].Type == NameType.Root;
        }

        public override int GetHashCode()
        {
            return "root".GetHashCode();
        }

        public override bool Equals(object obj) => ReferenceEquals(obj, this);

        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext)
        {
            // Nothing follows this token in the stream, so reading consumes no bytes.
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext)
        {
        }
    }
}

/*
 * Matches the [*] step: Match succeeds for any node at the matcher's current depth that is an
 * array item, whatever its index. The single shared instance carries no data, so equality is by
 * reference, the hash is fixed, and ReadContent and WriteContent move no bytes.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.Core.JPath.Utility;

namespace RALROVO.Core.JPath.Tokens
{
	/// <summary>
	/// Match all the elements in any array
	/// </summary>
	public class AnyArrayElementToken : JPathTokenBase
	{
		public static AnyArrayElementToken Instance { get; } = new AnyArrayElementToken();

		private AnyArrayElementToken() { }

		public override bool Match(MatcherState state)
		{
			if (state.Stack[state.Depth].Type != NameType.ArrayItem)
				return false;

			return true;
		}

		public override string DebugString => "[*]";

		public override int GetHashCode() => "array_any".GetHashCode();

		public override bool Equals(object obj) => ReferenceEquals(this, obj);

		public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext) => true;
		public override void WriteContent(Endianness endian, BinaryWriter br, JPathSerializerContext serializerContext) { }
	}
}

/*
 * Matches a single [n] step: Match succeeds only when the node at the current depth is an array
 * item whose index equals the stored value. That ushort is the whole state, so it alone decides
 * equality and hashing, and it is serialized as one UInt16 in the given byte order.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.Core.JPath.Utility;

namespace RALROVO.Core.JPath.Tokens
{
	public class ArrayElementIndexToken : JPathTokenBase
	{
		private ushort m_Index;

		public override string DebugString => $"[{m_Index}]";

		public ArrayElementIndexToken(ushort index)
		{
			m_Index = index;
		}

		/// <summary>
		/// Leaves the index at 0 until ReadContent fills it from the stream.
		/// </summary>
		[Obsolete("Deserialization only")]
		public ArrayElementIndexToken() { }

		public override bool Match(MatcherState state)
		{
			JNode currentNode = state.Stack[state.Depth];
			if (currentNode.Type != NameType.ArrayItem)
				return false;

			return currentNode.NameIndex == m_Index;
		}

		public override int GetHashCode() => HashCode.Combine("array_index", m_Index);

		public override bool Equals(object obj)
		{
			return obj is ArrayElementIndexToken other && other.m_Index == m_Index;
		}

		public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext)
		{
			m_Index = GenericBitConverter.ReadUInt16(endian, br);

			return true;
		}

		public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext)
		{
			GenericBitConverter.WriteUInt16(endian, m_Index, bw);
		}
	}
}

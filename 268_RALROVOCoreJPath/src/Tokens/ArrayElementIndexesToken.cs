/*
 * Matches an index list such as [1,4,7]: Match succeeds when the node at the current depth is an
 * array item whose index is in the stored array. The array is searched with a binary search, so it
 * must be in ascending order, and neither the constructor nor ReadContent sorts it. It is
 * serialized as a one-byte count followed by that many UInt16 values, and ReadContent reads it
 * back in the same layout.
 */
using System;
using System.Diagnostics;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.Core.JPath.Utility;

namespace RALROVO.Core.JPath.Tokens
{
	public class ArrayElementIndexesToken : JPathTokenBase
	{
		private ushort[] m_Indexes;

		public override string DebugString => $"[{string.Join(",", m_Indexes)}]";

		/// <summary>
		/// Throws on null or empty input; the array reference is kept as given, so reordering it
		/// afterwards breaks Match.
		/// </summary>
		public ArrayElementIndexesToken(ushort[] sortedIndexes)
		{
			if (sortedIndexes == null || sortedIndexes.Length == 0)
				throw new ArgumentException(nameof(sortedIndexes));

			m_Indexes = sortedIndexes;
		}

		[Obsolete("Deserialization only")]
		public ArrayElementIndexesToken() { }

		public override bool Match(MatcherState state)
		{
			JNode currentNode = state.Stack[state.Depth];
			if (currentNode.Type != NameType.ArrayItem)
				return false;

			return Array.BinarySearch(m_Indexes, 0, m_Indexes.Length, (ushort)currentNode.NameIndex) >= 0;
		}

		public override bool Equals(object obj)
		{
			return obj is ArrayElementIndexesToken other && other.m_Indexes.AsSpan().SequenceEqual(m_Indexes);
		}

		/// <summary>
		/// Hashes only the length, so equal lists always hash alike; lists of the same length share
		/// a hash and Equals tells them apart.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine("array_indexes", m_Indexes?.Length);

		[Conditional("DEBUG")]
		private static void AssertSorted(ushort[] indexes)
		{
			var cur = indexes[0];
			for (int i = 1; i < indexes.Length; i++)
			{
				Debug.Assert(indexes[i] > cur);
			}
		}

		public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext)
		{
			var length = GenericBitConverter.ReadUInt8(endian, br);
			var indexesArr = length > 0 ? new ushort[length] : Array.Empty<ushort>();

			for (byte i = 0; i < length; ++i)
			{
				indexesArr[i] = GenericBitConverter.ReadUInt16(endian, br);
			}

			m_Indexes = indexesArr;

			return true;
		}

		public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext)
		{
			var target = m_Indexes;
			// The count is a single byte, so at most 255 indexes are written, and a null array
			// writes a count of 0.
			byte length = (byte)Math.Min(byte.MaxValue, target?.Length ?? 0);

			GenericBitConverter.WriteUInt8(endian, length, bw);

			for (byte i = 0; i < length; ++i)
			{
				GenericBitConverter.WriteUInt16(endian, target[i], bw);
			}
		}
	}
}

/*
 * Matches an inclusive index range such as [2:5]: Match succeeds when the node at the current
 * depth is an array item whose index lies between the two stored bounds. Instances come from
 * Create, which hands a one-element range or a range starting at 0 to other token types, so this
 * type holds a first bound above 0. The parameterless constructor serves ReadContent, which reads
 * the two bounds as UInt16 values in the order WriteContent writes them.
 */
using System;
using System.Diagnostics;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.Core.JPath.Utility;

namespace RALROVO.Core.JPath.Tokens
{
	public class ArrayElementsRangeToken : JPathTokenBase
	{
		private ushort m_FirstElement;
		private ushort m_LastElement;

		public override string DebugString => $"[{m_FirstElement}:{m_LastElement}]";
		
		private ArrayElementsRangeToken(ushort firstElement, ushort lastElement)
		{
			// firstElement == 0 handled by FirstArrayElementsToken
			Debug.Assert(firstElement != 0);
			Debug.Assert(firstElement <= lastElement);
			m_FirstElement = firstElement;
			m_LastElement = lastElement;
		}

		[Obsolete("Deserialization only")]
		public ArrayElementsRangeToken() { }

		public override bool Match(MatcherState state)
		{
			JNode currentNode = state.Stack[state.Depth];
			if (currentNode.Type != NameType.ArrayItem)
				return false;

			var index = currentNode.NameIndex;
			// Both bounds are inclusive, so with bounds 2 and 5 an index of 5 matches and 6 does
			// not.
			bool afterFirstElement = index >= m_FirstElement;
			bool preLastElement = index <= m_LastElement;

			return afterFirstElement && preLastElement;
		}

		public override bool Equals(object obj)
		{
			return obj is ArrayElementsRangeToken other
				&& other.m_FirstElement == m_FirstElement
				&& other.m_LastElement == m_LastElement;
		}

		public override int GetHashCode() => HashCode.Combine("array_range", m_FirstElement, m_LastElement);

		/// <summary>
		/// Create(3, 3) yields an ArrayElementIndexToken for 3, Create(0, 5) a
		/// FirstArrayElementsToken built from 5, and Create(2, 5) this token matching indexes 2 to
		/// 5; the first bound must not exceed the last, which is asserted only in debug builds.
		/// </summary>
		public static JPathTokenBase Create(ushort firstElement, ushort lastElement)
		{
			if (firstElement == lastElement)
				return new ArrayElementIndexToken(firstElement);
			else if (firstElement == 0)
				return new FirstArrayElementsToken(lastElement);
			return new ArrayElementsRangeToken(firstElement, lastElement);
		}

		public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext)
		{
			m_FirstElement = GenericBitConverter.ReadUInt16(endian, br);
			m_LastElement = GenericBitConverter.ReadUInt16(endian, br);

			return true;
		}

		public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext)
		{
			GenericBitConverter.WriteUInt16(endian, m_FirstElement, bw);
			GenericBitConverter.WriteUInt16(endian, m_LastElement, bw);
		}
	}
}

/*
 * Matches the trailing elements of an array, as in [-n:], by comparing each item's position with
 * the array's size, and stores n as one 16-bit value.
 */
using System;
using System.IO;
using System.Text.Json;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;

namespace RALROVO.Core.JPath.Tokens {
    public class LastArrayElementsToken : JPathTokenBase {
        // This is an optimization, since getting last can be expensive.
        // Just use that if it's the last element of the array, probably the most common use case.
        private static LastArrayElementsToken m_LastElement = new LastArrayElementsToken(1);

        private ushort m_DistanceFromEnd;

        public override string DebugString => $"[-{m_DistanceFromEnd}:]";

        private LastArrayElementsToken(ushort distanceFromEnd) {
            m_DistanceFromEnd = distanceFromEnd;
        }

        [Obsolete("Deserialization only")]
        public LastArrayElementsToken() {
        }

        /// <summary>
        /// The way callers create tokens; a distance of 1 returns the shared instance instead of
        /// allocating a new one.
        /// </summary>
        public static LastArrayElementsToken Create(ushort distanceFromEnd) {
            if (distanceFromEnd == 1)
                return m_LastElement;

            return new LastArrayElementsToken(distanceFromEnd);
        }

        public override bool Match(MatcherState state) {
            var current = state.Stack[state.Depth];
            if (current.Type != NameType.ArrayItem)
                return false;

            // The array itself is the frame one level up, and its start is used to look up the
            // element count.
            var previous = state.Stack[state.Depth - 1];

            if (!state.Document.TryGetJsonArraySize(previous.StartIndex, out int arraySize))
                return false;

            // Matches when the position is at least size minus distance. With 5 items and [-2:],
            // indexes 3 and 4 match; a distance larger than the size makes every item match.
            return !(current.NameIndex < arraySize - m_DistanceFromEnd);
        }

        public override int GetHashCode() {
            return System.HashCode.Combine("array_end", m_DistanceFromEnd);
        }

        public override bool Equals(object obj) {
            if (obj == this)
                return true;

            return obj is LastArrayElementsToken token && token.m_DistanceFromEnd == m_DistanceFromEnd;
        }

        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext) {
            m_DistanceFromEnd = GenericBitConverter.ReadUInt16(endian, br);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext) {
            GenericBitConverter.WriteUInt16(endian, m_DistanceFromEnd, bw);
        }
    }
}

/*
 * Matches the leading elements of an array, as in [0:n], and stores n as one 16-bit value.
 */
using System;
using System.IO;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;

namespace RALROVO.Core.JPath.Tokens {
    public class FirstArrayElementsToken : JPathTokenBase {
        private ushort m_DistanceFromStart;

        /// <summary>
        /// The {0} inserts a literal 0, so a distance of 3 prints as [0:3].
        /// </summary>
        public override string DebugString => $"[{0}:{m_DistanceFromStart}]";

        public FirstArrayElementsToken(ushort distanceFromStart) {
            m_DistanceFromStart = distanceFromStart;
        }

        [Obsolete("Deserialization only")]
        public FirstArrayElementsToken() {
        }

        /// <summary>
        /// Only array items qualify, and an item matches when its position is below the distance.
        /// For [0:3], indexes 0, 1 and 2 match and 3 does not; a distance of 0 matches nothing.
        /// </summary>
        public override bool Match(MatcherState state) {
            var current = state.Stack[state.Depth];
            if (current.Type != NameType.ArrayItem)
                return false;

            return current.NameIndex < m_DistanceFromStart;
        }

        public override bool Equals(object obj) {
            return obj is FirstArrayElementsToken token &&
                   token.m_DistanceFromStart == m_DistanceFromStart;
        }

        public override int GetHashCode() {
            return System.HashCode.Combine("array_start", m_DistanceFromStart);
        }

        public override bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext) {
            m_DistanceFromStart = GenericBitConverter.ReadUInt16(endian, br);
            return true;
        }

        public override void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext) {
            GenericBitConverter.WriteUInt16(endian, m_DistanceFromStart, bw);
        }
    }
}

using System;
using System.Buffers;
using System.Buffers.Binary;
using System.IO;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Platforms;

namespace RALROVO.Core.JPath.Tokens {
    public abstract class JPathTokenBase {
        public abstract bool Match(MatcherState state);
        public abstract string DebugString { get; }

        public abstract bool ReadContent(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext);
        public abstract void WriteContent(Endianness endian, BinaryWriter bw, JPathSerializerContext serializerContext);

        /// <summary>
        /// Reads the type byte, creates the matching token, then lets that token read its own
        /// content. Root, wildcard and array wildcard reuse shared instances, while the other types
        /// are built with their deserialization constructors. An unknown byte yields false with a
        /// null token; otherwise the result is whatever ReadContent returns.
        /// </summary>
        public static bool TryReadToken(Endianness endian, BinaryReader br, JPathSerializerContext serializerContext, out JPathTokenBase token) {
            var type = (JPathTokenType)GenericBitConverter.ReadUInt8(endian, br);

            switch (type) {
                case JPathTokenType.Root:
                    token = RootToken.Instance;
                    break;

                case JPathTokenType.Wildcard:
                    token = WildcardToken.Instance;
                    break;

                case JPathTokenType.ArrayWildcard:
                    token = AnyArrayElementToken.Instance;
                    break;

                case JPathTokenType.ArrayElementIndex:
                    token = new ArrayElementIndexToken();
                    break;

                case JPathTokenType.ArrayElementIndexes:
                    token = new ArrayElementIndexesToken();
                    break;

                case JPathTokenType.ArrayElementRange:
                    token = new ArrayElementsRangeToken();
                    break;

                case JPathTokenType.FirstArrayElements:
                    token = new FirstArrayElementsToken();
                    break;

                case JPathTokenType.LastArrayElements:
                    token = new LastArrayElementsToken();
                    break;

                case JPathTokenType.OrdinalName:
                    token = new OrdinalNameToken();
                    break;

                case JPathTokenType.ExpressionToken:
                    token = new ExpressionToken();
                    break;

                case JPathTokenType.ExpressionChainToken:
                    token = new ExpressionChainToken();
                    break;

                case JPathTokenType.NestedExpressionToken:
                    token = new NestedExpressionToken();
                    break;

                default:
                    token = null;
                    return false;
            }

            return token.ReadContent(endian, br, serializerContext);
        }

        /// <summary>
        /// Writes the type byte and then the content. A token class missing from TryGetType throws
        /// before anything is written.
        /// </summary>
        public static void WriteToken(Endianness endian, BinaryWriter bw, JPathTokenBase token, JPathSerializerContext serializerContext) {
            if (!TryGetType(token, out var type))
                throw new Exception();

            GenericBitConverter.WriteUInt8(endian, (byte)type, bw);
            token.WriteContent(endian, bw, serializerContext);
        }

        /// <summary>
        /// Must stay the exact inverse of the switch in TryReadToken, or a token present in one but
        /// not the other cannot round-trip.
        /// </summary>
        public static bool TryGetType(JPathTokenBase token, out JPathTokenType type) {
            switch (token) {
                case RootToken _:
                    type = JPathTokenType.Root;
                    break;

                case WildcardToken _:
                    type = JPathTokenType.Wildcard;
                    break;

                case AnyArrayElementToken _:
                    type = JPathTokenType.ArrayWildcard;
                    break;

                case ArrayElementIndexToken _:
                    type = JPathTokenType.ArrayElementIndex;
                    break;

                case ArrayElementIndexesToken _:
                    type = JPathTokenType.ArrayElementIndexes;
                    break;

                case ArrayElementsRangeToken _:
                    type = JPathTokenType.ArrayElementRange;
                    break;

                case FirstArrayElementsToken _:
                    type = JPathTokenType.FirstArrayElements;
                    break;

                case LastArrayElementsToken _:
                    type = JPathTokenType.LastArrayElements;
                    break;

                case OrdinalNameToken _:
                    type = JPathTokenType.OrdinalName;
                    break;

                case ExpressionToken _:
                    type = JPathTokenType.ExpressionToken;
                    break;

                case ExpressionChainToken _:
                    type = JPathTokenType.ExpressionChainToken;
                    break;

                case NestedExpressionToken _:
                    type = JPathTokenType.NestedExpressionToken;
                    break;

                default:
                    type = JPathTokenType.None;
                    return false;
            }

            return true;
        }

        #region Property names match

        protected static bool CompareNames(ReadOnlySpan<byte> nameA, ReadOnlySpan<byte> nameB) {
            int indexA = 0, indexB = 0;

            while (indexA < nameA.Length && indexB < nameB.Length) {
                var a = nameA[indexA];
                var b = nameB[indexB];

                if (a == b) {
                    indexA++;
                    indexB++;
                }
                else {
                    if (a == '\\') {
                        if (TryConsumeEscapedUnicode(nameA, ref indexA, nameB, ref indexB))
                            continue;

                        break;
                    }
                    else if (b == '\\' && TryConsumeEscapedUnicode(nameB, ref indexB, nameA, ref indexA))
                        continue;

                    break;
                }
            }

            // Leftover bytes on either side, as with ab against abc, make the names unequal.
            return indexA == nameA.Length && indexB == nameB.Length;
        }

        /// <summary>
        /// Parses the four hex digits at the start of data into a 16-bit value, shifting each digit
        /// in from the right, and succeeds only when four digits were read; 00e9 gives 0xE9.
        /// Callers ensure at least four bytes follow.
        /// </summary>
        static bool TryReadCode(ReadOnlySpan<byte> data, out ushort value) {
            value = 0;
            byte hexValue = 0, hexCursor = 0;

            while (hexCursor < 4 && hexValue < 0x10) {
                hexValue = data[hexCursor];

                if (hexValue >= '0' && hexValue <= '9')
                    hexValue -= (byte)'0';
                else if (hexValue >= 'A' && hexValue <= 'Z')
                    hexValue -= (byte)('A' - 10);
                else if (hexValue >= 'a' && hexValue <= 'z')
                    hexValue -= (byte)('a' - 10);
                else break;

                hexCursor++;
                value = (ushort)((value << 4) | hexValue);
            }

            return hexCursor == 4;
        }

        /// <summary>
        /// Encodes the code point as UTF-8, checks that the same bytes open the unescaped span, and
        /// reports the encoded length so the caller can advance past it. For U+00E9 the two bytes
        /// are 0xC0|(0xE9&gt;&gt;6) = 0xC3 and 0x80|(0xE9&amp;0x3F) = 0xA9. Code points above
        /// 0x10FFFF give false and a length of 0.
        /// </summary>
        protected static bool TryMatchCodePoint(uint codePoint, ReadOnlySpan<byte> unescaped, out byte byteLength) {
            bool write = false;
            byteLength = 0;

            // Code point is 07 bit and can be written in 1 byte
            if (codePoint <= 0x7F) {
                write = unescaped.Length > 0 && unescaped[0] == codePoint;
                byteLength = 1;
            }
            // Code point is 11 bit and can be written in 2 bytes
            else if (codePoint <= 0x7FF) {
                write = unescaped.Length > 1 && unescaped[0] == (0xC0 | codePoint >> 6);
                write = write && unescaped[1] == (0x80 | codePoint & 0x3F);
                byteLength = 2;
            }
            // Code point is 16 bit and can be written in 3 bytes
            else if (codePoint <= 0xFFFF) {
                write = unescaped.Length > 2 && unescaped[0] == (0xE0 | codePoint >> 12);
                write = write && unescaped[1] == (0x80 | (codePoint >> 6) & 0x3F);
                write = write && unescaped[2] == (0x80 | codePoint & 0x3F);
                byteLength = 3;
            }
            // Code point is 21 bit and can be written in 4 bytes
            else if (codePoint <= 0x10FFFF) {
                write = unescaped.Length > 3 && unescaped[0] == (0xF0 | codePoint >> 18);
                write = write && unescaped[1] == (0x80 | (codePoint >> 12) & 0x3F);
                write = write && unescaped[2] == (0x80 | (codePoint >> 6) & 0x3F);
                write = write && unescaped[3] == (0x80 | codePoint & 0x3F);
                byteLength = 4;
            }

            return write;
        }

        /// <summary>
        /// Decodes the escape that starts at the backslash at indexEscaped and compares it with the
        /// bytes at indexUnescaped. On success both indexes move past what was consumed; on failure
        /// neither changes. A lone trailing backslash fails.
        /// </summary>
        static bool TryConsumeEscapedUnicode(ReadOnlySpan<byte> escaped, ref int indexEscaped, ReadOnlySpan<byte> unescaped, ref int indexUnescaped) {
            if (indexEscaped + 1 >= escaped.Length)
                return false;

            const byte ESCAPED_QUOTE = (byte)'\"';
            const byte ESCAPED_NEW_LINE = (byte)'n';
            const byte ESCAPED_RETURN = (byte)'r';
            const byte ESCAPED_BACKSLASH = (byte)'\\';
            const byte ESCAPED_SLASH = (byte)'/';
            const byte ESCAPED_HORIZONTAL_TAB = (byte)'t';
            const byte ESCAPED_BACKSPACE = (byte)'b';
            const byte ESCAPED_FORMFEED = (byte)'f';

            const uint MIN_HIGH_SURROGATE = 0xD800;
            const uint MAX_HIGH_SURROGATE = 0xDBFF;
            const uint MIN_LOW_SURROGATE = 0xDC00;
            const uint MAX_LOW_SURROGATE = 0xDFFF;
            const uint HIGH_SURROGATE_BITS = 10;
            const uint UNICODE_PLANE01_START = 0x10000;

            if (escaped[indexEscaped + 1] == 'u') {
                if (indexEscaped + 5 >= escaped.Length)
                    return false;

                if (TryReadCode(escaped.Slice(indexEscaped + 2), out var firstCode)) {
                    uint codePoint = firstCode;
                    byte usedEscaped = 6;

                    // Check if this is a surrogate.
                    if (firstCode > MIN_HIGH_SURROGATE && firstCode < MAX_HIGH_SURROGATE && indexEscaped + 5 + 6 < escaped.Length) {
                        // Is this followed by \u+(another four hex number)
                        if (escaped[indexEscaped + (2 + 4)] == '\\' && escaped[indexEscaped + (3 + 4)] == 'u'
                            && TryReadCode(escaped.Slice(indexEscaped + (4 + 4)), out var lowCode)) {
                                // The low surrogate must be in the correct range.
                                if (lowCode > MIN_LOW_SURROGATE && lowCode < MAX_LOW_SURROGATE) {
                                    codePoint = (UNICODE_PLANE01_START + ((firstCode - MIN_HIGH_SURROGATE) << (int)HIGH_SURROGATE_BITS) + (lowCode - MIN_LOW_SURROGATE));
                                    usedEscaped += 6;
                                }
                            }
                    }

                    // When no pair was combined, the single code unit is matched as its own code
                    // point.
                    if (TryMatchCodePoint(codePoint, unescaped.Slice(indexUnescaped), out var byteLength)) {
                        indexUnescaped += byteLength;
                        indexEscaped += usedEscaped;
                        return true;
                    }
                }

                return false;
            }

            byte match;

            // Single-character escapes map to one byte each, consuming two escaped bytes and one
            // unescaped byte; any other character after the backslash fails.
            switch (escaped[indexEscaped + 1]) {
                case ESCAPED_QUOTE:
                    match = (byte)'\"';
                    break;
                case ESCAPED_NEW_LINE:
                    match = (byte)'\n';
                    break;
                case ESCAPED_RETURN:
                    match = (byte)'\r';
                    break;
                case ESCAPED_BACKSLASH:
                    match = (byte)'\\';
                    break;
                case ESCAPED_SLASH:
                    match = (byte)'/';
                    break;
                case ESCAPED_HORIZONTAL_TAB:
                    match = (byte)'\t';
                    break;
                case ESCAPED_BACKSPACE:
                    match = (byte)'\b';
                    break;
                case ESCAPED_FORMFEED:
                    match = (byte)'\f';
                    break;
                default:
                    return false;
            }

            if (match == unescaped[indexUnescaped]) {
                indexEscaped += 2;
                indexUnescaped += 1;
                return true;
            }

            return false;
        }

        #endregion
    }
}

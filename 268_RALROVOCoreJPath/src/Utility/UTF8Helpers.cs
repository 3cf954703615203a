using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Text;

namespace RALROVO.Core.JPath.Utility
{
    public static class UTF8Helpers // Static, so its span conversions are the extensions 424 calls
    {
		private const ushort HighSurrogateStart = 0xd800;
		private const ushort HighSurrogateEnd = 0xdbff;
		private const ushort LowSurrogateStart = 0xdc00;
		private const ushort LowSurrogateEnd = 0xdfff;

		public const byte CarriageReturn = (byte)'\r';		// 0xd
		public const byte LineFeed = (byte)'\n';			// 0xa
		public const byte Tab = (byte)'\t';					// 0x9
		public const byte Backslash = (byte)'\\';			// 0x5c
		public const byte Slash = (byte)'/';				// 0x2f
		public const byte DoubleQuote = (byte)'"';			// 0x22
		public const byte FormFeed = (byte)'\f';			// 0xc
		public const byte Backspace = (byte)'\b';			// 0x8

		/// <summary>
		/// Letters that follow a backslash in JSON escapes: n, r, t, b and f map to the control
		/// bytes above, and u starts a four-hex-digit escape.
		/// </summary>
		public const byte LowercaseN = (byte)'n';
		public const byte LowercaseR = (byte)'r';
		public const byte LowercaseT = (byte)'t';
		public const byte LowercaseB = (byte)'b';
		public const byte LowercaseF = (byte)'f';
		public const byte LowercaseU = (byte)'u';

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte[] GetUTF8Bytes(this ReadOnlySpan<char> data)
			=> Encoding.UTF8.GetBytes(data);

		/// <summary>
		/// Writes into the caller's buffer and returns the number of bytes written; Encoding throws
		/// if the buffer is too small.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetUTF8Bytes(this ReadOnlySpan<char> data, Span<byte> buffer)
			=> Encoding.UTF8.GetBytes(data, buffer);

		/// <summary>
		/// Encoding.UTF8 replaces invalid byte sequences with U+FFFD instead of throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string GetUTF8String(ReadOnlySpan<byte> data)
			=> Encoding.UTF8.GetString(data);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetUTF8Chars(ReadOnlySpan<byte> data, Span<char> charBuffer)
			=> Encoding.UTF8.GetChars(data, charBuffer);
		
		/// <summary>
		/// Gives the size GetUTF8Bytes would produce, so a buffer of this length is enough for the
		/// span overload.
		/// </summary>
		public static int GetUTF8ByteCount(this ReadOnlySpan<char> data)
		{
			int count = Encoding.UTF8.GetByteCount(data);

			return count;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetCharCount(ReadOnlySpan<byte> data)
			=> Encoding.UTF8.GetCharCount(data);

		/// <summary>
		/// Counts the characters of the decimal form, including the minus sign, by nested
		/// comparisons with powers of ten rather than division: 0 gives 1, 42 gives 2, -42 gives 3
		/// and int.MinValue gives 11.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetNumberLength(int value)
		{
			if (value < 0)
			{
				if (value < -9999)
				{
					if (value < -9999999)
					{
						if (value < -99999999)
						{
							if (value < -999999999)
								return 11;

							return 10;
						}
						return 9;
					}
					if (value < -99999)
					{
						if (value < -999999)
							return 8;

						return 7;
					}
					return 6;
				}
				if (value < -99)
				{
					if (value < -999)
						return 5;

					return 4;
				}
				if (value < -9)
					return 3;

				return 2;
			}
			if (value > 9999)
			{
				if (value > 9999999)
				{
					if (value > 99999999)
					{
						if (value > 999999999)
							return 10;

						return 9;
					}
					return 8;
				}
				if (value > 99999)
				{
					if (value > 999999)
						return 7;

					return 6;
				}
				return 5;
			}
			if (value > 99)
			{
				if (value > 999)
					return 4;

				return 3;
			}
			if (value > 9)
				return 2;

			return 1;
		}

		/// <summary>
		/// Same count without a sign; uint.MaxValue, 4294967295, gives 10.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetNumberLength(uint value)
		{
			if (value > 9999)
			{
				if (value > 9999999)
				{
					if (value > 99999999)
					{
						if (value > 999999999)
							return 10;

						return 9;
					}
					return 8;
				}
				if (value > 99999)
				{
					if (value > 999999)
						return 7;

					return 6;
				}
				return 5;
			}
			if (value > 99)
			{
				if (value > 999)
					return 4;

				return 3;
			}
			if (value > 9)
				return 2;

			return 1;
		}

		/// <summary>
		/// Splits first on ten digits, then narrows; for example -1234567890123 passes the
		/// -9999999999 and -99999999999 tests, fails the tighter ones down to -999999999999 and
		/// gives 14, its 13 digits plus the sign. long.MinValue gives 20.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetNumberLength(long value)
		{
			if (value < 0)
			{
				if (value < -9999999999L)
				{
					if (value < -9999999999999999L)
					{
						if (value < -999999999999999999L)
							return 20;
						if (value < -99999999999999999L)
							return 19;
						if (value < -9999999999999999L)
							return 18;

						return 17;
					}
					if (value < -99999999999L)
					{
						if (value < -999999999999999L)
							return 17;
						if (value < -99999999999999L)
							return 16;
						if (value < -9999999999999L)
							return 15;
						if (value < -999999999999L)
							return 14;

						return 13;
					}
					if (value < -999999999999L)
						return 13;
					if (value < -9999999999L)
						return 12;

					return 11;
				}
				if (value < -99999L)
				{
					if (value < -9999999L)
					{
						if (value < -99999999L)
						{
							if (value < -999999999L)
								return 11;

							return 10;
						}
						return 9;
					}
					if (value < -999999L)
						return 8;
					if (value < -99999L)
						return 7;

					return 6;
				}
				if (value < -999L)
				{
					if (value < -9999L)
						return 6;

					return 5;
				}
				if (value < -9L)
				{
					if (value < -99L)
						return 4;

					return 3;
				}

				return 2;
			}
			if (value > 9999999999L)
			{
				if (value > 9999999999999999L)
				{
					if (value > 999999999999999999L)
						return 19;
					if (value > 99999999999999999L)
						return 18;
					if (value > 9999999999999999L)
						return 17;

					return 16;
				}
				if (value > 99999999999L)
				{
					if (value > 999999999999999L)
						return 16;
					if (value > 99999999999999L)
						return 15;
					if (value > 9999999999999L)
						return 14;
					if (value > 999999999999L)
						return 13;

					return 12;
				}
				if (value > 999999999999L)
					return 12;
				if (value > 9999999999L)
					return 11;

				return 10;
			}
			if (value > 99999L)
			{
				if (value > 9999999L)
				{
					if (value > 99999999L)
					{
						if (value > 999999999L)
							return 10;

						return 9;
					}
					return 8;
				}
				if (value > 999999L)
					return 7;
				if (value > 99999L)
					return 6;

				return 5;
			}
			if (value > 999L)
			{
				if (value > 9999L)
					return 5;

				return 4;
			}
			if (value > 9L)
			{
				if (value > 99L)
					return 3;

				return 2;
			}

			return 1;
		}

		/// <summary>
		/// Values above 9999999999999999999, up to ulong.MaxValue, are the only ones that give 20;
		/// 0 gives 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetNumberLength(ulong value)
		{
			if (value > 9999999999UL)
			{
				if (value > 9999999999999999UL)
				{
					if (value > 999999999999999999UL)
					{
						if (value > 9999999999999999999UL)
							return 20;

						return 19;
					}
					if (value > 99999999999999999UL)
						return 18;
					if (value > 9999999999999999UL)
						return 17;

					return 16;
				}
				if (value > 99999999999UL)
				{
					if (value > 999999999999999UL)
						return 16;
					if (value > 99999999999999UL)
						return 15;
					if (value > 9999999999999UL)
						return 14;
					if (value > 999999999999UL)
						return 13;

					return 12;
				}
				if (value > 999999999999UL)
					return 12;
				if (value > 9999999999UL)
					return 11;

				return 10;
			}
			if (value > 99999UL)
			{
				if (value > 9999999UL)
				{
					if (value > 99999999UL)
					{
						if (value > 999999999UL)
							return 10;

						return 9;
					}
					return 8;
				}
				if (value > 999999UL)
					return 7;
				if (value > 99999UL)
					return 6;

				return 5;
			}
			if (value > 999UL)
			{
				if (value > 9999UL)
					return 5;

				return 4;
			}
			if (value > 9UL)
			{
				if (value > 99UL)
					return 3;

				return 2;
			}

			return 1;
		}

		/// <summary>
		/// Counts hex digits without leading zeros, with 0 giving 1; each step past a run of f's
		/// adds a digit, so 0xff gives 2, 0x1A3 gives 3 and 0x10000 gives 5.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHexLength(uint value)
		{
			if (value > 0xffff)
			{
				if (value > 0xffffff)
				{
					if (value > 0x0fffffff) return 8;
					return 7;
				}
				if (value > 0xfffff) return 6;
				return 5;
			}
			if (value > 0xff)
			{
				if (value > 0xfff) return 4;
				return 3;
			}
			if (value > 0x0f) return 2;
			return 1;
		}

		/// <summary>
		/// Values that fit in a uint repeat the uint comparisons; larger ones split at 48 and 40
		/// bits, so 0x1_0000_0000 falls through to 9.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetHexLength(ulong value)
		{
			if (value > uint.MaxValue)
			{
				if (value > 0xffff_ffffffffL)
				{
					if (value > 0xff_ffffffffffffL)
					{
						if (value > 0xf_ffffffffffffffL) return 16;
						return 15;
					}

					if (value > 0xfff_ffffffffffL) return 14;
					return 13;
				}

				if (value > 0xffffffffffL)
				{
					if (value > 0xfff_ffffffffL) return 12;
					return 11;
				}

				if (value > 0xfffffffffL) return 10;
				return 9;
			}
			else
			{
				if (value > 0xffff)
				{
					if (value > 0xffffff)
					{
						if (value > 0x0fffffff) return 8;
						return 7;
					}
					if (value > 0xfffff) return 6;
					return 5;
				}
				if (value > 0xff)
				{
					if (value > 0xfff) return 4;
					return 3;
				}
				if (value > 0x0f) return 2;
				return 1;
			}
		}

		/// <summary>
		/// Used to detect a prefixed string match when comparing escaped text. 
		/// Two byte sequences are compared, unescaping where necessary. True 'unicode' characters are treated as a single byte unit.
		/// </summary>
		/// <param name="bytesConsumed">The bytes read that matched the prefix (only the corresponding 'unescaped' preceding bytes are counted/skipped here)</param>
		/// <returns>True if the prefix sequence is found in the text</returns>
		public static bool ConsumePrefixEscaped(ReadOnlySpan<byte> text, ReadOnlySpan<byte> prefix, out int bytesConsumed)
		{
			bytesConsumed = 0;

			// An empty prefix matches any text, empty text included; a non-empty prefix never
			// matches empty text, and bytesConsumed stays 0 on every failure.
			if (prefix.IsEmpty)
				return true;

			if (text.IsEmpty)
				return false;

			int minLength;
			int indexText = 0;
			int indexPrefix = 0;

			// Each pass compares the overlapping remainders byte for byte and, at the first
			// difference, tries to decode one escape; the loop ends when either span is used up or
			// a difference cannot be explained by an escape.
			while (indexText < text.Length && indexPrefix < prefix.Length)
			{
				minLength = Math.Min(text.Length - indexText, prefix.Length - indexPrefix);

				// For text a, backslash, quote, b against prefix a, quote, b, the raw compare
				// stops at position 2, the text's escape decodes to the quote, and the final pass
				// matches b, so bytesConsumed is 4.
				var mismatchIndex = MemcmpAtHome(text.Slice(indexText), prefix.Slice(indexPrefix), minLength);
				if (mismatchIndex == 0)
				{
					indexText += minLength;
					indexPrefix += minLength;

					continue;
				}

				if (mismatchIndex < 0)
					mismatchIndex = -mismatchIndex;

				// The returned position is 1-based, so adding one less than its magnitude puts
				// both indexes on the first differing byte.
				indexText += mismatchIndex - 1;
				indexPrefix += mismatchIndex - 1;

				// A matched run ending in an odd count of backslashes split an escape, so step back
				// onto its first byte.
				int trailingBackslashes = 0;
				// The scan stays inside the matched run; two backslashes form one complete escape
				// and leave the indexes in place, while one or three mean the difference fell just
				// after an escape's backslash.
				while (trailingBackslashes < mismatchIndex - 1 && text[indexText - trailingBackslashes - 1] == Backslash)
					trailingBackslashes++;
				if ((trailingBackslashes & 1) == 1)
				{
					indexText--;
					indexPrefix--;
				}

				// When text holds the escape it is decoded against the prefix's bytes, and if that
				// fails the prefix's own escape is tried against text; each success moves both
				// indexes past what it matched before raw comparison resumes.
				if (text[indexText] == Backslash)
				{
					if (TryConsumeEscapedUnicode(text, ref indexText, prefix, ref indexPrefix))
						continue;
					if (prefix[indexPrefix] == Backslash && TryConsumeEscapedUnicode(prefix, ref indexPrefix, text, ref indexText))
						continue;

					break;
				}
				else if (prefix[indexPrefix] == Backslash)
				{
					if (TryConsumeEscapedUnicode(prefix, ref indexPrefix, text, ref indexText))
						continue;

					break;
				}

				// Two different plain bytes, with no escape on either side, end the match.
				break;
			}

			// Success needs the whole prefix consumed; the text length covered can differ from the
			// prefix length whenever escapes were decoded on either side.
			if (indexPrefix == prefix.Length)
			{
				bytesConsumed = indexText;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns 0 when the first cmpLen bytes agree, otherwise the 1-based position of the first
		/// difference, negated when spanA's byte is the smaller; its only caller here uses just the
		/// magnitude.
		/// </summary>
		private static int MemcmpAtHome(ReadOnlySpan<byte> spanA, ReadOnlySpan<byte> spanB, int cmpLen)
		{
			for (int current = 0; current < cmpLen; current++)
			{
				if (spanA[current] != spanB[current])
				{
					// Zero indexing difficulties means we add 1 to whatever the index returned is, providing 'length' of comparison
					if (spanA[current] <= spanB[current])
						return -(current+1);
					else
						return current+1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Walks text and suffix from their ends toward their starts, stepping over equal bytes
		/// and, at a difference, letting TryBackwardsConsumeEscapedUnicode decode an escape that
		/// ends at the current position in either span. An empty suffix succeeds with 0, and a
		/// non-empty one fails on empty text.
		/// </summary>
		public static bool ConsumeSuffixEscaped(ReadOnlySpan<byte> text, ReadOnlySpan<byte> suffix, out int bytesConsumed)
		{
			bytesConsumed = 0;

			if (suffix.IsEmpty)
				return true;

			if (text.IsEmpty)
				return false;

			int indexTextReverse = text.Length - 1;
			int indexSuffixReverse = suffix.Length - 1;

			while (indexTextReverse >= 0 && indexSuffixReverse >= 0)
			{
				if (text[indexTextReverse] == suffix[indexSuffixReverse])
				{
					indexTextReverse--;
					indexSuffixReverse--;

					continue;
				}
				else if (TryBackwardsConsumeEscapedUnicode(text, ref indexTextReverse, suffix, ref indexSuffixReverse))
					continue;
				else if (TryBackwardsConsumeEscapedUnicode(suffix, ref indexSuffixReverse, text, ref indexTextReverse))
					continue;

				break;
			}

			// On success bytesConsumed is the offset in text where the suffix begins, not the
			// count of bytes matched; text abc with suffix bc gives 1.
			if (indexSuffixReverse < 0)
			{
				bytesConsumed = indexTextReverse + 1;
				return true;
			}

			return false;
		}

		/// <summary>
		/// textB must match from the start of textA and cover all of it, so a, backslash, quote, b
		/// equals a, quote, b in either order, and two empty spans are equal.
		/// </summary>
		public static bool IsTextEqualEscaped(ReadOnlySpan<byte> textA, ReadOnlySpan<byte> textB)
			=> ConsumePrefixEscaped(textA, textB, out var count) && count == textA.Length;

		/// <summary>
		/// The caller has placed indexEscaped on a backslash; the escape starting there is decoded
		/// and compared with unescaped at indexUnescaped. On a match both indexes move past what
		/// was used, and otherwise both are left unchanged and false is returned.
		/// </summary>
		private static bool TryConsumeEscapedUnicode(ReadOnlySpan<byte> escaped, ref int indexEscaped, ReadOnlySpan<byte> unescaped, ref int indexUnescaped)
		{
			if (indexEscaped+1 >= escaped.Length)
				return false;

			if (escaped[indexEscaped+1] == LowercaseU)
			{
				if (indexEscaped+5 >= escaped.Length)
					return false;

				if (TryReadCharCode(escaped.Slice(indexEscaped+2), out var firstCharCode))
				{
					uint fullCharCode = firstCharCode;
					int length = 6;

					// 2 byte characters use 2 pairs of \uxxxx strings to produce 1, these seem to be an invalid char combo
					if (fullCharCode > HighSurrogateStart
						&& fullCharCode < HighSurrogateEnd
						&& indexEscaped+5+6 < escaped.Length
						&& escaped[indexEscaped+6] == Backslash
						&& escaped[indexEscaped+7] == LowercaseU
						&& TryReadCharCode(escaped.Slice(indexEscaped+8), out var secondCharCode)
						&& secondCharCode > LowSurrogateStart
						&& secondCharCode < LowSurrogateEnd
						)
					{
						fullCharCode = (uint)(0x10000 + ((firstCharCode - HighSurrogateStart) << 10) + (secondCharCode - LowSurrogateStart));
						length += 6;
					}

					if (TryMatchCodePoint(fullCharCode, unescaped.Slice(indexUnescaped), out var bytesRead))
					{
						indexUnescaped += bytesRead;
						indexEscaped += length;

						return true;
					}
				}

				return false;
			}

			var unescapedValue = (byte)0;
			// Two-character escapes stand for one byte, so a match moves escaped by 2 and
			// unescaped by 1.
			switch (escaped[indexEscaped + 1])
			{
				case Backslash:
					unescapedValue = Backslash;
					break;
				case DoubleQuote:
					unescapedValue = DoubleQuote;
					break;
				case UTF8Helpers.LowercaseN:
					unescapedValue = LineFeed;
					break;
				case UTF8Helpers.LowercaseR:
					unescapedValue = CarriageReturn;
					break;
				case UTF8Helpers.Slash:
					unescapedValue = Slash;
					break;
				case UTF8Helpers.LowercaseT:
					unescapedValue = Tab;
					break;
				case UTF8Helpers.LowercaseB:
					unescapedValue = Backspace;
					break;
				case UTF8Helpers.LowercaseF:
					unescapedValue = FormFeed;
					break;
			}

			if (unescapedValue == unescaped[indexUnescaped])
			{
				indexEscaped += 2;
				++indexUnescaped;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Backwards counterpart for ConsumeSuffixEscaped: indexEscaped sits on the last byte of a
		/// possible escape and indexUnescaped on the last byte still to compare, and a match moves
		/// them toward the start.
		/// </summary>
		private static bool TryBackwardsConsumeEscapedUnicode(ReadOnlySpan<byte> escaped, ref int indexEscaped, ReadOnlySpan<byte> unescaped, ref int indexUnescaped)
		{
			int preIndexEscapedPrefix;
			int preIndexUnescaped;
			// With a backslash here and a backslash just after the unescaped side's current byte,
			// the bytes may belong to escapes in either span, so the check is repeated forwards
			// from two bytes further on using local copies of the indexes, and a success steps
			// only indexEscaped back by one.
			if (escaped[indexEscaped] == Backslash
				&& escaped.Length > indexEscaped+1
				&& escaped[indexEscaped] == Backslash
				&& unescaped.Length > indexUnescaped+1
				&& unescaped[indexUnescaped+1] == Backslash)
			{
				// Double slashes are two Unicode characters and aren't necessarily escaped, so we use forward looking approach
				// Minor extra work, but simpler to track what we're doing
				if (escaped.Length > indexEscaped+2 && unescaped.Length > indexUnescaped+2)
				{
					preIndexEscapedPrefix = indexEscaped+2;
					preIndexUnescaped = indexUnescaped+2;
					if (escaped[preIndexEscapedPrefix] == Backslash || unescaped[preIndexUnescaped] == Backslash)
					{
						// Optimistically move both together through the repeated Backslashes
						if (escaped[preIndexEscapedPrefix] == Backslash && TryConsumeEscapedUnicode(escaped, ref preIndexEscapedPrefix, unescaped, ref preIndexUnescaped))
						{
							indexEscaped--;
							return true;
						}
						else if (unescaped[preIndexUnescaped] == Backslash && TryConsumeEscapedUnicode(unescaped, ref preIndexUnescaped, escaped, ref preIndexEscapedPrefix))
						{
							indexEscaped--;
							return true;
						}
					}
					// If neither are backslashes then we found a match after consuming; we use this approach to handle overlapping Backslashes
					else if (escaped[preIndexEscapedPrefix] == unescaped[preIndexUnescaped])
					{
						indexEscaped--;
						return true;
					}
				}
				else
				{
					// Near the end of either span there is nothing to look ahead at, so the
					// backslash is taken as matched and indexEscaped steps back by one.
					indexEscaped--;
					return true;
				}
			}
			else if (indexEscaped >= 1 && escaped[indexEscaped-1] == Backslash)
			{
				// A byte with a backslash before it ends a two-character escape: n maps back to
				// LineFeed and so on, and a match moves escaped back by 2 and unescaped back by 1.
				var unescapedValue = (byte)0;
				switch (escaped[indexEscaped])
				{
					case DoubleQuote:
						unescapedValue = DoubleQuote;
						break;
					case UTF8Helpers.LowercaseN:
						unescapedValue = LineFeed;
						break;
					case UTF8Helpers.LowercaseR:
						unescapedValue = CarriageReturn;
						break;
					case UTF8Helpers.Slash:
						unescapedValue = Slash;
						break;
					case UTF8Helpers.LowercaseT:
						unescapedValue = Tab;
						break;
					case UTF8Helpers.LowercaseB:
						unescapedValue = Backspace;
						break;
					case UTF8Helpers.LowercaseF:
						unescapedValue = FormFeed;
						break;
				}

				if (unescapedValue > 0
					&& unescapedValue == unescaped[indexUnescaped])
				{
					indexEscaped -= 2;
					indexUnescaped--;

					return true;
				}

				return false;
			}
			else if (indexEscaped >= 5
				&& escaped[indexEscaped-5] == Backslash
				&& escaped[indexEscaped-4] == LowercaseU
				&& TryReadCharCode(escaped.Slice(indexEscaped-3), out var firstCharCode))
			{
				uint fullCharCode = firstCharCode;
				byte length = 6;

				// 2 byte characters use 2 pairs of \uxxxx strings to produce 1, these seem to be an invalid char combo
				if (firstCharCode > LowSurrogateStart
					&& firstCharCode < LowSurrogateEnd
					&& indexEscaped >= 11
					&& escaped[indexEscaped-11] == Backslash
					&& escaped[indexEscaped-10] == LowercaseU
					&& TryReadCharCode(escaped.Slice(indexEscaped-9), out var secondCharCode)
					&& secondCharCode > HighSurrogateStart
					&& secondCharCode < HighSurrogateEnd
					)
				{
					fullCharCode = (uint)(0x10000 + ((secondCharCode - HighSurrogateStart) << 10) + (firstCharCode - LowSurrogateStart));
					length += 6;
				}

				// Cutting unescaped to end at indexUnescaped makes the encoded bytes finish
				// exactly there; a match moves escaped back by 6 or 12 bytes and unescaped back by
				// the encoded length.
				if (TryMatchCodePointReversed(fullCharCode, unescaped.Slice(0, indexUnescaped+1), out var bytesRead))
				{
					indexUnescaped -= bytesRead;
					indexEscaped -= length;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Parses exactly four hex digits, upper or lower case, most significant first, so 00e9
		/// gives 0xE9; any other byte returns false. Every caller checks that data holds at least
		/// four bytes.
		/// </summary>
		private static bool TryReadCharCode(ReadOnlySpan<byte> data, out ushort charCode)
		{
			charCode = 0;

			byte cur = 0;
			byte hexValue = 0;

			while (cur < 4 && hexValue < 16)
			{
				hexValue = data[cur];
				if (hexValue >= (byte)'0' && hexValue <= (byte)'9')
					hexValue -= (byte)'0';
				else if (hexValue >= (byte)'A' && hexValue <= (byte)'F')
					hexValue -= (byte)'A' - (byte)10;
				else if (hexValue >= (byte)'a' && hexValue <= (byte)'f')
					hexValue -= (byte)'a' - (byte)10;
				else
					return false;

				++cur;
				// Each digit shifts the value so far left by one nibble, so after 0, 0, e, 9 the
				// value is 0xE9.
				charCode = (ushort)((charCode << 4) | hexValue);
			}

			return cur == 4;
		}

		/// <summary>
		/// Builds the UTF-8 bit patterns of codePoint and compares them with the first bytes of
		/// unescaped without allocating; bytesConsumed is the encoded length whether or not the
		/// bytes match, and stays 0 above U+10FFFF.
		/// </summary>
		private static bool TryMatchCodePoint(uint codePoint, ReadOnlySpan<byte> unescaped, out int bytesConsumed)
		{
			bool match = false;
			bytesConsumed = 0;

			// See UCS-2 (RFC 2781), handle unicode slightly more intelligently, only converting the pair when need be
			// Right now as this is an intermediate stage where we just need to compare the escaped and unescaped texts things are fairly straightforward
			if (codePoint <= 0x7F)
			{
				match = unescaped.Length > 0 && unescaped[0] == codePoint;
				bytesConsumed = 1;
			}
			else if (codePoint <= 0x7FF)
			{
				/* 110byte 10byte */
				match = unescaped.Length > 1 && unescaped[0] == (0b1100_0000 | (codePoint >> 6));
				// For U+00E9 the lead byte is 0xC0 | 3 = 0xC3, and this trail byte is 0x80 | 0x29
				// = 0xA9.
				match = match && unescaped[1] == (0b1000_0000 | (codePoint & 0b11_1111));
				bytesConsumed = 2;
			}
			else if (codePoint <= 0xFFFF)
			{
				/* 1110byte 10byte 10byte */
				match = unescaped.Length > 2 && unescaped[0] == (0b1110_0000 | (codePoint >> 12));
				// As a three-byte example, U+20AC encodes as E2 82 AC.
				match = match && unescaped[1] == (0b1000_0000 | ((codePoint >> 6) & 0b11_1111));
				match = match && unescaped[2] == (0b1000_0000 | (codePoint & 0b11_1111));
				bytesConsumed = 3;
			}
			// 21 bit pure unicode
			else if (codePoint <= 0x10FFFF)
			{
				/* 11110byte 10byte 10byte 10byte */
				match = unescaped.Length > 3 && unescaped[0] == (0b1111_0000 | (codePoint >> 18));
				// For U+1F600 the bytes are F0 9F 98 80.
				match = match && unescaped[1] == (0b1000_0000 | ((codePoint >> 12) & 0b11_1111));
				match = match && unescaped[2] == (0b1000_0000 | ((codePoint >> 6) & 0b11_1111));
				match = match && unescaped[3] == (0b1000_0000 | (codePoint & 0b11_1111));
				bytesConsumed = 4;
			}

			return match;
		}

		private static bool TryMatchCodePointReversed(uint codePoint, ReadOnlySpan<byte> unescaped, out int bytesConsumed)
		{
			// The same encodings are checked so that the last byte lines up with the end of
			// unescaped; the caller's slice therefore fixes where the character must finish.
			int offsetIntoUnescapedRight = unescaped.Length-1;
			bool match = false;
			bytesConsumed = 0;

			// See UCS-2 (RFC 2781), handle unicode slightly more intelligently, only converting the pair when need be
			// Right now as this is an intermediate stage where we just need to compare the escaped and unescaped texts things are fairly straightforward
			if (codePoint <= 0x7F)
			{
				match = unescaped.Length > 0 && unescaped[offsetIntoUnescapedRight] == codePoint;
				bytesConsumed = 1;
			}
			else if (codePoint <= 0x7FF)
			{
				/* 110byte 10byte */
				match = unescaped.Length > 1 && unescaped[offsetIntoUnescapedRight-1] == (0b1100_0000 | (codePoint >> 6));
				match = match && unescaped[offsetIntoUnescapedRight] == (0b1000_0000 | (codePoint & 0b11_1111));
				bytesConsumed = 2;
			}
			else if (codePoint <= 0xFFFF)
			{
				/* 1110byte 10byte 10byte */
				match = unescaped.Length > 2 && unescaped[offsetIntoUnescapedRight-2] == (0b1110_0000 | (codePoint >> 12));
				match = match && unescaped[offsetIntoUnescapedRight-1] == (0b1000_0000 | ((codePoint >> 6) & 0b11_1111));
				match = match && unescaped[offsetIntoUnescapedRight] == (0b1000_0000 | (codePoint & 0b11_1111));
				bytesConsumed = 3;
			}
			// 21 bit pure unicode
			else if (codePoint <= 0x10FFFF)
			{
				/* 11110byte 10byte 10byte 10byte */
				match = unescaped.Length > 3 && unescaped[offsetIntoUnescapedRight-3] == (0b1111_0000 | (codePoint >> 18));
				match = match && unescaped[offsetIntoUnescapedRight-2] == (0b1000_0000 | ((codePoint >> 12) & 0b11_1111));
				match = match && unescaped[offsetIntoUnescapedRight-1] == (0b1000_0000 | ((codePoint >> 6) & 0b11_1111));
				match = match && unescaped[offsetIntoUnescapedRight] == (0b1000_0000 | (codePoint & 0b11_1111));
				bytesConsumed = 4;
			}

			return match;
		}
		
		// Initial version uses only the first char, this should probably be updated to consider the whole first sequence
		public static byte GetFirstLookupCharFromEscaped(ReadOnlySpan<byte> text)
		{
			if (text.Length == 0)
				return 0;

			byte first = text[0];

			if (text[0] == Backslash && text.Length > 1)
			{
				switch (text[1])
				{
					case DoubleQuote:
						first = DoubleQuote;
						break;
					case UTF8Helpers.LowercaseN:
						first = LineFeed;
						break;
					case UTF8Helpers.LowercaseR:
						first = CarriageReturn;
						break;
					case Backslash:
						first = Backslash;
						break;
					case UTF8Helpers.Slash:
						first = Slash;
						break;
					case UTF8Helpers.LowercaseT:
						first = Tab;
						break;
					case UTF8Helpers.LowercaseB:
						first = Backspace;
						break;
					case UTF8Helpers.LowercaseF:
						first = FormFeed;
						break;
					case LowercaseU:
						if (text.Length > 5)
						{
							if (TryReadCharCode(text.Slice(2), out var firstCharCode))
							{
								uint fullCharCode = firstCharCode;

								// 2 byte characters use 2 pairs of \uxxxx strings to produce 1, these seem to be an invalid char combo
								if (firstCharCode > HighSurrogateStart
									&& firstCharCode < HighSurrogateEnd
									&& text.Length > 11
									&& text[6] == Backslash
									&& text[7] == LowercaseU
									&& TryReadCharCode(text.Slice(8), out var secondCharCode)
									&& secondCharCode > LowSurrogateStart
									&& secondCharCode < LowSurrogateEnd
									)
								{
									fullCharCode = (uint)(0x10000 + ((firstCharCode - HighSurrogateStart) << 10) + (secondCharCode - LowSurrogateStart));
								}

								//If the first byte (as this method intends for now) of any escaped code point is unescaped it's just the value of the first two bytes
								if (fullCharCode <= 0x7F)
								{
									first = (byte)fullCharCode;
								}
								else if (fullCharCode <= 0x7FF)
								{
									/*  110byte */
									first = (byte)(0b1100_0000 | (fullCharCode >> 6));
								}
								else if (fullCharCode <= 0xFFFF)
								{
									/* 1110byte */
									first = (byte)(0b1110_0000 | (fullCharCode >> 12));
								}
								// 21 bit pure unicode
								else if (fullCharCode <= 0x10FFFF)
								{
									/* 11110byte*/
									first = (byte)(0b1111_0000 | (fullCharCode >> 18));
								}
							}
						}
						break;
				}
			}

			return first;
		}
	}
}

/*
 * Renders, measures, compares and re-reads an array index suffix such as "[3,-12]" that follows an
 * identifier in a compound. Process builds the suffix as a string, while Measure and WriteTo let a
 * caller size a char buffer and then fill it. TryConsume does not read arbitrary indexes: it only
 * matches text against the indexes this instance already holds, parsing each number with
 * TryParseIndex.
 */
using System;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// Compound operator holding array indexes
	/// </summary>
	public class ArrayOperator : ICompoundOperator, IEquatable<ArrayOperator>
	{
		private int[] m_Indexes = new int[0];
		public int[] Indexes => m_Indexes;

		public ArrayOperator(int[] indexes)
		{
			m_Indexes = indexes;
		}

		#region Writing
		public string Process(string inner, IdentifierRenderType type) { return inner + string.Format("[{0}]", string.Join(",", m_Indexes)); }

		/// <summary>
		/// Writes the brackets and the comma-separated indexes and returns the char count. The
		/// buffer must hold at least what Measure returns for the same indexes.
		/// </summary>
		public int WriteTo(IdentifierRenderType type, Span<char> buffer)
		{
			buffer[0] = '[';
			int length = 1;
			for (int i = 0; i < m_Indexes.Length; i++) {
				if (i > 0) {
					buffer[length++] = ',';
				}
				length += NumberExtensions.WriteTo(m_Indexes[i], buffer.Slice(length));
			}
			buffer[length++] = ']';
			return length;
		}

		public int Measure(IdentifierRenderType type)
		{
			// The length is two brackets, plus each index's printed length, plus one comma per
			// extra index. For {3,-12} that is 2 + 1 for "3", then 1 + 3 for the comma and "-12",
			// giving 7.
			int length = 2 + NumberExtensions.GetPrintableLength(m_Indexes[0]);
			for (int i = 1; i < m_Indexes.Length; i++) {
				length += 1 + NumberExtensions.GetPrintableLength(m_Indexes[i]);
			}
			return length;
		}
		#endregion

		#region Equality related functions
		public override bool Equals(object obj) { return obj is ArrayOperator other && Equals(other); }

		public bool Equals(ArrayOperator other)
		{
			// The reference check comes first, so comparing an instance with itself skips the
			// element loop.
			if ((object)other == this) {
				return true;
			}
			if (other == null) {
				return false;
			}
			if (other.m_Indexes == null || other.m_Indexes.Length != m_Indexes.Length) {
				return false;
			}
			for (int i = 0; i < m_Indexes.Length; i++) {
				if (m_Indexes[i] != other.m_Indexes[i]) {
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 0;
			if (m_Indexes != null && m_Indexes.Length != 0) {
				// Seeding with the length mixes the index count into the hash. Equal index arrays
				// always give equal hashes, and an empty array gives 0.
				hash = m_Indexes.Length * 3471899;
				for (int i = 0; i < m_Indexes.Length; i++) {
					hash ^= m_Indexes[i];
					hash *= 5999471;
				}
			}
			return hash;
		}
		#endregion

		#region Reading
		public bool TryConsume(ref ReadOnlySpan<char> span)
		{
			// The expected text length is computed from the stored indexes first, so both brackets
			// can be checked before any parsing.
			int length = 2;
			for (int i = 0; i < m_Indexes.Length; i++) {
				length += NumberExtensions.GetPrintableLength(m_Indexes[i]);
			}
			if (m_Indexes.Length > 1) {
				length += m_Indexes.Length - 1;
			}
			if (span.Length >= length && span[0] == '[' && span[length - 1] == ']') {
				int position = 1;
				for (int i = 0; i < m_Indexes.Length; i++) {
					if (i > 0) {
						if (span[position++] != ',') {
							return false;
						}
					}
					if (!TryParseIndex(span.Slice(position), out int index, out int indexLength) || index != m_Indexes[i]) {
						return false;
					}
					position += indexLength;
				}
				span = span.Slice(length);
				return true;
			}
			return false;
		}

		internal static bool TryParseIndex(ReadOnlySpan<char> span, out int value, out int length)
		{
			value = 0;
			length = 0;
			// A leading '-' counts toward the consumed length, and a lone "-" or "-0" is rejected.
			// Digits stop at the first non-digit, so "12," yields 12 with length 2. Characters
			// below '0' wrap around in the byte cast and also fail the digit test.
			bool negative = span[length] == '-';
			if (negative) {
				length++;
			}
			while (length < span.Length) {
				byte digit = (byte)(span[length] - '0');
				if (digit > 9) {
					break;
				}
				length++;
				value = value * 10 + digit;
			}
			if (negative && value == 0) {
				length = 0;
				return false;
			}
			if (negative) {
				value = -value;
			}
			return length > 0;
		}
		#endregion
	}
}

/*
 * Wraps one name as typed, alongside a canonical identifier made from it at construction.
 * Equality, hashing and ordering go through the canonical identifier. Value and the rendering
 * methods use the original text, wrapped in '$' when escaping is requested, or in the optional
 * mode when the canonical form reports special characters.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// Represents an identifier containing casing
	/// </summary>
	public sealed class CasePreservingIdentifier : IIdentifier 
	{
		/// <summary>
		/// Built once, when the type is initialised, from the empty string.
		/// </summary>
		public static readonly CasePreservingIdentifier Empty = Create(string.Empty);
		private IIdentifier m_CanonicalIdentifier;
		private string m_CasePreservingIdentifier;

		#region IIdentifier
		public string Value => m_CasePreservingIdentifier;
		public string OptEscapedValue => ContainsSpecialCharacters ? EscapedValue : m_CasePreservingIdentifier;
		public string EscapedValue => "$" + m_CasePreservingIdentifier + "$";
		public IIdentifier CanonicalForm => m_CanonicalIdentifier;
		public bool ContainsSpecialCharacters => m_CanonicalIdentifier.ContainsSpecialCharacters;
		public bool IsSimple => true;
		public bool StartsWith(string param) { return CanonicalForm.StartsWith(param); }
		/// <summary>
		/// Always returns the '$'-escaped text, whatever format is passed.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider) { return EscapedValue; }
		public override string ToString() => ToString(string.Empty, null);
		/// <summary>
		/// Compares against the original text, ignoring case with invariant rules, without going
		/// through the canonical identifier.
		/// </summary>
		bool IIdentifier.CanonicalEquals(ReadOnlySpan<char> other) => other.InvariantCaseLessEquals(m_CasePreservingIdentifier.AsSpan());
		#endregion

		#region Equality related functions
		public override bool Equals(object obj) { return obj == this || (obj is IIdentifier other && m_CanonicalIdentifier.Equals(other)); }
		public override int GetHashCode() => m_CanonicalIdentifier.GetHashCode();
		public bool Equals(IIdentifier other) => this == other || m_CanonicalIdentifier.Equals(other);
		public int CompareTo(IIdentifier other) => m_CanonicalIdentifier.CompareTo(other);
		#endregion

		#region Concrete implementation details
		private CasePreservingIdentifier(string value)
		{
			m_CasePreservingIdentifier = value;
			m_CanonicalIdentifier = CanonicalIdentifier.Create(value);
		}

		public static CasePreservingIdentifier Create(string value) { return new CasePreservingIdentifier(value); }
		#endregion

		#region Writing and rereading
		public int WriteTo(IdentifierRenderType type, bool useCanonicalForm, Span<char> buffer)
		{
			// The buffer must hold at least Measure(type) chars. For "abc", the escaped form
			// writes "$abc$" and returns 5.
			if (useCanonicalForm) {
				return m_CanonicalIdentifier.WriteTo(type, useCanonicalForm, buffer);
			} else if (type == IdentifierRenderType.EscapedValue || (type == IdentifierRenderType.OptEscapedValue && ContainsSpecialCharacters)) {
				buffer[0] = '$';
				m_CasePreservingIdentifier.AsSpan().CopyTo(buffer.Slice(1));
				buffer[m_CasePreservingIdentifier.Length + 1] = '$';
				return m_CasePreservingIdentifier.Length + 2;
			} else {
				m_CasePreservingIdentifier.AsSpan().CopyTo(buffer);
				return m_CasePreservingIdentifier.Length;
			}
		}

		public int Measure(IdentifierRenderType type)
		{
			// Applies the same escaping test as WriteTo, so the measured length matches what is
			// written from the original text.
			if (type == IdentifierRenderType.EscapedValue || (type == IdentifierRenderType.OptEscapedValue && ContainsSpecialCharacters)) {
				return m_CasePreservingIdentifier.Length + 2;
			} else {
				return m_CasePreservingIdentifier.Length;
			}
		}
		#endregion
	}
}

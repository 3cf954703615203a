/*
 * Keeps a dotted, possibly indexed identifier with its original letter casing, paired with a
 * canonical compound built from the same parts. The parts live in one object array that alternates
 * identifiers with compound operators, and a second array holds only the identifiers; the list
 * interface, the indexer and Value expose that second array. Equality, hashing, ordering and
 * canonical comparison are all delegated to the canonical compound, so two instances that differ
 * only in case compare equal. Rendering and Measure walk the case-preserving parts.
 */
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace RALROVO.SharkPLC.Compiler.Utilities
{

	public sealed class CasePreservingCompoundIdentifier : ICompoundIdentifier, IReadOnlyList<IIdentifier>
	{
		private readonly CanonicalCompoundIdentifier m_CanonicalIdentifier;
		/// <summary>
		/// Holds identifiers and ICompoundOperator instances in source order; Measure accepts no
		/// other element type.
		/// </summary>
		internal readonly object[] m_IdentifiersWithOperators;
		/// <summary>
		/// Holds only the identifiers from the mixed array, in the same order.
		/// </summary>
		internal readonly IIdentifier[] m_IdentifiersOnly;

		#region IIdentifier
		IIdentifier IIdentifier.CanonicalForm => m_CanonicalIdentifier;
		string IIdentifier.Value => IdentifierHelpers.ComposeStringValue(m_IdentifiersWithOperators, IdentifierRenderType.Value);
		public string OptEscapedValue => IdentifierHelpers.ComposeStringValue(m_IdentifiersWithOperators, IdentifierRenderType.OptEscapedValue);
		public string EscapedValue => IdentifierHelpers.ComposeStringValue(m_IdentifiersWithOperators, IdentifierRenderType.EscapedValue);
		public bool ContainsSpecialCharacters => m_CanonicalIdentifier.ContainsSpecialCharacters;
		public bool IsSimple => m_CanonicalIdentifier.IsSimple;
		public bool StartsWith(string param) { return CanonicalForm.StartsWith(param); }
		#endregion

		#region ICompoundIdentifier
		public ICompoundIdentifier CanonicalForm => m_CanonicalIdentifier;
		public string[] Value => m_IdentifiersOnly.Select(c => c.Value).ToArray();
		public object[] Compounds => m_IdentifiersWithOperators;
		#endregion

		#region Specific functions
		/// <summary>
		/// Returns either this instance's identifiers or the canonical compound's, as a span over
		/// the stored array.
		/// </summary>
		public ReadOnlySpan<IIdentifier> GetIdentifiers(bool canonical) => canonical ? m_CanonicalIdentifier.m_IdentifiersOnly : m_IdentifiersOnly;
		#endregion

		#region String handling
		/// <summary>
		/// The format and provider are ignored; the result is the unescaped composed value.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider) { return (this as IIdentifier).Value; }
		public override string ToString() => ToString(string.Empty, null);
		#endregion

		#region Writing
		/// <summary>
		/// With useCanonicalForm set, the canonical compound writes itself. Otherwise each stored
		/// part is written in order through IdentifierHelpers.
		/// </summary>
		public int WriteTo(IdentifierRenderType type, bool useCanonicalForm, Span<char> buffer)
		{
			if (useCanonicalForm) {
				return m_CanonicalIdentifier.WriteTo(type, false, buffer);
			} else {
				return IdentifierHelpers.WriteTo(m_IdentifiersWithOperators, type, false, buffer);
			}
		}

		/// <summary>
		/// Sums the part lengths for the given render type. An element that is neither an
		/// identifier nor an operator raises NotSupportedException.
		/// </summary>
		public int Measure(IdentifierRenderType type)
		{
			int length = 0;
			for (int i = 0; i < m_IdentifiersWithOperators.Length; i++) {
				if (m_IdentifiersWithOperators[i] is IIdentifier idn) {
					length += idn.Measure(type);
				} else if (m_IdentifiersWithOperators[i] is ICompoundOperator op) {
					length += op.Measure(type);
				} else {
					ExceptionsWrapper.ThrowUnsupportedIdentifierPart(m_IdentifiersWithOperators[i]);
				}
			}
			return length;
		}
		#endregion

		#region Reading
		bool IIdentifier.CanonicalEquals(ReadOnlySpan<char> other) => ((IIdentifier)m_CanonicalIdentifier).CanonicalEquals(other);
		#endregion

		#region Equality related functions
		/// <summary>
		/// Comparison is case-insensitive by way of the canonical forms, and any object that is not
		/// an identifier is unequal.
		/// </summary>
		public override bool Equals(object obj) { return obj is IIdentifier other ? CanonicalForm.Equals(other.CanonicalForm) : false; }
		/// <summary>
		/// The hash comes from the canonical compound, so it agrees with the canonical-based
		/// Equals.
		/// </summary>
		public override int GetHashCode() => m_CanonicalIdentifier.GetHashCode();
		public bool Equals(IIdentifier other) => this == other || CanonicalForm.Equals(other.CanonicalForm);
		public int CompareTo(IIdentifier other) => m_CanonicalIdentifier.CompareTo(other);
		#endregion

		#region Concrete implementation details
		private CasePreservingCompoundIdentifier(object[] compounds, IIdentifier[] identifiersOnly, bool cache = false)
		{
			// When CreateUnchecked sets isCanonical, this instance keeps the arrays it was given.
			// Otherwise it uses the canonical compound's two arrays in place of its own.
			m_CanonicalIdentifier = CanonicalCompoundIdentifier.CreateUnchecked(compounds, identifiersOnly, cache, out bool isCanonical);
			m_IdentifiersWithOperators = isCanonical ? compounds : m_CanonicalIdentifier.m_IdentifiersWithOperators;
			m_IdentifiersOnly = isCanonical ? identifiersOnly : m_CanonicalIdentifier.m_IdentifiersOnly;
		}

		[Obsolete] public static CasePreservingCompoundIdentifier Create(string value1, bool cache = false) { return Create(new string[] { value1 }, cache); }
		[Obsolete] public static CasePreservingCompoundIdentifier Create(string value1, string value2, bool cache = false) { return Create(new string[] { value1, value2 }, cache); }
		[Obsolete] public static CasePreservingCompoundIdentifier Create(string value1, string value2, string value3, bool cache = false) { return Create(new string[] { value1, value2, value3 }, cache); }
		public static CasePreservingCompoundIdentifier Create(IEnumerable<string> values, bool cache = false)
		{
			IList valuesList = IdentifierHelpers.AsList(values);
			// Names and point operators alternate, so n names need 2n - 1 slots: ["a","b","c"]
			// becomes a . b . c in five slots. Math.Max keeps an empty input at length 0 instead
			// of -1.
			object[] identsAndOperators = new  object[Math.Max(0, valuesList.Count * 2 - 1)];
			for (int i = 0; i < valuesList.Count; i++) {
				identsAndOperators[i * 2] = CasePreservingIdentifier.Create((string)valuesList[i]);
				if (i > 0) {
					// The operator before name i sits at slot 2i - 1, between that name and the
					// previous one.
					identsAndOperators[i * 2 - 1] = PointCompoundOperator.GetOrCreate();
				}
			}
			return CreateUnchecked(identsAndOperators, valuesList.Count, cache);
		}

		[Obsolete] public static CasePreservingCompoundIdentifier Create(IIdentifier value1, bool cache = false) { return Create(new IIdentifier[] { value1 }, cache); }
		[Obsolete] public static CasePreservingCompoundIdentifier Create(IIdentifier value1, IIdentifier value2, bool cache = false) { return Create(new IIdentifier[] { value1, value2 }, cache); }
		[Obsolete] public static CasePreservingCompoundIdentifier Create(IIdentifier value1, IIdentifier value2, IIdentifier value3, bool cache = false) { return Create(new IIdentifier[] { value1, value2, value3 }, cache); }
		public static CasePreservingCompoundIdentifier Create(IEnumerable<IIdentifier> value, bool cache = false)
		{
			LocalBuffer<object> tmpBuffer = default(LocalBuffer<object>);
			// Point operators are inserted between the given identifiers, and the identifier count
			// comes back through identifierCount. The array is taken before the temporary buffer
			// goes back to ReturnTokenBuffer.
			object[] identsAndOperators = CanonicalCompoundIdentifier.ExpandIdentifiers(value, ref tmpBuffer, appendPointOperator: true, out int identifierCount).ToArray();
			IdentifierHelpers.ReturnTokenBuffer(ref tmpBuffer);
			return CreateUnchecked(identsAndOperators, identifierCount, cache);
		}
		public static CasePreservingCompoundIdentifier Create(IEnumerable<object> value, bool cache = false)
		{
			LocalBuffer<object> tmpBuffer = default(LocalBuffer<object>);
			// Unlike the IIdentifier overload, this expands with appendPointOperator false, so no
			// point operators are inserted between the items.
			object[] identsAndOperators = CanonicalCompoundIdentifier.ExpandIdentifiers(value, ref tmpBuffer, appendPointOperator: false, out int identifierCount).ToArray();
			IdentifierHelpers.ReturnTokenBuffer(ref tmpBuffer);
			return CreateUnchecked(identsAndOperators, identifierCount, cache);
		}

		internal static CasePreservingCompoundIdentifier CreateUnchecked(object[] compounds, int identifierCount, bool cache = false)
		{
			// Nothing is validated here; the count is passed on to GetIdentifiersOnly to pick the
			// identifiers out of compounds.
			return new CasePreservingCompoundIdentifier(compounds, IdentifierHelpers.GetIdentifiersOnly(compounds, identifierCount), cache);
		}
		#endregion

		#region IEnumerable
		public IEnumerator<IIdentifier> GetEnumerator() { return ((IEnumerable<IIdentifier>)m_IdentifiersOnly).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		#endregion

		#region IReadOnlyList
		public IIdentifier this[int index] => m_IdentifiersOnly[index];
		public int Count => m_IdentifiersOnly.Length;
		#endregion
	}
}

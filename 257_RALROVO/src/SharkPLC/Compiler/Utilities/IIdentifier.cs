/*
 * Contract for a name that can be compared, hashed and formatted, with plain, escaped and
 * optionally escaped strings and a canonical form, and that can write itself into a caller's char
 * span for a given IdentifierRenderType.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	public interface IIdentifier : IEquatable<IIdentifier>, IFormattable, IComparable<IIdentifier>
	{
		IIdentifier CanonicalForm { get; }

		String EscapedValue { get; }

		String OptEscapedValue { get; }

		String Value { get; }

		Boolean ContainsSpecialCharacters { get; }

		Boolean IsSimple { get; }

		Int32 GetHashCode();

		Boolean StartsWith(String param);

		Boolean CanonicalEquals(ReadOnlySpan<Char> other);

		Int32 WriteTo(IdentifierRenderType type, Boolean useCanonicalForm, Span<Char> buffer);

		Int32 Measure(IdentifierRenderType type);
	}
}

using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// <see cref="IIdentifier.CanonicalEquals"/> callable on the identifier classes, which
	/// implement it explicitly (424's, 312's and 315's type lookups call it on them).
	/// </summary>
	public static class IdentifierExtensions
	{
		public static bool CanonicalEquals(this IIdentifier identifier, ReadOnlySpan<char> other) => identifier.CanonicalEquals(other);
	}
}

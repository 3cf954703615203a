/*
 * An identifier that is also a read-only list of identifiers, which GetIdentifiers returns in
 * plain or canonical form.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	public interface ICompoundIdentifier : IIdentifier, IReadOnlyList<IIdentifier>
	{
		ICompoundIdentifier CanonicalForm { get; }

		String[] Value { get; }

		Object[] Compounds { get; }

		ReadOnlySpan<IIdentifier> GetIdentifiers(Boolean canonical);
	}
}

/*
 * Contract for a compound-identifier operator that consumes itself from text and that renders,
 * measures or wraps text for a given render type.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	public interface ICompoundOperator
	{
		String Process(String inner, IdentifierRenderType type);

		Boolean TryConsume(ref ReadOnlySpan<Char> span);

		Int32 WriteTo(IdentifierRenderType type, Span<Char> buffer);

		Int32 Measure(IdentifierRenderType type);
	}
}

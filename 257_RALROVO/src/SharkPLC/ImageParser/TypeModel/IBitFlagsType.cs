/*
 * A type made of named bit fields, listed as BitFlagRecord values.
 */
using System;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface IBitFlagsType : ITypeDefinition
	{
		ReadOnlySpan<BitFlagRecord> BitFlags { get; }
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */

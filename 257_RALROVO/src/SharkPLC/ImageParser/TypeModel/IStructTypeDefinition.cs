/*
 * Describes a struct type by its fields, given as FieldRecord values with offsets.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface IStructTypeDefinition : ITypeDefinition
	{
		IEnumerable<FieldRecord> Fields { get; }
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */

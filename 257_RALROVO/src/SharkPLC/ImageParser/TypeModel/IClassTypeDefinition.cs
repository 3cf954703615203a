/*
 * Describes a class type by its base class and its fields. The generic form redeclares BaseClass
 * with new so that it returns the implementation type TBaseImplementation.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface IClassTypeDefinition : ITypeDefinition
	{
		IClassTypeDefinition BaseClass { get; }

		IEnumerable<FieldRecord> Fields { get; }
	}

	public interface IClassTypeDefinition<TBaseImplementation> : ITypeDefinition<TBaseImplementation>, IClassTypeDefinition where TBaseImplementation : ITypeDefinition<TBaseImplementation>
	{
		new TBaseImplementation BaseClass { get; }
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */

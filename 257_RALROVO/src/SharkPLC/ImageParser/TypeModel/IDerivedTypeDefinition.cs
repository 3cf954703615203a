/*
 * A type defined on top of another type, which it exposes as BaseType. The generic form redeclares
 * BaseType with new so that it returns the implementation type.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface IDerivedTypeDefinition : ITypeDefinition
	{
		ITypeDefinition BaseType { get; }
	}

	public interface IDerivedTypeDefinition<TBaseImplementationType> : ITypeDefinition<TBaseImplementationType>, IDerivedTypeDefinition where TBaseImplementationType : ITypeDefinition<TBaseImplementationType>
	{
		new TBaseImplementationType BaseType { get; }
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */

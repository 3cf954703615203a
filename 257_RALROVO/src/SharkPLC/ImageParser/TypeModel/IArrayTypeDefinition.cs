/*
 * Describes an array type by its element count, lowest index and element type. The generic form
 * redeclares ElementType with new so that it returns the implementation type TBaseImplementation.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface IArrayTypeDefinition : ITypeDefinition
	{
		int ElementCount { get; }

		int LowIndex { get; }

		ITypeDefinition ElementType { get; }
	}

	public interface IArrayTypeDefinition<TBaseImplementation> : ITypeDefinition<TBaseImplementation>, IArrayTypeDefinition where TBaseImplementation : ITypeDefinition<TBaseImplementation>
	{
		new TBaseImplementation ElementType { get; }
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */

/*
 * An identifiable ST type descriptor that also reports its elementary type kind.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	public interface IElementaryTypeDescriptor : IStTypeDescriptor, IIdentifiableTypeDescriptor
	{
		Compiler.STLib.ElementaryType.Kind GetKind();
	}
}

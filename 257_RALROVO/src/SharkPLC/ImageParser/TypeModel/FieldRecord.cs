/*
 * One field of a struct or class type, made of its name, its offset and its type definition, as
 * listed by Fields.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public struct FieldRecord
	{
		public readonly string  Name;
		public readonly int     Offset;
		public readonly ITypeDefinition Type;

		public FieldRecord(string name, int offset, ITypeDefinition type)
		{
			Name   = name;
			Offset = offset;
			Type   = type;
		}
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */

/*
 * A named bit field inside a value, given by its offset and width in bits and by the type its
 * value is read as. The constructor rejects any value type whose base type, as GetBaseType returns
 * it, is not an IPrimitiveType, and throws ArgumentOutOfRangeException with that type as the
 * actual value.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public struct BitFlagRecord
	{
		public readonly int           BitOffset;
		public readonly int           BitLength;
		public readonly string        Name;
		public readonly ITypeDefinition ValueType;

		public BitFlagRecord(int bitOffset, int bitLength, string flagName, ITypeDefinition valueType)
		{
			BitOffset = bitOffset;
			BitLength = bitLength;
			Name      = flagName;
			if (!(valueType.GetBaseType() is IPrimitiveType))
				ThrowUnsuportedValueType(valueType);
			ValueType = valueType;
		}

		private static void ThrowUnsuportedValueType(ITypeDefinition valueType)
		{
			throw new System.ArgumentOutOfRangeException(nameof(valueType), valueType,
				"Only primitive types or types derived from primitive types are allowed");
		}
	}
} /* namespace */

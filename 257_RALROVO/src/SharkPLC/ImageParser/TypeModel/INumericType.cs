/*
 * A numeric primitive with sign and integer flags, and Try conversions of its values to and from
 * decimal.
 */
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface INumericType : IPrimitiveType
	{
		bool IsSigned { get; }

		bool IsInteger { get; }

		bool TryToDecimal(object typeValue, out decimal decimalValue);

		bool TryFromDecimal(decimal decimalValue, out object typeValue);
	}
}

/*
 * One enumeration state, made of its numeric value held as a decimal and its name.
 */
namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public struct EnumState
	{
		public readonly decimal DecimalValue;
		public readonly string Name;

		public EnumState(decimal decimalValue, string name)
		{
			DecimalValue = decimalValue;
			Name = name;
		}
	}
} /* namespace RALROVO.SharkPLC.ImageParser.TypeModel */

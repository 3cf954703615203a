/*
 * Bit values in which 1 marks negation: NAND is AND|N (2|1=3) and NOR is OR|N (4|1=5).
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	public enum PredicateMode
	{
		N = 1,
		AND = 2,
		OR = 4,
		NAND = 3,
		NOR = 5
	}
}

/*
 * Flags: one value bit (1, 2, 4) combines with one update bit (8, 16, 32), so ValueLess |
 * UpdateNewer gives 33.
 */
using System;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
	[Flags]	// Bitwise operation can be used
	public enum VariableComparison
	{
		NotValid      =  0,

		ValueLess     =  1,
		ValueEqual    =  2,
		ValueGreater  =  4,
		ValueNotEqual = ValueLess | ValueGreater,
		ValueSame = ValueEqual, ValueUnequal = ValueNotEqual, ValueDifferent = ValueNotEqual,
		
		UpdateOlder   =  8,
		UpdateSame    = 16,
		UpdateNewer   = 32
	}
}

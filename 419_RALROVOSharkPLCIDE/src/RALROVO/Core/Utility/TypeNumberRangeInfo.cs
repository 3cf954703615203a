/*
 * Describes a numeric type's range as inclusive bounds and checks whether a decimal value,
 * converted to double, lies between them.
 */
using System;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.Core.Utility
{
	public struct TypeNumberRangeInfo
	{
		public IIdentifier TypeName 	{ get; set; }
		public Tuple<double,double>	Range	    { get; set; }
		public bool					IsInteger   { get; set; }
		
		public bool CheckValueIsWithinRange(decimal value)
		{
			return (double)value >= Range.Item1 && (double)value <= Range.Item2;
		}
	}
}

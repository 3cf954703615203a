/*
 * Reports a numeric type's range as a pair of doubles, and whether its values must be integers.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	public interface INumericTypeDescriptor
	{
		void GetNumberRange(out Tuple<double, double> range, out bool isInteger);
	}
}

/*
 * An enum type, made of a numeric underlying type and its named states as EnumState values.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.ImageParser.TypeModel
{
	public interface IEnumType : IPrimitiveType
	{
		INumericType UnderlyingType { get; }

		IEnumerable<EnumState> GetStateDescriptions();
	}
}

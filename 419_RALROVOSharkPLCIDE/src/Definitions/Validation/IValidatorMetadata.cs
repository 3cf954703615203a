/*
 * Metadata arrays naming target type ids, target types and validator keys; here Type is aliased to
 * System.Type, not the STLib Type.
 */
using System;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using Type = System.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Validation
{
	public interface IValidatorMetadata
	{
		string [] TargetTypeId { get; }
		Type [] TargetType { get; }
		string [] ValidatorKey { get; }
	}
}

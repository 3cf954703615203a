/*
 * A dialog entry for a data source variable, carrying its Shark variable identifier, a field path
 * identifier, a data type section and a variable kind.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
	public interface IDialogItemWrapperWithDataSourceVariable : IDialogItemWrapper
	{
		IIdentifier SharkVarId { get; }
		IIdentifier FieldPath { get; }
		DataTypeSection Type { get; }
		Variable.Kind Kind { get; }
	}
}

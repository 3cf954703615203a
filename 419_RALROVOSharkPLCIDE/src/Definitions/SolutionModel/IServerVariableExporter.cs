/*
 * Bound to a protocol, an exporter tests a library element type with Match and turns a variable
 * model into server variables.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public interface IServerVariableExporter
	{
		Protocol DefiningProtocol { get; }
		bool Match(LibraryElement variableType);
		IEnumerable<ServerVariableBase> ExportVariableModel(VariableModel varModel, object parameters);
	}
}

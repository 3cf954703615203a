/*
 * Declares a deferred reference that also reports the name of the module it is scoped to.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
	public interface IModuleScopedReference : IDeferredReference
	{
		string ModuleName { get; }
	}
}

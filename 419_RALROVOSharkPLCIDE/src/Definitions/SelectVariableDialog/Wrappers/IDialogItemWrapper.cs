/*
 * Base entry of the select-variable dialog tree. It exposes names, type strings and module, a
 * parent link set through RegisterParent, and a settable nullable visibility filter cache.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
	public interface IDialogItemWrapper
	{
		string Name { get; }
		string TypeName { get; }
		string NamespaceString { get; }
		string FullTypename { get; }
		string FieldType { get; }
		string ModuleName { get; }
		IDialogItemWrapper Parent { get; }
		void RegisterParent(IDialogItemWrapper parent);

		bool? VisibilityFilterCache { get; set; }
	}
}

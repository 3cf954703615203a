/*
 * Expands a FunctionBlockType into a sequence of IDialogItemWrapper entries for the
 * select-variable dialog.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public interface IFunctionBlockVariableExpander
	{
		IEnumerable<IDialogItemWrapper> Expand(FunctionBlockType block);
	}
}

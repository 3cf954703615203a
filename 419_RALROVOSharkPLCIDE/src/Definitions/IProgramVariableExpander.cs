/*
 * Expands a compiled Program into a sequence of IDialogItemWrapper entries for the select-variable
 * dialog.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public interface IProgramVariableExpander
	{
		IEnumerable<IDialogItemWrapper> Expand(Program block);
	}
}

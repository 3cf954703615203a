/*
 * A dialog entry that holds children added through AddChild, exposes them directly and flattened,
 * and reports whether it is structured.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
	public interface IDialogItemWrapperWithChildren : IDialogItemWrapper
	{
		IEnumerable<IDialogItemWrapper> Children { get; }
		bool IsStructured { get; }
		void AddChild(IDialogItemWrapper child);
		IEnumerable<IDialogItemWrapper> FlatChildren { get; }
	}
}

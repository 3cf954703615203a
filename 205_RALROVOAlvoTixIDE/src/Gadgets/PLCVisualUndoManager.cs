using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The undo manager of a schema document: its edits are undone and redone as whole
	/// transactions.
	/// </summary>
	public class PLCVisualUndoManager : GoUndoManager
	{
	}
}

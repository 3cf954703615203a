using System.Collections.Generic;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The undo manager of a schema document. The stand-in document records no edits, so there
	/// is never anything to undo, redo or clear.
	/// </summary>
	public class PLCVisualUndoManager : GoUndoManager
	{
		public void Undo() { }

		public void Redo() { }

		public void Clear() { }
	}
}

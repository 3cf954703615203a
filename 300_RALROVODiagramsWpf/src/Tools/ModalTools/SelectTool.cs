/*
 * Builds a minimal selection tool. Delete, Copy and Paste are bound without CanExecute handlers,
 * and a single SelectGesture is added directly to the current manipulating-gestures pool instead
 * of going through a gesture set.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.ModalTools
{
	/// <summary>
	/// Standard selecting mode
	/// </summary>
	public sealed class SelectTool : GestureToolArbiter
	{
    /// <summary>
    /// Default constructor
    /// </summary>
		public SelectTool()
		{
		  this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteSelection));
      this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopySelection));
      this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteSelection));
      CurrentManipulatingGesturesPool.Add(new SelectGesture());
		}
	}
}

/*
 * Builds the default editing tool. Delete, copy, paste, cut, select-all and the two z-order
 * commands are bound to the arbiter's handlers. One instance of each gesture is created, the
 * instances are grouped into gesture sets, and the tool switches to the next set. The first set
 * added to the pool resizes with ScaleGesture and includes autoscroll; the second rotates instead
 * and has no autoscroll. Gesture instances are shared between sets, so a gesture's fields, such as
 * drag or manipulator state, are the same object in either set.
 */
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using System;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.ModalTools
{
  ///<summary>Standard set of actions</summary>
  public sealed class DefaultMultiTool : GestureToolArbiter
  {
    ///<summary>Creates the tool</summary>
    public DefaultMultiTool()
    {
      this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteSelection, CanDeleteSelection));
      this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopySelection, CanCopySelection));
      this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, PasteSelection, CanPasteSelection));
      this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, CutSelection, CanCutSelection));
      // SelectAll is bound without a CanExecute handler, so WPF treats it as executable whenever
      // this binding is reached.
      this.MyCommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, SelectAll));
      this.MyCommandBindings.Add(new CommandBinding(Wpf.DiagramComponent.Commands.MoveSelectionZUp, MoveZUp, CanMoveZUp));
      this.MyCommandBindings.Add(new CommandBinding(Wpf.DiagramComponent.Commands.MoveSelectionZDown, MoveZDown, CanMoveZDown));
      #region Special gestures

      IGestureTool draggingGesture = new DraggingGesture();
      IGestureTool resizingGesture = new ScaleGesture();

      IGestureTool selectingGesture;
      IGestureTool rubberBandingGesture = new RubberBandGesture();
      IGestureTool manipulatorGesture = new ManipulatorGesture();
      IGestureTool panGesture = new PanGesture();
      IGestureTool zoomRollGesture = new ZoomRollGesture();
      IGestureTool rotatingGesture = new RotateGesture();
      IGestureTool editGesture = new CustomEditGesture();
      // A 20-unit edge band and one scroll step every 150 ms.
      IGestureTool autoScrollGesture = new AutoscrollGesture(20.0, TimeSpan.FromMilliseconds(150.0));
      IGestureTool lineEditGesture = new LineEditGesture();

      #endregion

      #region Keyboard command gestures

      // Key.Prior and Key.Next are PageUp and PageDown, so Ctrl+PageUp raises the selection in
      // z-order and Ctrl+PageDown lowers it.
      IGestureTool moveSelectionUpOrder = new CommandKeyGesture(new KeyGesture(Key.Prior, ModifierKeys.Control), Wpf.DiagramComponent.Commands.MoveSelectionZUp);
      IGestureTool moveSelectionDownOrder = new CommandKeyGesture(new KeyGesture(Key.Next, ModifierKeys.Control), Wpf.DiagramComponent.Commands.MoveSelectionZDown);

      #endregion
      GestureToolSet toolSet;

      selectingGesture = new SelectGesture();

      toolSet = new GestureToolSet();
      {
        // In each set the gestures are added in a fixed order: keyboard commands first, then
        // dragging, resizing or rotating, line editing, rubber band, manipulators, and plain
        // selection last.
        toolSet.ManipulatingGestures.Add(moveSelectionUpOrder);
        toolSet.ManipulatingGestures.Add(moveSelectionDownOrder);
        toolSet.ManipulatingGestures.Add(draggingGesture);
        toolSet.ManipulatingGestures.Add(resizingGesture);
        toolSet.ManipulatingGestures.Add(lineEditGesture);
        toolSet.ManipulatingGestures.Add(rubberBandingGesture);
        toolSet.ManipulatingGestures.Add(manipulatorGesture);
        toolSet.ManipulatingGestures.Add(selectingGesture);

        toolSet.ViewGestures.Add(panGesture);
        toolSet.ViewGestures.Add(zoomRollGesture);
        toolSet.ViewGestures.Add(autoScrollGesture);


        GesturesSetPool.Add(toolSet);
      }

      toolSet = new GestureToolSet();
      {
        toolSet.ManipulatingGestures.Add(moveSelectionUpOrder);
        toolSet.ManipulatingGestures.Add(moveSelectionDownOrder);
        toolSet.ManipulatingGestures.Add(draggingGesture);
        toolSet.ManipulatingGestures.Add(rotatingGesture);
        toolSet.ManipulatingGestures.Add(lineEditGesture);
        toolSet.ManipulatingGestures.Add(rubberBandingGesture);
        toolSet.ManipulatingGestures.Add(manipulatorGesture);
        toolSet.ManipulatingGestures.Add(selectingGesture);

        toolSet.ViewGestures.Add(panGesture);
        toolSet.ViewGestures.Add(zoomRollGesture);
        GesturesSetPool.Add(toolSet);
      }
      // Holds only the in-place edit gesture plus panning and zooming.
      toolSet = new GestureToolSet();
      {
        toolSet.ManipulatingGestures.Add(editGesture);

        toolSet.ViewGestures.Add(panGesture);
        toolSet.ViewGestures.Add(zoomRollGesture);
        
      }
      // Makes a set from the pool active, so the tool responds to input as soon as it is
      // constructed.
      this.SwitchNextSet();
    }
  }
}

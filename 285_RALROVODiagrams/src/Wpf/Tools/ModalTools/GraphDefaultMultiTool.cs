/*
 * Sets up the default diagram editing tool. It binds the standard delete, copy, paste, cut and
 * select-all commands, plus the z-order commands, to handlers. It then fills the arbiter's pool of
 * gesture sets. Gesture instances are created once and the same instance is added to several sets,
 * while each set gets its own LinkingGesture. The constructor ends by switching to the next set in
 * the pool.
 */
using System;
using System.Windows.Input;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using RALROVO.Diagrams.Wpf.Tools.ModalTools;
using RALROVO.Diagrams.Graphs.Wpf.Tools.Gestures;

namespace RALROVO.Diagrams.Wpf.Tools.ModalTools
{
    /// <summary>
    /// encapsulates set of gestures for common diagramming functionality ?(to be fully compatible with multifunctional device)?
    /// </summary>
    public sealed class GraphDefaultMultiTool : GestureToolArbiter
    {
        /// <summary>
        /// Creates new tool and initializes command bindings with corresponding actions
        /// </summary>
        public GraphDefaultMultiTool()
        {
            MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, new ExecutedRoutedEventHandler(DeleteSelection), new CanExecuteRoutedEventHandler(CanDeleteSelection)));
            MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, new ExecutedRoutedEventHandler(CopySelection), new CanExecuteRoutedEventHandler(CanCopySelection)));
            MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, new ExecutedRoutedEventHandler(PasteSelection), new CanExecuteRoutedEventHandler(CanPasteSelection)));
            MyCommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, new ExecutedRoutedEventHandler(CutSelection), new CanExecuteRoutedEventHandler(CanCutSelection)));
            // With no can-execute handler, WPF's CommandBinding reports SelectAll as executable
            // whenever it has an Executed handler.
            MyCommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, new ExecutedRoutedEventHandler(SelectAll)));

            // Z-order commands get their handlers here; the key gestures created below only raise
            // these commands.
            MyCommandBindings.Add(new CommandBinding(DiagramComponent.Commands.MoveSelectionZUp, new ExecutedRoutedEventHandler(MoveZUp), new CanExecuteRoutedEventHandler(CanMoveZUp)));
            MyCommandBindings.Add(new CommandBinding(DiagramComponent.Commands.MoveSelectionZDown, new ExecutedRoutedEventHandler(MoveZDown), new CanExecuteRoutedEventHandler(CanMoveZDown)));



            IGestureTool mo_tool = new DraggingGesture();
            
            IGestureTool ss_tool = new ScaleGesture();
            IGestureTool ru_tool = new RubberBandGesture();
            IGestureTool ma_tool = new ManipulatorGesture();
            IGestureTool se_tool = new SelectGesture();
            IGestureTool pa_tool = new PanGesture();
            IGestureTool zo_tool = new ZoomRollGesture();
            IGestureTool ro_tool = new RotateGesture();
            IGestureTool ced_tool = new CustomEditGesture();
            // Created with the arguments 20 and a TimeSpan of 150 milliseconds; only the first set
            // below includes it.
            IGestureTool auto_tool = new AutoscrollGesture(20, new TimeSpan(0,0,0,0,150));

            
            IGestureTool l_tool = new LineEditGesture();
            // Key.Prior and Key.Next are WPF's names for PageUp and PageDown, so Ctrl+PageUp
            // raises MoveSelectionZUp and Ctrl+PageDown raises MoveSelectionZDown.
            IGestureTool l_hi_tool = new CommandKeyGesture(new KeyGesture(Key.Prior, ModifierKeys.Control), DiagramComponent.Commands.MoveSelectionZUp);
            IGestureTool l_lo_tool = new CommandKeyGesture(new KeyGesture(Key.Next, ModifierKeys.Control), DiagramComponent.Commands.MoveSelectionZDown);

            // The first set has ScaleGesture where the second set has RotateGesture, and it is the
            // only set with the autoscroll gesture.
            GestureToolSet normal_set = new GestureToolSet();
            normal_set = new GestureToolSet();
            normal_set.ManipulatingGestures.Add(new LinkingGesture());
            normal_set.ManipulatingGestures.Add(l_hi_tool);
            normal_set.ManipulatingGestures.Add(l_lo_tool);
            normal_set.ManipulatingGestures.Add(mo_tool);
            normal_set.ManipulatingGestures.Add(ss_tool);
            normal_set.ManipulatingGestures.Add(l_tool);
            normal_set.ManipulatingGestures.Add(ru_tool);
            normal_set.ManipulatingGestures.Add(ma_tool);
            normal_set.ManipulatingGestures.Add(se_tool);
            normal_set.ViewGestures.Add(pa_tool);
            normal_set.ViewGestures.Add(zo_tool);
            normal_set.ViewGestures.Add(auto_tool);
            GesturesSetPool.Add(normal_set);
            
            // The second set reuses the first set's gesture instances, apart from a fresh
            // LinkingGesture, with rotation in place of scaling.
            normal_set = new GestureToolSet();
            normal_set.ManipulatingGestures.Add(new LinkingGesture());
            normal_set.ManipulatingGestures.Add(l_hi_tool);
            normal_set.ManipulatingGestures.Add(l_lo_tool);
            normal_set.ManipulatingGestures.Add(mo_tool);
            normal_set.ManipulatingGestures.Add(ro_tool);
            normal_set.ManipulatingGestures.Add(l_tool);
            normal_set.ManipulatingGestures.Add(ru_tool);
            normal_set.ManipulatingGestures.Add(ma_tool);
            normal_set.ManipulatingGestures.Add(se_tool);
            normal_set.ViewGestures.Add(pa_tool);
            normal_set.ViewGestures.Add(zo_tool);
            
            GesturesSetPool.Add(normal_set);
            
            // The third set has only linking and custom editing as manipulating gestures, and pan
            // and zoom as view gestures.
            normal_set = new GestureToolSet();
            normal_set.ManipulatingGestures.Add(new LinkingGesture());
            normal_set.ManipulatingGestures.Add(ced_tool);
            normal_set.ViewGestures.Add(pa_tool);
            normal_set.ViewGestures.Add(zo_tool);
                  
            // Runs last so that the pool is already filled when the next set is chosen.
            SwitchNextSet();
        }
    }
}

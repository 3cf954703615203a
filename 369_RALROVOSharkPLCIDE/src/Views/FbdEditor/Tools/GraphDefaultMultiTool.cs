/*
 * Wires up the default interaction tool for the function-block diagram editor: the editing
 * commands it offers, the mouse and key gestures that drive them, and the copy, paste and delete
 * hooks the host calls. The constructor builds the command list first, then two gesture sets (a
 * full editing set and a reduced read-only one) in the arbiter's pool, selects a set, and hooks
 * the manipulation handlers. Those handlers and the ProcessingStarted/ProcessingFinished overrides
 * share one per-thread ManipulationState that opens a change context when a gesture wins
 * arbitration. That context joins the current activity while processing runs and is disposed once
 * no manipulator remains. Paste and the Paste command finalizer pass the pasted nodes and links
 * through the command workspace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using static RALROVO.Diagrams.Wpf.Selection;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;
using Dictionary = RALROVO.Core.Extensions.Dictionary;
using ActivityContext = RALROVO.ApplicationModel.ActivityContext;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
  public sealed class GraphDefaultMultiTool : GestureToolArbiter, ICommandable, ISelectable, ICopyPaste, IDeletable
  {
    #region ManipulationState class
    /// <summary>
    /// Per-thread record of the change context opened for a gesture, the transaction that adds it
    /// to the current activity, and whether the context should be dropped when processing finishes.
    /// </summary>
    private class ManipulationState
    {
      public ActivityContextBase Context;
      public IDisposable Transaction;
      public bool ResetContext;
    }

    /// <summary>
    /// Change context used to group the edits of one gesture manipulation into a single activity.
    /// </summary>
    private class ManipulationChangeContext : ChangeContext
    {
      public ManipulationChangeContext() : base("some manipulation") { }
    }
    #endregion

    /// <summary>
    /// Kept per thread so gesture handlers running on different threads never share or overwrite
    /// each other's context and transaction.
    /// </summary>
    private ThreadLocal<ManipulationState> m_ManipulationState;
    private List<ICommand> m_Commands;
    /// <summary>
    /// Reduced gesture set chosen by OnModeChanged whenever the default editing mode is not
    /// current. It offers only selection, go-to-declaration and view navigation.
    /// </summary>
    private GestureToolSet m_ReadonlySet;

    public GraphDefaultMultiTool()
    {
      // Created before any handler is attached, because ArbitersChoice, GesturesReset and the
      // processing overrides all read m_ManipulationState.Value.
      m_ManipulationState = new ThreadLocal<ManipulationState>(() => new ManipulationState());
      InitCommands();
      InitGestures();
      // Selects an active set from the pool filled by InitGestures, so this must run after it.
      SwitchNextSet();
      InitManipulationHandler();
    }

    #region Commands
    private void InitCommands()
    {
      m_Commands = new List<ICommand>
      {   
        BaseCommands.Undo.CreateFinalizer<object>(param => { DiagramComponent?.UpdateSelectedElementsProperty(); }),
        BaseCommands.Redo.CreateFinalizer<object>(param => { DiagramComponent?.UpdateSelectedElementsProperty(); }),

        BaseCommands.AddItem.CreateFinalizer<object>(param =>
        {
          // Nodes that the AddItem command just created. The finalizer moves each one to where the
          // user asked for it.
          IEnumerable<KeyValuePair<object, FbdNode>> results = AddCommandContract.TryGetResults<FbdNode>();
          Graph graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);
          Point pos = Environment.DiagramMouseDownPosition;

          object p;
          // A position stored in the command workspace under this key takes precedence over the
          // mouse-down point. The value is ignored unless it is a Point.
          if (CommandContext.Current.Workspace.TryGetValue("RALROVO.SharkPLC.IDE.Definitions.Commands.FbdEditorCommands.InitialPosition", out p))
          {
            if (p is Point) pos = (Point)p;
          }

          Vector position = new Vector(pos.X, pos.Y);

          foreach (KeyValuePair<object, FbdNode> result in results)
          {
            GraphicalNode gn = graph.GetViewFor(result.Value);
            if (gn != null)
            {
              TransformationsHelper.TranslationSet(gn, position, TransformationsHelper.CoordinatesFrameType.Global);
              TransformationsHelper.TranslationAdd(gn, gn.GetPositionCorrection(), TransformationsHelper.CoordinatesFrameType.Global);
              
              // Call nodes keep the plain position. Every other node is attached to a ladder
              // according to how close the insertion point lies to the left or right edge of the
              // ladder layer's element bounds.
              if (!gn.GetIsCall())
              {
                Rect elementBounds = graph.DiagramComponent.DiagramTree.GetLadderLayer().ElementsBounds;
                LadderType ladder = LadderType.None;

                // With 80 units of margin and bounds X=0, Width=1000: pos.X=50 gives Left,
                // pos.X=950 gives Right, and pos.X=500 gives None.
                if (pos.X < elementBounds.X + 80)
                {
                  ladder = LadderType.Left;
                }
                else if (pos.X > elementBounds.X + elementBounds.Width - 80)
                {
                  ladder = LadderType.Right;
                }

                TransformationsHelper.TranslationAdd(gn, gn.GetPositionCorrection(), TransformationsHelper.CoordinatesFrameType.Global);
                graph.GetLadder(ladder);

                FbdEditorProperties.Ladder.Set(gn.WrappedModel, ladder);
                // The slot is derived from the insertion position, not from the node's final
                // corrected position. TweakPositions then rearranges the ladder's nodes around the
                // new one, and ValidatePosition rechecks the layout.
                FbdEditorProperties.LadderOrder.Set(gn.WrappedModel, position.GetSlotFromPosition());
                graph.UnderlayGraph.TweakPositions(ladder, new ILogicalNodeModel[] { gn.WrappedModel });
                graph.ValidatePosition();
              }
            }
          }
        }),

        CommandFactory.Create<object>(RefactorCommands.CreateGlobal, async param =>
        {
          // Moves onto the UI context before disabling processing. Gesture processing stays
          // disabled until the awaited command context completes.
          await GlobalContext.UIContext.MoveInto();
          using (DisableProcessing())
          {
            await CommandContext.Current.ConfigureAwait().NoContext();
          }
        },
        param => GetSelectedLadderElement() != null),

        FbdEditorCommands.AddNote.CreateFinalizer<object>(param =>
        {
          IEnumerable<KeyValuePair<object, FbdNote>> results = AddCommandContract.TryGetResults<FbdNote>();
          Graph graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);
          Point pos;
          // The add-note key gesture supplies the current mouse position as the parameter. Any
          // other invocation falls back to the last mouse-down position.
          if (param is Point)
          {
            pos = (Point) param;
          }
          else
          {
            pos = Environment.DiagramMouseDownPosition;
          }

          foreach (KeyValuePair<object, FbdNote> result in results)
          {
            GraphicalObject gn = graph.GetViewFor(result.Value);
            if (gn != null)
            {
              TransformationsHelper.TranslationSet(gn, new Vector(pos.X, pos.Y), TransformationsHelper.CoordinatesFrameType.Global);
              TransformationsHelper.TranslationAdd(gn, gn.GetPositionCorrection(), TransformationsHelper.CoordinatesFrameType.Global);
            }
          }
        }),

        CommandFactory.CreateCompound<FbdNode, object>("IContext", FbdEditorCommands.ReplaceBoxVersion, new ContractCommandPartColl<FbdNode, object>
        {
          RC.When(ReplaceBoxVersionCommandContract.CreateReplacements),
          ReplaceBoxVersionCommandContract.ProcessReplacements,
          new Action<IEnumerable<FbdNode>, object>((targets, param) =>
          {
            // Stops silently if the command was cancelled or the contract disallows the operation.
            // An empty or null replacement map denies the operation explicitly.
            if (CommandContext.CurrentToken.IsCancellationRequested) return;
            if (!ReplaceBoxVersionCommandContract.IsOperationAllowed()) return;

            IReadOnlyDictionary<FbdNode, FbdNode> replacements = ReplaceBoxVersionCommandContract.GetReplacedNodes();
            if (replacements == null || replacements.Count == 0)
            {
              ReplaceBoxVersionCommandContract.DenyOperation();
              return;
            }

            Graph graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);
            foreach (KeyValuePair<FbdNode, FbdNode> item in replacements)
            {
              GraphicalNode oldView = graph.GetViewFor(item.Key);
              GraphicalNode newView = graph.GetViewFor(item.Value);
              if (oldView == null || newView == null) continue;

              // The new box takes the old box's translation, so a replacement keeps its place on
              // the diagram.
              Vector translation = FbdEditorProperties.Translation.Get(item.Key);
              TransformationsHelper.TranslationSet(newView, translation, TransformationsHelper.CoordinatesFrameType.Global);
              newView.OnNodePositionChanged();

              // Rebinds every link touching the old box to the port of the new box whose name
              // matches the old port's variable name identifier. Links whose port has no variable,
              // or whose name has no counterpart on the new box, are left as they are.
              foreach (ILogicalLinkModel link in graph.UnderlayGraph.Links)
              {
                GraphicalLink gl = graph.GetViewFor(link);
                if (gl.FromNode != oldView && gl.ToNode != oldView) continue;

                // When the old box is the link's FromNode, FromPort is rebound. Otherwise ToPort
                // is rebound.
                bool isInput = gl.FromNode == oldView;
                FbdPort port = (isInput ? gl.FromPort : gl.ToPort).WrappedModel as FbdPort;
                if (port == null || port.Variable == null) continue;

                FbdPort newPort = item.Value.GetPortByPortName(port.Variable.GetNameIdentifier());
                if (newPort == null) continue;

                GraphicalPort newGl = graph.GetViewFor(newPort);
                if (newGl == null) continue;

                if (isInput)
                {
                  gl.FromPort = newGl;
                  gl.UpdateGeometry(gl.FromPort);
                  gl.UpdateLayout();
                }
                else
                {
                  gl.ToPort = newGl;
                  gl.UpdateGeometry(gl.ToPort);
                  gl.UpdateLayout();
                }
              }
            }
          })
        }, (targets, param) => true),

        BaseCommands.Paste.CreateFinalizer<object>(param => 
        {
          CommandContext cc = CommandContext.Current;

          object o;
          // Paste calls fill "actedNodes" and "actedLinks" in the shared workspace of the current
          // command context. This finalizer reads them once the whole paste has run.
          if (cc.Workspace.TryGetValue("actedNodes", out o) && o is List<ILogicalNodeModel>)
          {
            var graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);
            var result = (List<ILogicalNodeModel>) o;
            // Ladder positions are re-tweaked on both sides, because pasted nodes can belong to
            // either ladder. The pasted nodes are then selected as a group.
            graph.UnderlayGraph.TweakPositions(LadderType.Left, result);
            graph.UnderlayGraph.TweakPositions(LadderType.Right, result);
            graph.ValidatePosition();

            this.InvokeIfCan(BaseCommands.SelectAll, result.Select(n => graph.GetViewFor(n)));
          }

          // Link geometry is refreshed later at Loaded priority. By then the pasted nodes' views
          // have been laid out, so the links follow their final positions. cc is captured so the
          // workspace is still reachable when this runs.
          Dispatcher.BeginInvoke(new Action(() =>
          {
            object o1;
            if (cc.Workspace.TryGetValue("actedLinks", out o1) && o1 is List<ILogicalLinkModel>)
            {
              Graph graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);
              foreach (ILogicalLinkModel link in (List<ILogicalLinkModel>)o1)
              {
                graph.GetViewFor(link).UpdateGeometry(null);
              }
            }
          }), DispatcherPriority.Loaded);
        }),


        new RoutedCommandModel<object>(BaseCommands.SelectAll,
          param =>
            {
              IEnumerable<FrameworkElement> elements = param as IEnumerable<FrameworkElement>;

              // If the caller passes no element collection, every node, link and graphical object
              // on every layer is selected. Otherwise exactly the given elements are selected,
              // which is how the Paste finalizer selects the pasted nodes.
              if (!(param is IEnumerable<FrameworkElement>))
              {
                elements = DiagramComponent.DiagramTree.Layers.SelectMany(l => l.Children.OfType<FrameworkElement>().Where(child => 
                    child is GraphicalNode || child is GraphicalLink || child is GraphicalObject));
              }

              // The selection is rebuilt inside one StartAction/EndAction pair: cleared first,
              // then each element added. The handles are refreshed afterwards to match the new
              // selection.
              ISelectAction select = ActionsResolver.ResolveAction<ISelectAction>(DiagramComponent);
              select.StartAction(DiagramComponent);
              select.Clear(DiagramComponent);
              foreach (FrameworkElement child in elements)
              {
                select.DoSelect(DiagramComponent, child, SelectedSetOperationKind.Add, SelectType.AddElementsOnly);
              }

              select.EndAction(DiagramComponent);
              UpdateCurrentSetHandles();
            },
          param =>
          {
            if (DiagramComponent == null) return false;
            return true;
          }),

        new RoutedCommandModel<Thickness?>(FbdEditorCommands.Resize, 
          overSize =>
          {
            var g = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);
            // The Thickness grows the graph bounds outward on each side. Bounds (10,10,100,50)
            // with 5 on every side become (5,5,110,60). A null parameter changes nothing.
            if (overSize.HasValue)
            {
              var b = FbdEditorProperties.Bounds.Get(g.UnderlayGraph);
              b.X -= overSize.Value.Left;
              b.Y -= overSize.Value.Top;
              b.Width += overSize.Value.Left + overSize.Value.Right;
              b.Height += overSize.Value.Top + overSize.Value.Bottom;

              FbdEditorProperties.Bounds.Set(g.UnderlayGraph, b);
              g.ValidatePosition();
            }
          },
          overSize =>
          {
            if (DiagramComponent == null) return false;
            return SolutionRules.GlobalSolutionCommandCanExecutePredicate(null);
          }),

        new RoutedCommandModel<object>(FbdEditorCommands.FitToWidth, 
          x =>
          {
            IZoomAction zoomAction = ActionsResolver.ResolveActionInterface(
              typeof(IZoomAction), DiagramComponent) as IZoomAction;

            // Scale at which the element bounds plus the zoomed margins fill the view width. With
            // ActualWidth 800, element width 700 and margins 50+50, the zoom is 1.0, and 0.95 of
            // it is applied to leave a small border.
            double zoom = DiagramComponent.ActualWidth / (DiagramComponent.DiagramTree.ElementsBounds.Width 
              + DiagramComponent.ZoomedTreeMargins.Left 
              + DiagramComponent.ZoomedTreeMargins.Right);

            zoomAction.StartAction(DiagramComponent);
            // Zooms around the centre of the view.
            zoomAction.Zoom(DiagramComponent, zoom * 0.95, new Point(DiagramComponent.ActualWidth / 2, DiagramComponent.ActualHeight / 2));
            zoomAction.EndAction(DiagramComponent);
          },
          x => DiagramComponent != null),

        new RoutedCommandModel<object>(FbdEditorCommands.ZoomIn,
          x =>
          {
            IZoomAction zoomAction = ActionsResolver.ResolveActionInterface(
              typeof(IZoomAction), DiagramComponent) as IZoomAction;

            zoomAction.StartAction(DiagramComponent);
            // ZoomIn multiplies by 4/3 and ZoomOut by 0.75. Since 4/3 × 0.75 = 1, one of each
            // restores the previous scale.
            zoomAction.ZoomByFactor(DiagramComponent, 4.0f / 3.0f, new Point(DiagramComponent.ActualWidth / 2, DiagramComponent.ActualHeight / 2));
            zoomAction.EndAction(DiagramComponent);
          },
          x => DiagramComponent != null),

        new RoutedCommandModel<object>(FbdEditorCommands.ZoomOut,
          x =>
          {
            IZoomAction zoomAction = ActionsResolver.ResolveActionInterface(
              typeof(IZoomAction), DiagramComponent) as IZoomAction;

            zoomAction.StartAction(DiagramComponent);
            zoomAction.ZoomByFactor(DiagramComponent, 0.75, new Point(DiagramComponent.ActualWidth / 2, DiagramComponent.ActualHeight / 2));
            zoomAction.EndAction(DiagramComponent);
          },
          x => DiagramComponent != null),

        new RoutedCommandModel<FbdNode>(FbdEditorCommands.GoTo, 
          (incidentNode) =>
          {
            Graph graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);
            GraphicalNode view = graph.GetViewFor(incidentNode);

            // Runs at Input priority. The node's bounds are inflated by 100 on each side, so a
            // 50×20 node brings a 250×220 area into view, with margin around the node.
            Dispatcher.Invoke(new Action(() => 
            {
              Rect rc = view.GetBounds();
              rc.Inflate(100, 100);
              view.BringIntoView(rc);
            }), DispatcherPriority.Input);
          },
          (incidentNode) => this.DiagramComponent != null && incidentNode != null),

        new RoutedCommandModel<object>(FbdEditorCommands.ShowGlobalSearchResult,
          (objToShow) =>
            {

              Graph graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);

              DiagramElementBase view = null;

              // Only nodes and notes have views here. Any other object leaves view null, and the
              // can-execute predicate already rejects such objects.
              if (objToShow is FbdNode)
              {
                view = graph.GetViewFor((FbdNode)objToShow);
              }
              else if (objToShow is FbdNote)
              {
                view = graph.GetViewFor(objToShow as FbdNote);
              }

              // A view without a parent is not in the visual tree, so it is neither selected nor
              // scrolled to.
              if (view != null && view.Parent != null)
              {
                Dispatcher.Invoke(new Action(() =>
                  {
                    ISelectAction select = ActionsResolver.ResolveAction<ISelectAction>(DiagramComponent);
                    select.StartAction(DiagramComponent);
                    select.Clear(DiagramComponent);
                    select.DoSelect(DiagramComponent, view, SelectedSetOperationKind.Add, SelectType.AddElementsOnly);
                    select.EndAction(DiagramComponent);

                    UpdateCurrentSetHandles();

                    Rect rc = view.GetBounds();
                    rc.Inflate(100, 100);
                    view.BringIntoView(rc);
                  }), DispatcherPriority.Input);
              }
            },
          (objToShow) => this.DiagramComponent != null && objToShow != null && (objToShow is FbdNode || objToShow is FbdNote) ),

        new RoutedCommandModel<object>(FbdEditorCommands.Duplicate, async x => 
        {
          // Duplicate is a copy followed by a paste. The clipboard is cleared afterwards so the
          // duplicated content does not linger there.
          await BaseCommands.Copy.Invoke(null).ConfigureAwait().Post().NoContext();
          await BaseCommands.Paste.InvokeIfCan(null);
          ClipboardHelpers.Clear();
        },
          x => BaseCommands.Copy.CanInvoke(null)),

        new RoutedCommandModel<object>(FbdEditorCommands.AddVariable, async x =>
        {
          await GlobalContext.UIContext.MoveInto();
          using (DisableProcessing())
          {
            await CommandContext.Current.ConfigureAwait().NoContext();

            // Short delay, then the continuation returns to the UI context before processing is
            // re-enabled by disposing the DisableProcessing scope.
            await Task.Delay(100);

            await GlobalContext.UIContext.MoveInto();
          }
        }, x => GetSelectedLadderElement() != null),

        new RoutedCommandModel<object>(FbdEditorCommands.AddLocalVariable, 
          x => BaseCommands.AddItem.InvokeIfCan(Definitions.FbdModel.LocalDefinitionKind.Local),
          x => SolutionRules.GlobalSolutionCommandCanExecutePredicate(null) && GetSelectedLadderElement() != null),

        new RoutedCommandModel<object>(FbdEditorCommands.CreateInput, 
          x => BaseCommands.AddItem.Invoke(Definitions.FbdModel.LocalDefinitionKind.Input),
          x => BaseCommands.AddItem.CanInvoke(Definitions.FbdModel.LocalDefinitionKind.Input)),

        new RoutedCommandModel<object>(FbdEditorCommands.CreateOutput, 
          x => BaseCommands.AddItem.Invoke(Definitions.FbdModel.LocalDefinitionKind.Output),
          x => BaseCommands.AddItem.CanInvoke(Definitions.FbdModel.LocalDefinitionKind.Output)),

        new RoutedCommandModel<object>(FbdEditorCommands.CreateGlobal, 
          x => RefactorCommands.CreateGlobal.Invoke(true),
          x => RefactorCommands.CreateGlobal.CanInvoke(true)),

        new RoutedCommandModel<object>(FbdEditorCommands.AddInputOutput, x =>
        {
          // Adds an input when the selected ladder element is on the left ladder and an output
          // when it is on the right. A ladder of type None adds nothing.
          LadderElement element = GetSelectedLadderElement();

          if (element != null)
          {
            if (element.Type == LadderType.Left)
            {
              BaseCommands.AddItem.InvokeIfCan(Definitions.FbdModel.LocalDefinitionKind.Input);
            }
            if (element.Type == LadderType.Right)
            {
              BaseCommands.AddItem.InvokeIfCan(Definitions.FbdModel.LocalDefinitionKind.Output);
            }
          }
        },
        x => SolutionRules.GlobalSolutionCommandCanExecutePredicate(null) && GetSelectedLadderElement() != null)
      };
    }
    #endregion

    #region Gestures
    private void InitGestures()
    {
      // common manipulating gestures
      IGestureTool draggingGesture = new DraggingGesture(x => (x is GraphicalNode || x is GraphicalLink || x is GraphicalObject));
      IGestureTool draggingPortGesture = new DraggingGesture(x => x is GraphicalPort);

      IGestureTool linkingStartGesture = new RelinkGesture();
      IGestureTool resizeNoteGesture = new NoteResizeGesture();
      IGestureTool linkGesture = new LinkGesture();
      IGestureTool newLinkGesture = new NewLinkGesture();
      IGestureTool finishLinkGesture = new FinishLinkingGesture();
      IGestureTool manipulationGesture = new ManipulatorGesture();
      IGestureTool angularGesture = new AngularLinkGesture();

      // the diagrams' select gesture, for the boxes and for the ports
      IGestureTool selectGesture = new SelectGesture();
      IGestureTool selectPortGesture = new SelectGesture();
      IGestureTool unlockGesture = new UnlockGesture();
      IGestureTool lockGesture = new LockGesture();

      // common view gestures
      IGestureTool panGesture = new PanGesture();
      IGestureTool panMiddleGesture = new PanGestureMiddle();
      IGestureTool zoomGesture = new ZoomRollGesture();
      IGestureTool rotateGesture = new RotateGesture();

      // common miscellaneous gestures
      IGestureTool rubberBandGesture = new RubberBandGesture(selectGesture);
      IGestureTool rubberBandGesturePort = new RubberBandGesture(selectPortGesture);
      IGestureTool autoScrollGesture = new AutoscrollGesture(20, TimeSpan.FromMilliseconds(150));
      IGestureTool lineEditGesture = new LineEditGesture();
      IGestureTool resizeGesture = new ResizeSchemaGesture();

      // Ctrl+PageUp and Ctrl+PageDown move the selection up or down in z-order.
      IGestureTool keyMoveUp = new CommandKeyGesture(new KeyGesture(Key.Prior, ModifierKeys.Control), RALROVO.Diagrams.Wpf.DiagramComponent.Commands.MoveSelectionZUp);
      IGestureTool keyMoveDown = new CommandKeyGesture(new KeyGesture(Key.Next, ModifierKeys.Control), RALROVO.Diagrams.Wpf.DiagramComponent.Commands.MoveSelectionZDown);
      IGestureTool addGlobalVariableGesture = new AddGlobalVariableGesture();
      IGestureTool goToDeclarationGesture = new GoToDefinitionGesture();

      // Each of these takes its key binding from the command's single KeyGesture, so every listed
      // command must declare exactly one.
      IGestureTool addIO = CreateCommandKeyGesture(FbdEditorCommands.AddInputOutput);
      IGestureTool addLocal = CreateCommandKeyGesture(FbdEditorCommands.AddLocalVariable);
      IGestureTool addGlobal = CreateCommandKeyGesture(FbdEditorCommands.CreateGlobal);
      IGestureTool addVar = CreateCommandKeyGesture(FbdEditorCommands.AddVariable);
      // These two pass the live mouse position as the command parameter, so a new box or note
      // appears under the cursor.
      IGestureTool addRect = CreateCommandKeyGesture(FbdEditorCommands.AddBox, () => Environment.DiagramMousePosition);
      IGestureTool addNote = CreateCommandKeyGesture(FbdEditorCommands.AddNote, () => Environment.DiagramMousePosition);
      IGestureTool duplicate = CreateCommandKeyGesture(FbdEditorCommands.Duplicate);

      GestureToolSet gestureSet = null;
      gestureSet = new GestureToolSet();
      // manipulating set
      gestureSet.ManipulatingGestures.Add(linkingStartGesture);
      gestureSet.ManipulatingGestures.Add(angularGesture);
      gestureSet.ManipulatingGestures.Add(resizeGesture);
      gestureSet.ManipulatingGestures.Add(resizeNoteGesture);
      gestureSet.ManipulatingGestures.Add(linkGesture);
      gestureSet.ManipulatingGestures.Add(newLinkGesture);
      gestureSet.ManipulatingGestures.Add(finishLinkGesture);
      gestureSet.ManipulatingGestures.Add(keyMoveUp);
      gestureSet.ManipulatingGestures.Add(keyMoveDown);
      gestureSet.ManipulatingGestures.Add(draggingGesture);
      gestureSet.ManipulatingGestures.Add(lineEditGesture);
      gestureSet.ManipulatingGestures.Add(rubberBandGesture);
      gestureSet.ManipulatingGestures.Add(manipulationGesture);
      gestureSet.ManipulatingGestures.Add(selectGesture);
      gestureSet.ManipulatingGestures.Add(addGlobalVariableGesture);
      gestureSet.ManipulatingGestures.Add(goToDeclarationGesture);

      // view set
      gestureSet.ViewGestures.Add(panGesture);
      gestureSet.ViewGestures.Add(panMiddleGesture);
      gestureSet.ViewGestures.Add(zoomGesture);
      gestureSet.ViewGestures.Add(autoScrollGesture);

      // command key gestures
      gestureSet.ManipulatingGestures.Add(addIO);
      gestureSet.ManipulatingGestures.Add(addLocal);
      gestureSet.ManipulatingGestures.Add(addVar);
      gestureSet.ManipulatingGestures.Add(addGlobal);

      gestureSet.ManipulatingGestures.Add(addRect);
      gestureSet.ManipulatingGestures.Add(addNote);
      gestureSet.ManipulatingGestures.Add(duplicate); 

      GesturesSetPool.Add(gestureSet);

      // The read-only set holds only selection, rubber band, go-to-declaration and the view
      // gestures. Nothing that edits the diagram is in it.
      m_ReadonlySet = gestureSet = new GestureToolSet();
      gestureSet.ManipulatingGestures.Add(rubberBandGesture);
      gestureSet.ManipulatingGestures.Add(selectGesture);
      gestureSet.ManipulatingGestures.Add(goToDeclarationGesture);

      gestureSet.ViewGestures.Add(panGesture);
      gestureSet.ViewGestures.Add(panMiddleGesture);
      gestureSet.ViewGestures.Add(zoomGesture);
      gestureSet.ViewGestures.Add(autoScrollGesture);

      gestureSet.ViewGestures.Add(panGesture);
      gestureSet.ViewGestures.Add(zoomGesture);

      GesturesSetPool.Add(m_ReadonlySet);
    }

    private void InitManipulationHandler()
    {
      // When a gesture wins arbitration and no context is open on this thread, a fresh change
      // context is created. An open transaction without a context throws, because the state must
      // always be consistent.
      ArbitersChoice += (gesture) =>
      {
        ManipulationState ms = m_ManipulationState.Value;

        if (ms.Context == null)
        {
          if (ms.Transaction != null)
          {
            throw new InvalidOperationException("transaction already exists");
          }

          ms.Context = new ManipulationChangeContext();
        }
      };
      // On reset, a context whose manipulators are still on the stack is captured once and added
      // to the current activity. The transaction is created only once and the context is kept.
      // With an empty stack, the context is flagged for disposal when processing finishes.
      GesturesReset += () =>
      {
        ManipulationState ms = m_ManipulationState.Value;

        if (ms.Context != null)
        {
          if (Environment.ManipulatorStack.Count() > 0)
          {
            if (ms.Transaction == null)
            {
              using (ms.Context)
              {
                ActivityContext.Capture(ms.Context, 1);
              }
              ms.Transaction = ActivityContext.AddToCurrent(new[] { ms.Context });
            }

            ms.ResetContext = false;
          }
          else
          {
            ms.ResetContext = true;
          }
        }
      };
    }

    /// <summary>
    /// An open transaction at this point means the previous processing never finished, so this
    /// throws. Otherwise any pending context is added to the current activity for the duration of
    /// this processing.
    /// </summary>
    protected override void ProcessingStarted()
    {
      base.ProcessingStarted();

      ManipulationState ms = m_ManipulationState.Value;

      if (ms.Transaction != null)
      {
        throw new InvalidOperationException("transaction already exists");
      }

      if (ms.Context != null)
      {
        ms.Transaction = ActivityContext.AddToCurrent(new[] { ms.Context });
      }
    }

    /// <summary>
    /// The transaction opened for this processing is always closed. The context itself is disposed
    /// only if GesturesReset flagged it, so a manipulation still in progress keeps its context for
    /// the next round.
    /// </summary>
    protected override void ProcessingFinished(bool processingEntered)
    {
      base.ProcessingFinished(processingEntered);

      ManipulationState ms = m_ManipulationState.Value;

      if (ms.Transaction != null)
      {
        ms.Transaction.Dispose();
        ms.Transaction = null;
      }

      if (ms.ResetContext)
      {
        if (ms.Context != null)
        {
          ms.Context.Dispose();
          ms.Context = null;
        }
        ms.ResetContext = false;
      }
    }

    /// <summary>
    /// Cycles through the pool until the read-only set is active outside the default editing mode,
    /// or until any other set is active in it. ResetAndInit then restarts the gestures on the
    /// chosen set.
    /// </summary>
    public void OnModeChanged()
    {
      if (!EditingModes.Default.IsCurrent())
      {
        while (!ReferenceEquals(SelectedGestureSet, m_ReadonlySet))
        {
          SwitchNextSet();
        }
      }
      else
      {
        while (ReferenceEquals(SelectedGestureSet, m_ReadonlySet))
        {
          SwitchNextSet();
        }
      }
      ResetAndInit();
    }

    public IEnumerable<ICommand> Commands
    {
      get { return m_Commands; }
    }

    /// <summary>
    /// Looks for exactly one KeyGesture among the command's input gestures. Zero or more than one
    /// throws ArgumentException naming the command. When a paramGetter is given it supplies the
    /// parameter at invocation time, and the fixed param is ignored.
    /// </summary>
    private static CommandKeyGesture CreateCommandKeyGesture(RoutedCommand command, Func<object> paramGetter = null, object param = null)
    {
      InputGestureCollection gestures = command.InputGestures;
      KeyGesture keyGesture = null;
      if (gestures != null)
      {
        for (int i = 0; i < gestures.Count; ++i)
        {
          if (gestures[i] is KeyGesture)
          {
            if (keyGesture == null)
            {
              keyGesture = (KeyGesture)gestures[i];
            }
            else
            {
              // A second KeyGesture makes the binding ambiguous. The result is reset to null so
              // the check below throws.
              keyGesture = null;
              break;
            }
          }
        }
      }

      if (keyGesture == null) throw new ArgumentException(command.Name, "command");
            
      if (paramGetter != null)
      {
        return new CommandKeyGesture(keyGesture, command, paramGetter);
      }

      return new CommandKeyGesture(keyGesture, command, param);
    }
    #endregion

    /// <summary>
    /// Returns the owner of the first LadderElementView in the global "ISelectable" lookup, or null
    /// when none is selected. Several commands use this as their enable condition.
    /// </summary>
    public LadderElement GetSelectedLadderElement()
    {
      var result = GlobalContext.LookupManager.GlobalLookup["ISelectable"].OfType<LadderElementView>().FirstOrDefault();
      return result != null ? result.Owner : null;
    }

    #region ISelectable

    bool ISelectable.IsSelected { get; set; }

    #endregion

    #region ICopyPaste

    /// <summary>
    /// This tool never acts as a copy source. CanCopy is always false, so Copy, which throws, is
    /// not meant to be reached.
    /// </summary>
    public bool CanCopy()
    {
       return false;
    }

    /// <summary>
    /// Accepts links, nodes, ports, notes and library element references, but only when a diagram
    /// is attached and the default editing mode is current.
    /// </summary>
    public bool CanPaste(RALROVO.Core.Persistence.Serialization.IRalrovoSerializable o)
    {
      if (DiagramComponent == null) return false;

      if (!EditingModes.Default.IsCurrent()) return false;

      return o is FbdLink || o is FbdNode || o is FbdPort || o is FbdNote || o is LibraryElementReference;
    }

    public IRalrovoSerializable Copy()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Called once for each pasted object. The acted node and link lists live in the command
    /// workspace, so all calls of one paste add to the same lists that the Paste finalizer reads.
    /// </summary>
    public void Paste(IRalrovoSerializable o)
    {
      if (DiagramComponent == null) return;

      CommandContext cc = CommandContext.Current;
      Graph graph = DiagramComponent.GetValue<Graph>(Graph.GraphProperty);

      DependencyObject gno = null;

      Vector mousePos = (Vector)Environment.DiagramMousePosition;
      var nodesActed = (List<ILogicalNodeModel>)cc.Workspace.GetCreate("actedNodes", () => new List<ILogicalNodeModel>());
      var linksActed = (List<ILogicalLinkModel>)cc.Workspace.GetCreate("actedLinks", () => new List<ILogicalLinkModel>());

      object topLeft = null;
      cc.Workspace.TryGetValue("copy_top_left", out topLeft);
      PersistentVector pTopLeft = (PersistentVector)topLeft ?? new PersistentVector();

      // Offset from the copied block's top-left corner to the mouse. With the mouse at (300,200)
      // and the top-left at (100,50), delta is (200,150) and is applied to every pasted object. A
      // missing top-left counts as the origin.
      Vector delta = mousePos - (Vector)pTopLeft;

      LibraryElementReference le = o as LibraryElementReference;
      if (le != null)
      {
        // A resolved library reference is turned into a new node. An unresolved one matches none
        // of the type branches below and adds nothing.
        if (le.IsResolved)
        {
          o = FbdNode.CreateFrom(le);
        }
      }

      if (FbdEditorProperties.Ladder.Get(o) != LadderType.None)
      {
        // A ladder-bound object gets its slot recomputed from its translated position, so it lands
        // in the ladder slot under the paste point.
        int slot = (delta + FbdEditorProperties.Translation.Get(o)).GetSlotFromPosition();
        FbdEditorProperties.LadderOrder.Set(o, slot);
      }

      if (o is FbdNode)
      {
        graph.UnderlayGraph.Nodes.Add((ILogicalNodeModel) o);
        gno = graph.GetViewFor((ILogicalNodeModel) o);

        FbdNode node = (FbdNode)o;

        if (node.GetIsCall())
        {
          string name;
          Guid guid;
          // A GUID name identifier is replaced by a name suggested from the call. Otherwise a
          // trailing numeric suffix is stripped, so "Timer_3" becomes "Timer" while "Timer" stays
          // as it is. The base name then gets a suffix that does not collide with any other node
          // in the graph.
          if (Guid.TryParse(node.NameIdentifier.Value, out guid))
          {
            name = SolutionRules.SuggestNameFrom(node.Call);
          }
          else
          {
            name = node.NameIdentifier.Value;
            if (Regex.IsMatch(name, @"^\w+_\d+$"))
            {
              name = name.Substring(0, name.LastIndexOf('_'));
            }
          }

          node.NameIdentifier = SolutionRules.DetermineNonCollidingNewName(name, 
            ((FbdGraph)node.Graph).Nodes.Where(n => n != node).Select(n => n.NameIdentifier.Value).ToArray())
              .AsIdentifier(true);

          // Adds the called block's module to the project's references when it comes from another
          // module. The property is written only when the distinct list's length differs from the
          // current one.
          ModuleReference[] modules = CompilationProperties.ModuleReferencesProperty.Get(((FbdGraph)node.Graph).ParentProject);
          List<ModuleReference> resultMods = modules.ToList();
          if (((FbdGraph)node.Graph).ParentProject.Get(CompilationProperties.ModuleNameProperty) != node.Call.GetModuleName())
          {
            resultMods.Add(new ModuleReference() { ModuleRef = node.Call.GetModuleName() });
          }
          ModuleReference[] resultModules = resultMods.Distinct().ToArray();
          if (resultModules.Length != modules.Length)
          {
            CompilationProperties.ModuleReferencesProperty.Set(((FbdGraph)node.Graph).ParentProject, resultModules);
          }
        }

        nodesActed.Add(node);
      }
      else if (o is FbdLink)
      {
        // Link control points are shifted by the same delta as the nodes, so the pasted link keeps
        // its shape relative to them.
        IEnumerable<Point> pts = FbdEditorProperties.LinkControlPoints.Get(o);
        if (pts != null)
        {
          Point[] mpts = pts.ToArray();
          for (int i = 0; i < mpts.Length; i++)
          {
            mpts[i] += delta;
          }

          FbdEditorProperties.LinkControlPoints.Set(o, mpts);
        }

        graph.UnderlayGraph.Links.Add((ILogicalLinkModel)o);
        gno = graph.GetViewFor((ILogicalLinkModel) o);

        linksActed.Add((FbdLink)o);
      }
      else if (o is FbdPort)
      {
        // Pasted ports get a view but are not recorded in the acted lists, so the Paste finalizer
        // neither tweaks nor selects them.
        graph.UnderlayGraph.Ports.Add((ILogicalPortModel)o);
        gno = graph.GetViewFor((ILogicalPortModel) o);
      }
      else if (o is FbdNote)
      {
        (graph.UnderlayGraph as FbdGraph).Notes.Add(o as FbdNote);
        gno = graph.GetViewFor(o);
      }

      // Any created view is moved by the paste offset and then by its own position correction.
      if (gno != null)
      {
        TransformationsHelper.TranslationAdd(gno, delta, TransformationsHelper.CoordinatesFrameType.Global);
        TransformationsHelper.TranslationAdd(gno, gno.GetPositionCorrection(), TransformationsHelper.CoordinatesFrameType.Global);
      }
    }

    #endregion

    #region IDeletable

    /// <summary>
    /// True only when a diagram is attached, the default editing mode is current, something is
    /// selected and a delete action can be resolved.
    /// </summary>
    public bool CanDelete()
    {
      if (DiagramComponent == null) return false;

      if (!EditingModes.Default.IsCurrent()) return false;

      if (DiagramComponent.LogicalSelection.Count > 0 && 
        ActionsResolver.ResolveAction<IDeleteAction>(DiagramComponent) != null)
      {
        return true;
      }

      return false;
    }

    public void Delete()
    {
      if (DiagramComponent == null) return;

      if (DiagramComponent.LogicalSelection.Count > 0)
      {
        IDeleteAction deleteAction = ActionsResolver.ResolveAction<IDeleteAction>(DiagramComponent);
        ISelectAction selectAction = ActionsResolver.ResolveAction<ISelectAction>(DiagramComponent);

        // The selection is copied before it is cleared. Clearing changes LogicalSelection, and the
        // copy keeps the list of elements to remove.
        List<DependencyObject> elementsToDelete = new List<DependencyObject>(DiagramComponent.LogicalSelection);

        if (selectAction != null)
        {
          selectAction.StartAction(DiagramComponent);
          selectAction.Clear(DiagramComponent);
          selectAction.EndAction(DiagramComponent);
        }

        // Iterates over a snapshot, because links are appended to elementsToDelete inside the
        // loop, and appending to a List while enumerating it throws.
        foreach (GraphicalNode node in elementsToDelete.OfType<GraphicalNode>().ToArray())
        {
          Graph g = node.ParentGraph;

          // Every link attached to a deleted node is deleted with it, so no link is left pointing
          // at a removed node.
          foreach (ILogicalLinkModel link in g.UnderlayGraph.Links)
          {
            GraphicalLink gl = g.GetViewFor(link);
            if (gl.FromNode != node && gl.ToNode != node) continue;

            elementsToDelete.Add(gl);
          }
        }

        if (deleteAction != null)
        {
          deleteAction.StartAction(DiagramComponent);
          deleteAction.Delete(DiagramComponent, elementsToDelete);
          deleteAction.EndAction(DiagramComponent);
        }

        // Refreshes the handles so none remain on deleted elements.
        UpdateCurrentSetHandles();
      }
    }

    #endregion
  }
}

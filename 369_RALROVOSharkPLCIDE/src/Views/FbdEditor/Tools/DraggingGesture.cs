namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using RALROVO.Diagrams.Wpf;
    using RALROVO.Diagrams.Wpf.Tools;
    using RALROVO.Diagrams.Wpf.HandlesBase;
    using RALROVO.Diagrams.Wpf.Event;
    using RALROVO.Diagrams.Wpf.ActionsBase;
    using RALROVO.Diagrams.Graphs.Wpf;
    using RALROVO.Diagrams.Graphs.Wpf.ActionsBase;
    using static RALROVO.Diagrams.Wpf.Selection;
    using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

    /// <summary>
    /// Represents gesture for dragging something.
    /// </summary>
    public class DraggingGesture : GestureToolBase
    {
        /// <summary>
        /// The predicate picks which of the objects under the mouse becomes the new selection when
        /// the drag starts outside the current selection.
        /// </summary>
        public DraggingGesture(Func<System.Object, Boolean> selectionPredicate)
        {
            HandleEvents = false;
            CaptureInputAfterStart = true;
            m_SelectionPredicate = selectionPredicate;
        }

        #region Monitoring actions

        /// <summary>
        /// Tests mouse down event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (TestingPhase)
                {
                    // Both the select and the move actions must resolve before a press counts; if
                    // either is missing the press is ignored.
                    m_ActualSelectAction = ActionsResolver.ResolveActionInterface(typeof(ISelectAction), DiagramComponent) as ISelectAction;
                    m_ActualMoveAction = ActionsResolver.ResolveActionInterface(typeof(IMoveAction), DiagramComponent.LogicalSelection) as IMoveAction;
                    if (m_ActualSelectAction != null && m_ActualMoveAction != null)
                    {
                        m_Pressed = true;
                        return;
                    }
                }
                else m_Pressed = false;
            }
        }

        /// <summary>
        /// Tests mouse move event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseMove(MouseEventArgs e)
        {
            if (TestingPhase)
            {
                // Starting needs a prior left press and at least one picked object that is neither
                // a Ladder nor a LadderElement; the press flag is cleared after every move while
                // testing.
                if (m_Pressed)
                    if (Environment.TreePickedObjects.Where(o => !(o is Ladder) && !(o is LadderElement)).Count() > 0)
                        if (m_ActualSelectAction != null && !m_ActualSelectAction.IsStarted)
                            CanStart = true;

                m_Pressed = false;
                return;
            }

            if (StartingPhase)
            {
                // When the press is outside the selection, or the only selected element is a
                // LadderElement, the selection is replaced first by the picked object the
                // predicate accepts, or emptied if none matches.
                if (!Environment.IsOverSelection || (DiagramComponent.SelectedElements.Count == 1 && DiagramComponent.SelectedElements[0] is LadderElement))
                {
                    var __o = Environment.TreePickedObjects.OfType<DependencyObject>().Where(x => m_SelectionPredicate(x)).FirstOrDefault();
                    var selection = __o != null ? new List<DependencyObject> { __o } : new List<DependencyObject>();

                    // A move already in progress is left alone so it is not started twice.
                    if (m_ActualMoveAction.IsStarted)
                        return;

                    // Start, clear, set and end run in this order so the replacement forms one
                    // select action.
                    m_ActualSelectAction.StartAction(DiagramComponent);
                    m_ActualSelectAction.Clear(DiagramComponent);
                    m_ActualSelectAction.DoSelect(DiagramComponent, selection, SelectedSetOperationKind.Set, SelectType.Element);
                    m_ActualSelectAction.EndAction(DiagramComponent);
                }

                if (m_ActualMoveAction.IsStarted)
                    return;

                m_ActualMoveAction.StartAction(DiagramComponent.LogicalSelection);
                // The start point is kept in diagram tree coordinates so each later move sends
                // only the offset since the previous event.
                m_LastMousePos = e.GetPosition(DiagramTree);
                m_Pressed = false;
            }
            else if (PerformingPhase)
            {
                if (DiagramComponent.LogicalSelection.Count > 0)
                {
                    // Zero-length offsets are skipped; for example, the mouse going from (10, 10)
                    // to (14, 13) moves the selection by (4, 3).
                    Vector offs = e.GetPosition(DiagramTree) - m_LastMousePos;
                    if (offs.Length > 0)
                        m_ActualMoveAction.Move(DiagramComponent.LogicalSelection, offs, TransformationsHelper.CoordinatesFrameType.Diagram);
                }
                else
                {
                    // If the selection became empty during the drag, the move is ended and the
                    // gesture stops.
                    m_ActualMoveAction.EndAction(DiagramComponent.LogicalSelection);
                    HasStopped = true;
                }

                m_LastMousePos = e.GetPosition(DiagramTree);
                m_Pressed = false;
            }
        }

        /// <summary>
        /// Tests mouse up event to decide whether an associated action should be finished.
        /// If action can be finished, action argument should be set to this action. If action is finihed gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (PerformingPhase)
                {
                    m_ActualMoveAction.EndAction(DiagramComponent.LogicalSelection);
                    HasStopped = true;
                }
                m_Pressed = false;
            }
        }

        /// <summary>
        /// Tests any event to decide whether an associated action should be started.
        /// If action can be started, action argument should be set to this action. If action is started gesture should remain in this mode. If this gesture successfuly
        /// leaves this mode, gesture should call OnModeLeft, otherwise it should call OnReset.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        public override void OnGeneralInput(RoutedEventArgs e)
        {
            if (e.RoutedEvent == Mouse.MouseEnterEvent)
            {
                // Mouse entry while the gesture is not testing stops the drag.
                if (!TestingPhase)
                {
                    m_Pressed = false;
                    HasStopped = true;
                }
            }
        }

        /// <summary>
        /// Called if action calls OnReset method.
        /// </summary>
        public override void OnReset()
        {
            // Any move still running is ended on reset so it does not stay open.
            if (m_ActualMoveAction != null && m_ActualMoveAction.IsStarted)
                m_ActualMoveAction.EndAction(DiagramComponent.LogicalSelection);
            m_Pressed = false;

            base.OnReset();
        }

        IMoveAction m_ActualMoveAction;
        ISelectAction m_ActualSelectAction;
        Point m_LastMousePos;
        Boolean m_Pressed;
        Func<System.Object, Boolean> m_SelectionPredicate;

        #endregion Monitoring actions
    }
}

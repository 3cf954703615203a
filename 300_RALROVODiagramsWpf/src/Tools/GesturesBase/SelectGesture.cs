/*
 * Applies a selection on mouse release, taken either from a running rubber band or from the object
 * under the cursor. A release in the testing phase resolves the select action, and optionally the
 * rubber-band action, and allows the start. In the starting phase it opens the select action,
 * picks the set operation from the modifier keys, selects, closes the action and stops.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.Utilities;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
  public class SelectGesture : GestureToolBase
  {
    public SelectGesture()
    {
    }

    #region Actual Actions and parameters used by the selection commands

    private IRubberBandAction m_CurrentRuberBandAction;
    private ISelectAction m_CurrentSelectAction;
    private Selection.SelectedSetOperationKind m_kind;

    private Selection.SelectType m_type;
    #endregion

    public override void OnMouseUp(MouseButtonEventArgs e)
    {
      if (TestingPhase)
      {
        m_CurrentSelectAction =
          ActionsResolver.ResolveActionInterface(typeof (ISelectAction), DiagramComponent) as ISelectAction;
        if (m_CurrentSelectAction != null)
        {
          m_CurrentRuberBandAction =
            ActionsResolver.ResolveActionInterface(typeof (IRubberBandAction), DiagramComponent) as IRubberBandAction;
          CanStart = true;
        }
      }
      else if (StartingPhase)
      {
        m_CurrentSelectAction.StartAction(DiagramComponent);
        // depending on the type of selection determine the following
        // especially if an actual object was hit
        bool onSelection = false;
        // Shift adds and Control toggles, and neither clears the existing selection. With no
        // modifier the selection is cleared, unless the pointer is directly over it; in that case
        // onSelection is set instead.
        if (Environment.IsShiftModifier)
        {
          m_kind = Selection.SelectedSetOperationKind.Add;
        }
        else if (Environment.IsControlModifier)
        {
          m_kind = Selection.SelectedSetOperationKind.Toggle;
        }
        else
        {
          if (!Environment.IsDirectlyOverSelection)
          {
            m_CurrentSelectAction.Clear(DiagramComponent);
          }
          else
          {
            onSelection = true;
          }
        }

        m_type = Selection.SelectType.AddElementsOnly;
        // The band's extent is used only while the rubber-band action reports it started.
        // Otherwise the first tree-picked object is selected, or, on a plain click over the
        // current selection, SwitchNextSet is called instead of selecting.
        if (m_CurrentRuberBandAction != null && m_CurrentRuberBandAction.IsStartedFor(DiagramComponent))
        {
          // apply rubberband
          m_CurrentSelectAction.DoSelect(DiagramComponent, m_CurrentRuberBandAction.RubberBandExtent, m_kind, m_type);
        }
        else
        {
          if (!onSelection)
          {
            if (Environment.TreePickedObjects.Count > 0)
            {
              var firstShape = Environment.TreePickedObjects[0];
              // apply point selection
              m_CurrentSelectAction.DoSelect(DiagramComponent, firstShape, m_kind, m_type);
            }
          }
          else
          {
            DiagramComponent.DiagramInteraction.SwitchNextSet();
          }
        }
        m_CurrentSelectAction.EndAction(DiagramComponent);
        HasStopped = true;
      }
    }
  }
}

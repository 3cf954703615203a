/*
 * Turns a drag over empty diagram space into a rubber-band selection. A left press arms the
 * gesture only when both a rubber-band action and a select action resolve. The first move with the
 * left button alone held allows the gesture to start, later moves stretch the band, and the left
 * release runs the inner select gesture before ending the band.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RALROVO.Diagrams.Wpf.ActionsBase;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
  public class RubberBandGesture : GestureToolBase
  {
    public RubberBandGesture()
    {
      m_selectGest = new SelectGesture();
    }

    /// <summary>
    /// The gesture passed here is run through its test, start and reset steps on each left release
    /// that ends a band, so it decides how the band becomes a selection.
    /// </summary>
    public RubberBandGesture(IGestureTool selectGesture)
    {
      m_selectGest = selectGesture;
    }

    private bool m_pressed;
    private IGestureTool m_selectGest;

    private IRubberBandAction m_ActualRubberBand;
    private ISelectAction m_ActualSelectAction;

    private Point m_LastMousePos;

    public override void OnMouseDown(MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        if (TestingPhase)
        {
          // can only happen if nothing is hit testable, it has not to be picked just not intercetepd
          bool noTreePick = (Environment.TreePickedObjects.Count == 0);

          m_ActualRubberBand =
            ActionsResolver.ResolveActionInterface(typeof (IRubberBandAction), DiagramComponent) as IRubberBandAction;
          m_ActualSelectAction =
            ActionsResolver.ResolveActionInterface(typeof (ISelectAction), DiagramComponent) as ISelectAction;


          if (m_ActualRubberBand != null && m_ActualSelectAction != null && noTreePick)
          {
            m_pressed = true;
          }
        }
      }
    }

    public override void OnMouseMove(MouseEventArgs e)
    {
      if (StartingPhase)
      {
        m_ActualRubberBand.StartAction(DiagramComponent);
        m_LastMousePos = e.GetPosition(DiagramTree);
      }
      else if (PerformingPhase)
      {
        m_ActualRubberBand.DoRubberBand(DiagramComponent, e.GetPosition(DiagramTree));
      }
      else if ((TestingPhase) && m_pressed)
      {
        if ((e.LeftButton == MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed))
        {
          CanStart = true;
          ;
        }
        // Cleared whether or not CanStart was set, so only the first move after the press decides;
        // holding the right button at that moment cancels the drag.
        m_pressed = false;
      }
    }

    public override void OnMouseUp(MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
      {
        if (PerformingPhase)
        {
          // Selection runs while the band is still started, because SelectGesture uses the band's
          // extent only if it reports IsStartedFor. Ending the band first would turn the release
          // into a point selection.
          m_selectGest.Environment = Environment;
          m_selectGest.TestEvent(e);
          if (m_selectGest.CanStart)
          {
            m_selectGest.Start(e);
          }
          m_selectGest.Reset();
          m_ActualRubberBand.EndAction(DiagramComponent);
          HasStopped = true;
        }
        m_pressed = false;
      }
    }

    public override void OnReset()
    {
      if ((m_ActualRubberBand != null) && (m_ActualRubberBand.IsStarted))
      {
        m_ActualRubberBand.EndAction(DiagramComponent);
      }
      base.OnReset();
    }
  }
}

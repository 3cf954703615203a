/*
 * Zooms the diagram by one step for each Control+wheel event, centered on the cursor. The testing
 * phase checks for Control and resolves an IZoomAction. The starting phase opens the action,
 * zooms, closes it and stops at once.
 */
using System.Windows;
using System.Windows.Input;
using RALROVO.Diagrams.Wpf.ActionsBase;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
  public class ZoomRollGesture : GestureToolBase
  {
    public ZoomRollGesture()
    {
    }

    private IZoomAction m_CurrentZoomAction;

    public override void OnMouseWheel(MouseWheelEventArgs e)
    {
      if (TestingPhase)
      {
        if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)
        {
          m_CurrentZoomAction =
            ActionsResolver.ResolveActionInterface(typeof (IZoomAction), DiagramComponent) as IZoomAction;
          if (m_CurrentZoomAction != null)
          {
            CanStart = true;
          }
        }
      }
      else if (StartingPhase)
      {
        // perform the ZoomRoll:
        m_CurrentZoomAction.StartAction(DiagramComponent);
        Point ZoomCenter = e.GetPosition(DiagramComponent);
        // 4/3 and 0.75 are inverses, so one step in and one step out return to the same scale. A
        // delta of zero counts as zooming out.
        if (e.Delta > 0)
        {
          m_CurrentZoomAction.ZoomByFactor(DiagramComponent, 4.0f / 3.0f, ZoomCenter);
        }
        else
        {
          m_CurrentZoomAction.ZoomByFactor(DiagramComponent, 0.75, ZoomCenter);
        }
        m_CurrentZoomAction.EndAction(DiagramComponent);
        HasStopped = true;
      }
    }

    /// <summary>
    /// Ends an action left started by an interrupted zoom, then clears it and resets the base.
    /// </summary>
    public override void OnReset()
    {
      if (m_CurrentZoomAction != null && m_CurrentZoomAction.IsStartedFor(DiagramComponent))
      {
        m_CurrentZoomAction.EndAction(DiagramComponent);
      }
      m_CurrentZoomAction = null;
      base.OnReset();
    }
  }
}

/*
 * Resizes the current selection by dragging one of eight directional handles; a ninth, custom
 * handle stays hidden except during a drag. Each handle scales against the opposite side or
 * corner. When a drag starts, both the custom transform and the ISelectionScaleAction get that
 * opposite anchor; every move passes the mouse delta on the handle's axes; the end restores the
 * regular handles and closes the action. Handles are built once and offered only while the
 * selection is non-empty, and they share one binding whose converter draws them normal or
 * highlighted.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Templates;
using RALROVO.Diagrams.Wpf.Utilities;

namespace RALROVO.Diagrams.Wpf.Tools.GesturesBase
{
  public class ScaleGesture : SelectionGestureBase, IHandleProvider
  {
    public ScaleGesture()
    {
      // The list must exist before CreateHandles fills it.
      m_Handles = new List<HandleBase>();
      CreateHandles();
    }

    /// <summary>
    /// set only if the customtransform is used
    /// </summary>
    private Transform m_CustomTransform = Transform.Identity;

    /// <summary>
    /// Recomputed only in the starting phase and cached in m_CustomTransform, so calls during the
    /// drag return the transform fixed at start. Each directional handle is paired with its
    /// opposite, for example NE with SW. The custom handle, any other kind, or no current handle
    /// falls back to the base transform.
    /// </summary>
    protected override Transform ComputeCustomTransform(HandleBase hnd)
    {
      if (StartingPhase)
      {
        if (CurrentHandle != null)
        {
          switch (GetLocationKind(CurrentHandle))
          {
            case CenteredLocationKind.N:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.S, true);
              break;
            case CenteredLocationKind.S:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.N, true);
              break;
            case CenteredLocationKind.W:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.E, true);
              break;
            case CenteredLocationKind.E:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.W, true);
              break;
            case CenteredLocationKind.NE:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.SW, true);
              break;
            case CenteredLocationKind.NW:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.SE, true);
              break;
            case CenteredLocationKind.SE:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.NW, true);
              break;
            case CenteredLocationKind.SW:
              m_CustomTransform = ComputeTransform(hnd, CenteredLocationKind.NE, true);
              break;
            default:
              m_CustomTransform = base.ComputeCustomTransform(hnd);
              break;
          }
        }
        else
        {
          m_CustomTransform = base.ComputeCustomTransform(hnd);
        }
      }
      return m_CustomTransform;
    }

    /// <summary>
    /// Builds a 10 by 10 handle whose normal and highlighted drawings are resource references. Its
    /// stroke and fill follow its own Highlight through the shared binding bnd, so bnd must be
    /// assigned before this is called.
    /// </summary>
    private HandleBase CreateHandle(CenteredLocationKind loc, string geomId, string geomIdH)
    {
      HandleBase h = new HandleBase();
      h.Size = new Size(10, 10);
      h.SetResourceReference(HandleBase.HighlightDrawingProperty, geomIdH);
      h.SetResourceReference(HandleBase.DrawingProperty, geomId);
      SetLocationKind(h, loc);
      BindingOperations.SetBinding(h, GeometryHandle.StrokeProperty, bnd);
      BindingOperations.SetBinding(h, GeometryHandle.FillProperty, bnd);
      return h;
    }

    /// <summary>
    /// During the drag only the custom handle is visible. The scale action is started with the
    /// anchor opposite the grabbed handle; for the custom handle it is resolved but not started.
    /// </summary>
    protected override void StartAction(MouseEventArgs e)
    {
      UpdateHandles();
      foreach (var handleBase in GetHandles())
      {
        // prevent other handles than custom ones from being visible
        if (GetLocationKind(handleBase) == CenteredLocationKind.Custom)
        {
          handleBase.HandleVisibility = true;
        }
        else
        {
          handleBase.HandleVisibility = false;
        }
      }

      // The direct cast throws if the resolver returns an object that does not implement
      // ISelectionScaleAction; a null result leaves the gesture without an action.
      m_ScaleAction = (ISelectionScaleAction)ActionsResolver.ResolveActionInterface(typeof (ISelectionScaleAction), LogicalSelection);
      if (m_ScaleAction != null)
      {
        switch (GetLocationKind(CurrentHandle))
        {
          case CenteredLocationKind.Custom:
            // there should be a forwarding gesture for such a case
            break;
          case CenteredLocationKind.N:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.S);
            break;
          case CenteredLocationKind.S:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.N);
            break;
          case CenteredLocationKind.W:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.E);
            break;
          case CenteredLocationKind.E:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.W);
            break;
          case CenteredLocationKind.NE:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.SW);
            break;
          case CenteredLocationKind.NW:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.SE);
            break;
          case CenteredLocationKind.SE:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.NW);
            break;
          case CenteredLocationKind.SW:
            m_ScaleAction.StartAction(LogicalSelection, CenteredLocationKind.NE);
            break;
        }
      }
      // This start point, taken relative to the diagram tree, is the reference for the first delta
      // in DoAction.
      m_LastInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
    }

    private Point m_LastInputPoint;

    /// <summary>
    /// Passes the movement since the last event, not since the start, masked to the handle's axes.
    /// Example: with the last point at (100, 50) and the mouse now at (110, 45), N or S sends (0,
    /// -5), E or W sends (10, 0), and any corner sends (10, -5). The custom handle sends nothing.
    /// </summary>
    protected override void DoAction(MouseEventArgs e)
    {
      if (m_ScaleAction != null)
      {
        Vector vDelta = e.GetPosition(DiagramComponent.DiagramTree) - m_LastInputPoint;

        switch (GetLocationKind(CurrentHandle))
        {
          case CenteredLocationKind.N:
            m_ScaleAction.Scale(LogicalSelection, new Vector(0, vDelta.Y));
            break;
          case CenteredLocationKind.S:
            m_ScaleAction.Scale(LogicalSelection, new Vector(0, vDelta.Y));
            break;
          case CenteredLocationKind.W:
            m_ScaleAction.Scale(LogicalSelection, new Vector(vDelta.X, 0));
            break;
          case CenteredLocationKind.E:
            m_ScaleAction.Scale(LogicalSelection, new Vector(vDelta.X, 0));
            break;
          case CenteredLocationKind.NE:
            m_ScaleAction.Scale(LogicalSelection, new Vector(vDelta.X, vDelta.Y));
            break;
          case CenteredLocationKind.NW:
            m_ScaleAction.Scale(LogicalSelection, new Vector(vDelta.X, vDelta.Y));
            break;
          case CenteredLocationKind.SE:
            m_ScaleAction.Scale(LogicalSelection, new Vector(vDelta.X, vDelta.Y));
            break;
          case CenteredLocationKind.SW:
            m_ScaleAction.Scale(LogicalSelection, new Vector(vDelta.X, vDelta.Y));
            break;
        }

        // Moving the reference point after each event makes successive deltas add up to the whole
        // drag.
        m_LastInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
      }
    }

    /// <summary>
    /// Reverses the visibility switch made in StartAction. The scale action is ended only if it
    /// reports being started for LogicalSelection, since the custom-handle case never starts it.
    /// </summary>
    protected override void EndAction(MouseEventArgs e)
    {
      foreach (var handleBase in GetHandles())
      {
        // show the regular handles again and hide the custom one
        if (GetLocationKind(handleBase) == CenteredLocationKind.Custom)
        {
          handleBase.HandleVisibility = false;
        }
        else
        {
          handleBase.HandleVisibility = true;
        }
      }

      if (m_ScaleAction != null)
      {
        if (m_ScaleAction.IsStartedFor(LogicalSelection))
        {
          m_ScaleAction.EndAction(LogicalSelection);
        }
        m_ScaleAction = null;
      }
      m_ScaleAction = null;
    }

    /// <summary>
    /// The base resets first; then a scale action still started for the selection is ended and
    /// dropped.
    /// </summary>
    public override void OnReset()
    {
      base.OnReset();
      if (m_ScaleAction != null && m_ScaleAction.IsStartedFor(LogicalSelection))
      {
        m_ScaleAction.EndAction(LogicalSelection);
        m_ScaleAction = null;
      }
    }

    #region IHandleProvider Members

    private IList<HandleBase> m_Handles;
    private Binding bnd;
    private ISelectionScaleAction m_ScaleAction;

    /// <summary>
    /// Yields nothing while LogicalSelection is empty, custom handle included; otherwise it yields
    /// all nine handles in creation order.
    /// </summary>
    public override IEnumerable<HandleBase> GetHandles()
    {
      if (LogicalSelection.Count > 0)
      {
        foreach (var handleBase in m_Handles)
        {
          yield return handleBase;
        }
      }
    }

    public override bool HasChangedHandles
    {
      // Always throws NotSupportedException, so callers must not query it for this gesture.
      get { throw new NotSupportedException(); }
    }

    #endregion

    /// <summary>
    /// One binding object serves every handle and both its Stroke and Fill. It reads the handle's
    /// own Highlight property one way and lets the converter choose a pen or a brush by target
    /// type. Handles are added as N, NE, NW, E, W, S, SE, SW, then the custom one, which uses the
    /// center drawing for both states and starts hidden.
    /// </summary>
    private void CreateHandles()
    {
      bnd = new Binding();
      bnd.RelativeSource = RelativeSource.Self;
      bnd.Path = new PropertyPath(HandleBase.HighlightProperty);
      bnd.Mode = BindingMode.OneWay;
      bnd.Converter = new HighlightToStrokeConverter();
      m_Handles.Add(CreateHandle(CenteredLocationKind.N, GeometryHandlesResourceHelper.ArrowNKey,
                                 GeometryHandlesResourceHelper.ArrowNGrayedKey));
      m_Handles.Add(CreateHandle(CenteredLocationKind.NE, GeometryHandlesResourceHelper.ArrowNEKey,
                                 GeometryHandlesResourceHelper.ArrowNEGrayedKey));
      m_Handles.Add(CreateHandle(CenteredLocationKind.NW, GeometryHandlesResourceHelper.ArrowNWKey,
                                 GeometryHandlesResourceHelper.ArrowNWGrayedKey));
      m_Handles.Add(CreateHandle(CenteredLocationKind.E, GeometryHandlesResourceHelper.ArrowEKey,
                                 GeometryHandlesResourceHelper.ArrowEGrayedKey));
      m_Handles.Add(CreateHandle(CenteredLocationKind.W, GeometryHandlesResourceHelper.ArrowWKey,
                                 GeometryHandlesResourceHelper.ArrowWGrayedKey));
      m_Handles.Add(CreateHandle(CenteredLocationKind.S, GeometryHandlesResourceHelper.ArrowSKey,
                                 GeometryHandlesResourceHelper.ArrowSGrayedKey));
      m_Handles.Add(CreateHandle(CenteredLocationKind.SE, GeometryHandlesResourceHelper.ArrowSEKey,
                                 GeometryHandlesResourceHelper.ArrowSEGrayedKey));
      m_Handles.Add(CreateHandle(CenteredLocationKind.SW, GeometryHandlesResourceHelper.ArrowSWKey,
                                 GeometryHandlesResourceHelper.ArrowSWGrayedKey));
      HandleBase cu = CreateHandle(CenteredLocationKind.Custom, GeometryHandlesResourceHelper.CenterKey, GeometryHandlesResourceHelper.CenterKey);
      cu.HandleVisibility = false;
      m_Handles.Add(cu);
    }

    /// <summary>
    /// Maps a bool Highlight to shared drawing resources; a value that is not a bool makes the cast
    /// throw.
    /// </summary>
    private class HighlightToStrokeConverter : IValueConverter
    {
      /// <summary>
      /// The highlighted pen is 2 units wide and the normal pen 1. Both are frozen in the
      /// constructor and handed out as the same instances to every handle.
      /// </summary>
      private Pen hPen = new Pen(Brushes.YellowGreen, 2);
      private Pen Pen = new Pen(Brushes.Black, 1);

      /// <summary>
      /// Both fill brushes have alpha 128, so handle fills are half transparent.
      /// </summary>
      private Brush hBrush = new SolidColorBrush(Color.FromArgb(128, 0, 196, 196));
      private Brush Brush = new SolidColorBrush(Color.FromArgb(128, 0, 240, 240));

      public HighlightToStrokeConverter()
      {
        hPen.Freeze();
        Pen.Freeze();
      }

      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        // A Pen target gets a pen and any other target type gets a brush; true picks the
        // highlighted variant.
        if (targetType == typeof(Pen))
        {
          if ((bool)value)
          {
            return hPen;
          }
          else
          {
            return Pen;
          }
        }
        else
        {
          if ((bool)value)
          {
            return hBrush;
          }
          else
          {
            return Brush;
          }
        }
      }

      /// <summary>
      /// The converter serves only the one-way binding bnd, so converting back is not needed.
      /// </summary>
      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotSupportedException();
      }
      #endregion
    }
  }
}

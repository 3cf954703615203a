/*
 * Draws one 80×20 slot of a ladder rail, with hover and selection feedback, and reports which slot
 * its current global position corresponds to. The highlight pen and selection fill are shared
 * static frozen resources, created lazily on first use. Its data context comes from the view
 * factory for this element.
 */
using System;

using System.Windows.Media;
using System.Windows.Input;
using System.Threading;

using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.VisualStates;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Behavior;

using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor
{
  public class LadderElement : DiagramElementBase
  {
    private bool m_IsMouseEntered;
    private static Pen m_HighlightPen;
    private static SolidColorBrush m_SelectedBackgroundBrush;

    /// <summary>
    /// `CompareExchange(ref x, null, null)` is an atomic read. The second `CompareExchange`
    /// publishes the new pen only if the field is still null, so concurrent first callers all end
    /// up returning one instance. Freezing makes it shareable across threads.
    /// </summary>
    private static Pen HighlightPen
    {
      get
      {
        if (Interlocked.CompareExchange(ref m_HighlightPen, null, null) == null)
        {
          var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFAA00"));
          brush.Freeze();

          var pen =
            new Pen()
            {
              Thickness = 1,
              Brush = brush,
              DashStyle = DashStyles.Solid
            };

          pen.Freeze();

          Interlocked.CompareExchange(ref m_HighlightPen, pen, null);
        }
        return m_HighlightPen;
      }
    }

    /// <summary>
    /// Uses the same lazy, atomic publish pattern as `HighlightPen`.
    /// </summary>
    private static SolidColorBrush SelectedBackgroundBrush
    {
      get
      {
        if (Interlocked.CompareExchange(ref m_SelectedBackgroundBrush, null, null) == null)
        {
          var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#44FFAA00"));
          brush.Freeze();

          Interlocked.CompareExchange(ref m_SelectedBackgroundBrush, brush, null);
        }
        return m_SelectedBackgroundBrush;
      }
    }

    public bool IsSelected
    {
      get { return DiagramComponent.GetSelected(this); }
    }

    public LadderType Type { get; private set; }

    public LadderElement(FbdEditorViewFactory vf, LadderType type)
    {
      Type = type;
      ClipToBounds = true;

      Width = 80;
      Height = 20;

      DataContext = vf.GetAbstractViewFor(this);
    }

    public override bool IsIntendedTopElement
    {
      get { return false; }
    }

    public sealed override HostingTarget AllowedHostingTarget
    {
      get { return HostingTarget.ForeignParent; }
    }

    public int Slot
    {
      // The slot is recomputed from the global bounds on every read, so it follows whatever
      // translation the owning rail has applied.
      get { return TransformationsHelper.ComputeBounds(this, TransformationsHelper.CoordinatesFrameType.Global).GetSlotFromBounds(); }
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      // Overriden to change Background when mouseover
      if (e.OriginalSource is LadderElement)
      {
        (e.OriginalSource as LadderElement).Background = Brushes.Green;
        InvalidateVisual();
        m_IsMouseEntered = true;
      }
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      // Overriden to change Background when mouseover
      if (e.OriginalSource is LadderElement)
      {
        (e.OriginalSource as LadderElement).Background = Brushes.Green;
        InvalidateVisual();
        m_IsMouseEntered = false;
      }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
      // `m_IsMouseEntered` is set by the mouse handlers above, and they invalidate the visual so
      // this branch is re-evaluated.
      if (m_IsMouseEntered)  // == true, when mouse is over this object
      {
        SetResourceReference(BackgroundProperty, "FBD_LadderBackground_Hover");
        drawingContext.DrawRectangle(Background,
                                     null,
                                     new Rect(0, 0, this.ActualWidth, this.ActualHeight));


      }
      else
      {
        // A transparent fill, unlike a null brush, keeps the whole rectangle hit-testable, so
        // mouse enter/leave and selection fire anywhere inside the slot.
        drawingContext.DrawRectangle(Brushes.Transparent,
                                     null,
                                     new Rect(0, 0, this.ActualWidth, this.ActualHeight));
      }

      if (this.IsSelected)
      {
        // The figure is closed and filled, so it draws the translucent fill plus a full outline
        // with `HighlightPen`.
        var highlightGeometry = new StreamGeometry();
        using (var context = highlightGeometry.Open())
        {
          context.BeginFigure(new Point(0, 0), true, true);
          context.LineTo(new Point(0, ActualHeight), true, false);
          context.LineTo(new Point(ActualWidth, ActualHeight), true, false);
          context.LineTo(new Point(ActualWidth, 0), true, false);
        }

        // The geometry is frozen before drawing so it can be handed to the render pipeline without
        // change tracking.
        highlightGeometry.Freeze();

        drawingContext.DrawGeometry(SelectedBackgroundBrush, HighlightPen, highlightGeometry);
      }
      else
      {
        drawingContext.DrawRectangle(Brushes.Transparent,
                                     null,
                                     new Rect(0, 0, this.ActualWidth, this.ActualHeight));
      }
    }
  }
}

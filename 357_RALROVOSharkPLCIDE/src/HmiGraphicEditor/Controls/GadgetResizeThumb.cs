/*
 * Resizes the selected page gadgets from one of eight handles. Each handle maps to a set of edges.
 * On every drag delta, each gadget's moved edges are shifted, snapped to the page grid and clamped
 * between the page bounds and the gadget's minimum size. Holding Shift locks the aspect ratio,
 * taken from each gadget's size at its first delta and kept in a static table. When the gesture
 * ends, the table is cleared and every gadget's preview is committed inside one ChangeContext.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls;

//-----------------------------------------------------------------------------
/// <summary>
/// Thumb used to resize the selected page gadget from one of its 8 edges or
/// corners
/// </summary>
//-----------------------------------------------------------------------------
internal sealed class
  GadgetResizeThumb : GadgetGestureThumb
{
  //---------------------------------------------------------------------------
  /// <summary>Handle this resize thumb is bound to</summary>
  //---------------------------------------------------------------------------
  public ResizeHandle Handle
  {
    get => (ResizeHandle)GetValue(HandleProperty);
    set => SetValue(HandleProperty, value);
  }

  #region DependencyProperties

  /// <summary>
  /// The default is BottomRight, so a thumb with no Handle set resizes from that corner.
  /// </summary>
  public static readonly DependencyProperty
    HandleProperty =
    DependencyProperty.Register(
      name: nameof(Handle),
      propertyType: typeof(ResizeHandle),
      ownerType: typeof(GadgetResizeThumb),
      typeMetadata: new FrameworkPropertyMetadata(
        defaultValue: ResizeHandle.BottomRight));

  #endregion DependencyProperties

  #region Handle/Edge mapping

  //---------------------------------------------------------------------------
  /// <summary>Resize handles</summary>
  //---------------------------------------------------------------------------
  public enum
    ResizeHandle
  {
    TopLeft,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left
  }

  //---------------------------------------------------------------------------
  /// <summary>Edges a resize gesture moves (bitmask)</summary>
  //---------------------------------------------------------------------------
  [Flags]
  private enum
    Edges
  {
    /// <summary>
    /// Bit flags let a corner combine two edges; ResolveAxis treats Left and Top as the near edge
    /// of their axis and Right and Bottom as the far edge.
    /// </summary>
    None = 0,
    Left = 1 << 0,
    Right = 1 << 1,
    Top = 1 << 2,
    Bottom = 1 << 3
  }

  //---------------------------------------------------------------------------
  /// <summary>Resolves a resize handle into the edges it moves</summary>
  //---------------------------------------------------------------------------
  static Edges
  EdgesByHandle(
    ResizeHandle handle)
  {
    switch (handle)
    {
    case ResizeHandle.TopLeft:
      return Edges.Left | Edges.Top;

    case ResizeHandle.Top:
      return Edges.Top;

    case ResizeHandle.TopRight:
      return Edges.Right | Edges.Top;

    case ResizeHandle.Right:
      return Edges.Right;

    case ResizeHandle.BottomRight:
      return Edges.Right | Edges.Bottom;

    case ResizeHandle.Bottom:
      return Edges.Bottom;

    case ResizeHandle.BottomLeft:
      return Edges.Left | Edges.Bottom;

    case ResizeHandle.Left:
      return Edges.Left;

    default:
      // Values outside the enum move no edge, so without Shift the gadget's bounds are written
      // back unchanged.
      return Edges.None;
    }
  }

  #endregion Handle/Edge mapping

  //---------------------------------------------------------------------------
  protected override void
  ApplyGesture(
    IReadOnlyList<IGraphicGadgetView> items,
    Double horizontalChange,
    Double verticalChange)
  {
    Edges  edges              = EdgesByHandle(Handle);
    // The casts truncate toward zero: a change of 3.7 becomes 3, and -3.7 becomes -3.
    Int32  dx                 = (Int32)horizontalChange;
    Int32  dy                 = (Int32)verticalChange;
    // A grid size of 0 or less is raised to 1, which avoids dividing by zero in SnapWithin and
    // makes snapping a no-op; PageView is non-null here because DragStarted fills the working set
    // only after checking it.
    Int32  gridSize           = Math.Max(PageView!.GridSize, 1);
    // Shift is read on every delta, so pressing or releasing it mid-gesture switches the lock on
    // or off for the following steps.
    Boolean preserveAspectRatio =
      (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

    foreach (IGraphicGadgetView item in items)
    {
      // The first delta of a gesture records the gadget's starting size, the aspect lock uses it
      // for every following step.
      if (!GestureSourceSizes.ContainsKey(item))
        GestureSourceSizes.Add(item, (item.Width, item.Height));
      Resize(item, edges, dx, dy, gridSize, PageView.Width, PageView.Height, preserveAspectRatio);
    }
  }

  //---------------------------------------------------------------------------
  protected override void
  OnGestureCompleted(
    IReadOnlyList<IGraphicGadgetView> items)
  {
    // Cleared before committing, so the next gesture records fresh starting sizes.
    GestureSourceSizes.Clear();

    // Commit all gadgets within one change context
    using (new ChangeContext("HmiGraphicEditor-DragResize"))
    {
      foreach (IGraphicGadgetView item in items)
      {
        item.CommitPreview();
      }
    }
  }

  #region internals

  //---------------------------------------------------------------------------
  /// <summary>Gadget sizes at the start of the running resize gesture</summary>
  //---------------------------------------------------------------------------
  static readonly Dictionary<IGraphicGadgetView, (Int32 Width, Int32 Height)>
    GestureSourceSizes = new();

  //---------------------------------------------------------------------------
  static void
  Resize(
    IGraphicGadgetView gadget,
    Edges edges,
    Int32 dx,
    Int32 dy,
    Int32 gridSize,
    Int32 pageWidth,
    Int32 pageHeight,
    Boolean preserveAspectRatio)
  {
    // Bounds are read from the gadget on each delta, so every step builds on what the previous
    // step wrote.
    Int32 left   = gadget.Left;
    Int32 right  = gadget.Right;
    Int32 top    = gadget.Top;
    Int32 bottom = gadget.Bottom;

    // Left stays within 0 and right minus MinWidth, which keeps the gadget on the page and no
    // narrower than MinWidth; the other three edges are bounded the same way against the page size
    // and the minimum height.
    if ((edges & Edges.Left) != 0)
      left = SnapWithin(
        value: left + dx,
        min: 0,
        max: right - gadget.MinWidth,
        gridSize: gridSize);

    if ((edges & Edges.Right) != 0)
      right = SnapWithin(
        value: right + dx,
        min: left + gadget.MinWidth,
        max: pageWidth,
        gridSize: gridSize);

    if ((edges & Edges.Top) != 0)
      top = SnapWithin(
        value: top + dy,
        min: 0,
        max: bottom - gadget.MinHeight,
        gridSize: gridSize);

    if ((edges & Edges.Bottom) != 0)
      bottom = SnapWithin(
        value: bottom + dy,
        min: top + gadget.MinHeight,
        max: pageHeight,
        gridSize: gridSize);

    // When the locked bounds do not fit the page, the whole step is dropped and the gadget keeps
    // the bounds from the previous step.
    if (preserveAspectRatio
        && !TryLockAspect(gadget, edges, pageWidth, pageHeight, ref left, ref top, ref right, ref bottom))
    {
      return;
    }

    gadget.Left = left;
    gadget.Top = top;
    gadget.Width = right - left;
    gadget.Height = bottom - top;
  }

  //---------------------------------------------------------------------------
  /// <summary>
  /// Adjusts the resized bounds to the gadget's aspect ratio
  /// </summary>
  /// <returns>
  /// False when the aspect-locked bounds cannot fit the page, the caller then
  /// discards the step entirely rather than squashing the gadget
  /// </returns>
  //---------------------------------------------------------------------------
  static Boolean
  TryLockAspect(
    IGraphicGadgetView gadget,
    Edges edges,
    Int32 pageWidth,
    Int32 pageHeight,
    ref Int32 left,
    ref Int32 top,
    ref Int32 right,
    ref Int32 bottom)
  {
    (Int32 sourceWidth, Int32 sourceHeight) =
      GestureSourceSizes.TryGetValue(gadget, out var sourceSize)
        ? sourceSize
        : (gadget.Width, gadget.Height);

    // Without a positive source size no ratio can be formed, so the snapped bounds are used as
    // they are.
    if (sourceWidth <= 0 || sourceHeight <= 0)
      return true;

    // Example: a source of 200 x 100 gives aspect 2; a BottomRight drag to 260 x 110 differs by 60
    // in width and 10 in height, so width drives and height becomes round(260 / 2) = 130.
    Double aspect = (Double)sourceWidth / sourceHeight;
    Int32 width = right - left;
    Int32 height = bottom - top;

    Boolean isHorizontal =
      (edges & (Edges.Left | Edges.Right)) != 0;
    Boolean isVertical =
      (edges & (Edges.Top | Edges.Bottom)) != 0;

    // Follow the dominant axis, corners break ties towards width
    Boolean drivesWidth = isHorizontal && isVertical
      ? Math.Abs(width - sourceWidth) >= Math.Abs(height - sourceHeight)
      : isHorizontal;

    // Both results are at least 1, so a tiny drag never yields a zero size.
    if (drivesWidth)
      height = Math.Max(1, (Int32)Math.Round(width / aspect));
    else
      width = Math.Max(1, (Int32)Math.Round(height * aspect));

    // An axis whose edges moved keeps its fixed side; the other axis is recentred on the gadget's
    // current centre, so a Top handle that widens 100 to 140 around centre 150 gives left 80 and
    // right 220.
    ResolveAxis(edges & (Edges.Left | Edges.Right), width, center: gadget.Left + gadget.Width / 2, ref left, ref right);
    ResolveAxis(edges & (Edges.Top | Edges.Bottom), height, center: gadget.Top + gadget.Height / 2, ref top, ref bottom);

    // Only page containment is checked here; a false result makes Resize discard the step.
    return left >= 0
      && top >= 0
      && right <= pageWidth
      && bottom <= pageHeight;
  }

  //---------------------------------------------------------------------------
  /// <summary>
  /// Resolves one axis of the aspect-locked bounds from the gesture's
  /// movable edges
  /// </summary>
  //---------------------------------------------------------------------------
  static void
  ResolveAxis(
    Edges axisEdges,
    Int32 length,
    Int32 center,
    ref Int32 near,
    ref Int32 far)
  {
    // Side handle (both edges unset): scale around the center
    if ((axisEdges & (Edges.Left | Edges.Top)) != 0)
    {
      // A moving near edge keeps the far edge fixed: far 300 and length 120 give near 180.
      near = far - length;
    }
    else if ((axisEdges & (Edges.Right | Edges.Bottom)) != 0)
    {
      // A moving far edge keeps the near edge fixed.
      far = near + length;
    }
    else
    {
      // Integer halving puts an odd extra pixel on the far side: centre 150 and length 101 give
      // 100 and 201.
      near = center - length / 2;
      far = near + length;
    }
  }

  //---------------------------------------------------------------------------
  /// <summary>Snaps a value to the grid (rounding), and clamps it to range</summary>
  //---------------------------------------------------------------------------
  static Int32
  SnapWithin(
    Int32 value,
    Int32 min,
    Int32 max,
    Int32 gridSize)
  {
    // Rounds half away from zero: with grid 10, 23 gives 20, 25 gives 30 and -15 gives -20.
    Int32 snapped =
      (Int32)Math.Round(value / (Double)gridSize, MidpointRounding.AwayFromZero)
      * gridSize;

    // When min exceeds max, min wins, because Math.Max is applied last.
    return Math.Max(min, Math.Min(max, snapped));
  }

  #endregion internals
}

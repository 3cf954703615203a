using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Graphs.Wpf.NodesBase;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.EventTypes;
using RALROVO.Diagrams.Wpf.ExtensionMethods;
using RALROVO.Diagrams.Wpf.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Actions
{
  /// <summary>
  /// Resize action for FBD
  /// </summary>
  [SuppressMessage(
    "StyleCop.CSharp.MaintainabilityRules",
    "SA1402:FileMayOnlyContainASingleClass",
    Justification = "Small internal class")]
  public class FbdNoteResizeAction : AbstractAsynchronousAction, IResizeAction
  {
    /// <summary>
    /// Minimal size
    /// </summary>
    public const double MinimalSize = 1e-05;

    /// <summary>
    /// Resizeable targets
    /// </summary>
    public override ActionTarget AllowedTargets
    {
      get
      {
        return ActionTarget.PrimaryTarget;
      }
    }

    /// <summary>
    /// Resize
    /// </summary>
    /// <param name="o">Dependency object</param>
    /// <param name="deltaSize">Delta size</param>
    /// <param name="deltaPos">Delta position</param>
    public void Resize(DependencyObject o, Vector deltaSize, Vector deltaPos)
    {
    }

    /// <summary>
    /// Resize absolutely
    /// </summary>
    /// <param name="o">Dependency object</param>
    /// <param name="deltaSizeAbs">Delta size</param>
    /// <param name="deltaPosAbs">Delta position</param>
    public void ResizeAbsolute(DependencyObject o, Vector deltaSizeAbs, Vector deltaPosAbs)
    {
      // Throws or rejects objects this action does not accept, so the casts below assume a
      // GraphicalObject wrapping an FbdNote.
      CheckAction(o);
      var dGo = o as GraphicalObject;
      var dGoAsView = dGo.AbstractView as IObjectView;
      var fbdNote = dGo.WrappedModel as FbdNote;
      // Editor bounds for the note's graph; the right and bottom edges cap the resized note so it
      // stays inside the editor area.
      var editorVisuals = FbdEditorProperties.Bounds.Get(fbdNote.Graph);
      var grid = dGo.DiagramComponent.ViewGrid;
      // Resizing only happens when the object's chained transform is a plain translation; scaled
      // or rotated notes are left unchanged.
      if (dGo != null && this.TestResizeAllowed(o))
      {
        // Holds the size and translation captured in StartAction, so every delta is measured from
        // the drag start rather than piled onto earlier steps.
        var context = (ObjectResizeData)this.PerObjectState[o];

        // check min size
        if (deltaSizeAbs.X + context.OriginalSize.Width < dGoAsView.MinWidth)
        {
          // Clamps the delta so the new width equals MinWidth exactly, e.g. original 40, MinWidth
          // 20, delta -30 becomes -20.
          deltaSizeAbs.X = -context.OriginalSize.Width + dGoAsView.MinWidth;
        }

        if (deltaSizeAbs.Y + context.OriginalSize.Height < dGoAsView.MinHeight)
        {
          deltaSizeAbs.Y = -context.OriginalSize.Height + dGoAsView.MinHeight;
        }

        // check max size - right and bottom edge
        if (deltaPosAbs.X + context.OriginalTranslate.X + deltaSizeAbs.X + context.OriginalSize.Width > editorVisuals.Right)
        {
          // Shrinks the delta so the right edge lands on the editor edge, e.g. position 100, width
          // 50, Right 170 gives a delta of 20.
          deltaSizeAbs.X = editorVisuals.Right - (deltaPosAbs.X + context.OriginalTranslate.X + context.OriginalSize.Width);
        }

        if (deltaPosAbs.Y + context.OriginalTranslate.Y + deltaSizeAbs.Y + context.OriginalSize.Height > editorVisuals.Bottom)
        {
          // The max-size clamp runs after the min-size clamp, so when both conflict the editor
          // edge wins and the note can end up smaller than MinHeight.
          deltaSizeAbs.Y = editorVisuals.Bottom - (deltaPosAbs.Y + context.OriginalTranslate.Y + context.OriginalSize.Height);
        }

        context.DeltaSize = deltaSizeAbs;
        context.DeltaPos = deltaPosAbs;

        // Moves the note to its original translation plus the drag offset, in global coordinates.
        TransformationsHelper.TranslationSet(o, context.Translation, TransformationsHelper.CoordinatesFrameType.Global);
        // Rounds the width to the nearest grid multiple, e.g. cell 10 and raw width 47 gives 50.
        // Rounding can push the size back past a clamped edge by up to half a cell.
        dGo.Width = Math.Round((context.OriginalSize.Width + context.DeltaSize.X) / grid.GridCellSize) * grid.GridCellSize;
        dGo.Height = Math.Round((context.OriginalSize.Height + context.DeltaSize.Y) / grid.GridCellSize) * grid.GridCellSize;
      }
    }

    /// <summary>
    /// Get original size
    /// </summary>
    /// <param name="o">Dependency object</param>
    /// <returns>Original size</returns>
    public Size GetOriginalSize(DependencyObject o)
    {
      return ((ObjectResizeData)this.PerObjectState[o]).OriginalSize;
    }

    /// <summary>
    /// Get original position
    /// </summary>
    /// <param name="o">Dependency object</param>
    /// <returns>Original position</returns>
    public Vector GetOriginalPos(DependencyObject o)
    {
      return ((ObjectResizeData)this.PerObjectState[o]).OriginalTranslate;
    }

    /// <summary>
    /// Test resize allowed
    /// </summary>
    /// <param name="o">Dependency object</param>
    /// <returns>True if allowed</returns>
    private bool TestResizeAllowed(DependencyObject o)
    {
      var totalTransform = new Matrix();
      TransformationsHelper.GetObjectChainedTransform(o, out totalTransform);
      // Only an identity scale passes. Any flip, scale or rotation fails either the determinant
      // check or the diagonal check.
      if (totalTransform.Determinant != 1d || totalTransform.M11 != 1d || totalTransform.M22 != 1d)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Compute offset in one direction
    /// </summary>
    /// <param name="oldSize">Old size</param>
    /// <param name="newSize">New size</param>
    /// <param name="relCenter">Relative center</param>
    /// <returns>Offset</returns>
    private double ComputeOffset(double oldSize, double newSize, double relCenter)
    {
      // Shift that keeps the point at relCenter fixed while the size changes, e.g. relCenter 0.5,
      // old 100, new 80 gives 10.
      return relCenter * oldSize - relCenter * newSize;
    }

    /// <summary>
    /// Start action
    /// </summary>
    /// <param name="o">Dependency object</param>
    public override void StartAction(DependencyObject o)
    {
      base.StartAction(o);

      // Bounds in parent coordinates; their size becomes the baseline that every later absolute
      // delta is added to.
      Rect orgBounds = TransformationsHelper.ComputeBounds(o, TransformationsHelper.CoordinatesFrameType.Parent, TransformationsHelper.BoundingBoxAccuracyType.FullBoundingBox);

      ObjectResizeData context = new ObjectResizeData(
        DiagramComponent.GetTranslation(o),
        orgBounds.Size,
        orgBounds);
      this.PerObjectState[o] = context;
    }

    /// <summary>
    /// Resize object data
    /// </summary>
    public class ObjectResizeData
    {
      /// <summary>
      /// Matrix buffer
      /// </summary>
      private Matrix m;

      /// <summary>
      /// General transform
      /// </summary>
#pragma warning disable SA1307 // Accessible fields must begin with upper-case letter
      public readonly Matrix GeneralTransform;
      public Vector DeltaSize;

      /// <summary>
      /// Delta position
      /// </summary>
      public Vector DeltaPos;

      /// <summary>
      /// Original bounding box
      /// </summary>
      public Rect OriginalBB;

      /// <summary>
      /// Original size
      /// </summary>
      public readonly Size OriginalSize;

      /// <summary>
      /// Original translate
      /// </summary>
      public readonly Vector OriginalTranslate;
#pragma warning restore SA1307 // Accessible fields must begin with upper-case letter

      /// <summary>
      /// Translate transform
      /// </summary>
      public Matrix TranslateTransform
      {
        get
        {
          // Reuses the buffer matrix, so each read returns a fresh translation built from the
          // current DeltaPos.
          this.m.SetIdentity();
          this.m.Translate(
            this.DeltaPos.X + this.OriginalTranslate.X,
            this.DeltaPos.Y + this.OriginalTranslate.Y);
          return this.m;
        }
      }

      /// <summary>
      /// Translation
      /// </summary>
      public Vector Translation
      {
        get
        {
          return this.DeltaPos + this.OriginalTranslate;
        }
      }

      /// <summary>
      /// Initializes a new instance of the ObjectResizeData class.
      /// </summary>
      /// <param name="originalTranslate">Original translate</param>
      /// <param name="origSize">Original size</param>
      /// <param name="origBounds">Original bounding box</param>
      public ObjectResizeData(Vector originalTranslate, Size origSize, Rect origBounds)
      {
        // Both deltas start at zero, so before the first resize step Translation equals the
        // original translation.
        this.DeltaSize = this.DeltaPos = new Vector(0, 0);
        this.OriginalBB = origBounds;
        this.OriginalSize = origSize;
        this.OriginalTranslate = originalTranslate;
      }
    }
  }
}

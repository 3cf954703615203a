using System;
using System.Collections.Generic;
using System.Windows;
using RALROVO.Diagrams.Wpf;

namespace RALROVO.Diagrams.Wpf.ActionsBase
{
    /// <summary>
    /// Common contract for an editor action applied to a DependencyObject, with start/end
    /// bracketing and a query for the started state.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Test a target kind with a bitwise AND against this mask, since it may hold several
        /// ActionTarget flags.
        /// </summary>
        ActionTarget AllowedTargets { get; }

        //
        // Summary:
        //     when an action is started on an object then it locks exclusively this object
        //     for all other actions and must also set the state IsStarted
        void StartAction(DependencyObject o);

        /// <summary>
        /// Closes the bracket opened by StartAction for the same object, which then no longer
        /// counts as started.
        /// </summary>
        void EndAction(DependencyObject o);


        bool IsStarted { get; }
        /// <summary>
        /// Answers per object, unlike IsStarted, so a caller can tell which object the exclusive
        /// lock is held on.
        /// </summary>
        bool IsStartedFor(DependencyObject o);
    }


    [Obsolete("not definitely decided whether this interface has sense")]
    public interface IActionTrans_depr
    {
        void StartAction(bool startAlsoUndoTransaction);
        void EndAction(bool startAlsoUndoTransaction);

        //it must be possible to ask if this action was already started (i.e., the start was not undone)
        bool ActionStarted { get; }
    }

    public interface ICopyAction : IAction
    {
        void Copy(object clipboard, DependencyObject o);
    }

    public interface IDeleteAction : IAction
    {
        /// <summary>
        /// The object the action runs on is passed apart from the elements to delete.
        /// </summary>
        void Delete(DependencyObject o, IEnumerable<DependencyObject> elements);
    }

    public interface IMoveAction : IAction
    {
        //
        // Summary:
        //     move parallel to one axis (e.g., for horizontal and vertical alignment)
        void Move(DependencyObject o, Vector delta, TransformationsHelper.CoordinatesFrameType coordType);
    }

    public interface IMultiselectionAction : IAction
    {
        /// <summary>
        /// Bounds are returned in local coordinates of the multiselection.
        /// </summary>
        Rect GetLocalSelectionBounds();
        void SetMultiSetectionBounds(Rect bounds);
    }

    public interface IPanAction : IAction
    {
        void DoPan(DependencyObject o, Vector offset);
    }

    public interface IPasteAction : IAction
    {
        void Paste(object clipboard, DependencyObject o);
    }

    //
    // Summary:
    //     this interface defines an action to be used for resizing a 'geometric' object
    public interface IResizeAction : IAction
    {
        /// <summary>
        /// Resize takes relative deltas, while ResizeAbsolute takes deltas measured from the
        /// original size and position, which GetOriginalSize and GetOriginalPos report.
        /// </summary>
        void Resize(DependencyObject o, Vector deltaSize, Vector deltaPos);
        void ResizeAbsolute(DependencyObject o, Vector deltaSizeAbs, Vector deltaPosAbs);

        //necessary in the case of an undo step
        Size GetOriginalSize(DependencyObject o);
        Vector GetOriginalPos(DependencyObject o);
    }

    public interface IRotateAction : IAction
    {
        void RotateAbsolute(DependencyObject o, double angle);
        /// <summary>
        /// Overload that fixes the rotation center at start; RotateAbsolute angles are then taken
        /// around that center.
        /// </summary>
        void StartAction(DependencyObject o, Point center);
    }

    public interface IRubberBandAction : IAction
    {
        /// <summary>
        /// Stretches the band to the point (the diagram tree's frame). (The rect and explicit-frame
        /// overloads were dropped: nothing calls them and the one implementation never had them.)
        /// </summary>
        void DoRubberBand(DependencyObject o, Point p);
        /// <summary>
        /// Cancel drops the rubber band on the object instead of completing it.
        /// </summary>
        void Cancel(DependencyObject o);
        /// <summary>
        /// Current extent of the rubber band rectangle.
        /// </summary>
        Rect RubberBandExtent { get; }
    }

    public interface IScaleAction : IAction
    {
        void ScaleAbsolute(DependencyObject o, double factorX, double factorY);
        /// <summary>
        /// The center given here is the fixed point for later ScaleAbsolute factors.
        /// </summary>
        void StartAction(DependencyObject o, Point center);
    }

    public interface ISelectAction : IAction
    {
        //
        // Summary:
        //     these methdos shall be called via DoSelect, because the operation shall be performed
        //     on a multiselection object instead of directly on an object!
        void DoSelect(DependencyObject o, Point p, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType);
        void DoSelect(DependencyObject o, Rect r, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType);
        void DoSelect(DependencyObject o, List<DependencyObject> elems, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType);
        void DoSelect(DependencyObject o, DependencyObject elem, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType);
        /// <summary>
        /// Select acts directly on an element, while the DoSelect overloads route through the
        /// multiselection.
        /// </summary>
        void Select(DependencyObject o, DependencyObject elem, Selection.SelectedSetOperationKind selKind, Selection.SelectType selType);
        void Clear(DependencyObject o);
    }

    public interface ISelectionResizeAction : IAction
    {
        void ResizeAbsolute(DependencyObject o, double factorX, double factorY);
        void Resize(DependencyObject o, Vector delta);
        /// <summary>
        /// The center is picked as one of the named edge or corner locations, or Custom.
        /// </summary>
        void StartAction(DependencyObject o, Utilities.CenteredLocationKind center);
    }

    public interface ISelectionRotateAction : IAction
    {
        void RotateAbsolute(DependencyObject o, double angle);
        void StartAction(DependencyObject o, Point center);
    }

    public interface ISelectionScaleAction : IAction
    {
        void ScaleAbsolute(DependencyObject o, double factorX, double factorY);
        void Scale(DependencyObject o, Vector delta);
        void StartAction(DependencyObject o, Utilities.CenteredLocationKind center);
    }

    public interface IZoomAction : IAction
    {
        void Zoom(DependencyObject o, double scaleFactor);
        void Zoom(DependencyObject o, double scaleFactor, Point fixedpoint);
        void Zoom(DependencyObject o, Rect scaleWindow);
        /// <summary>
        /// ZoomByFactor multiplies the current scale, while Zoom sets the scale factor itself.
        /// </summary>
        void ZoomByFactor(DependencyObject o, double scaleFactorMultiplication, Point fixedPoint);
    }
}

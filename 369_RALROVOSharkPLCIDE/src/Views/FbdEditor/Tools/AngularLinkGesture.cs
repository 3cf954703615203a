/*
 * Lets the user reshape the selected orthogonal link in the FBD diagram by dragging handles, and
 * add or remove bends from a context menu. The link's path is its From snap point, then the view's
 * control points, then its To snap point, with segments alternating horizontal and vertical and
 * starting horizontal, so every edit keeps that alternation. UpdateHandles reads the single
 * selected GraphicalLink, builds default control points when fewer than two exist, and lays out
 * one handle per inner segment followed by one per control point. DoAction and the two commands
 * map a handle's Tag back to list indexes, write the points to the view and call UpdateGeometry. A
 * right-click stores the pointer and any handle in m_CurrentParameters and registers the gesture's
 * lookup so the menu predicate can see it; each command and the next mouse down unregister it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.Diagram;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Graphs.Wpf;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    /// <summary>
    /// Context-menu entries for the gesture. Both are filtered by a predicate that matches when the
    /// current contexts contain an AngularLinkGesture, which OnMouseDown supplies by registering
    /// the gesture's lookup.
    /// </summary>
    public static class AngularLinkGestureMenu
    {
        public static readonly MenuEnumerablePredicate AllAngularLinkGesture = PredicateSources.Contexts.Any(Extends<AngularLinkGesture>.All);

        [Menu(MenuType = MenuType.Subelement)]
        static readonly MenuPartDefinition m_Context_CreatePoint_MenuItem = MenuPart.Define(
            MenuPath.Create(Definitions.Menu.BaseMenuPaths.CM_Specific, "CreatePoint"),
            null, AngularLinkGestureCommands.Add, Core.Gettext.GT._("Create point"),
            AllAngularLinkGesture);

        [Menu(MenuType = MenuType.Subelement)]
        static readonly MenuPartDefinition m_Context_DeleteSegment_MenuItem = MenuPart.Define(
            MenuPath.Create(Definitions.Menu.BaseMenuPaths.CM_Specific, "DeleteSegment"),
            null, AngularLinkGestureCommands.Delete, Core.Gettext.GT._("Delete segment"),
            AllAngularLinkGesture);
    }

    /// <summary>
    /// Routed commands that the menu entries invoke; the RoutedCommandModel entries built in
    /// InitCommands supply their execute and can-execute logic.
    /// </summary>
    public static class AngularLinkGestureCommands
    {
        [Export]
        public static readonly RoutedCommand Add = 
            new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AngularLinkGesture.Add", typeof(AngularLinkGestureCommands));

        [Export]
        public static readonly RoutedCommand Delete =
            new RoutedCommand("RALROVO.SharkPLC.IDE.FbdEditor.AngularLinkGesture.Delete", typeof(AngularLinkGestureCommands));
    }

    /// <summary>
    /// Represents the gesture allowing to edit the middle segments of the angulars link.
    /// </summary>
    public class AngularLinkGesture : HandleGestureBase, ApplicationModel.ICommandable, ApplicationModel.IGuiContextProvider
    {
        /// <summary>
        /// Built once by the constructor and handed out unchanged by Commands.
        /// </summary>
        List<ICommand> m_CommandList;

        private void InitCommands()
        {
            m_CommandList = new List<ICommand>
            {
                new ApplicationModel.Infrastructure.RoutedCommandModel<object>(AngularLinkGestureCommands.Add,
                    param =>
                    {
                        // Builds the full path (From snap point, control points, To snap point) so
                        // that segment i in the loop below is horizontal when i is even and
                        // vertical when i is odd.
                        var pointsCollection = m_ControlPoints.ToList();
                        pointsCollection.Insert(0, m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint);
                        pointsCollection.Add(m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint);

                        // The pointer may lie up to 2 units above or below a horizontal segment,
                        // or beside a vertical one, and still count as on it.
                        int gestureTolerance = 2;

                        // PointOfInsertion was stored from the tool mouse position at right-click;
                        // it is mapped into the same coordinates as the link points before
                        // testing.
                        Point addPointToLinkTest = TransformationsHelper.GetTransformToDiagramTree(DiagramComponent).Transform(m_CurrentParameters.PointOfInsertion);
                        for (var i = 0; i < pointsCollection.Count - 1; i++)
                        {
                            if (i % 2 == 0) //horizontal
                            {
                                double xMin = Math.Min(pointsCollection[i].X, pointsCollection[i + 1].X);
                                double xMax = Math.Max(pointsCollection[i].X, pointsCollection[i + 1].X);
                                if (addPointToLinkTest.X >= xMin && addPointToLinkTest.X <= xMax &&
                                    addPointToLinkTest.Y <= pointsCollection[i].Y + gestureTolerance &&
                                    addPointToLinkTest.Y >= pointsCollection[i].Y - gestureTolerance)
                                {
                                    var newPoint = new Point(
                                        addPointToLinkTest.X,
                                        pointsCollection[i].Y);
                                    // The point is inserted twice so the path gains a zero-length
                                    // vertical segment between two horizontal halves, which keeps
                                    // the alternation; e.g. [F, A, B, T] split at x on segment F-A
                                    // becomes [F, N, N, A, B, T].
                                    pointsCollection.Insert(i + 1, newPoint);
                                    pointsCollection.Insert(i + 1, newPoint);
                                    // The snap points are dropped again, since the view stores
                                    // only the points between them.
                                    m_SelectedLinkView.LinkControlPoints = pointsCollection.GetRange(1, pointsCollection.Count - 2);
                                    m_SelectedGraphicalLink.UpdateGeometry();
                                    // Only the first segment hit gets the point; if no segment is
                                    // hit, the points stay unchanged but the lookup is still
                                    // removed and the handles are refreshed.
                                    break;
                                }
                            }
                            else //vertical
                            {
                                double yMin = Math.Min(pointsCollection[i].Y, pointsCollection[i + 1].Y);
                                double yMax = Math.Max(pointsCollection[i].Y, pointsCollection[i + 1].Y);
                                if (addPointToLinkTest.Y >= yMin && addPointToLinkTest.Y <= yMax &&
                                    addPointToLinkTest.X <= pointsCollection[i].X + gestureTolerance &&
                                    addPointToLinkTest.X >= pointsCollection[i].X - gestureTolerance)
                                {
                                    // Same split on a vertical segment: the new point keeps the
                                    // segment's X, and the two copies leave a zero-length
                                    // horizontal segment.
                                    var newPoint = new Point(
                                        pointsCollection[i].X,
                                        addPointToLinkTest.Y);
                                    pointsCollection.Insert(i + 1, newPoint);
                                    pointsCollection.Insert(i + 1, newPoint);
                                    m_SelectedLinkView.LinkControlPoints = pointsCollection.GetRange(1, pointsCollection.Count - 2);
                                    m_SelectedGraphicalLink.UpdateGeometry();
                                    break;
                                }
                            }
                        }

                        // Unregisters the context that the right-click registered, so the menu
                        // entries stop matching.
                        GlobalContext.LookupManager.GetLookup(DiagramComponent.DiagramInteraction, true).RemoveChild(
                            GlobalContext.LookupManager.GetLookup(this, true));
                        UpdateHandles();
                    },
                    param => m_SelectedLinkView != null),

                new ApplicationModel.Infrastructure.RoutedCommandModel<object>(AngularLinkGestureCommands.Delete,
                    param =>
                    {
                        var pointsCollection = m_ControlPoints.ToList();
                        pointsCollection.Insert(0, m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint);
                        pointsCollection.Add(m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint);

                        // The Tag is remapped as in DoAction: segment handles keep their index,
                        // the first point handle becomes 0, the last point handle becomes the last
                        // segment, and interior point handles give their control-point index.
                        int pointToRemoveIndex = (int)m_CurrentParameters.HandleToRemove.Tag;

                        if (pointToRemoveIndex >= pointsCollection.Count - 3)
                            pointToRemoveIndex -= pointsCollection.Count - 3;

                        if (pointToRemoveIndex >= pointsCollection.Count - 3)
                            pointToRemoveIndex--;
                        // Shifts the index into the full list, where index 0 is the From snap
                        // point. Removing twice at that index drops two neighbouring control
                        // points; e.g. with [F, c0, c1, c2, c3, T] and tag 1, the index becomes 2
                        // and the list becomes [F, c0, c3, T].
                        pointToRemoveIndex++;

                        pointsCollection.RemoveAt(pointToRemoveIndex);
                        pointsCollection.RemoveAt(pointToRemoveIndex);

                        // Re-squares the path from the From end: an even segment copies the Y
                        // forward and an odd one copies the X. In the example, c0 takes F's Y and
                        // c3 takes c0's X.
                        for (int i = 0; i < pointsCollection.Count - 2; i++)
                            if (i % 2 == 0)
                                pointsCollection[i + 1] = new Point(pointsCollection[i + 1].X, pointsCollection[i].Y);
                            else
                                pointsCollection[i + 1] = new Point(pointsCollection[i].X, pointsCollection[i + 1].Y);
                        // The last inner point then takes the To snap point's Y so the final
                        // segment is horizontal; in the example, c3 gets T's Y.
                        pointsCollection[pointsCollection.Count - 2] = new Point(pointsCollection[pointsCollection.Count - 2].X, pointsCollection[pointsCollection.Count - 1].Y);

                        m_SelectedLinkView.LinkControlPoints = pointsCollection.GetRange(1, pointsCollection.Count - 2);
                        m_SelectedGraphicalLink.UpdateGeometry();

                        GlobalContext.LookupManager.GetLookup(DiagramComponent.DiagramInteraction, true).RemoveChild(
                            GlobalContext.LookupManager.GetLookup(this, true));
                        UpdateHandles();
                    },
                    param => m_SelectedLinkView != null &&
                            m_CurrentParameters.HandleToRemove != null)
            };
        }

        public IEnumerable<ICommand> Commands
        {
            get
            {
                return m_CommandList;
            }
        }

        /// <summary>
        /// Captured at right-click by OnMouseDown and read by the commands when the menu runs them.
        /// HandleToRemove stays null unless a handle was under the pointer and more than two
        /// control points existed.
        /// </summary>
        struct CommandParameters
        {
            public HandleBase HandleToRemove;
            public Point PointOfInsertion;
        };
        CommandParameters m_CurrentParameters;

        /// <summary>
        /// Yields the gesture itself as its only context, which is what the menu predicate
        /// inspects.
        /// </summary>
        public IEnumerable<object> Contexts
        {
            get
            {
                yield return this;
            }
        }

        /// <summary>
        /// Minimum thickness of a handle after the diagram transform, and also the side length of
        /// the square point handles.
        /// </summary>
        const double MIN_HANDLE_SIZE = 6;
        public AngularLinkGesture() : base()
        {
            m_Handles = new List<HandleBase>();
            InitCommands();
        }
        /// <summary>
        /// Handles use a fixed layout for n control points: indexes 0..n-2 are segment handles
        /// between points i and i+1, and n-1..2n-2 are point handles for point i-(n-1). For
        /// example, with n = 2, handle 0 is the vertical middle segment and handles 1 and 2 are the
        /// two points.
        /// </summary>
        IList<HandleBase> m_Handles;
        public override IEnumerable<HandleBase> GetHandles()
        {
            return m_Handles;
        }
        /// <summary>
        /// The lookup is unregistered only when no link is selected, so a right-click registration
        /// is kept while a link is still selected.
        /// </summary>
        public override void OnReset()
        {
            if (m_SelectedLinkView == null)
                GlobalContext.LookupManager.GetLookup(DiagramComponent.DiagramInteraction, true).RemoveChild(
                    GlobalContext.LookupManager.GetLookup(this, true));
            base.OnReset();
        }
        /// <summary>
        /// View holding LinkControlPoints, and the graphical element holding the snap points and
        /// geometry. A null view means no single link is selected, and most work is skipped.
        /// </summary>
        ILinkView m_SelectedLinkView;
        GraphicalLink m_SelectedGraphicalLink;

        /// <summary>
        /// Working copy of the view's control points; UpdateHandles rebuilds it and DoAction edits
        /// it in place before writing it back.
        /// </summary>
        List<Point> m_ControlPoints;
        protected override void StartAction(MouseEventArgs e)
        {
        }
        protected override void DoAction(MouseEventArgs e)
        {
            if (m_SelectedLinkView == null)
                return;
            if (CurrentHandle == null)
                return;
            int id = (int)CurrentHandle.Tag;
            // Tags outside 0..2n-2 do not belong to the current layout and are ignored.
            if (id < 0 || id > m_ControlPoints.Count * 2 - 2)
                return;

            Point PointOfInsertion = TransformationsHelper.GetTransformToDiagramTree(DiagramComponent).Transform(Mouse.GetPosition(DiagramComponent));
            double mX = 10;
            double mY = 10;
            // Snaps the pointer to a 10-unit grid in diagram coordinates, e.g. (23, 47) becomes
            // (20, 50).
            PointOfInsertion = new Point(mX * Math.Round(PointOfInsertion.X / mX), mY * Math.Round(PointOfInsertion.Y / mY));
            // Interior point handles move the point freely and drag both neighbours along so the
            // two adjoining segments stay orthogonal. The two end point handles fall to the
            // segment branch, because UpdateHandles pins their Y to the snap points.
            if (id > m_ControlPoints.Count - 1 && id < m_ControlPoints.Count * 2 - 2)
            {
                id -= m_ControlPoints.Count - 1;
                // At an even index the incoming segment is horizontal, so the previous point takes
                // the new Y, and the outgoing segment is vertical, so the next point takes the new
                // X; an odd index is the reverse.
                if (id % 2 == 0)
                {
                    m_ControlPoints[id - 1] = new Point(m_ControlPoints[id - 1].X, PointOfInsertion.Y);
                    m_ControlPoints[id] = new Point(PointOfInsertion.X, PointOfInsertion.Y);
                    m_ControlPoints[id + 1] = new Point(PointOfInsertion.X, m_ControlPoints[id + 1].Y);
                }
                else
                {
                    m_ControlPoints[id - 1] = new Point(PointOfInsertion.X, m_ControlPoints[id - 1].Y);
                    m_ControlPoints[id] = new Point(PointOfInsertion.X, PointOfInsertion.Y);
                    m_ControlPoints[id + 1] = new Point(m_ControlPoints[id + 1].X, PointOfInsertion.Y);
                }
            }
            else
            {
                // Remaps end point handles to a segment; e.g. with n = 4, handle 3 becomes segment
                // 0, and handle 6 becomes 3 and then 2, the last segment.
                if (id >= m_ControlPoints.Count - 1)
                    id -= m_ControlPoints.Count - 1;
                if (id >= m_ControlPoints.Count - 1)
                    id--;
                // Even segments are vertical and slide sideways, so both points take the new X;
                // odd segments are horizontal and slide up or down.
                if (id % 2 == 0)
                {
                    m_ControlPoints[id] = new Point(PointOfInsertion.X, m_ControlPoints[id].Y);
                    m_ControlPoints[id + 1] = new Point(PointOfInsertion.X, m_ControlPoints[id + 1].Y);
                }
                else
                {
                    m_ControlPoints[id] = new Point(m_ControlPoints[id].X, PointOfInsertion.Y);
                    m_ControlPoints[id + 1] = new Point(m_ControlPoints[id + 1].X, PointOfInsertion.Y);
                }
            }
            m_SelectedLinkView.LinkControlPoints = m_ControlPoints;
            m_SelectedGraphicalLink.UpdateGeometry();
        }
        /// <summary>
        /// Clearing the view makes the following UpdateHandles take the selection again when not
        /// manipulating, and hide the handles otherwise.
        /// </summary>
        protected override void EndAction(MouseEventArgs e)
        {
            m_SelectedLinkView = null;

            UpdateHandles();
        }
        /// <summary>
        /// Picks the cursor from the same tag layout: interior point handles move freely, vertical
        /// segments and the two end point handles move horizontally, and horizontal segments move
        /// vertically.
        /// </summary>
        private void SetMouseCursor()
        {
            if (CurrentHandle != null)
            {
                int id = (int)CurrentHandle.Tag;
                if (id > m_ControlPoints.Count - 1 && id < m_ControlPoints.Count * 2 - 2)
                {
                    Mouse.SetCursor(Cursors.SizeAll);
                    return;
                }
                if (id % 2 == 0 || id == m_ControlPoints.Count * 2 - 2 || id == m_ControlPoints.Count - 1)
                {
                    Mouse.SetCursor(Cursors.SizeWE);
                    return;
                }
                Mouse.SetCursor(Cursors.SizeNS);
            }
        }
        /// <summary>
        /// A left double-click on a selected link clears its control points, so the next handle
        /// update rebuilds the default two-point shape.
        /// </summary>
        public override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && m_SelectedLinkView != null)
            {
                m_SelectedLinkView.LinkControlPoints = null;
                m_SelectedGraphicalLink.UpdateGeometry();
            }
            base.OnMouseDoubleClick(e);
        }
        /// <summary>
        /// Every mouse down first drops any earlier registration. A right-click on a selected link
        /// then records the pointer, and the handle under it when more than two control points
        /// exist, and registers the gesture so the menu can offer its commands.
        /// </summary>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            GlobalContext.LookupManager.GetLookup(DiagramComponent.DiagramInteraction, true).RemoveChild(
                GlobalContext.LookupManager.GetLookup(this, true));
            if (e.ChangedButton == MouseButton.Right && m_SelectedLinkView != null)
            {
                m_CurrentParameters.PointOfInsertion = Environment.ToolMousePosition;
                m_CurrentParameters.HandleToRemove = null;
                if (CurrentHandle != null && m_ControlPoints.Count > 2)
                {
                    m_CurrentParameters.HandleToRemove = CurrentHandle;
                }
                GlobalContext.LookupManager.GetLookup(DiagramComponent.DiagramInteraction, true).AddChild(
                    GlobalContext.LookupManager.GetLookup(this, true));
            }
            base.OnMouseDown(e);
        }
        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
        }
        public override void OnGeneralInput(RoutedEventArgs e)
        {
            base.OnGeneralInput(e);
        }

        // no handle of it changes on its own; nothing reads it
        public override bool HasChangedHandles => false;

        public override void UpdateHandles()
        {
            SetMouseCursor();
            // During a drag the selection is not re-read, so the link being edited stays fixed;
            // exactly one selected GraphicalLink is required, otherwise the handles are hidden.
            if (!Manipulating)
            {
                var links = Environment.DiagramComponent.SelectedElements.OfType<GraphicalLink>();
                if (links.Count() != 1)
                    m_SelectedLinkView = null;
                else
                {
                    m_SelectedGraphicalLink = links.First();
                    m_SelectedLinkView = m_SelectedGraphicalLink.AbstractView as ILinkView;
                }
            }
            if (m_SelectedLinkView == null)
            {
                HideHandles();
                return;
            }
            // Works on a copy, so laying out handles does not change the view's list until an edit
            // writes it back.
            if (m_SelectedLinkView.LinkControlPoints != null)
                m_ControlPoints = m_SelectedLinkView.LinkControlPoints.ToList();
            else
                m_ControlPoints = new List<Point>();
            // Fewer than two points gives a default Z shape with two points at the midpoint X, one
            // at the From height and one at the To height; e.g. From (0, 10) and To (100, 50) give
            // (50, 10) and (50, 50).
            if (m_ControlPoints.Count < 2)
            {
                m_ControlPoints.Clear();
                double xMin = m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint.X < m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint.X ?
                    m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint.X : m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint.X;

                double xMax = m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint.X > m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint.X ?
                    m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint.X : m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint.X;
                double xMed = (xMin + xMax) / 2;
                m_ControlPoints.Add(new Point(xMed, m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint.Y));
                m_ControlPoints.Add(new Point(xMed, m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint.Y));
            }

            // The end points always take the snap points' Y, so the first and last segments stay
            // horizontal even when the stored points no longer match the snap points.
            m_ControlPoints[0] = new Point(m_ControlPoints[0].X, m_SelectedGraphicalLink.FromConnectionGeometry.LinkSnapPoint.Y);
            m_ControlPoints[m_ControlPoints.Count - 1] = new Point(m_ControlPoints[m_ControlPoints.Count - 1].X, m_SelectedGraphicalLink.ToConnectionGeometry.LinkSnapPoint.Y);
                
            int id;
            // Segment handles: the segment's bounding box is inset by 5 on each side, mapped to
            // screen coordinates and clamped to at least MIN_HANDLE_SIZE. An even (vertical)
            // segment then gets a thin tall handle and an odd (horizontal) one a wide flat handle,
            // each centred on the segment's midpoint.
            for (id = 0; id < m_ControlPoints.Count - 1; id++)
            {
                AddOrUpdateHandle(id, true);
                Point p1 = m_ControlPoints[id];
                Point p2 = m_ControlPoints[id + 1];
                Point p1r = new Point(p1.X < p2.X ? p1.X : p2.X, p1.Y < p2.Y ? p1.Y : p2.Y);
                Point p2r = new Point(p1.X > p2.X ? p1.X : p2.X, p1.Y > p2.Y ? p1.Y : p2.Y);
                p1r.Offset(5, 5);
                p2r.Offset(-5, -5);
                System.Windows.Media.Transform t = TransformationsHelper.GetTransformFromDiagramTree(DiagramComponent);
                p1 = t.Transform(p1); p2 = t.Transform(p2); p1r = t.Transform(p1r); p2r = t.Transform(p2r);
                double lX = p2r.X - p1r.X, lY = p2r.Y - p1r.Y;
                lX = lX >= MIN_HANDLE_SIZE ? lX : MIN_HANDLE_SIZE;
                lY = lY >= MIN_HANDLE_SIZE ? lY : MIN_HANDLE_SIZE;
                Point center = new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                if (id % 2 == 0)
                {
                    center.Offset(-MIN_HANDLE_SIZE / 2, -lY / 2);
                    m_Handles[id].Size = new Size(MIN_HANDLE_SIZE, lY);
                }
                else
                {
                    center.Offset(-lX / 2, -MIN_HANDLE_SIZE / 2);
                    m_Handles[id].Size = new Size(lX, MIN_HANDLE_SIZE);
                }
                TransformationsHelper.TranslationSet(m_Handles[id], (Vector)(center), TransformationsHelper.CoordinatesFrameType.Local);

            }
            // Point handles: one square centred on each control point, tagged after the segment
            // handles.
            for (; id < 2 * m_ControlPoints.Count - 1; id++)
            {
                AddOrUpdateHandle(id, true);
                Point p = m_ControlPoints[id - (m_ControlPoints.Count - 1)];
                p = TransformationsHelper.GetTransformFromDiagramTree(DiagramComponent).Transform(p);
                p.Offset(-MIN_HANDLE_SIZE / 2, -MIN_HANDLE_SIZE / 2);
                m_Handles[id].Size = new Size(MIN_HANDLE_SIZE, MIN_HANDLE_SIZE);
                TransformationsHelper.TranslationSet(m_Handles[id], (Vector)(p), TransformationsHelper.CoordinatesFrameType.Local);
            }
            // Drops handles left over from a longer layout so that exactly 2n-1 remain.
            for (int i = m_Handles.Count - 1; i >= id; i--)
                m_Handles.RemoveAt(i);
        }
        private void HideHandles()
        {
            foreach (var handle in m_Handles)
            {
                handle.HandleVisibility = false;
            }
        }
        /// <summary>
        /// Reuses the handle at this index, retagging and showing it, or appends a new one.
        /// UpdateHandles passes ids in increasing order from 0, so an append always lands at index
        /// id.
        /// </summary>
        void AddOrUpdateHandle(int id, bool visibility)
        {
            if (id < m_Handles.Count)
            {
                m_Handles[id].Tag = id;
                m_Handles[id].HandleVisibility = true;
            }
            else
            {
                m_Handles.Add(CreateHandle(id, "Square_Blue", "Square_Red"));
            }
        }
        /// <summary>
        /// New handles draw from the named resources for normal and highlighted states and start
        /// visible at the minimum size.
        /// </summary>
        HandleBase CreateHandle(int id, string geomId, string highlightGeomId)
        {
            HandleBase handle = new HandleBase() { Size = new Size(MIN_HANDLE_SIZE, MIN_HANDLE_SIZE) };
            handle.SetResourceReference(HandleBase.HighlightDrawingProperty, highlightGeomId);
            handle.SetResourceReference(HandleBase.DrawingProperty, geomId);

            handle.HandleTag = id;
            handle.HandleVisibility = true;
            return handle;
        }
    }
}

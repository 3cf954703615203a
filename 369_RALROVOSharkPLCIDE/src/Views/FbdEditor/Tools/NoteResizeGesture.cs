/*
 * Lets the user resize a single selected note by dragging one handle: the right-edge handle when
 * the note is collapsed, and the bottom-right corner handle otherwise. The constructor builds both
 * handles once, and GetHandles filters them on each call. A drag runs StartAction, then DoAction
 * for each move, then EndAction. These calls share the resize action resolved for the selection
 * and the last pointer position. OnReset closes an action that is still open for the selection.
 */
using RALROVO.Diagrams.Graphs;
using RALROVO.Diagrams.Graphs.Wpf;
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools;
using RALROVO.Diagrams.Wpf.Utilities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools
{
    public class NoteResizeGesture : SelectionGestureBase, IHandleProvider
    {
        /// <summary>
        /// Built once by the constructor and reused for every selection; GetHandles only filters
        /// this list and never changes it.
        /// </summary>
        private IList<HandleBase> m_Handles;
        private ISelectionResizeAction m_ResizeAction;
        private Point m_LastInputPoint;

        /// <summary>
        /// Each handle is 12 by 12. It takes its normal and highlighted drawings by resource key as
        /// dynamic resource references. Its location kind records where it sits on the selection
        /// and later picks the resize rule in StartAction and DoAction.
        /// </summary>
        private HandleBase CreateHandle(CenteredLocationKind locationKind, string geometryId, string highlightedGeometryId)
        {
            HandleBase handle = new HandleBase();
            handle.Size = new Size(12, 12);
            handle.SetResourceReference(HandleBase.HighlightDrawingProperty, highlightedGeometryId);
            handle.SetResourceReference(HandleBase.DrawingProperty, geometryId);
            SelectionGestureBase.SetLocationKind(handle, locationKind);
            return handle;
        }

        private void CreateHandles()
        {
            m_Handles.Add(CreateHandle(CenteredLocationKind.CenteredRight, GeometryHandlesResourceHelper.ResizeWEKey, GeometryHandlesResourceHelper.ResizeWEHighlightBlueKey));
            m_Handles.Add(CreateHandle(CenteredLocationKind.BottomRight, GeometryHandlesResourceHelper.ResizeNWSEKey, GeometryHandlesResourceHelper.ResizeNWSEHighlightBlueKey));
        }

        public NoteResizeGesture()
        {
            this.m_Handles = new List<HandleBase>();
            this.CreateHandles();
        }

        /// <summary>
        /// Hides the handles while the drag lasts. If no resize action can be resolved for the
        /// selection, m_ResizeAction stays null and DoAction does nothing.
        /// </summary>
        protected override void StartAction(MouseEventArgs e)
        {
            foreach (HandleBase handle in GetHandles())
            {
                handle.HandleVisibility = false;
            }

            m_ResizeAction = ActionsResolver.ResolveActionInterface(typeof(ISelectionResizeAction), LogicalSelection) as ISelectionResizeAction;
            if(m_ResizeAction != null)
            {
                // The anchor passed to the action is the side opposite the dragged handle.
                // Dragging the right edge pins the left side, and dragging the bottom-right corner
                // pins the top-left.
                switch(SelectionGestureBase.GetLocationKind(CurrentHandle))
                {
                    case CenteredLocationKind.CenteredRight:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.CenteredTopLeft);
                        break;
                    case CenteredLocationKind.BottomRight:
                        m_ResizeAction.StartAction(LogicalSelection, CenteredLocationKind.CenteredTopLeft);
                        break;
                }
            }

            // Baseline for the first delta in DoAction, taken in diagram tree coordinates like
            // every later position.
            m_LastInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
        }

        protected override void DoAction(MouseEventArgs e)
        {
            if (m_ResizeAction != null)
            {
                // The delta is measured from the previous move, not from the drag start, so each
                // call applies only the new movement. Example: last point (100, 50) and pointer
                // now at (110, 58) give (10, 8).
                Vector resizeDelta = e.GetPosition(DiagramComponent.DiagramTree) - m_LastInputPoint;

                switch (SelectionGestureBase.GetLocationKind(CurrentHandle))
                {
                    case CenteredLocationKind.CenteredRight:
                        // The right-edge handle changes width only, so the vertical part is
                        // dropped: (10, 8) becomes (10, 0).
                        resizeDelta.Y = 0;
                        m_ResizeAction.Resize(LogicalSelection, resizeDelta);
                        break;
                    case CenteredLocationKind.BottomRight:
                        m_ResizeAction.Resize(LogicalSelection, resizeDelta);
                        break;
                }

                // Must follow Resize, so the next delta does not reapply movement that has already
                // been applied.
                m_LastInputPoint = e.GetPosition(DiagramComponent.DiagramTree);
            }
        }

        /// <summary>
        /// Shows the handles again and closes the action, clearing the field so a later OnReset
        /// finds nothing to end.
        /// </summary>
        protected override void EndAction(MouseEventArgs e)
        {
            foreach (HandleBase handle in GetHandles())
            {
                handle.HandleVisibility = true;
            }

            if (m_ResizeAction != null)
            {
                m_ResizeAction.EndAction(LogicalSelection);
                m_ResizeAction = null;
            }

            m_ResizeAction = null;
        }

        public override void OnReset()
        {
            base.OnReset();

            // Ends the action only while it is still started for the current selection, so an
            // interrupted drag does not leave a resize open.
            if (m_ResizeAction != null && m_ResizeAction.IsStartedFor(LogicalSelection))
            {
                m_ResizeAction.EndAction(LogicalSelection);
                m_ResizeAction = null;
            }
        }

        // no handle of it changes on its own; nothing reads it
        public override bool HasChangedHandles => false;

        /// <summary>
        /// Yields nothing unless exactly one graphical object is selected.
        /// </summary>
        public override IEnumerable<HandleBase> GetHandles()
        {
            if (LogicalSelection.Count == 1 && LogicalSelection[0] is GraphicalObject)
            {
                NoteView noteView = (LogicalSelection[0] as GraphicalObject).AbstractView as NoteView;
                foreach (HandleBase handle in m_Handles)
                {
                    // A collapsed note keeps only the width handle and an expanded one only the
                    // corner handle, so exactly one of the two handles is yielded.
                    if (noteView.Collapsed && SelectionGestureBase.GetLocationKind(handle) != CenteredLocationKind.CenteredRight)
                    {
                        continue;
                    }

                    if (!noteView.Collapsed && SelectionGestureBase.GetLocationKind(handle) != CenteredLocationKind.BottomRight)
                    {
                        continue;
                    }

                    yield return handle;
                }
            }
        }
    }
}

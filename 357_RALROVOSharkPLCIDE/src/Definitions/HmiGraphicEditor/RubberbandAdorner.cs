/*
 * Turns a finished rubberband drag on the HMI editor canvas into a gadget selection, then tells
 * the canvas that the drag has ended. The base class calls OnEnd once. UpdateSelection compares
 * the dragged rectangle with the on-screen bounds of each top-level gadget, descending into
 * groups, and changes IsSelected inside a RubberbandSelectionContext.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Controls;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
    public class RubberbandAdorner : RubberbandAdornerBase<HmiEditorCanvas>
    {
        public RubberbandAdorner(HmiEditorCanvas canvas, Point? startPoint) : base(canvas, startPoint)
        {
        }

        protected override void OnEnd()
        {
            // The selection is updated before the canvas is notified, so OnRubberbandEnded already
            // sees the final selection.
            UpdateSelection();
            m_AdornerTarget.OnRubberbandEnded(this);
        }

        private void UpdateSelection()
        {
            // Without a start or an end point, for example a press with no drag, the selection is
            // left untouched.
            if (!m_StartPoint.HasValue || !m_EndPoint.HasValue)
            {
                return;
            }

            var manager = m_AdornerTarget.DataContext as IGraphicEditorGraphicPageView;
            var rubberband = new Rect(m_StartPoint.Value, m_EndPoint.Value);

            var itemsControl = GetParent<ItemsControl>(typeof(ItemsControl), m_AdornerTarget);
            // Only gadgets outside any group are walked. Grouped gadgets are reached through their
            // group in CheckIntersect.
            var gadgets = manager.Gadgets.Where(gadget => gadget.ParentGroupId.Equals(Guid.Empty)).ToList();
            // shiftToggle is true while either Ctrl key is held. Gadgets outside the rectangle
            // then keep their state, and the selection is only extended.
            bool shiftToggle = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            using (new RubberbandSelectionContext())
            {
                foreach (var gadget in gadgets)
                {
                    if (CheckIntersect(gadget, rubberband, itemsControl, m_AdornerTarget))
                    {
                        gadget.IsSelected = true;
                    }
                    else if (!shiftToggle)
                    {
                        gadget.IsSelected = false;
                    }
                }

                if (!shiftToggle)
                {
                    manager.RemoveExtraGadgetsFromSelection();
                }
            }
        }

        /// <summary>
        /// A group is rejected when its known bounds miss the rectangle. Otherwise it counts if it
        /// is itself a selection source or if any child counts. A plain gadget counts only when it
        /// is a selection source with known bounds that intersect the rectangle.
        /// </summary>
        private static bool CheckIntersect(IGraphicGadgetView gadget, Rect rubberBand, ItemsControl itemsControl, Visual canvas)
        {
            var bounds = GetBounds(gadget, itemsControl, canvas);
            if (gadget is IGroupingGraphicGadgetView)
            {
                if (bounds != null && !rubberBand.IntersectsWith(bounds.Value))
                {
                    return false;
                }

                var groupGadget = gadget as IGroupingGraphicGadgetView;
                if (groupGadget.IsSelectionSource)
                {
                    return true;
                }

                return (groupGadget.Children!=null) && groupGadget.Children.Any(child => CheckIntersect(child, rubberBand, itemsControl, canvas));
            }
            return gadget.IsSelectionSource && bounds != null && rubberBand.IntersectsWith(bounds.Value);
        }
    }
}

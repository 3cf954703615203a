/*
 * Groups and ungroups selected gadgets on a graphic page, aligns selected top-level gadgets, keeps
 * scroll offsets sensible when the scrollable extent changes, and applies style changes chosen in
 * an add-to-styles dialog. Grouping creates a container gadget, tags each ungrouped selected
 * gadget with its id, and reinserts the removed gadgets directly before the container in the
 * page's collection. The bounds are then set to the children's combined bounding box. Ungrouping
 * removes only the container and writes each child's view geometry back into its model before
 * clearing the parent id. The alignment methods only act on two or more selected gadgets that are
 * not inside a group.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel;
using RALROVO.SharkPLC.IDE.Resources;
using RALROVO.SharkPLC.IDE.Views.Hmi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public partial class GraphicEditorPageView : ModelViewModel<GraphicEditorPage>, IGraphicEditorPageView
    {

        #region Methods
        private void GroupGadgets()
        {
            // Only gadgets not already inside a group get the new parent id, but every selected
            // gadget is removed and reinserted below. Because targets is non-empty, selected is
            // non-empty, so selected[0] is valid further down.
            IReadOnlyList<IGraphicGadgetView> selected = GetZIndexCommandTargets();
            List<IGraphicGadgetView> targets = selected.Where(g => g.ParentGroupId == Guid.Empty).ToList();
            if (targets.Count == 0)
            {
                return; // nothing to do
            }

            GadgetBase groupedGadget = new GadgetBase("gadgetGrouping");
            // The container's own id becomes the parent group id of each child, and it is the link
            // that ungrouping and the other group-aware code follow.
            Guid groupId = GadgetProperties.IdProperty.Get(groupedGadget);
            foreach (IGraphicGadgetView child in targets) {
                GadgetProperties.ParentGroupIdProperty.Set(child.WrappedItem, groupId);
            }

            // Each entry holds {left, top, width, height}. The group bounds are the union of these
            // boxes: children at left 10 width 20 and left 50 width 30 give minLeft 10, maxLeft
            // 80, and a group width of 70.
            var targetCoordOffsets = targets.ToDictionary(ch => ch, ch => new[] { GadgetProperties.LeftProperty.Get(ch.WrappedItem), GadgetProperties.TopProperty.Get(ch.WrappedItem), GadgetProperties.WidthProperty.Get(ch.WrappedItem), GadgetProperties.HeightProperty.Get(ch.WrappedItem) });
            int minLeft = targetCoordOffsets.Values.Min(d => d[0]);
            int maxLeft = targetCoordOffsets.Values.Max(d => (d[0] + d[2]));
            int minTop = targetCoordOffsets.Values.Min(d => d[1]);
            int maxTop = targetCoordOffsets.Values.Max(d => (d[1] + d[3]));
            int groupingZIndex = selected[0].ZIndex;
            HmiGraphicGadgetManager.Current.InitHmiGraphicGadget(groupedGadget, null, null);
            // The list is reversed because every gadget is inserted at the same index later. For
            // selected [A, B], inserting B and then A before the container G yields [A, B, G], so
            // the original selection order is kept.
            List<GadgetBase> orderedTargets = selected.Select(g => g.WrappedItem).Reverse().ToList();

            // Z-index recalculation is deferred until the whole remove/insert sequence ends. View
            // updates are suppressed only around the bulk removal and the reinsertion of the
            // children, not around the container insert.
            using (base.WrappedItem.DeferZIndexUpdate())
            {
                using (SupressViewUpdate())
                {
                    base.WrappedItem.Gadgets.RemoveRange(orderedTargets);
                }
                int highestZIndex = -1;
                int containerInsertIndex = -1;
                // find the index of the gadget with the lowest z-index above the grouping
                for (int i = 0; i < base.WrappedItem.Gadgets.Count; i++)
                {
                    // The loop finds the gadget with the smallest z-index that is still greater
                    // than the first selected gadget's z-index. Its position is where the
                    // container goes. With remaining z-indexes 1, 4, 7 and groupingZIndex 3, the
                    // index of the gadget with 4 is chosen.
                    GadgetBase g = base.WrappedItem.Gadgets[i];

                    int curZIndex = GadgetProperties.ZIndexProperty.Get(g);
                    if ((highestZIndex == -1 || curZIndex < highestZIndex) && groupingZIndex < curZIndex)
                    {
                        highestZIndex = curZIndex;
                        containerInsertIndex = i;
                    }
                }
                // No gadget lies above the grouping z-index, so the container is appended at the
                // end.
                if (highestZIndex == -1)
                {
                    containerInsertIndex = base.WrappedItem.Gadgets.Count;
                }

                base.WrappedItem.Gadgets.Insert(containerInsertIndex, groupedGadget);
                using (SupressViewUpdate())
                {
                    foreach (GadgetBase gadget in orderedTargets)
                    {
                        base.WrappedItem.Gadgets.Insert(containerInsertIndex, gadget);
                    }
                }
            }

            // The container's bounds are set from the precomputed box after the collection has
            // been rebuilt.
            GadgetProperties.LeftProperty.Set(groupedGadget, minLeft);
            GadgetProperties.TopProperty.Set(groupedGadget, minTop);
            GadgetProperties.WidthProperty.Set(groupedGadget, maxLeft - minLeft);
            GadgetProperties.HeightProperty.Set(groupedGadget, maxTop - minTop);

            // The selection is cleared and only the new container's view is selected, if a view
            // for it exists.
            SelectAllGadgets(false);
            IGraphicGadgetView groupedGadgetView = Gadgets.FirstOrDefault(g => g.WrappedItem == groupedGadget);
            if (groupedGadgetView != null)
            {
                groupedGadgetView.IsSelected = true;
            }
        }

        /// <summary>
        /// Walks group hierarchies breadth-first and lazily. Every child of a grouping whose
        /// CanCopyChildren is true is yielded and then enqueued, so children of nested groupings
        /// are yielded too. Entries that are not groupings are dequeued and skipped, and the
        /// selected items themselves are never yielded.
        /// </summary>
        private IEnumerable<IGraphicGadgetView> GetGroupChildGadgets(IEnumerable<IGraphicGadgetView> selected)
        {
            Queue<IGraphicGadgetView> buffer = new Queue<IGraphicGadgetView>(selected);
            while (buffer.Count > 0)
            {
                IGroupingGraphicGadgetView grouping = buffer.Dequeue() as IGroupingGraphicGadgetView;
                if (grouping is object && grouping.CanCopyChildren)
                {
                    foreach (IGraphicGadgetView groupingChild in grouping.Children)
                    {
                        yield return groupingChild;
                        buffer.Enqueue(groupingChild);
                    }
                }
            }
        }

        private void UngroupGadgets()
        {
            // Only selected group containers are dissolved. Any other selected gadget is ignored.
            List<GadgetGroupingView> targets = SelectedGadgets.OfType<GadgetGroupingView>().ToList();
            if (targets.Count == 0)
            {
                return; // nothing to do;
            }

            foreach (GadgetGroupingView groupingGadget in targets)
            {
                // The children are copied to a list before the container is removed from the page.
                // The children stay in the page's collection, and only the container's item is
                // removed.
                List<IGraphicGadgetView> gadgets = groupingGadget.Children.ToList();
                base.WrappedItem.Gadgets.Remove(groupingGadget.WrappedItem);
                foreach (IGraphicGadgetView child in gadgets)
                {
                    // The view's current geometry is written back into the model so that each
                    // child keeps its on-screen size and position once it no longer belongs to the
                    // group.
                    GadgetProperties.WidthProperty.Set(child.WrappedItem, child.Width);
                    GadgetProperties.HeightProperty.Set(child.WrappedItem, child.Height);
                    GadgetProperties.LeftProperty.Set(child.WrappedItem, child.Left);
                    GadgetProperties.TopProperty.Set(child.WrappedItem, child.Top);
                    child.ParentGroupId = Guid.Empty;
                }
            }
        }

        public void AlignGadgetsToLeft()
        {
            // Grouped children are excluded, and with fewer than two targets there is nothing to
            // align against.
            List<IGraphicGadgetView> targets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(Guid.Empty)).ToList();
            if (targets.Count <= 1)
            {
                return;
            }
            // The reference is the leftmost gadget, with a tie going to the lowest z-index. Each
            // target, including the reference, then gets its left edge, and ArrangeGadget is
            // called per moved gadget.
            IGraphicGadgetView father = targets.OrderBy(g => g.Left).ThenBy(g => g.ZIndex).First();
            foreach (IGraphicGadgetView target in targets)
            {
                target.Left = father.Left;
                base.WrappedItem.ArrangeGadget(target.WrappedItem);
            }
        }

        public void AlignGadgetsToRight()
        {
            List<IGraphicGadgetView> targets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(Guid.Empty)).ToList();
            if (targets.Count <= 1)
            {
                return;
            }
            // The reference is the gadget with the greatest right edge, with a tie going to the
            // lowest z-index. Every target's right edge is set to it.
            IGraphicGadgetView father = targets.OrderByDescending(g => g.Right).ThenBy(g => g.ZIndex).First();
            foreach (IGraphicGadgetView target in targets)
            {
                target.Right = father.Right;
                base.WrappedItem.ArrangeGadget(target.WrappedItem);
            }
        }

        public void AlignGadgetsToCenter()
        {
            List<IGraphicGadgetView> targets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(Guid.Empty)).ToList();
            if (targets.Count <= 1)
            {
                return;
            }
            // The reference here is the topmost gadget, not the leftmost, and targets are centred
            // horizontally on its centre. Integer division applies: a reference at left 100 with
            // width 50 gives centre 125, and a target of width 31 gets left 125 - 15 = 110.
            IGraphicGadgetView father = targets.OrderBy(g => g.Top).ThenBy(g => g.ZIndex).First();
            int globalCenter = father.Left + (father.Width / 2);
            foreach (IGraphicGadgetView target in targets)
            {
                target.Left = globalCenter - (target.Width / 2);
                base.WrappedItem.ArrangeGadget(target.WrappedItem);
            }
        }

        public void AlignGadgetsToTop()
        {
            List<IGraphicGadgetView> targets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(Guid.Empty)).ToList();
            if (targets.Count <= 1)
            {
                return;
            }
            // The reference is the topmost gadget, with a tie going to the lowest z-index. Every
            // target's top edge is set to it.
            IGraphicGadgetView father = targets.OrderBy(g => g.Top).ThenBy(g => g.ZIndex).First();
            foreach (IGraphicGadgetView target in targets)
            {
                target.Top = father.Top;
                base.WrappedItem.ArrangeGadget(target.WrappedItem);
            }
        }

        #endregion

        #region Public Static Methods
        public static void UpdateScroll(System.Windows.Controls.ScrollViewer scrollViewer, System.Windows.Controls.ScrollChangedEventArgs args, IGraphicEditorGraphicPageView pageView)
        {
            int headerSize = pageView.HeaderHeight;

            IEnumerable<IGraphicGadgetView> gadgets = pageView.SelectedGadgets;
            // The min values start at int.MaxValue and the max values at int.MinValue. If they are
            // left unchanged, no gadget is selected, which is why minLeft == int.MaxValue is
            // tested later.
            int minTop = int.MaxValue;
            int minLeft = int.MaxValue;
            int maxRight = int.MinValue;
            int maxBottom = int.MinValue;

            foreach (IGraphicGadgetView gadget in gadgets)
            {
                int x = gadget.Left;
                int y = gadget.Top;
                int width = gadget.Width;
                int height = gadget.Height;

                if (minLeft > x)
                {
                    minLeft = x;
                }

                if (minTop > y)
                {
                    minTop = y;
                }

                if (maxRight < (x + width))
                {
                    maxRight = x + width;
                }

                if (maxBottom < (y + height))
                {
                    maxBottom = y + height;
                }
            }

            // The viewport width and any changed offsets are copied into the page view first. The
            // extent branches below then read the updated HorizontalOffset and VerticalOffset.
            pageView.ViewportWidth = args.ViewportWidth;

            if (args.HorizontalChange != 0)
            {
                pageView.HorizontalOffset = args.HorizontalOffset;
            }

            if (args.VerticalChange != 0)
            {
                pageView.VerticalOffset = args.VerticalOffset;
            }

            // When the extent width changes, as after a zoom, the view is centred on the selection
            // if there is one. For minLeft 100, maxRight 300, zoom 2 and viewport 400, the offset
            // is (100 + 100) * 2 - 200 = 200.
            if (args.ExtentWidthChange != 0)
            {
                if (minLeft != int.MaxValue)
                {
                    double val = (((maxRight - (double)minLeft) / 2) + minLeft) * pageView.Zoom - args.ViewportWidth / 2;
                    scrollViewer.ScrollToHorizontalOffset(val);
                    pageView.HorizontalOffset = val;
                }
                else
                {
                    // With no selection, the relative scroll position is kept. The new offset is
                    // the new scrollable width times the old offset over the previous scrollable
                    // width (total minus the extent change). If the previous scrollable width was
                    // zero or negative, the view is centred at half.
                    if (args.ExtentWidth > args.ViewportWidth)
                    {
                        double totalWidth = args.ExtentWidth - args.ViewportWidth;

                        if (totalWidth > 0)
                        {
                            double offset;
                            double initialScrollWidth = totalWidth - args.ExtentWidthChange;
                            if (initialScrollWidth > 0)
                            {
                                offset = totalWidth * (pageView.HorizontalOffset / initialScrollWidth);
                            }
                            else
                            {
                                offset = totalWidth * 0.5;
                            }

                            // The infinity check is kept before any scrolling is applied, so an
                            // infinite offset is never passed to ScrollToHorizontalOffset.
                            if (!double.IsInfinity(offset))
                            {
                                scrollViewer.ScrollToHorizontalOffset(offset);
                                pageView.HorizontalOffset = offset;
                            }
                        }
                    }
                }
            }

            if (args.ExtentHeightChange != 0)
            {
                // The minLeft sentinel also detects a selection here, because minLeft and minTop
                // are always set together. The vertical centre adds the page header height before
                // scaling by zoom.
                if (minLeft != int.MaxValue)
                {
                    double val = (((maxBottom - (double)minTop) / 2) + minTop + headerSize) * pageView.Zoom - args.ViewportHeight / 2;
                    scrollViewer.ScrollToVerticalOffset(val);
                    pageView.VerticalOffset = val;
                    return;
                }
                // This is the same proportional preservation as the horizontal case, applied to
                // the vertical offset when nothing is selected.
                double totalHeight = args.ExtentHeight - args.ViewportHeight;
                if (totalHeight > 0)
                {
                    double offset;
                    double initialScrollHeight = totalHeight - args.ExtentHeightChange;
                    if (initialScrollHeight > 0)
                    {
                        offset = totalHeight * (pageView.VerticalOffset / initialScrollHeight);
                    }
                    else
                    {
                        offset = totalHeight * 0.5;
                    }
                    if (!double.IsInfinity(offset))
                    {
                        scrollViewer.ScrollToVerticalOffset(offset);
                        pageView.VerticalOffset = offset;
                    }
                }
            }
        }
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Builds the dialog with the preselected styles and the gadgets to add, then shows it
        /// asynchronously under a translated title. The result is delivered through the returned
        /// promise, not applied here.
        /// </summary>
        public static PromiseContext<AddGadgetToStylesDialogResult> AddGadgetsToStyleShowDialog(IEnumerable<GadgetBase> gadgets, ItemReference preselectedStyles)
        {
            AddGadgetToStylesDialog addDialog = new AddGadgetToStylesDialog(preselectedStyles, gadgets);
            return addDialog.ShowAsync(GT._("Add Gadget to Styles"));
        }

        /// <summary>
        /// An empty option leaves everything untouched. Otherwise each style difference is applied
        /// either to a newly created style or, in place, to an existing one.
        /// </summary>
        public static void AddGadgetsToStyleHandleResult(Option<AddGadgetToStylesDialogResult> result)
        {
            if (result.HasValue)
            {
                GadgetStyles targetStyles = result.Value.TargetStyles;
                foreach (GadgetStyleDiff gadgetStyleDiff in result.Value.Differences)
                {
                    GadgetStyle targetStyle;
                    if (gadgetStyleDiff.IsNewStyle)
                    {
                        // A new style is created for the target styles collection, takes the
                        // affected style's gadget type, and is initialised from the default
                        // version before the changed values are applied.
                        targetStyle = new GadgetStyle(targetStyles);
                        targetStyle.GadgetType = gadgetStyleDiff.AffectedStyle.GadgetType;
                        GadgetStyleManager.Current.InitNewStyleFromDefaultVersion(targetStyle);
                    }
                    else
                    {
                        targetStyle = gadgetStyleDiff.AffectedStyle;
                    }
                    foreach (StyleValueDifference diff in gadgetStyleDiff.Differences)
                    {
                        targetStyle.SetValue(diff.Property, diff.NewValue);
                    }
                    // A new style is added to the collection only after all of its values have
                    // been set.
                    if (gadgetStyleDiff.IsNewStyle)
                    {
                        targetStyles.Styles.Add(targetStyle);
                    }
                }
            }
        }
        #endregion

    }
}

/*
 * Selected gadgets on a graphic page are respaced vertically and moved in the stacking order here.
 * The four spacing methods use only selected gadgets whose ParentGroupId is Guid.Empty. They
 * change each view's Top, and after every move they call ArrangeGadget on the page model with that
 * gadget's model. The three z-order methods get their targets from GetZIndexCommandTargets and
 * work out new positions against a sorted copy of the other gadgets. They then take the targets
 * out of the model's Gadgets list and put them back at those positions inside two disposable
 * scopes.
 */
namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ApplicationModel.View;
    using Core;
    using RALROVO.Core.Extensions;
    using Microsoft.Practices.Composite.Regions;
    using Definitions.HmiGraphicEditor;
    using IDE.HmiGraphicEditor.Definitions.ViewModel;

    public partial class GraphicEditorPageView
        : ModelViewModel<GraphicEditorPage>
        , IGraphicEditorPageView
        , IHmiPageView
        , IGraphicEditorGraphicPageView
    {
        /// <summary>
        /// Spreads the selected top-level gadgets so the gaps between them come out equal. The
        /// highest-starting and lowest-ending gadgets stay fixed and only the ones between them
        /// move.
        /// </summary>
        public void EquateVerticalSpacingForGadgets()
        {
            var gadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(Guid.Empty)).ToList();
            // With two or fewer gadgets there is nothing between the two ends to move.
            if (gadgets.Count <= 2) return;

            // Ties on Top go to the lower ZIndex. The bottom anchor is chosen by largest Bottom,
            // so a tall gadget can be the anchor even if another gadget starts lower.
            var topGadget = gadgets.OrderBy(g => g.Top).ThenBy(g => g.ZIndex).First();
            var bottomGadget = gadgets.OrderByDescending(g => g.Bottom).ThenBy(g => g.ZIndex).First();

            // Middle gadgets are placed in order of Top, with ties taken higher ZIndex first.
            var middleGadgets = gadgets.Where(g => !g.Equals(topGadget) && !g.Equals(bottomGadget))
                .OrderBy(g => g.Top)
                .ThenByDescending(g => g.ZIndex)
                .ToList();

            if (middleGadgets.Count <= 0) return;

            var gadgetHeightSum = middleGadgets.Sum(g => g.Height);

            // The space between the anchors, minus the middle heights, is split into one more gap
            // than there are middle gadgets. For example, a top anchor Bottom of 100, a bottom
            // anchor Top of 400 and middle heights 50 and 70 give (300 - 120) / 3 = 60.
            var space = (bottomGadget.Top - topGadget.Bottom - gadgetHeightSum)
                / (middleGadgets.Count + 1);

            int top = topGadget.Bottom;
            foreach (var gadget in middleGadgets)
            {
                // Each gadget starts one gap below the Bottom of the gadget placed before it, read
                // after that one has moved. In the example the tops become 160 and 270, leaving 60
                // above 400.
                gadget.Top = top + space;
                top = gadget.Bottom;
                base.WrappedItem.ArrangeGadget(gadget.WrappedItem);
            }
        }
        /// <summary>
        /// Moves each row of selected top-level gadgets down by one more grid step than the row
        /// above, and leaves the first row in place. A row is a set of gadgets sharing exactly the
        /// same Top. For example, with grid 10, rows at 0, 50 and 100 end at 0, 60 and 120.
        /// </summary>
        public void IncreaseVerticalSpacingForGadgets()
        {
            var rows = SelectedGadgets
                .Where(g => g.ParentGroupId.Equals(Guid.Empty))
                .GroupBy(gadget => gadget.Top)
                .OrderBy(group => group.Key)
                .ToList();

            // A single row has no gap to widen.
            if (rows.Count <= 1) return;

            var gridSize = GridSize;
            var height = Height;

            // This first pass only checks. If any gadget in row k would end below the page Height
            // after moving k grid steps, the method returns before anything moves, so the spacing
            // is never changed partly.
            var offsetStep = 1;
            foreach (var row in rows.Skip(1))
            {
                var offset = offsetStep * gridSize;
                if (row.Any(gadget => (gadget.Bottom + offset) > height)) return;
                offsetStep++;
            }

            // The second pass applies the same step counts that were checked.
            offsetStep = 1;
            foreach (var row in rows.Skip(1))
            {
                foreach (var gadget in row)
                {
                    gadget.Top += (offsetStep * gridSize);
                    base.WrappedItem.ArrangeGadget(gadget.WrappedItem);
                }
                offsetStep++;
            }
        }
        /// <summary>
        /// Moves rows of selected top-level gadgets up, row k by k grid steps, but limits each row
        /// so it does not start above the Bottom of the row before it.
        /// </summary>
        public void DecreaseVerticalSpacingForGadgets()
        {
            var rows = SelectedGadgets
                .Where(g => g.ParentGroupId.Equals(Guid.Empty))
                .GroupBy(gadget => gadget.Top)
                .OrderBy(group => group.Key)
                .ToList();

            if (rows.Count <= 1) return;

            var gridSize = GridSize;
            var offsetStep = 1;
            // This check uses a single grid step for every later row. If any gadget would then
            // have a Top below 0, nothing moves.
            foreach (var row in rows.Skip(1))
            {
                var offset = offsetStep * gridSize;
                if (row.Any(gadget => (gadget.Top - offset) < 0)) return;
            }

            // The first row, at offsetStep 0, is not moved. It only sets upperBottom, the largest
            // Bottom of the row above, for the next row.
            offsetStep = 0;
            var upperBottom = 0;
            foreach (var row in rows)
            {
                var bottom = 0;
                int? mindifference = null;

                var currentOffset = offsetStep * gridSize;
                if (offsetStep != 0)
                {
                    foreach (var gadget in row)
                    {
                        // When the full shift would put a gadget's Top above upperBottom, the
                        // shift becomes that gadget's gap to upperBottom, taking the largest such
                        // gap in the row. A negative gap gives 0 through Math.Max, so the row does
                        // not move. Example: with grid 10 and upperBottom 40, a row at Top 45
                        // would reach 35, so it moves by 5, to 40.
                        if (gadget.Top - currentOffset < upperBottom)
                            mindifference = Math.Max(mindifference ?? 0, gadget.Top - upperBottom);
                    }
                }

                foreach (var gadget in row)
                {
                    if (offsetStep != 0)
                    {
                        // Every gadget in the row moves by the same amount, so the row keeps its
                        // shape.
                        gadget.Top -= (mindifference ?? currentOffset);
                        base.WrappedItem.ArrangeGadget(gadget.WrappedItem);
                    }
                    // bottom is read after the move, so the next row is limited by where this row
                    // ended up.
                    bottom = Math.Max(bottom, gadget.Bottom);
                }
                offsetStep++;
                upperBottom = bottom;
            }
        }
        /// <summary>
        /// Stacks the selected top-level gadgets with no gaps. Sorted by Top then ZIndex, each
        /// gadget after the first takes the previous gadget's Bottom as its Top, read after that
        /// gadget's own move.
        /// </summary>
        public void RemoveVerticalSpacingForGadgets()
        {
            var gadgets = SelectedGadgets
                .Where(g => g.ParentGroupId.Equals(Guid.Empty))
                .OrderBy(g => g.Top)
                .ThenBy(g => g.ZIndex)
                .ToList();

            if (gadgets.Count <= 1) return;

            for (int i = 1; i < gadgets.Count; i++)
            {
                gadgets[i].Top = gadgets[i - 1].Bottom;
                base.WrappedItem.ArrangeGadget(gadgets[i].WrappedItem);
            }
        }
        /// <summary>
        /// Moves each z-order target just above the nearest non-selected top-level gadget over it.
        /// If that gadget is a group whose IsZIndexScope is false, the target goes above the
        /// group's topmost child, going down through nested groups of that kind.
        /// </summary>
        public void IncreaseZIndexForGadgets()
        {
            var selectedItems = GetZIndexCommandTargets();
            if (selectedItems.Count == 0) return;
            var allItems = new List<IGraphicGadgetView>(Gadgets);

            // The selection is removed from the copy. The positions found in allItems are later
            // used as positions in the model's Gadgets list after the selection is removed from
            // that list too.
            allItems.RemoveRange(selectedItems);

            allItems.Sort(m_ZIndexComparer);

            int[] insertAfterIndexes = new int[selectedItems.Count];

            bool hadChanges = false;
            for (int selectedItemIndex = 0; selectedItemIndex < selectedItems.Count; selectedItemIndex++)
            {
                var zIndex = selectedItems[selectedItemIndex].ZIndex;
                int insertAfterItemIndex = -1;
                int nextValue = Int32.MaxValue;
                for (int i = 0; i < allItems.Count; i++)
                {
                    var candidate = allItems[i];
                    var candidateIndex = candidate.ZIndex;
                    // Takes the smallest ZIndex above the target among gadgets with no parent
                    // group. With a target at ZIndex 1 and others B at 2 and C at 3, B (index 0)
                    // is chosen, and the target is later inserted at index 1, between B and C.
                    if (candidateIndex > zIndex && nextValue > candidateIndex && candidate.ParentGroupId == Guid.Empty)
                    {
                        nextValue = candidateIndex;
                        insertAfterItemIndex = i;
                    }
                }

                if (insertAfterItemIndex != -1)
                {
                    var candidate = allItems[insertAfterItemIndex];
                    IGroupingGraphicGadgetView group;
                    while ((group = candidate as IGroupingGraphicGadgetView) != null && !group.IsZIndexScope)
                    {
                        var targetGroupId = group.Id;
                        bool foundChildInTop = false;
                        for (int i = 0; i < allItems.Count; i++)
                        {
                            var candidateGadget = allItems[i];
                            if (candidateGadget.ParentGroupId != targetGroupId) continue;

                            var candidateIndex = candidateGadget.ZIndex;
                            // Inside such a group, the child with the highest ZIndex above
                            // nextValue becomes the insertion point. The while loop repeats if
                            // that child is itself such a group, and stops when a group has no
                            // higher child.
                            if (nextValue < candidateIndex)
                            {
                                nextValue = candidateIndex;
                                insertAfterItemIndex = i;
                                foundChildInTop = true;
                            }
                        }
                        if (!foundChildInTop) break;
                        candidate = allItems[insertAfterItemIndex];
                    }
                    hadChanges = true;
                }
                insertAfterIndexes[selectedItemIndex] = insertAfterItemIndex;
            }

            // If no target has anything above it, both lists are left untouched.
            if (!hadChanges) return;

            // Both scopes close only after every removal and insert, so whatever they hold back
            // covers the whole reorder.
            using (SupressViewUpdate())
            using (base.WrappedItem.DeferZIndexUpdate())
            {
                base.WrappedItem.Gadgets.RemoveRange(selectedItems.Select(g => g.WrappedItem));
                // Inserting from the last target backwards at insertIndex + 1 keeps targets that
                // share an insertion point in their original order. A value of -1, or an index
                // past the end, appends the target instead.
                for (int i = selectedItems.Count - 1; i >= 0; i--)
                {
                    var insertIndex = insertAfterIndexes[i];
                    if (insertIndex == -1)
                        base.WrappedItem.Gadgets.Add(selectedItems[i].WrappedItem);
                    else if (insertIndex > base.WrappedItem.Gadgets.Count)
                        base.WrappedItem.Gadgets.Add(selectedItems[i].WrappedItem);
                    else base.WrappedItem.Gadgets.Insert(insertIndex + 1, selectedItems[i].WrappedItem);
                }
            }
        }
        /// <summary>
        /// Works like IncreaseZIndexForGadgets in the other direction. Each target goes just below
        /// the nearest non-selected top-level gadget under it, and below the lowest child of a
        /// group whose IsZIndexScope is false.
        /// </summary>
        public void DecreaseZIndexForGadgets()
        {
            var selectedItems = GetZIndexCommandTargets();
            if (selectedItems.Count == 0) return;
            var allItems = new List<IGraphicGadgetView>(Gadgets);

            allItems.RemoveRange(selectedItems);

            allItems.Sort(m_ZIndexComparer);

            int[] insertAfterIndexes = new int[selectedItems.Count];

            bool hadChanges = false;

            for (int selectedItemIndex = 0; selectedItemIndex < selectedItems.Count; selectedItemIndex++)
            {
                var zIndex = selectedItems[selectedItemIndex].ZIndex;
                int insertAfterItemIndex = -1;
                // nextValue starts at -1, so any candidate with a ZIndex of 0 or more below the
                // target can be chosen; the largest one wins.
                int nextValue = -1;
                for (int i = 0; i < allItems.Count; i++)
                {
                    var candidate = allItems[i];
                    var candidateIndex = candidate.ZIndex;
                    if (candidateIndex < zIndex && nextValue < candidateIndex && candidate.ParentGroupId == Guid.Empty)
                    {
                        nextValue = candidateIndex;
                        insertAfterItemIndex = i;
                    }
                }

                if (insertAfterItemIndex != -1)
                {
                    var candidate = allItems[insertAfterItemIndex];
                    IGroupingGraphicGadgetView group;
                    while ((group = candidate as IGroupingGraphicGadgetView) != null && !group.IsZIndexScope)
                    {
                        var targetGroupId = group.Id;
                        bool foundChildInTop = false;
                        for (int i = 0; i < allItems.Count; i++)
                        {
                            var candidateGadget = allItems[i];
                            if (candidateGadget.ParentGroupId != targetGroupId) continue;

                            var candidateIndex = candidateGadget.ZIndex;
                            // Here the child with the lowest ZIndex below nextValue wins, so the
                            // target lands under the whole group.
                            if (nextValue > candidateIndex)
                            {
                                nextValue = candidateIndex;
                                insertAfterItemIndex = i;
                                foundChildInTop = true;
                            }
                        }
                        if (!foundChildInTop) break;
                        candidate = allItems[insertAfterItemIndex];
                    }
                    hadChanges = true;
                }
                insertAfterIndexes[selectedItemIndex] = insertAfterItemIndex;
            }

            if (!hadChanges) return;

            using (SupressViewUpdate())
            using (base.WrappedItem.DeferZIndexUpdate())
            {
                base.WrappedItem.Gadgets.RemoveRange(selectedItems.Select(g => g.WrappedItem));
                for (int i = selectedItems.Count - 1; i >= 0; i--)
                {
                    var insertIndex = insertAfterIndexes[i];
                    // Inserting at the found index puts the target before that gadget. With
                    // nothing below it, the target goes to index 0.
                    if (insertIndex == -1) base.WrappedItem.Gadgets.Insert(0, selectedItems[i].WrappedItem);
                    else base.WrappedItem.Gadgets.Insert(insertIndex, selectedItems[i].WrappedItem);
                }
            }
        }
        /// <summary>
        /// Moves all z-order targets to the start of the model's Gadgets list, the same position
        /// DecreaseZIndexForGadgets uses when nothing lies below.
        /// </summary>
        public void SendToBack()
        {
            var targets = GetZIndexCommandTargets();
            if (targets.Count == 0) return;

            // The last target's ZIndex is the bound. If no other gadget has a lower ZIndex,
            // nothing is changed.
            var topMostIndex = targets.Last().ZIndex;
            bool hadChanges = false;
            for (int i = 0; i < Gadgets.Count && !hadChanges; i++)
                if (Gadgets[i].ZIndex < topMostIndex && !targets.Contains(Gadgets[i]))
                    hadChanges = true;

            if (!hadChanges) return;

            using (SupressViewUpdate())
            using (base.WrappedItem.DeferZIndexUpdate())
            {
                base.WrappedItem.Gadgets.RemoveRange(targets.Select(t => t.WrappedItem));
                // Inserting each target at 0 in reverse order leaves the targets at the front, in
                // the order GetZIndexCommandTargets returned them.
                foreach (var gadgetModel in targets.Select(gadget => gadget.WrappedItem).Reverse())
                    base.WrappedItem.Gadgets.Insert(0, gadgetModel);
            }
        }
    }
}

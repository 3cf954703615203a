/*
 * Aligns, resizes and spaces the selected gadgets of an HMI graphic editor page that are not
 * inside a group. Every method first keeps only the gadgets of SelectedGadgets whose ParentGroupId
 * is Guid.Empty. It then picks a reference gadget or an ordering, usually by Left with ZIndex as
 * tie-breaker. Next it writes new geometry onto each gadget view and passes that gadget's
 * WrappedItem to WrappedItem.ArrangeGadget, one call per changed gadget. The increase and decrease
 * spacing methods check every planned move against the page edges first, and return without moving
 * anything if a gadget would cross one.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
	public partial class GraphicEditorPageView : ModelViewModel<Definitions.HmiGraphicEditor.GraphicEditorPage>, IGraphicEditorPageView
	{
        #region Instance Methods
        public void AlignGadgetsToBottom()
        {
            // Grouped gadgets are excluded, and with fewer than two ungrouped gadgets nothing
            // changes.
            var selectedGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty)).ToList();
            if (selectedGadgets.Count > 1)
            {
                // The reference is the gadget with the largest Bottom, and on equal Bottom the one
                // with the lowest ZIndex; every selected gadget's Bottom is set to it.
                var firstSelectedGadget = selectedGadgets.OrderByDescending(g => g.Bottom)
                                                         .ThenBy(g => g.ZIndex)
                                                         .First();
                foreach (Definitions.HmiGraphicEditor.IGraphicGadgetView gadgetView in selectedGadgets)
                {
                    gadgetView.Bottom = firstSelectedGadget.Bottom;
                    WrappedItem.ArrangeGadget(gadgetView.WrappedItem);
                }
            }
        }

        public void AlignGadgetsToMiddle()
        {
            var selectedGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty)).ToList();
            if (selectedGadgets.Count > 1)
            {
                // The reference is the leftmost gadget, not the topmost, and its vertical center
                // becomes the shared center line.
                var firstSelectedGadget = selectedGadgets.OrderBy(g => g.Left)
                                                         .ThenBy(g => g.ZIndex)
                                                         .First();
                // Example: reference Top 100 and Height 40 give a middle of 120, so a gadget of
                // Height 20 gets Top 110.
                var gadgetMiddle = firstSelectedGadget.Top + (firstSelectedGadget.Height / 2);
                foreach (Definitions.HmiGraphicEditor.IGraphicGadgetView gadgetView in selectedGadgets)
                {
                    gadgetView.Top = (gadgetMiddle - (gadgetView.Height / 2));
                    WrappedItem.ArrangeGadget(gadgetView.WrappedItem);
                }
            }
        }

        public void MakeSameWidthForGadgets()
        {
            var selectedGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty)).ToList();
            if (selectedGadgets.Count > 1)
            {
                // Width is copied from the leftmost gadget, with lowest ZIndex breaking ties, and
                // positions are left unchanged.
                var firstSelectedGadget = selectedGadgets.OrderBy(g => g.Left)
                                                         .ThenBy(g => g.ZIndex)
                                                         .First();
                foreach (Definitions.HmiGraphicEditor.IGraphicGadgetView gadgetView in selectedGadgets)
                {
                    gadgetView.Width = firstSelectedGadget.Width;
                    WrappedItem.ArrangeGadget(gadgetView.WrappedItem);
                }
            }
        }

        public void MakeSameHeightForGadgets()
        {
            var selectedGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty)).ToList();
            if (selectedGadgets.Count > 1)
            {
                // Same reference choice as the width case, applied to Height only.
                var firstSelectedGadget = selectedGadgets.OrderBy(g => g.Left)
                                                         .ThenBy(g => g.ZIndex)
                                                         .First();
                foreach (Definitions.HmiGraphicEditor.IGraphicGadgetView gadgetView in selectedGadgets)
                {
                    gadgetView.Height = firstSelectedGadget.Height;
                    WrappedItem.ArrangeGadget(gadgetView.WrappedItem);
                }
            }
        }

        public void MakeSameSizeForGadgets()
        {
            var selectedGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty)).ToList();
            if (selectedGadgets.Count > 1)
            {
                // Both dimensions come from the same leftmost reference gadget, so all the
                // selected gadgets end up with its size.
                var firstSelectedGadget = selectedGadgets.OrderBy(g => g.Left)
                                                         .ThenBy(g => g.ZIndex)
                                                         .First();
                foreach (Definitions.HmiGraphicEditor.IGraphicGadgetView gadgetView in selectedGadgets)
                {
                    gadgetView.Width = firstSelectedGadget.Width;
                    gadgetView.Height = firstSelectedGadget.Height;
                    WrappedItem.ArrangeGadget(gadgetView.WrappedItem);
                }
            }
        }

        public void EquateHorizontalSpacingForGadgets()
        {
            var selectedGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty)).ToList();
            // At least three gadgets are needed: two fixed ends plus at least one gadget to place
            // between them.
            if (selectedGadgets.Count  > 2)
            {
                // The gadget with the smallest Left and the one with the largest Right stay where
                // they are; only the gadgets between them move.
                var leftGadget = selectedGadgets.OrderBy(g => g.Left)
                                                .ThenBy(g => g.ZIndex)
                                                .First();
                var rightGadget = selectedGadgets.OrderByDescending(g => g.Right)
                                                 .ThenBy(g => g.ZIndex)
                                                 .First();
                // The middle gadgets are placed in Left order, with the higher ZIndex first on
                // ties.
                var middleGadgets = selectedGadgets.Where(g => !g.Equals(leftGadget) && !g.Equals(rightGadget))
                                                   .OrderBy(g => g.Left)
                                                   .ThenByDescending(g => g.ZIndex)
                                                   .ToList();

                if (middleGadgets.Count > 0)
                {
                    // Calculate local horizontal spacing between middle gadgets.
                    // Space between gadgets left and right borders.
                    var totalMiddleGadgetsWidth = middleGadgets.Sum(g => g.Width);
                    // Example: leftGadget.Right 100, rightGadget.Left 300 and middle widths 50 and
                    // 60 give (200 - 110) / 3 = 30, so the middle gadgets land at 130..180 and
                    // 210..270, leaving 30 before 300; if the middle widths exceed the gap,
                    // spacing is negative and the gadgets overlap.
                    var spacing = (rightGadget.Left - leftGadget.Right - totalMiddleGadgetsWidth) / (middleGadgets.Count + 1);

                    // Apply local spaing to all selected gadgets.
                    var previousRight = leftGadget.Right;
                    foreach (var middleGadget in middleGadgets)
                    {
                        middleGadget.Left = previousRight + spacing;
                        // Right is read after Left has been set, so each gadget is placed relative
                        // to the new right edge of the one before it.
                        previousRight = middleGadget.Right;
                        WrappedItem.ArrangeGadget(middleGadget.WrappedItem);
                    }
                }
            }
        }

        public void IncreaseHorizontalSpacingForGadgets()
        {
            // Gadgets with the same Left form one column that moves as a unit, and the columns are
            // sorted by Left; the first column never moves.
            var consecutiveGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty))
                                                    .GroupBy(gadget => gadget.Left)
                                                    .OrderBy(group => group.Key)
                                                    .ToList();
            if (consecutiveGadgets.Count > 1)
            {
                // Moves are in GridSize steps, and the page Width is the right-hand limit.
                var offset = GridSize;
                var upperBoundWidth = Width;
                var step = 1;
                // Stop if a gadget would leave HMI page borders with defined offset.
                foreach (var consecutiveGroup in consecutiveGadgets.Skip(1))
                {
                    var localOffset = step * offset;
                    // The k-th column after the first would move k * GridSize to the right, for
                    // example 10, 20, 30 with GridSize 10. If any gadget's right edge would then
                    // pass Width, the method returns before anything has moved.
                    if (consecutiveGroup.Any(gadget => gadget.Right + localOffset > upperBoundWidth))
                    {
                        return;
                    }
                    step++;
                }

                // The move pass repeats the same step sequence as the check, so each column moves
                // exactly as far as was checked.
                step = 1;

                foreach (var consecutiveGroup in consecutiveGadgets.Skip(1))
                {
                    // Walk through the left sorted horizontal gadget list.
                    // 1) Move current gadget to the right by the defined offset.
                    foreach (var consecutiveGadget in consecutiveGroup)
                    {
                        consecutiveGadget.Left += step * offset;
                        WrappedItem.ArrangeGadget(consecutiveGadget.WrappedItem);
                    }
                    step++;
                }
            }
        }

        public void DecreaseHorizontalSpacingForGadgets()
        {
            // Same column grouping as the increase case, ordered by Left.
            var consecutiveGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty))
                                                    .GroupBy(gadget => gadget.Left)
                                                    .OrderBy(group => group.Key)
                                                    .ToList();

            if (consecutiveGadgets.Count > 1)
            {
                var offset = GridSize;
                var step = 1;
                // Stop if a gadget would leave HMI page borders with defined offset.
                foreach (var group in consecutiveGadgets.Skip(1))
                {
                    var localOffset = step * offset;
                    // The k-th column after the first would move k * GridSize to the left; if any
                    // gadget would get a negative Left, nothing is moved.
                    if (group.Any(gadget => gadget.Left - localOffset < 0))
                    {
                        return;
                    }
                    step++;
                }

                // step starts at 0 here so the first column gets offset 0 and only sets
                // previousEarliestRight, the largest Right of the column before.
                step = 0;
                int previousEarliestRight = 0;

                // Walk through the left sorted horizontal gadget list.
                foreach (var group in consecutiveGadgets)
                {
                    int localMaximumRight = 0;
                    // Null means no gadget in this column would collide, so the full step offset
                    // is used.
                    int? localCollisionMaximumRight = null;
                    var localOffset = step * offset;

                    // Skip first gadget.
                    if (step != 0)
                    {
                        foreach (var gadget in group)
                        {
                            // A gadget collides if the full shift would put its Left before the
                            // previous column's right edge. Example: previous right 100, offset 20
                            // and Left 110 give 90 < 100, so the shift for it is 10 and it stops
                            // at 100. The largest such distance in the column wins. Because the
                            // running maximum starts from 0, a gadget that already overlaps the
                            // previous column makes the shift at least 0, never negative.
                            if (gadget.Left - localOffset < previousEarliestRight)
                            {
                                localCollisionMaximumRight = Math.Max(localCollisionMaximumRight ?? 0, gadget.Left - previousEarliestRight);                            
                            }
                        }
                    }

                    // 1) Find gadgets from the selection, which are at their current position
                    // moved away from the previous right side minus the offset;
                    // 2) Move current gadget to the left by the defined offset
                    //    of either the found gadget's distance to it's previous gadget right edge
                    //    or the minimum gap between the leftmost gadget to the left-most position on the bitmap.
                    foreach (var gadget in group)
                    {
                        if (step != 0)
                        {
                            // Every gadget in a column moves by the same amount, so the column
                            // stays aligned.
                            gadget.Left -= localCollisionMaximumRight ?? localOffset;
                            WrappedItem.ArrangeGadget(gadget.WrappedItem);
                        }                       
                        // The maximum Right is taken after the move, so the next column is checked
                        // against this column's new position.
                        localMaximumRight = Math.Max(localMaximumRight, gadget.Right);
                    }
                    step++;
                    previousEarliestRight = localMaximumRight;
                }
            }
        }

        public void RemoveHorizontalSpacingForGadgets()
        {
            // Unlike the increase and decrease cases, gadgets are not grouped by Left. Each gadget
            // is chained on its own in Left order, with ZIndex breaking ties.
            var consecutiveGadgets = SelectedGadgets.Where(g => g.ParentGroupId.Equals(System.Guid.Empty))
                                          .OrderBy(g => g.Left)
                                          .ThenBy(g => g.ZIndex)
                                          .ToList();
            if (consecutiveGadgets.Count > 1)
            {
                // Make right edge of each gadget components left edge forming an uninterupted consecutive line.
                for (int i = 1; i < consecutiveGadgets.Count; i++)
                {
                    // Each gadget keeps its width and starts at the new Right of the previous one.
                    // Example: A at 0..50 and B at 80 with width 30 put B at 50..80, and the next
                    // gadget starts at 80. The leftmost gadget stays put, and there is no check
                    // against the page width.
                    consecutiveGadgets[i].Left = consecutiveGadgets[i-1].Right;
                    WrappedItem.ArrangeGadget(consecutiveGadgets[i].WrappedItem);
                }
            }
        }
        #endregion Instance Methods
    }
}

/*
 * Lays out children as a single-row band of half-type elements and a two-row band of full-type
 * elements. When the inherited SmallSize flag from RibbonHorizontalWrapPanel is set, it uses
 * ElementSize.SmallSize and MiddleSize instead of HalfSize and FullSize. MeasureTwoRows balances
 * full-type children between the rows by filling the first row from the left and the second row
 * from the right, and returns the index where the rows split. Under ChildrenOrder.Default, runs of
 * consecutive children with the same element size are placed one after another; the other orders
 * place one whole band beside the other. ArrangeOverride repeats the measure arithmetic and, under
 * Default, reuses row heights that MeasureOverride stored in fields, so a measure pass must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RALROVO.Controls.Wpf.MenuControls;

namespace RALROVO.Controls.Wpf {
    public class RibbonTwoRowsPanel : Panel {

        /// <summary>
        /// Inherited attached flag; a change invalidates the parent's measure.
        /// </summary>
        public static readonly DependencyProperty ForceFullSizeProperty = DependencyProperty.RegisterAttached("ForceFullSize", typeof(Boolean), typeof(RibbonTwoRowsPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty ForceHalfSizeProperty = DependencyProperty.RegisterAttached("ForceHalfSize", typeof(Boolean), typeof(RibbonTwoRowsPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetForceFullSize(DependencyObject obj) { return (bool) obj.GetValue(ForceFullSizeProperty); }

        public static void SetForceFullSize(DependencyObject obj, bool value) { obj.SetValue(ForceFullSizeProperty, value); }

        public static bool GetForceHalfSize(DependencyObject obj) { return (bool) obj.GetValue(ForceHalfSizeProperty); }

        public static void SetForceHalfSize(DependencyObject obj, bool value) { obj.SetValue(ForceHalfSizeProperty, value); }


        /// <summary>
        /// Compared only for equality in this panel, never combined as flags.
        /// </summary>
        public enum ChildrenOrder { Default = 1, HalfSizeFirst = 2, FullSizeFirst = 4 }

        private ChildrenOrder m_Order = ChildrenOrder.HalfSizeFirst;

        /// <summary>
        /// Written by MeasureOverride under Default only; ArrangeOverride uses it as the first
        /// row's height and as the second row's top offset.
        /// </summary>
        private double m_FirstRowHeight;

        private double m_SecondRowHeight;

        /// <summary>
        /// Plain field behind the property, so changing Order does not by itself start a new layout
        /// pass.
        /// </summary>
        public ChildrenOrder Order { get { return m_Order; } set { m_Order = value; } }
 

        public RibbonTwoRowsPanel() {}


        protected override Size MeasureOverride(Size constraint) {
            Size calculatedSize = new Size();

            // Every child is measured against the whole constraint; the band arithmetic below only
            // sums the resulting desired sizes.
            MeasureChildren(InternalChildren, constraint);

            bool useSmallSize = (bool) GetValue(RibbonHorizontalWrapPanel.SmallSizeProperty);
            ElementSize halfSize = useSmallSize ? ElementSize.SmallSize : ElementSize.HalfSize;
            ElementSize fullSize = useSmallSize ? ElementSize.MiddleSize : ElementSize.FullSize;

            if (Order == ChildrenOrder.Default) {
                double firstRowWidth = 0d;
                double secondRowWidth = 0d;

                m_FirstRowHeight = 0d;
                m_SecondRowHeight = 0d;

                // Example: element sizes H, H, F, F, H form the groups 0–1, 2–3 and 4. Each half
                // group starts after the longer row, and each full group continues both rows from
                // where they currently end.
                foreach (SizeGroup group in GetSizeGroups(InternalChildren)) {
                    if ((group.Size & halfSize) > 0) {
                        Size tmp = MeasureSingleRow(InternalChildren, group.From, group.To, halfSize);

                        // A half group spans both rows, so it starts after whichever row is
                        // longer, and afterwards both rows end at its right edge.
                        firstRowWidth = Math.Max(firstRowWidth, secondRowWidth) + tmp.Width;
                        secondRowWidth = firstRowWidth;
                        calculatedSize.Height = Math.Max(calculatedSize.Height, tmp.Height);
                    }
                    if ((group.Size & fullSize) > 0) {
                        // The current row widths are passed as offsets so MeasureTwoRows balances
                        // the new children against rows that are already uneven.
                        Tuple<Size, Size, int> tmp = MeasureTwoRows(InternalChildren, group.From, group.To, firstRowWidth, secondRowWidth, fullSize);

                        firstRowWidth += tmp.Item1.Width;
                        secondRowWidth += tmp.Item2.Width;

                        // Row heights are kept as maxima over all full groups so the rows of every
                        // group line up.
                        m_FirstRowHeight = Math.Max(m_FirstRowHeight, tmp.Item1.Height);
                        m_SecondRowHeight = Math.Max(m_SecondRowHeight, tmp.Item2.Height);
                        calculatedSize.Height = Math.Max(calculatedSize.Height, m_FirstRowHeight + m_SecondRowHeight);
                    }
                }
                calculatedSize.Width = Math.Max(firstRowWidth, secondRowWidth);
            } else {
                // Measures one band of all half-type children and one two-row band of all
                // full-type children. Width is their sum and height is the taller band. An empty
                // panel gives 0 by 0, because with rightIndex -1 neither helper's loop runs.
                Size tmp = MeasureSingleRow(InternalChildren, 0, InternalChildren.Count - 1, halfSize);
                Tuple<Size, Size, int> size = MeasureTwoRows(InternalChildren, 0, InternalChildren.Count - 1, 0d, 0d, fullSize);

                calculatedSize.Width = tmp.Width + Math.Max(size.Item1.Width, size.Item2.Width);
                calculatedSize.Height = Math.Max(tmp.Height, size.Item1.Height + size.Item2.Height);
            }

            return calculatedSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            bool useSmallSize = (bool) GetValue(RibbonHorizontalWrapPanel.SmallSizeProperty);
            ElementSize halfSize = useSmallSize ? ElementSize.SmallSize : ElementSize.HalfSize;
            ElementSize fullSize = useSmallSize ? ElementSize.MiddleSize : ElementSize.FullSize;

            if (Order == ChildrenOrder.Default) {
                double firstRowWidth = 0d;
                double secondRowWidth = 0d;

                // Redoes the grouping and the same width arithmetic as MeasureOverride, so each
                // group lands where it was measured.
                foreach (var group in GetSizeGroups(InternalChildren)) {
                    if ((group.Size & halfSize) > 0) {
                        var tmp = MeasureSingleRow(InternalChildren, group.From, group.To, halfSize);
                        double left = Math.Max(firstRowWidth, secondRowWidth);
                        // End indices are exclusive here, hence To + 1.
                        ArrangeLine(left, 0d, tmp.Height, group.From, group.To + 1, halfSize);

                        firstRowWidth = left + tmp.Width;
                        secondRowWidth = firstRowWidth;
                    }

                    if ((group.Size & fullSize) > 0) {
                        var tmp = MeasureTwoRows(InternalChildren, group.From, group.To, firstRowWidth, secondRowWidth, fullSize);

                        // tmp.Item3 splits the group: children before it go on the first row at
                        // top 0, and the rest go on the second row below m_FirstRowHeight.
                        ArrangeLine(firstRowWidth, 0d, m_FirstRowHeight, group.From, tmp.Item3, fullSize);
                        ArrangeLine(secondRowWidth, m_FirstRowHeight, tmp.Item2.Height, tmp.Item3, group.To + 1, fullSize);

                        firstRowWidth += tmp.Item1.Width;
                        secondRowWidth += tmp.Item2.Width;
                    }
                }
            }

            // Places both full-type rows at the left edge, then the half-type row after the wider
            // of them, stretched to the height of the taller band.
            if (Order == ChildrenOrder.HalfSizeFirst) {
                var tmpHalf = MeasureSingleRow(InternalChildren, 0, InternalChildren.Count - 1, halfSize);
                Tuple<Size, Size, int> tmpFull = MeasureTwoRows(InternalChildren, 0, InternalChildren.Count - 1, 0d, 0d, fullSize);

                ArrangeLine(0d, 0d, tmpFull.Item1.Height, 0, tmpFull.Item3, fullSize);
                ArrangeLine(0d, tmpFull.Item1.Height, tmpFull.Item2.Height, tmpFull.Item3, InternalChildren.Count, fullSize);

                double height = Math.Max(tmpHalf.Height, tmpFull.Item1.Height + tmpFull.Item2.Height);
                double left = Math.Max(tmpFull.Item1.Width, tmpFull.Item2.Width);
                ArrangeLine(left, 0d, height, 0, InternalChildren.Count, halfSize);
            }

            // Places the half-type row at the left edge at the full band height, then both
            // full-type rows starting at its width.
            if (Order == ChildrenOrder.FullSizeFirst) {
                var tmpHalf = MeasureSingleRow(InternalChildren, 0, InternalChildren.Count - 1, halfSize);
                Tuple<Size, Size, int> tmpFull = MeasureTwoRows(InternalChildren, 0, InternalChildren.Count - 1, 0d, 0d, fullSize);

                double height = Math.Max(tmpHalf.Height, tmpFull.Item1.Height + tmpFull.Item2.Height);
                ArrangeLine(0d, 0d, height, 0, InternalChildren.Count, halfSize);

                ArrangeLine(tmpHalf.Width, 0d, tmpFull.Item1.Height, 0, tmpFull.Item3, fullSize);
                ArrangeLine(tmpHalf.Width, tmpFull.Item1.Height, tmpFull.Item2.Height, tmpFull.Item3, InternalChildren.Count, fullSize);
            }

            return finalSize;
        }

        /// <summary>
        /// Places children in [startIndex, endIndex) whose element size matches includeElements,
        /// starting at left, each at its desired width and the given lineHeight. Skipped children
        /// do not advance the position.
        /// </summary>
        private void ArrangeLine(double left, double top, double lineHeight, int startIndex, int endIndex, ElementSize includeElements) {

            double uvPos = left;
            UIElementCollection children = InternalChildren;

            for (int i = startIndex; i < endIndex; i++) {
                UIElement child = children[i];
                if (child == null || !child.IsElementSize(includeElements)) { continue; }

                var size = new Size(child.DesiredSize.Width, child.DesiredSize.Height);
                child.Arrange(new Rect(uvPos, top, size.Width, lineHeight));
                uvPos += size.Width;
            }
        }

        private void MeasureChildren(UIElementCollection children, Size constraint) { foreach (UIElement child in children) { child.Measure(constraint); } }

        /// <summary>
        /// Splits children into runs of consecutive equal GetElementSize values; for example H, H,
        /// F, H gives 0–1, 2 and 3. An empty collection gives an empty list.
        /// </summary>
        private IList<SizeGroup> GetSizeGroups(UIElementCollection children) {
            var result = new List<SizeGroup>();
            SizeGroup current = null;

            for (int i = 0; i < children.Count; i++) {
                if (current == null) {
                    current = new SizeGroup(i, i, children[i].GetElementSize());
                } else if (current.Size == children[i].GetElementSize()) {
                    current.To = i;
                } else if (current.Size != children[i].GetElementSize()) {
                    result.Add(current);
                    current = new SizeGroup(i, i, children[i].GetElementSize());
                }
            }
            // Adds the last open run, which is only added to the list when a different size
            // follows it.
            if (current != null && !result.Contains(current)) { result.Add(current); }

            return result;
        }

        /// <summary>
        /// Works on an inclusive index range, summing widths and taking the tallest height of
        /// matching children only.
        /// </summary>
        private Size MeasureSingleRow(UIElementCollection children, int leftIndex, int rightIndex, ElementSize includeElements) {
            double width = 0d;
            double height = 0d;

            for (int i = leftIndex; i <= rightIndex; i++) {
                UIElement child = children[i];

                if (child.IsElementSize(includeElements)) {
                    width += child.DesiredSize.Width;
                    height = Math.Max(height, child.DesiredSize.Height);
                }
            }

            return new Size(width, height);
        }

        /// <summary>
        /// Two-pointer split of an inclusive range. While indices remain, the row whose right edge
        /// (offset plus width so far) is shorter takes the next child: the first row from the left
        /// end, the second row from the right end. Ties go to the first row. Non-matching children
        /// use up their index without adding size. Example with widths 50, 40 and 30 and zero
        /// offsets: the first row takes 50, then the second takes 30 and 40, giving rows of 50 and
        /// 70 and split index 1.
        /// </summary>
        private Tuple<Size, Size, int> MeasureTwoRows(UIElementCollection children, int leftIndex, int rightIndex, double leftFirstRow, double leftSecondRow, ElementSize includeElements) {
            double firstRowWidth = 0d;
            double secondRowWidth = 0d;

            double firstRowHeight = 0d;
            double secondRowHeight = 0d;

            while (leftIndex <= rightIndex) {
                if (leftFirstRow + firstRowWidth <= leftSecondRow + secondRowWidth) {
                    if (children[leftIndex].IsElementSize(includeElements)) {
                        firstRowWidth += children[leftIndex].DesiredSize.Width;
                        firstRowHeight = Math.Max(firstRowHeight, children[leftIndex].DesiredSize.Height);
                    }
                    ++leftIndex;
                    continue;
                } else {
                    if (children[rightIndex].IsElementSize(includeElements)) {
                        secondRowWidth += children[rightIndex].DesiredSize.Width;
                        secondRowHeight = Math.Max(secondRowHeight, children[rightIndex].DesiredSize.Height);
                    }
                    --rightIndex;
                }
            }

            // After the loop leftIndex equals rightIndex + 1, the first index of the second row,
            // so both rows keep the children's original order.
            return new Tuple<Size, Size, int>(new Size(firstRowWidth, firstRowHeight), new Size(secondRowWidth, secondRowHeight), leftIndex);
        }
    }
}

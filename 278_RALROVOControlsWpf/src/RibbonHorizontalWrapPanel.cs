/*
 * Lays out children left to right in lines, shrinking children from the end until they fit and
 * wrapping any that still overflow. MeasureOverride clears the inherited SmallSize attached flag
 * on every child and measures them. It then sets SmallSize on children from the last one backward
 * while the summed desired width still reaches the available width. Descendants such as
 * RibbonTwoRowsPanel read that inherited flag. With Wrap on, measure and arrange both break before
 * a child that would overflow the line, and a child wider than the panel gets a line to itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALROVO.Controls.Wpf {
    public class RibbonHorizontalWrapPanel : Panel {

        #region Constructors

        public RibbonHorizontalWrapPanel() {}

        #endregion

        #region Variables

        /// <summary>
        /// When false, every child stays on one line regardless of the available width.
        /// </summary>
        public static readonly DependencyProperty WrapProperty = DependencyProperty.Register("Wrap", typeof(bool), typeof(RibbonHorizontalWrapPanel), new UIPropertyMetadata(true));

        /// <summary>
        /// Inherits passes the flag down to descendants, and AffectsParentMeasure makes any change
        /// remeasure the parent.
        /// </summary>
        public static readonly DependencyProperty SmallSizeProperty = DependencyProperty.RegisterAttached("SmallSize", typeof(Boolean),
            typeof(RibbonHorizontalWrapPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.Inherits));

        #endregion

        #region Properties

        public bool Wrap {
            get { return (bool) GetValue(WrapProperty); }
            set { SetValue(WrapProperty, value); }
        }

        public static bool GetSmallSize(DependencyObject obj) { return (bool) obj.GetValue(SmallSizeProperty); }

        public static void SetSmallSize(DependencyObject obj, bool value) { obj.SetValue(SmallSizeProperty, value); }

        #endregion

        #region Methods

        protected override Size MeasureOverride(Size constraint) {
            Size calculatedSize = new Size();
            Size lineSize = new Size();

            UIElementCollection children = InternalChildren;

            // Resetting first lets children that were shrunk under a narrower constraint return to
            // normal size.
            foreach (UIElement child in children) { child.SetValue(SmallSizeProperty, false); }

            MeasureChildren(constraint);

            int numberOfSmallBtns = children.Count;

            // Uses >=, so a total exactly equal to the width still shrinks one more child.
            // Example: width 300 with children of 120, 120 and 120 (total 360) shrinks the third;
            // if it remeasures to 60 the total is exactly 300, so the second shrinks too. The loop
            // stops once every child is small, even if they still overflow.
            while (numberOfSmallBtns > 0 && ChildrenTotalWidth() >= constraint.Width) {
                numberOfSmallBtns--;
                children[numberOfSmallBtns].SetValue(SmallSizeProperty, true);
                children[numberOfSmallBtns].Measure(constraint);
            }

            for (int i = 0, count = children.Count; i < count; i++) {
                var child = children[i];
                if (child == null) { continue; }

                // A child that would push the open line past the width closes that line: the
                // line's width feeds the overall width and its height is added to the total.
                if (Wrap && lineSize.Width + child.DesiredSize.Width > constraint.Width) {
                    calculatedSize.Width = Math.Max(lineSize.Width, calculatedSize.Width);
                    calculatedSize.Height += lineSize.Height;
                    lineSize = child.DesiredSize;
                    // A child wider than the constraint is counted as a full line on its own, and
                    // the next child starts a fresh empty line.
                    if (child.DesiredSize.Width > constraint.Width) {
                        calculatedSize.Width = Math.Max(child.DesiredSize.Width, calculatedSize.Width);
                        calculatedSize.Height += child.DesiredSize.Height;
                        lineSize = new Size();
                    }
                } else {
                    lineSize.Width += child.DesiredSize.Width;
                    lineSize.Height = Math.Max(child.DesiredSize.Height, lineSize.Height);
                }
            }

            // Adds the last open line, which the loop never closes.
            calculatedSize.Width = Math.Max(lineSize.Width, calculatedSize.Width);
            calculatedSize.Height += lineSize.Height;

            return calculatedSize;
        }

        private void MeasureChildren(Size constraint) { foreach (UIElement child in InternalChildren) { child.Measure(constraint); } }

        private double ChildrenTotalWidth() {
            double width = 0;
            foreach (UIElement child in InternalChildren) { width += child.DesiredSize.Width; }
            return width;
        }

        /// <summary>
        /// Repeats the measure pass's line breaking against finalSize. start tracks the first index
        /// of the open line and uv its top offset. Returns finalSize unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            int start = 0;

            double uv = 0;
            Size lineSize = new Size();
            UIElementCollection children = InternalChildren;

            for (int i = 0, count = children.Count; i < count; i++) {
                UIElement child = children[i];
                if (child == null) { continue; }

                if (Wrap && lineSize.Width + child.DesiredSize.Width > finalSize.Width) {
                    arrangeLine(uv, lineSize.Height, start, i);
                    uv += lineSize.Height;
                    lineSize = child.DesiredSize;
                    start = i;
                    if (child.DesiredSize.Width > finalSize.Width) {
                        // The oversized child is arranged on its own line, so the next line
                        // starts after it.
                        arrangeLine(uv, child.DesiredSize.Height, i, i + 1);
                        uv += child.DesiredSize.Height;
                        lineSize = new Size();
                        start = i + 1;
                    }
                } else {
                    lineSize.Width += child.DesiredSize.Width;
                    lineSize.Height = Math.Max(child.DesiredSize.Height, lineSize.Height);
                }
            }

            if (start < children.Count) { arrangeLine(uv, lineSize.Height, start, children.Count); }

            return finalSize;
        }

        /// <summary>
        /// The first parameter is the line's top offset. Children in [start, end) are placed from x
        /// = 0 at their desired width, all given lineHeight.
        /// </summary>
        private void arrangeLine(double height, double lineHeight, int start, int end) {

            double uvPos = 0;
            UIElementCollection children = InternalChildren;

            for (int i = start; i < end; i++) {
                UIElement child = children[i];
                if (child == null) { continue; }

                var size = new Size(child.DesiredSize.Width, child.DesiredSize.Height);
                child.Arrange(new Rect(uvPos, height, size.Width, lineHeight));
                uvPos += size.Width;
            }
        }

        #endregion
    }
}

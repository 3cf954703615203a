/*
 * Arranges its children as a WrapPanel does, but first works out how many children fit side by
 * side in the arranged width. It publishes that count as VisibleItems and whether anything spills
 * as IsOverflowing. Spilled items live in OverflowTarget, which is either a Panel or an
 * ItemsControl holding a Panel looked up as "spillPanel". When every own child fits, the target's
 * children are also measured to see how many would fit back. When the marker is enabled, OnRender
 * draws "..." after the last visible child and stores its width in OverflowMarkerWidth for the
 * next arrange pass.
 */
using RALROVO.Controls.Wpf;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.SharkPLC.IDE.Controls
{
    public class OverflowWrapPanel : WrapPanel
    {
        /// <summary>
        /// Shared between the two passes: OnRender writes the measured "..." width plus 2, and
        /// ArrangeOverride compares leftover space against it. Arrange passes before the first
        /// render use 10.
        /// </summary>
        private double OverflowMarkerWidth { get; set; }
        public OverflowWrapPanel()
        {
            OverflowMarkerWidth = 10;
        }

        /// <summary>
        /// AffectsArrange makes a new target rerun ArrangeOverride, so the counts are recomputed
        /// against the new target's children.
        /// </summary>
        public static readonly DependencyProperty OverflowTargetProperty =
                 DependencyProperty.Register("OverflowTarget", typeof(UIElement), typeof(OverflowWrapPanel),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange, OnOverflowTargetChanged));

        public UIElement OverflowTarget
        {
            get { return (UIElement)GetValue(OverflowTargetProperty); }
            set { SetValue(OverflowTargetProperty, value); }
        }

        /// <summary>
        /// Output written by every ArrangeOverride call; it is meant to be read, not set from
        /// outside.
        /// </summary>
        public static readonly DependencyProperty VisibleItemsProperty =
                   DependencyProperty.Register("VisibleItems", typeof(int), typeof(OverflowWrapPanel));

        public int VisibleItems
        {
            get
            {
                // Falls back to 0 when the stored value is not an int.
                return GetValue(VisibleItemsProperty) is int value ? value : 0;
            }
            set { SetValue(VisibleItemsProperty, value); }
        }

        public static readonly DependencyProperty IsOverflowingProperty =
                   DependencyProperty.Register("IsOverflowing", typeof(bool), typeof(OverflowWrapPanel));

        public bool IsOverflowing
        {
            get { return GetValue(IsOverflowingProperty) is bool value ? value : false; }
            set { SetValue(IsOverflowingProperty, value); }
        }

        /// <summary>
        /// Affects both passes: arrange, because the marker can cost one visible item, and render,
        /// because it draws the marker.
        /// </summary>
        public static readonly DependencyProperty OverflowMarkerEnabledProperty =
           DependencyProperty.Register("OverflowMarkerEnabled", typeof(bool), typeof(OverflowWrapPanel),
                  new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public bool OverflowMarkerEnabled
        {
            get { return GetValue(OverflowMarkerEnabledProperty) is bool value ? value : false; }
            set { SetValue(OverflowMarkerEnabledProperty, value); }
        }

        private static void OnOverflowTargetChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var panel = source as OverflowWrapPanel;
            if (panel != null)
                panel.UpdateOverflowTarget(args.OldValue as WrapPanel, args.NewValue as WrapPanel);
        }

        /// <summary>
        /// Only requests a new arrange pass; the counting happens in ArrangeOverride.
        /// </summary>
        private void UpdateOverflowTarget(WrapPanel oldTarget, WrapPanel newTarget)
        {
            InvalidateArrange();
        }

        // Size constraining
        protected override Size ArrangeOverride(Size finalSize)
        {
            double width = finalSize.Width;
            UIElementCollection children = Children;
            UIElementCollection overflowedChildren = null;
            // The target decides where spilled children are read from. Without a usable one,
            // counting is skipped.
            var target = OverflowTarget;
            if (target is Panel overflowTargetPanel)
                overflowedChildren = overflowTargetPanel.Children;
            else if (target is ItemsControl overflowTargetItemsControl)
            {
                // The ?. leaves overflowedChildren null when the lookup returns null, which falls
                // into the no-target branch below.
                var spillPanel = overflowTargetItemsControl.GetFirstChildByName<Panel>("spillPanel");
                overflowedChildren = spillPanel?.Children;
            }

            // With nothing to spill into, every own child counts as visible and nothing is marked
            // overflowing.
            if (overflowedChildren == null)
            {
                //no child panel found
                VisibleItems = children.Count;
                IsOverflowing = false;
                return base.ArrangeOverride(finalSize);
            }

            int visibleIndex = 0;
            double sum = 0;

            // Childs can be 0 when collapsing a group
            foreach (UIElement child in children)
            {
                // Measuring with infinite space gives each child's natural width rather than a
                // width squeezed by the current layout.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size desiredSize = child.DesiredSize;
                //use DesiredSize vs ActualSize: https://msdn.microsoft.com/en-us/library/system.windows.frameworkelement.actualwidth%28v=vs.110%29.aspx#Anchor_5
                double elem = desiredSize.Width;

                // Example: width 100 and child widths 40, 30, 50. The running sum is 40, then 70,
                // and 70+50 exceeds 100, so the count stops at 2. With the marker enabled and a
                // 10-wide marker, leftover 30 keeps it at 2. Widths 40, 55, 20 leave 5, which
                // drops the count to 1 to make room for "...".
                if (sum + elem > width)
                {
                    if (OverflowMarkerEnabled)
                    {
                        if ((width - sum) < OverflowMarkerWidth)
                        {
                            // Show '...'
                            visibleIndex--;
                        }
                    }
                    break;
                }

                sum += elem;
                visibleIndex += 1;
            }

            // All own children fit, so counting continues into the spilled children with the same
            // sum and index. VisibleItems can therefore exceed Children.Count. Example: own widths
            // total 70 of 100 over 3 children and spilled widths are 20, 20. The first spilled
            // item brings the sum to 90 and the count to 4. The second would reach 110, so
            // IsOverflowing is true and VisibleItems is 4.
            if (visibleIndex == children.Count)
            {

                bool nothingMoved = true;

                foreach (UIElement child in overflowedChildren)
                {
                    child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    Size desiredSize = child.DesiredSize;
                    double elem = desiredSize.Width;

                    if (sum + elem > width)
                    {
                        if (OverflowMarkerEnabled)
                        {
                            if ((width - sum) < OverflowMarkerWidth)
                            {
                                // Show '...'
                                visibleIndex--;
                            }
                        }

                        nothingMoved = false;
                        break;
                    }

                    sum += elem;
                    visibleIndex += 1;
                }

                // Stays false only when every spilled child also fits, that is when the loop ends
                // without a break.
                IsOverflowing = !nothingMoved;

            }
            else
            {
                // Some own child did not fit, so the row overflows regardless of the target.
                IsOverflowing = true;
            }

            // Set the amount of items that can be shown
            VisibleItems = visibleIndex;

            return base.ArrangeOverride(finalSize);
        }


        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // The marker is drawn only when enabled, overflowing and there are children.
            if (InternalChildren.Count == 0 || !OverflowMarkerEnabled || !IsOverflowing)
                return; // nothing to do

            UIElement item = null;
            // Keeps the last child whose Visibility is Visible, because the marker goes after it.
            foreach (UIElement child in InternalChildren)
            {
                if (child.Visibility == Visibility.Visible)
                {
                    item = child;
                }
            }

            if (item == null)
            {
                return;
            }

            // Copies brush and font from the first TextBlock found in the child's visual tree, so
            // "..." matches the child's text. With no TextBlock found, nothing is drawn.
            var textBlock = item.EnumerateVisualTree<UIElement>(_ => true)
                .FirstOrDefault(ch => ch is TextBlock) as TextBlock;
            if (textBlock == null) return;

            Brush foreground = textBlock.Foreground;
            Typeface typeface = new Typeface(textBlock.FontFamily,
                                             textBlock.FontStyle,
                                             textBlock.FontWeight,
                                             textBlock.FontStretch);
            double fontsize = textBlock.FontSize;

            FormattedText text = new FormattedText(
               "...",
               System.Globalization.CultureInfo.CurrentCulture,
               FlowDirection.LeftToRight,
               typeface,
               fontsize,
               foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // Feeds the leftover-space test in the next ArrangeOverride.
            OverflowMarkerWidth = text.Width + 2; // 2 is the pixels to move the '...' to the right

            // draw it after its container
            Rect bounds = new Rect(item.RenderSize);
            // Converts the child's top-left corner into this panel's coordinates, so the text
            // lands beside the child.
            Point origin = item.TransformToAncestor(this).Transform(new Point(bounds.X, bounds.Y));
            // Places "..." 2 pixels right of the child's right edge, aligned with its top.
            Point newOrigin = new Point(origin.X + bounds.Width + 2, origin.Y);


            dc.DrawText(text, newOrigin);
        }

        private const double MarkerOffset = 2d;
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// A layer of a diagram: a panel whose children all stand at the layer's origin and are placed
    /// by their own transforms (the diagram's Translation/Rotation/GeneralTransform attached
    /// properties), so layers stacked in one place share one coordinate frame.
    /// Written from its callers (233/285/300, the FBD editor 369).
    /// </summary>
    public class LayerBase : Panel
    {
        public void AddElement(UIElement element)
        {
            Children.Add(element);
        }

        public void RemoveElement(UIElement element)
        {
            Children.Remove(element);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualRemoved != null)
            {
                visualRemoved.ClearValue(DiagramComponent.LayerPropertyKey);
            }
            if (visualAdded != null)
            {
                visualAdded.SetValue(DiagramComponent.LayerPropertyKey, this);
                DiagramComponent.ParentTransformChanged(visualAdded);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(infinite);
            }
            return ElementsBounds.IsEmpty ? new Size() : new Size(System.Math.Max(0, ElementsBounds.Right), System.Math.Max(0, ElementsBounds.Bottom));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(new Point(0, 0), child.DesiredSize));
            }
            return finalSize;
        }

        /// <summary>The union of the children's bounds in the layer's frame (Rect.Empty when none).</summary>
        public Rect ElementsBounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (UIElement child in InternalChildren)
                {
                    var fe = child as FrameworkElement;
                    if (fe == null || fe.Visibility == Visibility.Collapsed)
                        continue;
                    bounds.Union(TransformationsHelper.ComputeBounds(fe, TransformationsHelper.CoordinatesFrameType.Layer, TransformationsHelper.BoundingBoxAccuracyType.Transformed));
                }
                return bounds;
            }
        }

        /// <summary>
        /// The children hit at the point (layer coordinates), top-most first, into result (cleared
        /// first; a new list when null).
        /// </summary>
        public List<FrameworkElement> PickByPoint(Point p, List<FrameworkElement> result)
        {
            if (result == null)
                result = new List<FrameworkElement>();
            else
                result.Clear();
            CollectHits(p, result);
            return result;
        }

        internal void CollectHits(Point p, List<FrameworkElement> result)
        {
            VisualTreeHelper.HitTest(this, null, hit =>
            {
                var child = ChildOf(hit.VisualHit);
                if (child != null && !result.Contains(child))
                    result.Add(child);
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(p));
        }

        /// <summary>
        /// The children whose bounds (layer coordinates) the rectangle meets as detail says, in
        /// the diagram's sense: FullyInside an element lying wholly in the rectangle, FullyContains
        /// one holding the whole rectangle, Intersects one it touches; top-most first.
        /// </summary>
        internal void CollectInRectangle(Rect r, IntersectionDetail detail, List<FrameworkElement> result)
        {
            var children = InternalChildren.OfType<FrameworkElement>()
                .Select((child, index) => new { child, index })
                .OrderByDescending(c => GetZIndex(c.child)).ThenByDescending(c => c.index)
                .Select(c => c.child);
            foreach (var child in children)
            {
                if (child.Visibility != Visibility.Visible)
                    continue;
                Rect b = TransformationsHelper.ComputeBounds(child, TransformationsHelper.CoordinatesFrameType.Layer, TransformationsHelper.BoundingBoxAccuracyType.Transformed);
                if (b.IsEmpty)
                    continue;
                bool picked;
                switch (detail)
                {
                    case IntersectionDetail.FullyInside: picked = r.Contains(b); break;
                    case IntersectionDetail.FullyContains: picked = b.Contains(r); break;
                    case IntersectionDetail.Intersects: picked = r.IntersectsWith(b); break;
                    default: picked = false; break;
                }
                if (picked && !result.Contains(child))
                    result.Add(child);
            }
        }

        /// <summary>The layer's child that holds the visual (null when it is none of them).</summary>
        internal FrameworkElement ChildOf(DependencyObject visual)
        {
            while (visual != null)
            {
                var parent = VisualTreeHelper.GetParent(visual);
                if (parent == this)
                    return visual as FrameworkElement;
                visual = parent;
            }
            return null;
        }
    }
}

using System.Collections.Generic;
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
            CollectHits(new PointHitTestParameters(p), null, result);
            return result;
        }

        /// <summary>The children the rectangle (layer coordinates) meets with the given detail.</summary>
        public List<FrameworkElement> PickByRectangle(Rect r, IntersectionDetail detail, List<FrameworkElement> result)
        {
            if (result == null)
                result = new List<FrameworkElement>();
            else
                result.Clear();
            CollectHits(new GeometryHitTestParameters(new RectangleGeometry(r)), detail, result);
            return result;
        }

        internal void CollectHits(HitTestParameters parameters, IntersectionDetail? detail, List<FrameworkElement> result)
        {
            VisualTreeHelper.HitTest(this, null, hit =>
            {
                var geometryHit = hit as GeometryHitTestResult;
                if (detail != null && geometryHit != null && !Matches(geometryHit.IntersectionDetail, detail.Value))
                    return HitTestResultBehavior.Continue;
                var child = ChildOf(hit.VisualHit);
                if (child != null && !result.Contains(child))
                    result.Add(child);
                return HitTestResultBehavior.Continue;
            }, parameters);
        }

        private static bool Matches(IntersectionDetail found, IntersectionDetail wanted)
        {
            // an element fully inside the rectangle is what FullyInside asks; Intersects takes any contact
            if (wanted == IntersectionDetail.Intersects)
                return found != IntersectionDetail.Empty && found != IntersectionDetail.NotCalculated;
            return found == wanted;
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

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf
{
    /// <summary>
    /// The tree of a diagram's elements: its layers (<see cref="DiagramTreeLayer"/>) stacked in one
    /// frame, the first added at the bottom, and hit-testing through them top-most first.
    /// Written from its callers (233/285/300, the FBD editor 369).
    /// </summary>
    public class DiagramTree : Panel
    {
        private readonly List<DiagramTreeLayer> m_Layers = new List<DiagramTreeLayer>();

        public DiagramTree(DiagramComponent diagramComponent)
        {
            DiagramComponent = diagramComponent;
        }

        public DiagramComponent DiagramComponent { get; private set; }

        /// <summary>The layers, bottom first.</summary>
        public IList<DiagramTreeLayer> Layers
        {
            get { return m_Layers; }
        }

        /// <summary>Adds the layer above the others under the name (the layer's Name).</summary>
        public void AddLayer(DiagramTreeLayer layer, string name)
        {
            layer.Name = name;
            m_Layers.Add(layer);
            Children.Add(layer);
        }

        /// <summary>The union of every layer's elements' bounds, in the tree's frame.</summary>
        public Rect ElementsBounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (var layer in m_Layers)
                {
                    bounds.Union(layer.ElementsBounds);
                }
                return bounds;
            }
        }

        /// <summary>The top-left corner of the tree's content (the origin when it reaches no further).</summary>
        public Point TopLeft
        {
            get
            {
                Rect bounds = ElementsBounds;
                if (bounds.IsEmpty)
                    return new Point(0, 0);
                return new Point(System.Math.Min(0, bounds.Left), System.Math.Min(0, bounds.Top));
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement layer in InternalChildren)
            {
                layer.Measure(availableSize);
            }
            Rect bounds = ElementsBounds;
            if (bounds.IsEmpty)
                return new Size();
            Point topLeft = TopLeft;
            return new Size(System.Math.Max(0, bounds.Right - topLeft.X), System.Math.Max(0, bounds.Bottom - topLeft.Y));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement layer in InternalChildren)
            {
                layer.Arrange(new Rect(new Point(0, 0), finalSize));
            }
            return finalSize;
        }

        /// <summary>
        /// The elements hit at the point (tree coordinates), top layer and top-most element first,
        /// into result (cleared first; a new list when null); layers limits the search (all when null).
        /// </summary>
        public List<FrameworkElement> PickByPoint(Point p, IEnumerable<LayerBase> layers = null, List<FrameworkElement> result = null)
        {
            if (result == null)
                result = new List<FrameworkElement>();
            else
                result.Clear();
            foreach (var layer in LayersTopFirst(layers))
            {
                layer.CollectHits(p, result);
            }
            return result;
        }

        /// <summary>
        /// The elements the rectangle (tree coordinates) meets as detail says (FullyInside: the
        /// elements lying wholly in it, as the select action asks), top layer first.
        /// </summary>
        public List<FrameworkElement> PickByRectangle(Rect r, IEnumerable<LayerBase> layers, IntersectionDetail detail, List<FrameworkElement> result)
        {
            if (result == null)
                result = new List<FrameworkElement>();
            else
                result.Clear();
            foreach (var layer in LayersTopFirst(layers))
            {
                layer.CollectInRectangle(r, detail, result);
            }
            return result;
        }

        /// <summary>Whether the point (tree coordinates) hits one of the elements.</summary>
        public bool ContainsPoint(IEnumerable<DependencyObject> elements, Point p)
        {
            var picked = PickByPoint(p);
            return elements.Any(e => picked.Contains(e as FrameworkElement));
        }

        private IEnumerable<LayerBase> LayersTopFirst(IEnumerable<LayerBase> layers)
        {
            return Enumerable.Reverse(m_Layers).Where(l => layers == null || layers.Contains(l));
        }
    }
}

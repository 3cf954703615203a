/*
 * Draws a filled rectangle with a one-unit outline over the area that the observed diagram tree's
 * elements cover, in this element's coordinates. OnDiagramTreeTransformChanged maps the tree's
 * ElementsBounds through the tree transform. It stores the top-left corner and the size in fields,
 * then invalidates measure and render so that OnRender draws the new rectangle. Measure claims all
 * available space, so only the stored offset places the rectangle. Before the first update the
 * offset and size are zero, and the inflated rectangle becomes a 1 by 1 square at (-0.5, -0.5).
 */
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.DecorationsBase
{
    /// <summary>
    /// Provides basic background area which size is determined by observed DiagramTree.
    /// </summary>
    public class BackgroundDecoration : DiagramElementBase, ITreeTransformObserver
    {
        /// <summary>
        /// Sealed, so derived backgrounds are always hosted in the overlay.
        /// </summary>
        public sealed override HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.Overlay; }
        }
        public sealed override bool IsIntendedTopElement
        {
            get { return true; }
        }
        #region Members

        /// <summary>
        /// Constructs a new instance of the <see cref="BackgroundDecoration"/>
        /// </summary>
        public BackgroundDecoration()
        {
            // NaN leaves width and height unset, so layout takes the size from MeasureOverride
            // instead of a fixed value.
            Height = Width = double.NaN;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        #endregion // Members

        #region Properties

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect innerRect = new Rect((Point)DiagramTreeOffset, DiagramTreeSize);
            Pen borderPen = new Pen(BorderBrush, 1);
            // Inflating by half a unit per side centres the 1-wide stroke just outside the tree
            // area. For example, a tree at (10,10) of size 100x50 gives an outline on
            // (9.5,9.5)-(110.5,60.5), so the line covers 9..10 and leaves the area's own pixels
            // unpainted.
            innerRect.Inflate(.5, .5);
            drawingContext.DrawRectangle(Brush, borderPen, innerRect);
        }

        private Rect m_DiagramTreeRect = Rect.Empty;
        public Rect DiagramTreeRect
        {
            get { return m_DiagramTreeRect; }
        }

        private Size m_DiagramTreeSize;
        public Size DiagramTreeSize { get { return m_DiagramTreeSize; } }

        private Vector m_offset;
        public Vector DiagramTreeOffset { get { return m_offset; } }

        #region Automatic sizig

        /// <summary>
        /// Called by the layer which observes the Diagram tree. Updates the decoration.
        /// </summary>
        public virtual void OnDiagramTreeTransformChanged()
        {
            DiagramComponent dec = DiagramComponent.GetDiagramComponent(this);
            DiagramTree tree = dec != null ? dec.DiagramTree : null;
            // The tree is read only when a diagram component is found. Otherwise the stored offset
            // and size keep their previous values.
            if (dec != null)
            {
                Transform transform = TransformationsHelper.GetTransformFromDiagramTree(this.DiagramComponent);
                Rect bounds = tree.ElementsBounds;
                // Rect.Transform replaces the rectangle with the axis-aligned box around its
                // transformed corners, so a rotated tree gets an enclosing upright rectangle.
                bounds.Transform(transform.Value);
                m_offset = (Vector) bounds.TopLeft;
                m_DiagramTreeSize = bounds.Size;
                this.InvalidateMeasure();
                // Needed because offset and size are plain fields, so changing them does not
                // trigger a re-render by itself.
                this.InvalidateVisual();
            }
        }

        #endregion //  Automatic sizig

        #region Dependency properties

        /// <summary>
        /// Defaults to black. AffectsRender redraws the decoration whenever the brush is replaced.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
          DependencyProperty.Register("Brush", typeof(Brush), typeof(BackgroundDecoration),
          new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        #endregion // Dependency properties
 
        #endregion // Properties
    }
}

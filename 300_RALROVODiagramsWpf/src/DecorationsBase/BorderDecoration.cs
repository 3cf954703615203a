/*
 * Shades everything outside the diagram tree area with OuterAreaBrush and outlines that area with
 * a one-unit BorderBrush pen. OnDiagramTreeTransformChanged maps the tree's ElementsBounds through
 * the tree transform, keeps the resulting top-left corner and size, and invalidates measure and
 * render. OnRender then subtracts that rectangle from the element's full ActualWidth by
 * ActualHeight box to get the shaded frame, and draws the outline on top. MeasureOverride returns
 * the whole available size, so the frame reaches the edges of the host. The offset and size stay
 * zero until the first update, so the whole element is shaded at first.
 */
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.DecorationsBase
{
    /// <summary>
    /// Provides outer area brush and border of decoration rectange.
    /// </summary>
    public class BorderDecoration : DiagramElementBase, ITreeTransformObserver
    {
        /// <summary>
        /// Sealed, so derived borders stay in the overlay.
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
        /// Constructs new instance of <see cref="BorderDecoration"/>.
        /// </summary>
        public BorderDecoration()
        {
            // NaN leaves the size unset, so layout uses the MeasureOverride result.
            Height = Width = double.NaN;
        }

        #endregion // Members

        #region Properties

        #region Automatic sizig

        private Rect m_DiagramTreeRect = Rect.Empty;
        public Rect DiagramTreeRect
        {
            get { return m_DiagramTreeRect; }
        }

        private Size m_DiagramTreeSize;
        public Size DiagramTreeSize { get { return m_DiagramTreeSize; } }

        private Vector m_DiagramTreeOffset;
        public Vector DiagramTreeOffset { get { return m_DiagramTreeOffset; } }
      
        #endregion //  Automatic sizig
   
        #region Dependency Properties

        /// <summary>
        /// The default is a solid gray brush. AffectsRender redraws the decoration when the brush
        /// is replaced.
        /// </summary>
        public static readonly DependencyProperty OuterAreaBrushProperty =
          DependencyProperty.Register("OuterAreaBrush", typeof(Brush), typeof(BorderDecoration),
          new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb( 176, 176, 176)), 
              FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush OuterAreaBrush
        {
            get { return (Brush)GetValue(OuterAreaBrushProperty); }
            set { SetValue(OuterAreaBrushProperty, value); }
        }
        #endregion // Dependency Properties
 
        #endregion // Properties

        #region Functions

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawn before the border and only outside the tree area, so the border and the tree
            // area stay visible.
            if (OuterAreaBrush != null)
            {
                // Covers the element from its origin to ActualWidth by ActualHeight, less the tree area.
                Geometry outerArea = new CombinedGeometry(GeometryCombineMode.Exclude,
                    new RectangleGeometry(new Rect(new Point(0, 0), new Point(ActualWidth, ActualHeight))),
                    new RectangleGeometry(new Rect((Point)DiagramTreeOffset, DiagramTreeSize)));
                // The pen is null, so the edges of the frame get no stroke; only BorderBrush draws
                // a line.
                drawingContext.DrawGeometry(OuterAreaBrush, null, outerArea);
            }

            // Each part is checked on its own, so either brush may be null without suppressing the
            // other part.
            if (BorderBrush != null)
            {
                Rect innerRect = new Rect((Point)DiagramTreeOffset, DiagramTreeSize);
                // The half-unit inflation puts the 1-wide stroke just outside the tree rectangle.
                // A tree at (0,0) of size 50x50 gets a line centred on (-0.5,-0.5)-(50.5,50.5).
                innerRect.Inflate(.5, .5);
                Pen borderPen = new Pen(BorderBrush, 1);
                drawingContext.DrawRectangle(null, borderPen, innerRect);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Returns the full available size, so the shaded frame covers the host.
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }
        
        #region Automatic sizig

        /// <summary>
        /// Called by the layer which observes the Diagram tree. Updates the decoration.
        /// </summary>
        public virtual void OnDiagramTreeTransformChanged()
        {
            DiagramComponent dec = DiagramComponent.GetDiagramComponent(this);
            DiagramTree tree = dec != null ? dec.DiagramTree : null;
            // Without a diagram component the previous offset and size are kept.
            if (dec != null)
            {
                Transform transform = TransformationsHelper.GetTransformFromDiagramTree(this.DiagramComponent);
                Rect bounds = tree.ElementsBounds;
                // The tree transform is applied to the bounds. Under rotation the result is the
                // upright box enclosing the transformed corners.
                bounds.Transform(transform.Value);
                m_DiagramTreeOffset = (Vector) bounds.TopLeft;                
                m_DiagramTreeSize = bounds.Size;
                this.InvalidateMeasure();
                // The offset and size are plain fields, so an explicit re-render is needed to move
                // the frame and outline.
                this.InvalidateVisual();
            }
        }

        #endregion //  Automatic sizig

        #endregion // Functions

    }
}

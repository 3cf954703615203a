/*
 * Paints Brush either across the whole element or only over the diagram tree bounds, depending on
 * ClipToTree. Unlike the other decorations it keeps no stored geometry. OnRender reads
 * DiagramComponent.DiagramTreeBounds and maps it through the tree transform on every render, so
 * OnDiagramTreeTransformChanged only needs to invalidate the visual. Stretch alignment, unset
 * sizes, and measure and arrange overrides that return their full input make the element cover its
 * host.
 */
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.DecorationsBase
{
    /// <summary>
    /// Provides a basic Brush for specific DiagramTree.
    /// </summary>
    public class BrushDecoration : DiagramElementBase, ITreeTransformObserver
    {
        /// <summary>
        /// Not sealed, unlike the other decorations, so a subclass may choose a different hosting
        /// target.
        /// </summary>
        public override HostingTarget AllowedHostingTarget
        {
            get { return HostingTarget.Overlay; }
        }
        public override bool IsIntendedTopElement
        {
            get { return true; }
        }
        #region Members

        /// <summary>
        /// Constructs a new instance of the <see cref="BrushDecoration"/>.
        /// </summary>
        public BrushDecoration()
        {
            this.HorizontalAlignment = HorizontalAlignment.Stretch;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            Width = double.NaN;
            Height = double.NaN;
        }

        #endregion // Members

        #region Properties

        /// <summary>
        /// Defaults to null, so nothing is drawn until a brush is set.
        /// </summary>
        public static readonly DependencyProperty BrushProperty =
        DependencyProperty.Register("Brush", typeof(Brush), typeof(BrushDecoration),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        
        /// <summary>
        /// False by default, which means the brush fills the whole render size rather than only the
        /// tree area.
        /// </summary>
        public static readonly DependencyProperty ClipToTreeProperty =
        DependencyProperty.Register("ClipToTree", typeof(bool), typeof(BrushDecoration),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));


        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public bool ClipToTree
        {
            get { return (bool)GetValue(ClipToTreeProperty); }
            set { SetValue(ClipToTreeProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The IsInDiagram check comes before DiagramComponent is used to find the tree bounds.
            if (Brush != null && IsInDiagram)
            {
                // Transform to the treeSize
                Transform tr = TransformationsHelper.GetTransformFromDiagramTree(this.DiagramComponent);
                Rect clip = this.DiagramComponent.DiagramTreeBounds;
                // Converts the tree bounds into this element's coordinates. Under rotation the
                // result is the enclosing upright box.
                clip.Transform(tr.Value);
                if (ClipToTree)
                    drawingContext.DrawRectangle(Brush, null, clip);
                else
                    drawingContext.DrawRectangle(Brush, null, new Rect(new Point(0, 0), this.RenderSize));
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);
            // Returns finalSize whatever the base returns, so the element takes the full arranged
            // space.
            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);
            // The base measure result is discarded in favour of all available space.
            return availableSize;
        }

        #endregion // Properties

        #region Automatic sizig

        /// <summary>
        /// Called by the layer which observes the Diagram tree. Updates the decoration.
        /// </summary>
        public void OnDiagramTreeTransformChanged()
        {
            // The tree rectangle is recomputed in OnRender, so a re-render alone picks up the new
            // transform without a layout pass.
            this.InvalidateVisual();
        }
        #endregion //  Automatic sizig


    }
}

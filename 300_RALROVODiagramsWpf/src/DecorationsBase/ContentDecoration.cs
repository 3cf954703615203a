/*
 * Places the control's content over the diagram tree area. MeasureOverride and ArrangeOverride
 * give each visual child the stored tree size, and arrange places it at the stored offset, while
 * the control itself reports its full available and final size. OnDiagramTreeTransformChanged
 * takes the offset from the tree matrix applied to the origin, and the size from the tree's Width
 * and Height divided by the zoom ratio, then requests a new measure pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.DecorationsBase
{
    /// <summary>
    /// Provides content type for decoration.
    /// </summary>
    public class ContentDecoration : ContentControl, ITreeTransformObserver
    {
        #region Functions
        protected override Size MeasureOverride(Size availableSize)
        {
            for (int i = 0; i < this.VisualChildrenCount; i++)
            {
                // Children that are not UIElements are skipped.
                UIElement de = this.GetVisualChild(i) as UIElement;
                if (de != null)
                    de.Measure(m_DiagramTreeSize);
            }

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            for (int i = 0; i < this.VisualChildrenCount; i++)
            {
                UIElement de = this.GetVisualChild(i) as UIElement;
                // Every child gets the same rectangle, so several children overlap at the tree
                // offset.
                if (de != null)
                    de.Arrange(new Rect((Point)m_offset, m_DiagramTreeSize));
            }

            return finalSize;
        }
        #endregion

        #region Automatic sizig

        private Size m_DiagramTreeSize;

        private Vector m_offset;
        /// <summary>
        /// Called by the layer which observes the Diagram tree. Updates the decoration.
        /// </summary>
        public virtual void OnDiagramTreeTransformChanged()
        {
            DiagramComponent dec = DiagramComponent.GetDiagramComponent(this);
            DiagramTree tree = dec != null ? dec.DiagramTree : null;
            if (dec != null)
            {
                m_offset = (Vector)TransformationsHelper.GetMatrixFromDiagramTree(dec).Transform(new Point(0, 0));
                Vector scale = TransformationsHelper.GetDiagramZoomRatio(dec);
                // Dividing by the zoom ratio turns the tree size into this element's units. For
                // example, a 400x300 tree with a ratio of (2,2) gives 200x150.
                m_DiagramTreeSize = new Size(tree.Width / scale.X, tree.Height / scale.Y);
                // Only measure is invalidated. The measure pass leads to arrange, which applies
                // the new offset and size.
                this.InvalidateMeasure();
            }
        }

        #endregion //  Automatic sizig
    }
}

/*
 * Draws a half-transparent black rectangle over the diagram tree area.
 * OnDiagramTreeTransformChanged sets the offset by mapping the tree origin (0,0) through the tree
 * matrix, takes the size from the tree's DesiredSize as it stands, and calls InvalidateVisual so
 * that OnRender draws at the new place. The Effect property only holds the value it is given.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace RALROVO.Diagrams.Wpf.DecorationsBase
{
    /// <summary>
    /// Provides a basic BitmapEffect for the diagram tree.
    /// </summary>
    public class BitmapEffectDecoration : DiagramElementBase, ITreeTransformObserver
    {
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
        /// Constructs a new instance of the <see cref="BitmapEffectDecoration"/>.
        /// </summary>
        public BitmapEffectDecoration()
        {
        }

        #endregion // Members

        #region Properties

        private BitmapEffect m_Effect = null;
        public BitmapEffect Effect
        {
            get { return m_Effect; }
            set { m_Effect = value; }
        }

        #endregion // Properties

        #region Functions

        protected override Size MeasureOverride(Size availableSize)
        {
            // Claims all available space so that the rectangle can lie anywhere within the
            // element.
            return availableSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Brush dummyb = new SolidColorBrush(Colors.Black);
            // Opacity 0.5 lets the tree underneath show through the black fill.
            dummyb.Opacity = 0.5;
            // Both fields are zero until the first transform update, so the rectangle is empty
            // until then.
            drawingContext.DrawRectangle(dummyb, null, new Rect((Point)m_offset, m_DiagramTreeSize));
        }

        #region Automatic sizig

        private Size m_DiagramTreeSize;
        private Vector m_offset;

        /// <summary>
        /// Called by the layer which observes the Diagram tree. Updates the decoration.
        /// </summary>
        public void OnDiagramTreeTransformChanged()
        {
            DiagramComponent dec = DiagramComponent.GetDiagramComponent(this);
            DiagramTree tree = dec != null ? dec.DiagramTree : null;
            if (dec != null)
            {
                // Only the origin is mapped, so only the translation part of the tree matrix
                // reaches the offset. A tree translated by (20,30) gives an offset of (20,30).
                m_offset = (Vector)TransformationsHelper.GetMatrixFromDiagramTree(dec).Transform(new Point(0, 0));
                Vector scale = TransformationsHelper.GetDiagramZoomRatio(dec);
                m_DiagramTreeSize = tree.DesiredSize;
                // Only the visual is invalidated, because measuring does not depend on these
                // fields.
                this.InvalidateVisual();
            }
        }

        #endregion // Automatic sizig
        #endregion // Functions
    }
}

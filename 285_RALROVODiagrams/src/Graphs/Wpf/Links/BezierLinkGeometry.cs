/*
 * Draws a link as a Bezier curve between the two end snap points. Control points are ignored, and
 * only the two end knots and their tangents are set. The curve leaves the start along the start's
 * snap direction and enters the end against the end's direction. The transform overload edits the
 * knots under an identity transform and then attaches the given matrix.
 */
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.GeometriesBase;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Graphs.Wpf.Links
{
    public class BezierLinkGeometry : DiagramBezierGeometry, ILinkGeometry
    {


        public BezierLinkGeometry()
        {

        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        public void UpdateGeometry(ILinkView controlpoints,
            IConnectionGeometricalDescription fromConnectionGeometry,
            IConnectionGeometricalDescription toConnectionGeometry)
        {
            // Knot 0 is the start of the link and knot 1 is its end.
            var firstLayer = GetLayerKnotGeometry(0);
            var lastLayer = GetLayerKnotGeometry(1);

            firstLayer.KnotPoint = fromConnectionGeometry.LinkSnapPoint;
            // The tangent length is 50 times the snap direction. A start direction of (1,0) gives
            // a tangent of (50,0).
            firstLayer.Tangent = 50 * fromConnectionGeometry.LinkSnapDirection;

            lastLayer.KnotPoint = toConnectionGeometry.LinkSnapPoint;
            // The sign is negated so that the curve arrives opposite to the end port's direction.
            // An end direction of (-1,0) gives a tangent of (50,0).
            lastLayer.Tangent = -50 * toConnectionGeometry.LinkSnapDirection;
        }

        public void UpdateGeometry(Transform tr,
            ILinkView controlpoints,
            IConnectionGeometricalDescription fromConnectionGeometry,
            IConnectionGeometricalDescription toConnectionGeometry)
        {
            // The knots are fetched under an identity transform, and the given matrix is applied
            // afterwards as a general transform.
            var firstLayer = GetKnotGeometry(0, Transform.Identity);
            var lastLayer = GetKnotGeometry(1, Transform.Identity);

            firstLayer.KnotPoint = fromConnectionGeometry.LinkSnapPoint;
            firstLayer.Tangent = 50 * fromConnectionGeometry.LinkSnapDirection;

            lastLayer.KnotPoint = toConnectionGeometry.LinkSnapPoint;
            lastLayer.Tangent = -50 * toConnectionGeometry.LinkSnapDirection;

            DiagramComponent.SetGeneralTransform(this, tr.Value);
        }

        /// <summary>
        /// Returns a new default curve; Clone below does the same, and neither copies the knots or
        /// the stroke.
        /// </summary>
        public ILinkGeometry CreateOverlay()
        {
            return new BezierLinkGeometry();
        }

        public object Clone()
        {
            return new BezierLinkGeometry();
        }

        #region ILinkGeometry Stuff


        Brush ILinkGeometry.Stroke
        {
            get { return Stroke; }
            set { Stroke = value; }
        }

        double ILinkGeometry.StrokeThickness
        {
            get { return StrokeThickness; }
            set { StrokeThickness = value; }
        }

        #endregion
    }
}

/*
 * Restricts the poly-Bezier base to a single cubic curve with exactly three control points:
 * ControlPoints[0] and [1] are the handles and ControlPoints[2] is the end point, while the start
 * point is the figure's start. The endpoint setters read the tangent first and re-apply it
 * afterwards, so the handle moves along with its endpoint.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
    public class DiagramBezierGeometry : DiagramPolyBezierGeometry
    {

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point StartPoint
        {
            get { return FirstControlPoint; }
            set
            {
                // The tangent is captured before the move and restored after it; otherwise
                // ControlPoints[0] would stay put and the curve's starting direction would change.
                Vector oldTangent = StartTangent;
                FirstControlPoint = value;
                StartTangent = oldTangent;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point EndPoint
        {
            get { return ControlPoints[2]; }
            set
            {
                // The same save-and-restore applies at the end, keeping ControlPoints[1] at a
                // fixed offset from the new end point.
                Vector oldTangent = EndTangent;
                ControlPoints[2] = value;
                EndTangent = oldTangent;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Vector StartTangent
        {
            get { return ControlPoints[0] - StartPoint; }
            set { ControlPoints[0] = StartPoint + value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Vector EndTangent
        {
            get { return EndPoint - ControlPoints[1]; }
            set { ControlPoints[1] = EndPoint - value; }
        }
        /// <summary>
        /// Fixing the knot count at 2 means the base ControlPoints setter accepts only lists whose
        /// Count / 3 + 1 equals 2, that is 3, 4 or 5 points.
        /// </summary>
        protected sealed override int DesiredKnotCount { get { return 2; } set { throw new NotSupportedException("CAnnot change count of knots in simple bezier line"); } }
        /// <summary>
        /// The three points added here give KnotCount 3 / 3 + 1 = 2, which matches
        /// DesiredKnotCount.
        /// </summary>
        public DiagramBezierGeometry()
        {
            ControlPoints.Add(new Point());
            ControlPoints.Add(new Point());
            ControlPoints.Add(new Point());
            Fill = Brushes.Transparent;
        }
    }

}

/*
 * Wraps a PathGeometry that holds one open figure containing one PolyBezierSegment. The figure's
 * start point is knot 0, and every third control point after it (indexes 2, 5, 8, …) is a further
 * knot, with the two points around each knot serving as its tangent handles. KnotGeometry is a
 * struct view onto one knot. It reads and writes the knot's position and its in and out tangents
 * directly in the segment's point list. Positions are mapped through a transform, but tangents are
 * not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
    public class DiagramPolyBezierGeometry : DiagramGeometryBase
    {

        protected PathGeometry MyPathGeometry { get { return (PathGeometry)MyGeometry; } }

        /// <summary>
        /// Relies on the figure and segment created in the constructor being at index 0.
        /// </summary>
        protected PolyBezierSegment MyPolyBezierSegment { get { return (PolyBezierSegment)(MyPathGeometry.Figures[0].Segments[0]);} }

        public virtual PointCollection ControlPoints
        {
            get { return MyPolyBezierSegment.Points; }
            set
            {
                // A negative DesiredKnotCount accepts any list. Otherwise the integer division
                // admits three list sizes per knot count; for example, a desired count of 3
                // accepts 6, 7 or 8 points.
                if (DesiredKnotCount < 0 || (value.Count / 3 + 1 == DesiredKnotCount))
                    MyPolyBezierSegment.Points = value;
                else throw new ArgumentException("Provided list of points hasn't proper number of points");
            }
        }
        public Point FirstControlPoint
        {
            get { return MyPathGeometry.Figures[0].StartPoint; }
            set { MyPathGeometry.Figures[0].StartPoint = value; }
        }
        /// <summary>
        /// For example, 6 control points give 6 / 3 + 1 = 3 knots: the start point plus the points
        /// at indexes 2 and 5.
        /// </summary>
        public int KnotCount { get { return ControlPoints.Count / 3 + 1; } }
        protected virtual int DesiredKnotCount { get { return -1; } set { } }
        public KnotGeometry GetKnotGeometry(int knotIndex, Transform transform)
        {
            return new KnotGeometry(transform, null, MyPathGeometry.Figures[0], MyPolyBezierSegment, knotIndex);
        }
        /// <summary>
        /// Passes Geometry instead of an explicit transform, so the knot view maps positions
        /// through that geometry's own Transform.
        /// </summary>
        public KnotGeometry GetLayerKnotGeometry(int knotIndex)
        {
            return new KnotGeometry(null, Geometry, MyPathGeometry.Figures[0], MyPolyBezierSegment, knotIndex);
        }
        public DiagramPolyBezierGeometry()
            : base(new PathGeometry())
        {
            this.MyPathGeometry.Figures.Add(new PathFigure(new Point(), new PathSegment[1] { new PolyBezierSegment() }, false));
            Fill = Brushes.Transparent;
        }

        /// <summary>
        /// Holds references to the live figure and segment, so copies of the struct all edit the
        /// same curve.
        /// </summary>
        public struct KnotGeometry
        {
            private PathFigure m_fig;
            private Geometry m_geom;
            private Transform m_transform;
            private PolyBezierSegment m_segment;
            private int m_controlIndex;
            private int m_knotIndex;
            /// <summary>
            /// Setting the knot also derives its control point index as knot * 3 - 1: knot 1 maps
            /// to 2 and knot 2 maps to 5. Knot 0 maps to -1, but that index is never read, because
            /// knot 0 uses the figure's StartPoint.
            /// </summary>
            private int KnotIndex { get { return m_knotIndex; } set { m_knotIndex = value; m_controlIndex = value * 3 - 1; } }
            private int ControlPointIndex { get { return m_controlIndex; } }
            private int KnotCount { get { return (Points.Count / 3 + 1); } }

            /// <summary>
            /// The geometry's Transform takes priority, then the explicit transform, then the
            /// identity.
            /// </summary>
            private Transform Transform { get { return (m_geom != null) ? m_geom.Transform : ((m_transform != null) ? m_transform : Transform.Identity); } }

            private IList<Point> Points { get { return m_segment.Points; } }
            public Point KnotPoint
            {
                get { return (KnotIndex == 0) ? Transform.Transform(m_fig.StartPoint) : Transform.Transform(Points[ControlPointIndex]); }
                set
                {
                    // If the transform has no inverse, the new position is ignored.
                    if (Transform.Inverse != null)
                    {
                        if (KnotIndex == 0)
                        {
                            Point startPoint = Transform.Inverse.Transform(value);
                            Vector dif = startPoint - m_fig.StartPoint;
                            m_fig.StartPoint = startPoint;
                            // Moving the start knot also moves its out-handle Points[0] by the
                            // same offset, which keeps the out tangent unchanged.
                            Points[0] = Points[0] + dif;
                        }
                        else
                        {
                            Point pt = Transform.Inverse.Transform(value);
                            Vector dif = pt - Points[ControlPointIndex];
                            Points[ControlPointIndex] = pt;
                            // Inner knots carry their out-handle along with them; the last knot
                            // has none, and index ControlPointIndex + 1 would fall outside the
                            // list.
                            if (m_knotIndex < KnotCount - 1) Points[ControlPointIndex + 1] += dif;
                            Points[ControlPointIndex - 1] += dif;
                        }
                    }
                }
            }

            public Vector InTangent
            {
                // Knot 0 has no incoming handle, so its in tangent is the zero vector and setting
                // it does nothing.
                get { return (KnotIndex == 0) ? new Vector() : Points[ControlPointIndex] - Points[ControlPointIndex - 1]; }
                set { if (KnotIndex > 0) Points[ControlPointIndex - 1] = Points[ControlPointIndex] - value; }
            }
            public Vector OutTangent
            {
                // The last knot's out tangent is zero. For knot 0, ControlPointIndex + 1 is 0, so
                // the handle is measured from StartPoint.
                get { return (KnotIndex < KnotCount - 1) ? ((KnotIndex == 0) ? Points[ControlPointIndex + 1] - m_fig.StartPoint : Points[ControlPointIndex + 1] - Points[ControlPointIndex]) : new Vector(); }
                set { if (KnotIndex < KnotCount - 1) if (KnotIndex == 0) Points[ControlPointIndex + 1] = m_fig.StartPoint + value; else Points[ControlPointIndex + 1] = Points[ControlPointIndex] + value; }
            }
            public Vector Tangent
            {
                // Assigning the same vector to both sides makes the handles collinear, so the
                // curve passes smoothly through the knot.
                set { InTangent = value; OutTangent = value; }
            }
            public KnotGeometry(Transform trans, Geometry geom, PathFigure figure, PolyBezierSegment seg, int knotIndex)
            {
                m_geom = geom;
                m_fig = figure;
                m_transform = trans;
                m_segment = seg;
                // Every field of the struct must be assigned before the KnotIndex setter can be
                // called inside the constructor.
                m_knotIndex = 0;
                m_controlIndex = 0;
                KnotIndex = knotIndex;

            }
        }
    }

}

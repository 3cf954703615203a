/*
 * Builds an open, unfilled path through a list of points and rounds every interior corner with a
 * circular arc. The path is rebuilt whenever the point collection raises CollectionChanged, and
 * also when ArcMaxSize or Transform is set. Each rebuild transforms the points and drops
 * consecutive repeats. It then emits, for each interior corner, a line to where the arc begins and
 * an arc to where it ends, followed by a final line to the last point. Segments already in the
 * figure are overwritten in place through AddSegmentImpl, surplus ones are removed, and
 * UpdateBounds runs last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.Core.Collections;
using System.Runtime.CompilerServices;

namespace RALROVO.Diagrams.Wpf.GeometriesBase
{
    public class DiagramArcPolyLineGeometry : DiagramGeometryBase
    {

        /// <summary>
        /// The single figure that holds all segments; it is created once and reused by every
        /// rebuild.
        /// </summary>
        private PathFigure m_Figure;
        private ObservableCollectionEx<Point> m_Points;
        private double m_ArcMaxSize;
        private GeneralTransform m_Transform;
        /// <summary>
        /// Holds the rebuild delegate so the property setters can run it directly; it is assigned
        /// in InitializeArcPolyLine, which the constructor calls.
        /// </summary>
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler m_Rebuild;

        protected PathGeometry Geometry
        {
            get { return MyGeometry as PathGeometry; }
        }


        public ObservableCollectionEx<Point> Points
        {
            get { return m_Points; }
            private set { m_Points = value; }
        }

        public double ArcMaxSize
        {
            get { return m_ArcMaxSize; }
            // Changing the corner limit redraws the path at once, using the current points.
            set { m_ArcMaxSize = value; m_Rebuild(m_Points, null); }
        }
        public GeneralTransform Transform
        {
            // A null transform is treated as the identity, so points are used as given.
            get { return (m_Transform != null) ? m_Transform : System.Windows.Media.Transform.Identity; }
            set { m_Transform = value; m_Rebuild(m_Points, null); }
        }

        public DiagramArcPolyLineGeometry()
            : base(new PathGeometry())
        {
            InitializeArcPolyLine();
        }

        private void InitializeArcPolyLine()
        {
            m_Figure = new PathFigure();
            m_Figure.IsClosed = false;
            m_Figure.IsFilled = false;
            this.Geometry.Figures.Add(m_Figure);
            this.Points = new ObservableCollectionEx<Point>();


            // The handler is stored in m_Rebuild and subscribed to the collection in one
            // statement, so collection edits and setter calls run the same code.
            this.Points.CollectionChanged += m_Rebuild = delegate(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
            {
                int nsegs = 0;
                List<Point> transPts = new List<Point>();
                for (int i = 0; i < Points.Count; ++i)
                {
                    // A point whose transformed position equals the previous kept one is skipped,
                    // so no leg has zero length; normalizing a zero-length vector would give NaN
                    // coordinates.
                    if (i == 0 || Transform.Transform(Points[i]) != transPts.Last())
                        transPts.Add(Transform.Transform(Points[i]));
                }
                if (transPts.Count > 0)
                {

                    m_Figure.StartPoint = transPts[0];
                    // Only interior points get a corner, so a path of two points yields just the
                    // final line.
                    for (int i = 1; i < transPts.Count - 1; ++i)
                    {
                        Vector l1 = transPts[i] - transPts[i - 1];
                        Vector l2 = transPts[i + 1] - transPts[i];
                        // The arc radius is limited to half the shorter adjacent leg and to
                        // ArcMaxSize. For example, legs of 10 and 40 with ArcMaxSize 8 give min(5,
                        // 8) = 5, so neighbouring corners never overlap.
                        double arcSize = Math.Min(Math.Min(l1.Length, l2.Length) / 2, ArcMaxSize);
                        double lDist = l1.Length;
                        l1.Normalize();
                        Point lPt = transPts[i - 1] + l1 * (lDist - arcSize);
                        l2.Normalize();
                        Point rPt = transPts[i] + l2 * arcSize;
                        // The sign of the angle from the incoming to the outgoing direction
                        // decides which way the arc bends, so the rounding stays on the inside of
                        // the turn.
                        SweepDirection dir = (Vector.AngleBetween(l1, l2) > 0) ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                        AddSegmentImpl(ref nsegs, m_Figure, new LineSegment(lPt, true));
                        // When both unit directions are equal the legs are collinear, so no arc is
                        // added and only the straight line is emitted.
                        if (l1 != l2)
                        {
                            AddSegmentImpl(ref nsegs, m_Figure, new ArcSegment(rPt, new Size(arcSize, arcSize), 0, false, dir, true));
                        }
                    }
                    AddSegmentImpl(ref nsegs, m_Figure, new LineSegment(transPts.Last(), true));
                }
                // Segments left over from an earlier, longer build are trimmed. With no points
                // nsegs stays 0, so all segments are removed and StartPoint keeps its old value.
                while (m_Figure.Segments.Count > nsegs)
                {
                    m_Figure.Segments.RemoveAt(m_Figure.Segments.Count - 1);
                }
                UpdateBounds();
            };
        }


        /// <summary>
        /// Writes the segment into slot segmentIndex if that slot exists and appends it otherwise,
        /// then advances the counter. Reusing slots avoids clearing the figure on each rebuild.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddSegmentImpl(ref int segmentIndex, PathFigure figure, PathSegment segment)
        {
            if (segmentIndex < figure.Segments.Count)
            {
                figure.Segments[segmentIndex] = segment;
            }
            else
            {
                figure.Segments.Add(segment);
            }

            ++segmentIndex;
        }
    }


}

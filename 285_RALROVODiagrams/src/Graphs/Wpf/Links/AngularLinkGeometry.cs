/*
 * Draws a link as a polyline made only of horizontal and vertical segments, with ArcMaxSize set to
 * 5. Each update takes the view's control points, puts the start and end snap points around them,
 * and adds two bend points when the link is direct. It then straightens alternate segments and
 * copies the result into Points. One update overload works in local coordinates, and the other
 * applies an outer transform afterwards.
 */
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.GeometriesBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace RALROVO.Diagrams.Graphs.Wpf.Links
{
    public class AngularLinkGeometry : DiagramArcPolyLineGeometry, ILinkGeometry
    {
        /// <summary>
        /// The four empty points match the shape of a direct link: start, two bends, end.
        /// </summary>
        public AngularLinkGeometry()
        {
           ArcMaxSize = 5.0;
            Points.Add(new Point());
            Points.Add(new Point());
            Points.Add(new Point());
            Points.Add(new Point());
        }

        /// <summary>
        /// When the hit region's bounds enclose this geometry's bounds, the result is reported as
        /// FullyInside without the detailed base test.
        /// </summary>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            var geometry = hitTestParameters.HitGeometry;

            if (geometry != null && geometry.Bounds.Contains(GetBounds()))
            {
                //If region test take the outer bounds of the geometry, then just take a hit test on the element's bounds
                return new GeometryHitTestResult(this, IntersectionDetail.FullyInside);
            }

            return base.HitTestCore(hitTestParameters);
        }

        private void UpdateGeometryImpl(ILinkView controlpoints,
            IConnectionGeometricalDescription fromConnectionGeometry,
            IConnectionGeometricalDescription toConnectionGeometry)
        {
            // A null view or a null point list is treated as having no control points.
            var controlpointsList = controlpoints?.LinkControlPoints?.ToList() ?? new List<Point>();
            var atLeastTwoControlPoints = true;

            // Fewer than two control points, including exactly one, are dropped and the link is
            // routed as a direct link.
            if (controlpointsList.Count < 2) //we have an direct link
            {
                controlpointsList.Clear();
                atLeastTwoControlPoints = false;
            }

            var from = fromConnectionGeometry.LinkSnapPoint;
            var to = toConnectionGeometry.LinkSnapPoint;

            controlpointsList.Insert(0, from);
            controlpointsList.Add(to);
            // A direct link bends twice at the mid X. For example, from (0,0) to (10,4) gives
            // [(0,0), (5,0), (5,4), (10,4)].
            if (!atLeastTwoControlPoints)
            {
                var minX = from.X < to.X ? from.X : to.X;
                var maxX = from.X > to.X ? from.X : to.X;
                var middle = (minX + maxX) / 2.0;
                controlpointsList.Insert(1, new Point(middle, from.Y));
                controlpointsList.Insert(2, new Point(middle, to.Y));
            }

            // Segments take turns being horizontal (even i, copying the Y value) and vertical (odd
            // i, copying the X value). For example, from (0,0) through (3,2) and (6,5) to (9,9):
            // point 1 becomes (3,0), point 2 becomes (3,5), and the final step below sets it to
            // (3,9).
            for (int i = 0; i < controlpointsList.Count - 2; i++)
            {
                if (i%2 == 0)
                {
                    controlpointsList[i + 1] = new Point(controlpointsList[i + 1].X, controlpointsList[i  ].Y);
                }
                else
                {
                    controlpointsList[i + 1] = new Point(controlpointsList[i].X, controlpointsList[i + 1].Y);
                }
            }

            // The second-to-last point takes the end's Y (even index, horizontal final segment) or
            // the end's X (odd index, vertical final segment), so the final segment meets the end snap point.
            if ((controlpointsList.Count - 2) % 2 == 0)
                controlpointsList[controlpointsList.Count-2] = new Point(controlpointsList[controlpointsList.Count - 2].X,
                    controlpointsList[controlpointsList.Count-1].Y);
            else
                controlpointsList[controlpointsList.Count-2] = new Point(controlpointsList[controlpointsList.Count - 1].X,
                    controlpointsList[controlpointsList.Count-2].Y);

            // Existing entries are overwritten, extra ones appended and the surplus trimmed (each
            // change is told: RALROVO.AppCore's ObservableCollectionEx, which deferred them, is not
            // built; the end result is the same).
            {
                for (int i = 0; i < controlpointsList.Count; i++)
                {
                    if (i < Points.Count)
                        Points[i] = controlpointsList[i];
                    else
                        Points.Insert(i, controlpointsList[i]);
                }

                // The loop walks backward so that each RemoveAt leaves the lower indices still
                // valid.
                for (int i = Points.Count - 1; i >= controlpointsList.Count; i--)
                {
                    Points.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Sets Transform to the inverse of Geometry.Transform before rebuilding the points.
        /// </summary>
        public void UpdateGeometry(ILinkView controlpoints,
            IConnectionGeometricalDescription fromConnectionGeometry,
            IConnectionGeometricalDescription toConnectionGeometry)
        {
            Transform = Geometry.Transform.Inverse;

            UpdateGeometryImpl(controlpoints, fromConnectionGeometry, toConnectionGeometry);
        }

        /// <summary>
        /// The points are rebuilt under an identity transform, and tr's matrix is then attached as
        /// a general transform.
        /// </summary>
        public void UpdateGeometry(Transform tr,
            ILinkView controlpoints,
            IConnectionGeometricalDescription fromConnectionGeometry,
            IConnectionGeometricalDescription toConnectionGeometry)
        {
            Transform = System.Windows.Media.Transform.Identity;

            UpdateGeometryImpl(controlpoints, fromConnectionGeometry, toConnectionGeometry);

            DiagramComponent.SetGeneralTransform(this, tr.Value);
        }

        /// <summary>
        /// Returns a new geometry in its default state, without this one's stroke or points; Clone
        /// below does the same.
        /// </summary>
        public ILinkGeometry CreateOverlay()
        {
            return new AngularLinkGeometry();
        }

        public object Clone()
        {
            return new AngularLinkGeometry();
        }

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

        /// <summary>
        /// Reports empty bounds for any transform group.
        /// </summary>
        public override Rect GetBounds(TransformGroup tr)
        {
            return Rect.Empty;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public static class VectorMath
    {
        /// <summary>Test if a special vectorn is orthogonal</summary>
        public static bool IsOrthogonal(System.Windows.Size a)
        {
            bool isOrtho = false;
            // Orthogonal means axis-parallel, with one of the components zero. A zero-length
            // vector also passes.
            if ((a.Height == 0) || (a.Width == 0)) isOrtho = true;
            return isOrtho;
        }
        /// <summary>Test if a special vectorn is of Null length</summary>
        public static bool IsZeroLengthSegment(System.Windows.Size a)
        {
            bool isZero = (a.Height == 0) && (a.Width == 0);
            return isZero;
        }
        /// <summary>Test if a special corner is orthogonal</summary>
        public static bool IsCornerPoint(Point a, Point b, Point c)
        {
            bool isCorner = false;
            // The first two tests find an exact right angle between axis-parallel legs, in either
            // order.
            if ((c.Y == b.Y) && (c.X != b.X) && (a.X == b.X) && (a.Y != b.Y)) isCorner = true;
            else if ((a.Y == b.Y) && (a.X != b.X) && (c.X == b.X) && (c.Y != b.Y)) isCorner = true;
            else if ((b.X > c.X) && (b.X > a.X) || ((b.X < c.X) && (b.X < a.X))) isCorner = true;
            else if ((b.Y > c.Y) && (b.Y > a.Y) || ((b.Y < c.Y) && (b.Y < a.Y))) isCorner = true;
            return isCorner;
        }
        /// <summary>Test if a special corner is a thin corner</summary>
        public static bool IsThinCorner(Point a, Point b, Point c)
        {
            bool isCorner = false;
            // A thin corner is a reversal on a single straight line: all three points are
            // collinear along one axis and b lies outside a and c.
            if ((a.Y == c.Y) && (a.Y == b.Y))
            {
                if ((b.X > c.X) && (b.X > a.X) || ((b.X < c.X) && (b.X < a.X))) isCorner = true;
            }
            else if ((a.X == c.X) && (a.X == b.X))
            {
                if ((b.Y > c.Y) && (b.Y > a.Y) || ((b.Y < c.Y) && (b.Y < a.Y))) isCorner = true;
            }
            return isCorner;
        }
        /// <summary> Clip the point p to the rectangle boundingbox BD</summary>
        public static Point ClipPoint(Point p, Rect BD)
        {
            // Points inside or on the boundary are returned unchanged. Otherwise each axis is
            // clamped separately.
            if (BD.Contains(p) == false)
            {
                p.X = ((BD.Left > p.X) ? BD.Left : p.X);
                p.X = ((BD.Right < p.X) ? BD.Right : p.X);
                p.Y = ((BD.Top > p.Y) ? BD.Top : p.Y);
                p.Y = ((BD.Bottom < p.Y) ? BD.Bottom : p.Y);
            }
            return p;
        }
        /// <summary>interpolate between the two Points v1 and v2</summary>
        public static Point Interpolate(float A, Point v1, Point v2)
        {
            // An A of 1 returns v1 and an A of 0 returns v2. Other values outside 0 to 1
            // extrapolate.
            float B = 1.0f - A;
            return new Point(A * v1.X + B * v2.X, A * v1.Y + B * v2.Y);
        }
        public static double GetManhattanDistance(Point A, Point B)
        {
            return Math.Abs(A.X - B.X) + Math.Abs(A.Y - B.Y); ;
        }
        public static Size GetManhattan(Point A, Point B)
        {
            return new Size(Math.Abs(A.X - B.X), Math.Abs(A.Y - B.Y));
        }
        public static double GetEuklideanDistance(Point A, Point B)
        {
            return Math.Sqrt(Math.Pow(A.X - B.X, 2) + Math.Pow(A.Y - B.Y, 2)); ;
        }
        /// <summary>Find the Point, in a point-IEnumerable that matches best to a query</summary>
        /// <remarks>The nearest neighbor is defined as minimum euklidian distance</remarks>
        static public Point GetNearestNeighbour(Point querry, System.Collections.IEnumerable querryDomain)
        {
            // If the input is empty, this returns (NaN, NaN). Every item must be a Point, or the
            // foreach cast throws.
            Point best = new Point(Double.NaN, Double.NaN);
            double bestdist = Double.MaxValue;
            foreach (Point querrant in querryDomain)
            {
                double dist = Math.Sqrt(Math.Pow(querry.X - querrant.X, 2) + Math.Pow(querry.Y - querrant.Y, 2));
                // The strict comparison keeps the first of several points at equal distance.
                if (dist < bestdist)
                {
                    bestdist = dist;
                    best = querrant;
                }
            }
            return best;
        }
        public static double GetAngle(Size vec)
        {
            // Atan2 returns radians in the range -π to π, with Height taken as the y component.
            return Math.Atan2(vec.Height, vec.Width);
        }
        /// <summary>Converts the direction angle to the closest orthogonal orientation</summary>
        /// <returns>HORIZONTAL for {0º, 180º} and VERTICAL for {90º, 270º}</returns>
        public static OrthoOrientation DirectionToOrientation(float dir)
        {
            // The angle is in degrees. It is rounded to the nearest multiple of 90: an odd
            // multiple, positive or negative, gives VERTICAL and an even one gives
            // HORIZONTAL.
            if ((Math.Abs((int)Math.Round(dir / 90.0) % 2)) > 0) { return OrthoOrientation.VERTICAL; } else { return OrthoOrientation.HORIZONTAL; }
        }
    }
}

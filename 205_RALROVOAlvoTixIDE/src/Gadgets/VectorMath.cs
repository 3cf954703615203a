/*
 * Stateless 2D geometry helpers over System.Drawing points and sizes, with most of the logic about
 * axis-aligned segments and grids. Differences of points come out as SizeF vectors, and the
 * orientation tests take those vectors as segment directions. Three consecutive points can be
 * tested for a corner or for doubling back. Grid helpers snap coordinates to the nearest cell and
 * convert coordinates to integer cell indices and back, all through Math.Round with its default
 * round-half-to-even. The rest is componentwise arithmetic, distances, a nearest-point search and
 * an angle-to-orientation mapping.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
    public class VectorMath
    {
        /// <summary>
        /// True only when neither component is zero and the width is at least the height in
        /// magnitude. An exact axis-aligned vector such as (5, 0) returns false, while the diagonal
        /// (3, -3) returns true.
        /// </summary>
        public static bool IsMostlyHorizontal(
          System.Drawing.SizeF a)
        {
            bool ret = false;
            if(a.Height != 0 && a.Width != 0)
            {
                ret=  Math.Abs(a.Width) >=
                  Math.Abs(a.Height);
            }
            return ret;
        }
        /// <summary>
        /// True when at least one component is zero, which includes the zero-length vector (0, 0).
        /// </summary>
        public static bool IsOrthogonal(System.Drawing.SizeF a)
        {
            bool ret = false;
            if (a.Height == 0 || a.Width == 0) ret = true;
            return ret;
        }
        public static bool IsZeroLengthSegment(
          System.Drawing.SizeF a)
        {
            bool ret =
                (a.Height == 0 && a.Width == 0);
            return ret;
        }
        // determine whether point b is a corner point defined by points a and c
        public static bool IsCornerPoint(System.Drawing.Point a, System.Drawing.Point b, System.Drawing.Point c)
        {
            return IsCornerPoint((System.Drawing.PointF)a, (System.Drawing.PointF)b, (System.Drawing.PointF)c);
        }
        public static bool IsThinCorner(System.Drawing.Point a, System.Drawing.Point b, System.Drawing.Point c)
        {
            return IsThinCorner((System.Drawing.PointF)a, (System.Drawing.PointF)b, (System.Drawing.PointF)c);
        }
        /// <summary>
        /// The first two branches catch an L turn at b, with one neighbour straight above or below
        /// and the other straight beside it. The last two catch b lying strictly beyond both
        /// neighbours on X or on Y. Example: a=(0,0), b=(0,5), c=(3,5) is a corner; the straight
        /// run a=(0,0), b=(0,5), c=(0,9) fails every branch.
        /// </summary>
        public static bool IsCornerPoint(System.Drawing.PointF a,
          System.Drawing.PointF b, System.Drawing.PointF c)
        {
            bool ret = false;
            if (b.Y == c.Y && b.X != c.X && a.X == b.X && a.Y != b.Y)
                ret = true;
            else if (b.Y == a.Y && b.X != a.X && c.X == b.X && c.Y != b.Y)
                ret = true;
            else if ((b.X > c.X && b.X > a.X) || (b.X < c.X && b.X < a.X))
                ret = true;
            else if ((b.Y > c.Y && b.Y > a.Y) || (b.Y < c.Y && b.Y < a.Y))
                ret = true;
            return ret;
        }
        /// <summary>
        /// True only when all three points share one horizontal or vertical line and b sticks out
        /// past both, so the path goes out and back on itself. a=(0,0), b=(5,0), c=(2,0) is true;
        /// with b=(1,0) between the other two it is false.
        /// </summary>
        public static bool IsThinCorner(System.Drawing.PointF a, 
                                        System.Drawing.PointF b, 
                                        System.Drawing.PointF c)
        {
            bool ret = false;
            if (a.Y == c.Y && a.Y == b.Y)
            {
                if ((b.X > c.X && b.X > a.X) || (b.X < c.X && b.X < a.X))
                {
                    ret = true;
                }

            }
            if (!ret && a.X == c.X && a.X == b.X)
            {
                if ((b.Y > c.Y && b.Y > a.Y) || (b.Y < c.Y && b.Y < a.Y))
                {
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Clamps each coordinate into the rectangle. RectangleF.Contains treats the right and
        /// bottom edges as outside, so points on them go through the clamping but come out
        /// unchanged. p is a struct copy, so the caller's value is not modified.
        /// </summary>
        public static System.Drawing.PointF ClipPoint(
          System.Drawing.PointF p,
          System.Drawing.RectangleF BD)
        {
            if (!BD.Contains(p))
            {
                p.X = p.X < BD.Left ? BD.Left :
                  p.X;
                p.X = p.X > BD.Right ? BD.Right :
                  p.X;
                p.Y = p.Y < BD.Top ? BD.Top :
                  p.Y;
                p.Y = p.Y > BD.Bottom ? BD.Bottom :
                  p.Y;
            }
            return p;
        }
        /// <summary>
        /// Snaps P to the nearest grid node relative to gridorigin; cellsize must be nonzero.
        /// Example: origin (10,10), cellsize 8 and P (23,30) give offsets 13 and 20, ratios 1.625
        /// and 2.5, rounded to 2 and 2 (the half rounds to even), so the result is (26,26).
        /// </summary>
        public static System.Drawing.PointF
            AlignPointWithGrid(System.Drawing.PointF gridorigin,
            float cellsize, System.Drawing.PointF P)
        {
            System.Drawing.SizeF dist = Sub(P, gridorigin);
            dist.Width = (float)Math.Round
                ((double)(dist.Width / cellsize)) * cellsize;
            dist.Height = (float)Math.Round
                ((double)(dist.Height / cellsize)) * cellsize;
            return Add(gridorigin, dist);
        }
        /// <summary>
        /// Uses the same rounding as AlignPointWithGrid but without an origin, so each component
        /// snaps to a whole multiple of cellsize; 13 with cellsize 8 becomes 16.
        /// </summary>
        public static System.Drawing.SizeF AlignSizeWithGrid(float cellsize, System.Drawing.SizeF P)
        {
            P.Width = (float)Math.Round
               ((double)(P.Width / cellsize)) * cellsize;
            P.Height = (float)Math.Round
                ((double)(P.Height / cellsize)) * cellsize;
            return P;
        }

        /// <summary>
        /// Returns cell indices rather than coordinates: origin (10,10), cellsize 8 and P (23,30)
        /// give (2,2), and TransformFromGrid maps (2,2) back to the snapped point (26,26).
        /// </summary>
        public static System.Drawing.Point
            DiscretizeToGrid(System.Drawing.PointF gridorigin,
            float cellsize, System.Drawing.PointF P)
        {
            System.Drawing.SizeF act = Sub(P, gridorigin);
            act.Width = (float)Math.Round
                ((double)(act.Width / cellsize));
            act.Height = (float)Math.Round
               ((double)(act.Height / cellsize));
            return new System.Drawing.Point
                ((int)act.Width, (int)act.Height);
        }
        public static System.Drawing.PointF
            TransformFromGrid(System.Drawing.PointF gridorigin,
            float cellsize, System.Drawing.Point P)
        {
            System.Drawing.SizeF dist = new System.Drawing.SizeF
               (P.X * cellsize, P.Y * cellsize);
            return Add(gridorigin, dist);
        }
        /// <summary>
        /// A weights v1 and 1 - A weights v2, so A = 1 returns v1 and A = 0 returns v2. A = 0.25
        /// with v1 (0,0) and v2 (8,4) gives (6,3); values of A outside 0..1 extrapolate.
        /// </summary>
        public static System.Drawing.PointF
          Interpolate(float A, System.Drawing.PointF v1,
          System.Drawing.PointF v2)
        {
            float q = 1.0F - A;
            return new System.Drawing.PointF(A * v1.X + q * v2.X,
              A * v1.Y + q * v2.Y);
        }
        public static float GetManhattanDistance(System.Drawing.PointF A,
          System.Drawing.PointF B)
        {
            return Math.Abs(A.X - B.X) +
              Math.Abs(A.Y - B.Y);
        }
        public static int GetManhattanDistance(System.Drawing.Point A,
          System.Drawing.Point B)
        {
            return Math.Abs(A.X - B.X) +
              Math.Abs(A.Y - B.Y);
        }
        /// <summary>
        /// Per-axis absolute differences as a size; GetManhattanDistance is the sum of these two
        /// components.
        /// </summary>
        public static System.Drawing.SizeF GetManhattan(
          System.Drawing.PointF A,
          System.Drawing.PointF B)
        {
            return new System.Drawing.SizeF(Math.Abs(A.X - B.X),
              Math.Abs(A.Y - B.Y));
        }
        /// <summary>
        /// Point minus point yields the displacement as a SizeF, which the grid helpers feed back
        /// through the PointF-plus-SizeF Add.
        /// </summary>
        public static System.Drawing.SizeF Sub(System.Drawing.PointF
            A, System.Drawing.PointF B)
        {
            return new System.Drawing.SizeF(A.X - B.X,
              A.Y - B.Y);
        }
        public static System.Drawing.SizeF Add(System.Drawing.PointF
            A, System.Drawing.PointF B)
        {
            return new System.Drawing.SizeF(A.X + B.X,
             A.Y + B.Y);
        }
        public static System.Drawing.SizeF Sub(System.Drawing.SizeF
            A, System.Drawing.SizeF B)
        {
            return new System.Drawing.SizeF(A.Width - B.Width,
              A.Height - B.Height);
        }
        public static System.Drawing.SizeF Add(System.Drawing.SizeF
            A, System.Drawing.SizeF B)
        {
            return new System.Drawing.SizeF(A.Width + B.Width,
             A.Height + B.Height);
        }
        public static System.Drawing.PointF Add(
          System.Drawing.PointF
            A, System.Drawing.SizeF B)
        {
            return new System.Drawing.PointF
                (A.X + B.Width, A.Y + B.Height);
        }
        public static System.Drawing.PointF Sub(
          System.Drawing.PointF
            A, System.Drawing.SizeF B)
        {
            return new System.Drawing.PointF
                (A.X - B.Width, A.Y - B.Height);
        }
        public static System.Drawing.PointF Mul(
          System.Drawing.PointF
            A, System.Drawing.PointF B)
        {
            return new System.Drawing.PointF
                (A.X * B.X, A.Y * B.Y);
        }
        public static System.Drawing.SizeF Mul(
          System.Drawing.SizeF
            A, System.Drawing.SizeF B)
        {
            return new System.Drawing.SizeF
                (A.Width * B.Width, A.Height * B.Height);
        }
        public static System.Drawing.PointF Mul(
          System.Drawing.PointF
            A, System.Drawing.SizeF B)
        {
            return new System.Drawing.PointF
                (A.X * B.Width, A.Y * B.Height);
        }
        public static System.Drawing.PointF Mul(
          System.Drawing.PointF
            A, float B)
        {
            return new System.Drawing.PointF
                (A.X * B, A.Y * B);
        }
        public static System.Drawing.SizeF Mul(
          System.Drawing.SizeF
            A, float B)
        {
            return new System.Drawing.SizeF
                (A.Width * B, A.Height * B);
        }
        /// <summary>
        /// Component reciprocals; a zero component gives positive or negative infinity, because
        /// float division by zero does not throw.
        /// </summary>
        public static System.Drawing.PointF Inv
          (System.Drawing.PointF
            A)
        {
            return new System.Drawing.PointF
                (1.0F/A.X, 1.0F / A.Y);
        }
        public static System.Drawing.SizeF Inv
          (System.Drawing.SizeF
            A)
        {
            return new System.Drawing.SizeF
                (1.0F / A.Width, 1.0F / A.Height);
        }
        public static double GetEuklideanDistance
            (System.Drawing.PointF
           A, System.Drawing.PointF B)
        {
            return Math.Sqrt(Math.Pow((double)(A.X - B.X), 2)
                + Math.Pow((double)(A.Y - B.Y), 2));
        }
        /// <summary>
        /// Linear scan that keeps the point with the smallest Euclidean distance; the strict
        /// comparison keeps the first of equally close points. An empty domain returns (NaN, NaN).
        /// foreach casts each element to PointF, so any other element type throws
        /// InvalidCastException.
        /// </summary>
        public static System.Drawing.PointF GetNearestNeighbour(
          System.Drawing.PointF querry,
          System.Collections.IEnumerable querryDomain)
        {
            System.Drawing.PointF ret =
                new System.Drawing.PointF(Single.NaN, Single.NaN);
            double distSeen = Double.MaxValue;
            double newdist;
            foreach (System.Drawing.PointF P in querryDomain)
            {
                newdist = Math.Sqrt(Math.Pow((double)(querry.X - P.X), 2)
                + Math.Pow((double)(querry.Y - P.Y), 2));
                if (newdist < distSeen)
                {
                    distSeen = newdist;
                    ret = P;
                }
            }
            return ret;
        }

        /// <summary>
        /// Angle of the vector in radians from Math.Atan2, in the range -π to π, measured from the
        /// positive X axis toward positive Y.
        /// </summary>
        public static double GetAngle(System.Drawing.SizeF vec)
        {
            return Math.Atan2(vec.Height, vec.Width);
        }

        public static OrthoOrientation DirectionToOrientation(float dir)
        {
            // Maps an angle in degrees to the closest orientation: rounded to the nearest multiple
            // of 90, an even one (positive or negative) is horizontal and an odd one vertical.
            if (Math.Abs((int)Math.Round(dir / 90.0) % 2) == 0)
            {
                // Diagonals land here: Math.Round rounds halves to even, so 45 (0.5 to 0), 135
                // (1.5 to 2), 225 (2.5 to 2) and 315 (3.5 to 4) all count as horizontal. Math.Abs
                // keeps negative angles such as -90 (remainder -1) vertical.
                return OrthoOrientation.HORIZONTAL;
                
            }
            return OrthoOrientation.VERTICAL;
            
        }
    }
}

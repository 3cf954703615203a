using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    /// <summary>
    /// This class represents the snapping grid.
    /// It is good for snapping the diagram elements while manipulating them,
    /// and for aligning them automatically while creating them.
    /// </summary>
    public class Grid
    {
        /// <summary>
        /// This read only field contains the grid origin.
        /// </summary>
        public readonly Point GridOrigin;

        /// <summary>
        /// This read only field contains the grid cell size.
        /// </summary>
        public readonly double GridCellSize;

        /// <summary>
        /// This read only field contains the tolerance by which the grid should snap to the
        /// values which would be eventually assigned. For example when tolerance is 1,
        /// any value set between 19 and 21 will get snapped to value 20.
        /// </summary>
        public readonly double SnapTolerance;

        #region Align 

        /// <summary>
        /// Takes the point and aligns it to the grid. It does not matter whether it is in range
        /// of snapping tolerance.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Point AlignPoint(Point p)
        {
            Vector v = p - GridOrigin;
            // Rounds to the nearest multiple of the cell size relative to the origin. Math.Round
            // uses banker's rounding, so an exact half goes to the even cell: 2.5 cells gives 2,
            // 3.5 gives 4.
            v.X = Math.Round(v.X / GridCellSize) * GridCellSize;
            v.Y = Math.Round(v.Y / GridCellSize) * GridCellSize;

            return GridOrigin + v;
        }

        #endregion

        #region Snap

        /// <summary>
        /// takes the point and snaps it to the grid.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Point SnapPoint(Point p)
        {
            Vector v = p - GridOrigin;
            v.X = SnapHorizontal(v.X);
            v.Y = SnapVertical(v.Y);
        
            // Each axis snaps independently, so one coordinate may snap while the other stays
            // free.
            return GridOrigin + v;
        }

        #endregion

        #region AlignSize ...

        public Size AlignSize(Size s)
        {
            // Size is rounded from zero, not from GridOrigin. A size under half a cell rounds to
            // 0.
            s.Width = Math.Round(s.Width / GridCellSize) * GridCellSize;
            s.Height = Math.Round(s.Height / GridCellSize) * GridCellSize;
            return s;
        }

        public Vector AlignVector(Vector v)
        {
            v.X = Math.Round(v.X / GridCellSize) * GridCellSize;
            v.Y = Math.Round(v.Y / GridCellSize) * GridCellSize;
            return v;
        }
        
        public Vector SnapVector(Vector v)
        {
            v.X = SnapHorizontal(v.X);
            v.Y = SnapVertical(v.Y);
            return v;
        }

        public double AlignHorizontal(double d)
        {
            // A GridCellSize of 0 gives NaN from 0/0 or infinity times 0.
            return Math.Round(d / GridCellSize) * GridCellSize;
        }

        public double SnapHorizontal(double d)
        {
            double aligned = AlignHorizontal(d);
            // Strictly less than: a value exactly SnapTolerance away from a grid line stays
            // unchanged. Example: cell 20 and tolerance 1 snap 19.5 to 20 but keep 19.
            if (Math.Abs(aligned - d) < SnapTolerance)
                {return aligned;}
            else
                {return d;}    
        }

        public double AlignVertical(double d)
        {
            return Math.Round(d / GridCellSize) * GridCellSize;
        }

        public double SnapVertical(double d)
        {
            double aligned = AlignVertical(d);
            
            if (Math.Abs(aligned - d) < SnapTolerance)
                {return aligned;}
            else
                {return d;}
        }

        #endregion

        #region ConvertTo...

        public VectorI DiscretizeToGrid(Point P)
        {
            Vector v = P - GridOrigin;
            // The cast truncates after rounding; values beyond the int range do not produce a
            // meaningful index.
            return new VectorI((int)Math.Round(v.X / GridCellSize),
                (int)Math.Round(v.Y / GridCellSize));
        }

        public Point TransformFromGrid(VectorI v)
        {
            Vector outv = new Vector(v.X * GridCellSize, v.Y * GridCellSize);
            return (GridOrigin + outv);
        }

        #endregion

        public Grid()
        {
            // GridOrigin stays (0,0) by default. The default tolerance is an eighth of a cell,
            // here 0.125.
            GridCellSize = 1;
            SnapTolerance = GridCellSize / 8;
        }
        
        public Grid(Point gridorigin, float gridGridCellSize)
        {
            GridOrigin = gridorigin;
            // The float cell size is widened to double. The tolerance follows the cell size, for
            // example 16 gives 2.
            GridCellSize = gridGridCellSize;
            SnapTolerance = GridCellSize / 8;
        }

        public Grid(Point gridorigin, double gridGridCellSize, double snapTolerance)
        {
            GridOrigin = gridorigin;
            GridCellSize = gridGridCellSize;
            SnapTolerance = snapTolerance;
        }

    }
}

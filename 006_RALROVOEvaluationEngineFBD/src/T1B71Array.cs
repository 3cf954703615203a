/*
 * Holds four (x, y) points and normalizes them to increasing, distinct x. Put with eight values
 * loads the points. SortANDDeleteDuplicitiesANDAddPointsIfNecessary sorts rows by x, drops
 * repeated x and pads the freed rows to the right, and Get reads the result. n counts the valid
 * rows, and the private helpers check their bounds against it.
 */
using System;

namespace RALROVO.EvaluationEngine.FBD
{
    /// <summary>
    /// From DIN 19227 "9.1.11 T1B71: Variabler Integrator\_a_e NewOverUnderMinMax (integrierter
    ///            Funktionstyp)". (e = experimentieren, a = aktualisieren)
    /// </summary>
    public class T1B71Array
    {
        private int     n;
        /// <summary>
        /// Indexing is 1-based: rows 1 to 4 are points, column 1 is x and column 2 is y; row 0 and
        /// column 0 stay unused.
        /// </summary>
        private double[,]   p;

        public T1B71Array()
        {
            Create();
        }

        private T1B71Array(T1B71Array x)
        {
            Create();
            n = 4;
            double[,] p1 = new double[5, 3];
            for (int row = 1; row <= 4; row++)
            {
                for (int col = 1; col <= 2; col++)
                {
                    p1[row, col] = x.Get(row, col);
                }
            }
            p = p1;
        }

        private void Create()
        {
            p = new double[5, 3];
            n = 0;
        }

        private void Put(T1B71Array x, int row)
        {
            p[++n, 1] = x.Get(row, 1);
            p[n, 2] = x.Get(row, 2);
        }

        /// <summary>
        /// Returns the first row with the smallest x in the range; on a tie the earlier row wins
        /// because the test is strict.
        /// </summary>
        private int FindMinIndex(int row_start, int row_stop)
        {
            int minIndex;
            if (row_start > row_stop)
            {
                throw new
                    Exception("T1B71Array.FindMinIndex( int row_start, int row_stop, int col_ ) : row_start > row_stop!");
            }
            if (row_stop > n)
            {
                throw new
                    Exception("T1B71Array.FindMinIndex( int row_start, int row_stop, int col_ ) : row_stop > n!");
            }
            double minValue = p[row_start, 1]; minIndex = row_start;
            for (int i = row_start + 1; i <= row_stop; i++)
            {
                if (p[i, 1] < minValue)
                {
                    minValue = p[minIndex = i, 1];
                }
            }
            return minIndex;
        }

        private void Swap(int row1, int row2)
        {
            double t;
            if (row1 < 1 || row2 < 1 || row1 > n || row2 > n)
            {
                throw new Exception("T1B71Array.Swap( int row1, int row2 ) : This should never happen!");
            }
            if (row1 != row2)
            {
                for (int col = 1; col <= 2; col++)
                {
                    t = p[row1, col];
                    p[row1, col] = p[row2, col];
                    p[row2, col] = t;
                }
            }
        }

        private void Sort()
        {
            int i1;

            // Selection sort: pass i swaps the smallest remaining x into row i, so x 3, 1, 2
            // becomes 1, 3, 2 and then 1, 2, 3.
            for (int i = 1; i <= n; i++)
            {
                i1 = FindMinIndex(i, n);
                Swap(i1, i);
            }
        }

        /// <summary>
        /// Needs sorted rows: it keeps row 1 and appends, from the copy t, each row whose x differs
        /// from the last kept one. For example, x 1, 2, 2, 3 ends with n = 3 and x 1, 2, 3.
        /// </summary>
        private void DeleteDuplicityRowsInFirstColumn()
        {
            T1B71Array t = new T1B71Array(this);
            n = 1; 
            double last_value = p[1, 1];
            for (int row = 2; row <= 4; row++)
            {
                if (p[row, 1] != last_value)
                {
                    Put(t, row);
                    last_value = p[row, 1];
                }
            }
        }

        public void Put(double x1, double x2, double x3, double x4, double y1, double y2, double y3, double y4)
        {
            p[1, 1] = x1; p[1, 2] = y1;
            p[2, 1] = x2; p[2, 2] = y2;
            p[3, 1] = x3; p[3, 2] = y3;
            p[4, 1] = x4; p[4, 2] = y4;
            n = 4;
        }
        public double Get(int row, int col)
        {
            return p[row, col];
        }
        public void SortANDDeleteDuplicitiesANDAddPointsIfNecessary()
        {
            Sort();
            DeleteDuplicityRowsInFirstColumn();
            // Pads rows n+1 to 4 with the last y and an x stepped by 100: after x 1, 2, 3, row 4
            // gets x 103. n keeps the distinct count.
            for (int i = n + 1; i <= 4; i++)
            {
                p[i, 1] = p[n, 1] + 100 * (i - n);
                p[i, 2] = p[n, 2];
            }
        }
    }

}

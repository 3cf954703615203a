/*
 * Half-open float interval [min, max), where any interval with max <= min counts as empty; Empty
 * is (0, -1). Bounds are compared strictly, so intervals that only touch do not overlap.
 */
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public struct Interval1D
    {
        public float min, max;
        public float Length { get { return max - min; } }
        static public Interval1D Empty { get { return new Interval1D(0.0f, -1.0f); } }
        public Interval1D(float Min, float Max) { min = Min; max = Max; }
        public override int GetHashCode() { return (min + max).GetHashCode() ^ (max - min).GetHashCode(); }
        public override bool Equals(object obj) { Interval1D t = (Interval1D)obj; return ((t.min == min) && (t.max == max)); }
        public bool Overlaps(Interval1D interval)
        {
            bool res = true;
            // For [0,2) and [2,5), max 2 <= interval.min 2, so the result is false.
            if (IsEmpty || interval.IsEmpty || ((min >= interval.max) || (max <= interval.min))) res = false;
            return res;
        }
        public bool Contains(float val)
        {
            // min is inside and max is not: for [0,2), 0 is contained and 2 is not.
            return (val >= min) && (val < max);
        }
        /// <summary>
        /// Changes this struct in place. If the intervals are disjoint or only touch, it becomes
        /// the empty (0, -1); otherwise it keeps the larger min and the smaller max.
        /// </summary>
        public void Intersect(Interval1D interval)
        {
            if ((min >= interval.max) || (max <= interval.min))
            {
                min = 0;
                max = -1;
                return;
            }
            min = min > interval.min ? min : interval.min;
            max = max < interval.max ? max : interval.max;
        }
        public void Swap()
        {
            float tmp = min;
            min = max;
            max = tmp;
        }
        /// <summary>von undefinierten Intervallen oder invertierten</summary>
        public bool IsEmpty
        {
            get
            {
                return max <= min;
            }
        }
    }
}

/*
 * Axis-aligned box made of two Interval1D ranges, one per axis. The min/max properties read and
 * write the bounds of the embedded intervals, and Length multiplies both lengths to give the area.
 */
using System;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Utilities
{
    public struct Interval2D
    {
        public Interval1D interval_1, interval_2;

        /// <summary>
        /// The setters work because interval_1 and interval_2 are fields, so the embedded struct is
        /// changed in place, not a copy.
        /// </summary>
        public float min_1 { get { return interval_1.min; } set { interval_1.min = value; } }
        public float min_2 { get { return interval_2.min; } set { interval_2.min = value; } }
        public float max_1 { get { return interval_1.max; } set { interval_1.max = value; } }
        public float max_2 { get { return interval_2.max; } set { interval_2.max = value; } }
        /// <summary>
        /// For the box (0,2)×(1,4), Length is 2 × 3 = 6.
        /// </summary>
        public float Length { get { return interval_1.Length * interval_2.Length; } }
        static public Interval2D Empty { get { return new Interval2D(0.0f, -1.0f, 0.0f, -1.0f); } }
        public Interval2D(float Min1, float Max1, float Min2, float Max2) { interval_1.min = Min1; interval_1.max = Max1; interval_2.min = Min2; interval_2.max = Max2; }
        public Interval2D(Interval1D i1, Interval1D i2) { interval_1 = i1; interval_2 = i2; }
        public override int GetHashCode() { return interval_1.GetHashCode() ^ interval_2.GetHashCode(); }
        public override bool Equals(object obj) { Interval2D t = (Interval2D)obj; return interval_1.Equals(t.interval_1) && interval_2.Equals(t.interval_2); }
        /// <summary>
        /// Boxes overlap only when both axes overlap. For [0,2)×[0,2) and [1,3)×[2,4), the second
        /// axis only touches, so the result is false.
        /// </summary>
        public bool Overlaps(Interval2D interval)
        {
            bool res = false;
            if (interval_1.Overlaps(interval.interval_1) && interval_2.Overlaps(interval.interval_2)) res = true;
            return res;
        }
        public bool Contains(float val)
        {
            throw new Exception("not yet implemented");
        }
        public void Intersect(Interval1D interval)
        {
            throw new Exception("not yet implemented");
        }
        public bool IsEmpty
        {
            get
            {
                // A box is empty when either axis is empty; Empty sets both axes to (0, -1).
                return (interval_2.IsEmpty || interval_1.IsEmpty);
            }
        }
    }
}

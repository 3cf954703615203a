/*
 * Compares IComparable<T> values read from a row. Helper uses it for int, double, bool, string,
 * DateTime and TimeSpan, and the Sort.Create factories build it from functions.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;

namespace RALROVO.ApplicationModel.View.Sorting
{
    public class Sort<T> : ValueSortBase<T>
        where T : IComparable<T>
    {
        public Sort(PropertyDefinitionBase<T> targetProperty) : base(targetProperty)
        {
        }

        public Sort(Func<object, Tuple<T, bool>> targetValue) : base(targetValue)
        {
        }

        /// <summary>The value as a value tuple (the form the modules' sorts are written in).</summary>
        public Sort(Func<object, (T, bool)> targetValue) : base(x => { var v = targetValue(x); return Tuple.Create(v.Item1, v.Item2); })
        {
        }

        protected override int CompareImplementation(object x, object y)
        {
            var xval = this.TargetValue(x);
            var yval = this.TargetValue(y);
            // Rows where the value is not defined come before rows that have one; two such rows
            // count as equal.
            if (!xval.Item2 && !yval.Item2)
                return 0;
            if (!xval.Item2)
                return -1;
            if (!yval.Item2)
                return 1;

            // The null checks only apply to reference types such as string; for value types the
            // comparison with null is always false.
            if (xval.Item1 == null && yval.Item1 == null)
                return 0;
            if (xval.Item1 == null)
                return -1;
            if (yval.Item1 == null)
                return 1;

            return xval.Item1.CompareTo(yval.Item1);
        }
    }
}

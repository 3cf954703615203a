/*
 * Compares nullable struct values read from a row: rows without the value come first, then rows
 * whose value is null, then values in T's CompareTo order.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using System;

namespace RALROVO.ApplicationModel.View.Sorting
{
    public class NullableSort<T> : ValueSortBase<T?>
        where T : struct, IComparable<T>
    {
        /// <summary>
        /// Helper creates this sort by reflection with the property definition for int?, double?,
        /// bool? and DateTime? properties; both constructors only hand the value source to
        /// ValueSortBase.
        /// </summary>
        public NullableSort(PropertyDefinitionBase<T?> targetProperty) : base(targetProperty)
        {
        }

        public NullableSort(Func<object, Tuple<T?, bool>> targetValue) : base(targetValue)
        {
        }

        protected override int CompareImplementation(object x, object y)
        {
            var xval = this.TargetValue(x);
            var yval = this.TargetValue(y);
            if (!xval.Item2 && !yval.Item2)
                return 0;
            if (!xval.Item2)
                return -1;
            if (!yval.Item2)
                return 1;

            if (!xval.Item1.HasValue && !yval.Item1.HasValue)
                return 0;
            if (!xval.Item1.HasValue)
                return -1;
            if (!yval.Item1.HasValue)
                return 1;

            return xval.Item1.Value.CompareTo(yval.Item1.Value);
        }
    }
}

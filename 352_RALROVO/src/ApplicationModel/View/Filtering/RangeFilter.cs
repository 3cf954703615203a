using System;

namespace RALROVO.ApplicationModel.View.Filtering
{
    // The range filter over a plain (not nullable) value the IDE modules' grids create
    // (424, 255, 332, 371), written from their callers beside NullableRangeFilter<T>.

    /// <summary>
    /// Matches a target when its value lies within the inclusive From..To range; an invalid or absent
    /// bound imposes no limit on that side; a target without the value is rejected while a bound is active.
    /// </summary>
    public class RangeFilter<T> : ValueFilterBase<T>
        where T : IComparable<T>
    {
        public RangeFilter(Func<object, (T, bool)> targetValue, RangeFilterValue<T> filterValue)
            : base(x => { var v = targetValue(x); return Tuple.Create(v.Item1, v.Item2); }, filterValue)
        {
            m_Name = "RANGE";
        }

        public override bool Filter(object target)
        {
            var range = FilterValue as RangeFilterValue<T>;
            if (range == null)
                return true;
            var from = range.FilterValueFrom != null && range.FilterValueFrom.Value.IsValid;
            var to = range.FilterValueTo != null && range.FilterValueTo.Value.IsValid;
            if (!from && !to)
                return true;
            var value = TargetValue(target);
            if (!value.Item2)
                return false;
            if (from && value.Item1.CompareTo(range.FilterValueFrom.Value.Value) < 0)
                return false;
            if (to && value.Item1.CompareTo(range.FilterValueTo.Value.Value) > 0)
                return false;
            return true;
        }
    }

    /// <summary>Range filters made in one expression (with empty bounds unless given).</summary>
    public static class RangeFilter
    {
        public static RangeFilter<T> Create<T>(Func<object, (T, bool)> targetValue) where T : IComparable<T>
        {
            return new RangeFilter<T>(targetValue, new RangeFilterValue<T>(new FilterValue<T>(), new FilterValue<T>()));
        }

        public static RangeFilter<T> Create<T>(Func<object, (T, bool)> targetValue, RangeFilterValue<T> filterValue)
            where T : IComparable<T>
        {
            return new RangeFilter<T>(targetValue, filterValue);
        }

        /// <summary>The same over a nullable value.</summary>
        public static NullableRangeFilter<T> Create<T>(Func<object, (T?, bool)> targetValue) where T : struct, IComparable<T>
        {
            return new NullableRangeFilter<T>(x => { var v = targetValue(x); return Tuple.Create(v.Item1, v.Item2); },
                new RangeFilterValue<T?>(new FilterValue<T?>(), new FilterValue<T?>()));
        }
    }
}

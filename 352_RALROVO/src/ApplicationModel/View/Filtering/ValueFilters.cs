using System;
using System.Collections.Generic;

namespace RALROVO.ApplicationModel.View.Filtering
{
    // The value filters the IDE modules' grids and explorers create (419, 156, 262, 312,
    // 332, 357, 371, 240), written from their callers: each takes the target's value (and whether
    // the target has it) and the value the user entered; without a valid entered value it lets
    // every target pass.

    /// <summary>Passes a target whose value, as text, contains the entered text (case ignored).</summary>
    public class ContainFilter<T> : ValueFilterBase<T>
    {
        public ContainFilter(Func<object, (T, bool)> targetValue, FilterValue<T> filterValue)
            : base(x => { var v = targetValue(x); return Tuple.Create(v.Item1, v.Item2); }, filterValue)
        {
            m_Name = "CONTAIN";
        }

        public override bool Filter(object target)
        {
            if (!IsFiltering)
                return true;
            var needle = FilterValue.Value.Value == null ? null : FilterValue.Value.Value.ToString();
            if (string.IsNullOrEmpty(needle))
                return true;
            var value = TargetValue(target);
            if (!value.Item2 || value.Item1 == null)
                return false;
            return value.Item1.ToString().IndexOf(needle, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }

    /// <summary>Contain filters made in one expression, with an empty entered value (48 callers).</summary>
    public static class ContainFilter
    {
        public static ContainFilter<T> Create<T>(Func<object, (T, bool)> targetValue, FilterValue<T> filterValue = null)
        {
            // 424's grids give the filter value, or null for an empty one
            return new ContainFilter<T>(targetValue, filterValue ?? new FilterValue<T>());
        }
    }

    /// <summary>Passes a target whose value equals the entered one.</summary>
    public class EqualFilter<T> : ValueFilterBase<T>
    {
        public EqualFilter(Func<object, (T, bool)> targetValue, FilterValue<T> filterValue)
            : base(x => { var v = targetValue(x); return Tuple.Create(v.Item1, v.Item2); }, filterValue)
        {
            m_Name = "EQUAL";
        }

        public override bool Filter(object target)
        {
            if (!IsFiltering)
                return true;
            var value = TargetValue(target);
            return value.Item2 && EqualityComparer<T>.Default.Equals(value.Item1, FilterValue.Value.Value);
        }
    }

    /// <summary>Passes the targets the predicate accepts (a fixed filter, no entered value).</summary>
    public class PredicateFilter : FilterBase
    {
        private readonly Func<object, bool> m_Predicate;

        public PredicateFilter(Func<object, bool> predicate)
        {
            m_Predicate = predicate;
            m_Name = "PREDICATE";
        }

        public override bool Filter(object target)
        {
            return m_Predicate(target);
        }

        /// <summary>Tells the views the predicate's outcome changed (they filter again).</summary>
        public void Update()
        {
            RaisePropertyChanged("Predicate");
        }
    }
}

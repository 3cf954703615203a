/*
 * Filter over a nullable comparable value that accepts a target lying within an inclusive range.
 * Each bound counts only when present and valid, and both bound checks must pass.
 */
using System;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.Filtering
{
	public class NullableRangeFilter<T> : ValueFilterBase<T?>
		where T : struct, IComparable<T>
	{
		public NullableRangeFilter(
			PropertyDefinitionBase<T?> targetProperty,
			RangeFilterValue<T?> filterValue)
			:
			base(targetProperty, filterValue)
		{
			m_Name = "RANGE";
		}

		public NullableRangeFilter(
			Func<object, Tuple<T?, bool>> valueSource,
			RangeFilterValue<T?> filterValue)
			:
			base(valueSource, filterValue)
		{
			m_Name = "RANGE";
		}

		public override bool Filter(object target)
		{
			var rangeFilterValue = FilterValue as RangeFilterValue<T?>;

			var accepted = false;
			// Example: with From 5 and To 10, a target value of 7 passes; 3 fails here because
			// 3.CompareTo(5) is negative. A null target value fails against any non-null bound.
			if(rangeFilterValue.FilterValueFrom != null && rangeFilterValue.FilterValueFrom.Value.IsValid)
			{
				var resultFrom = TargetValue(target);
				// Whenever a valid bound exists, a target whose value is not defined is rejected
				// outright.
				if (!resultFrom.Item2) // Not defined
					return false;

				// A valid bound holding null imposes no lower limit; the other bound is
				// still checked.
				if (!rangeFilterValue.FilterValueFrom.Value.Value.HasValue)
					accepted = true;
				else if (!resultFrom.Item1.HasValue)
					accepted = false;
				else
					accepted = resultFrom.Item1.Value.CompareTo(rangeFilterValue.FilterValueFrom.Value.Value.Value) >= 0;
			}
			else
			{
				// A missing or invalid bound imposes no limit, so with neither bound valid every
				// target passes.
				accepted = true;
			}

			var accepted2 = false;
			if (rangeFilterValue.FilterValueTo != null && rangeFilterValue.FilterValueTo.Value.IsValid)
			{
				var resultTo = TargetValue(target);
				if (!resultTo.Item2) // Not defined
					return false;

				if (!rangeFilterValue.FilterValueTo.Value.Value.HasValue)
					accepted2 = true;
				else if (!resultTo.Item1.HasValue)
					accepted2 = false;
				else
					accepted2 = resultTo.Item1.Value.CompareTo(rangeFilterValue.FilterValueTo.Value.Value.Value) <= 0;
			}
			else
			{
				accepted2 = true;
			}

			return accepted && accepted2;
		}
	}
}

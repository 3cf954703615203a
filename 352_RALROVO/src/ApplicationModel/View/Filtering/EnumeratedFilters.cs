using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.View.Filtering
{
    // The enumerated filter values and equal filters the IDE modules' grids create (424, 156,
    // 255, 262, 330, 371, 377), written from their callers.

    /// <summary>
    /// A filter value chosen among options: those given, or, when none are given, every value of an
    /// enum type.
    /// </summary>
    public class EnumeratedFilterValue<T> : FilterValue<T>
    {
        private IEnumerable<T> m_Options;

        public IEnumerable<T> Options
        {
            get
            {
                if (m_Options == null && typeof(T).IsEnum)
                    return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
                return m_Options;
            }
            set { DoPropertyChange(ref m_Options, "Options", value); }
        }
    }

    /// <summary>Passes a target whose enum value equals the chosen one.</summary>
    public class EnumEqualFilter<T> : EqualFilter<T>
    {
        public EnumEqualFilter(Func<object, (T, bool)> targetValue, FilterValue<T> filterValue)
            : base(targetValue, filterValue)
        {
        }
    }

    /// <summary>Equal filters made in one expression.</summary>
    public static class EqualFilter
    {
        public static EqualFilter<T> Create<T>(Func<object, (T, bool)> targetValue)
        {
            return new EqualFilter<T>(targetValue, new FilterValue<T>());
        }

        public static EqualFilter<T> Create<T>(Func<object, (T, bool)> targetValue, FilterValue<T> filterValue)
        {
            return new EqualFilter<T>(targetValue, filterValue);
        }

        /// <summary>The same over a nullable value (no value equals the chosen one).</summary>
        public static EqualFilter<T?> Create<T>(Func<object, (T?, bool)> targetValue) where T : struct
        {
            return new EqualFilter<T?>(targetValue, new FilterValue<T?>());
        }
    }
}

using System;

namespace RALROVO.Core.Utility
{
    public static class NumericOperations
    {
        /// <summary>
        /// The value converted to T, clamped to T's range (NaN gives 0); integer targets are rounded,
        /// float and double keep the fraction (issue 17: 419's linear transform rounds its integer
        /// targets itself and casts to double through here; 312 and 357 call it on the value).
        /// </summary>
        public static T SaturatingCast<T>(this double value) where T : struct
        {
            if (double.IsNaN(value)) return (T)Convert.ChangeType(0, typeof(T));
            double min = Convert.ToDouble(typeof(T).GetField("MinValue").GetValue(null));
            double max = Convert.ToDouble(typeof(T).GetField("MaxValue").GetValue(null));
            bool floating = typeof(T) == typeof(double) || typeof(T) == typeof(float);
            double clamped = Math.Max(min, Math.Min(max, floating ? value : Math.Round(value)));
            return (T)Convert.ChangeType(clamped, typeof(T));
        }

        /// <summary>The decimal value cast as its double is.</summary>
        public static T SaturatingCast<T>(this decimal value) where T : struct
        {
            return SaturatingCast<T>((double)value);
        }
    }
}

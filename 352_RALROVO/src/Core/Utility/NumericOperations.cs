using System;

namespace RALROVO.Core.Utility
{
    public static class NumericOperations
    {
        /// <summary>
        /// The value converted to T, clamped to T's range (NaN gives 0); integer types get the value
        /// rounded to a whole number, floating and decimal types the value itself, bool whether it is
        /// not 0.
        /// </summary>
        public static T SaturatingCast<T>(this double value) where T : struct
        {
            if (double.IsNaN(value)) value = 0;
            if (typeof(T) == typeof(double)) return (T)(object)value;
            if (typeof(T) == typeof(float)) return (T)(object)(float)Math.Max(float.MinValue, Math.Min(float.MaxValue, value));
            if (typeof(T) == typeof(decimal)) return (T)(object)(value >= 7.9e28 ? decimal.MaxValue : value <= -7.9e28 ? decimal.MinValue : (decimal)value);
            if (typeof(T) == typeof(bool)) return (T)(object)(value != 0);
            double min = Convert.ToDouble(typeof(T).GetField("MinValue").GetValue(null));
            double max = Convert.ToDouble(typeof(T).GetField("MaxValue").GetValue(null));
            double clamped = Math.Max(min, Math.Min(max, Math.Round(value)));
            return (T)Convert.ChangeType(clamped, typeof(T));
        }

        /// <summary>The same from a decimal (a decimal target gets it as it is).</summary>
        public static T SaturatingCast<T>(this decimal value) where T : struct
        {
            if (typeof(T) == typeof(decimal)) return (T)(object)value;
            return SaturatingCast<T>((double)value);
        }
    }
}

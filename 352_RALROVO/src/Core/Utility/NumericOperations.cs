using System;

namespace RALROVO.Core.Utility
{
    public static class NumericOperations
    {
        /// <summary>The value converted to T, clamped to T's range (NaN gives 0).</summary>
        public static T SaturatingCast<T>(double value) where T : struct, IConvertible
        {
            if (double.IsNaN(value)) return (T)Convert.ChangeType(0, typeof(T));
            double min = Convert.ToDouble(typeof(T).GetField("MinValue").GetValue(null));
            double max = Convert.ToDouble(typeof(T).GetField("MaxValue").GetValue(null));
            double clamped = Math.Max(min, Math.Min(max, Math.Round(value)));
            return (T)Convert.ChangeType(clamped, typeof(T));
        }
    }
}

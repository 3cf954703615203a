using System;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// (written from its callers, the value-list upload and download tasks' progress): a value held
    /// within [min, max]; an extension (312's Modbus commissioning node and dataset value cells call
    /// it on the value).
    /// </summary>
    public static class MathOperations
    {
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }
}

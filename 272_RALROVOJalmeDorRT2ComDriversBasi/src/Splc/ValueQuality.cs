using System;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Splc
{
    /// <summary>
    /// flags to specify quality in which values are provided
    /// </summary>
    [Flags]
    internal enum ValueQuality : int
    {
        /// <summary>
        /// Flags, so values combine by bitwise OR; 8 is unused, which puts LastKnown at 16.
        /// </summary>
        Unknown = 0,
        Good = 1,
        Bad = 2,
        Manual = 4,
        LastKnown = 16,
        CommError = 32
    }
}

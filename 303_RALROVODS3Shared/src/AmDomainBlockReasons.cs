using System;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Reason or reasons that the domain is blocked (multiple reasons can be ORed).
    /// It is not mandatory the flags attribute. But these are flags.
    /// </summary>
    [Flags]
    public enum AmDomainBlockReasons
    {
        /// <summary>
        /// The domain is blocked beacuse was blocked by command block domain
        /// </summary>
        ManuallyBlocked = 1 << 0,

        /// <summary>
        /// Now is out of validity range
        /// </summary>
        OutOfValidityRange = 1 << 1,
    }
}

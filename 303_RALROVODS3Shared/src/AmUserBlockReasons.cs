using System;

namespace RALROVO.DS3.Shared
{
    /// <summary>
    /// Types of user state.
    /// </summary>
    [Flags]
    public enum AmUserBlockReasons
    {
        /// <summary>
        /// The user is blocked beacuse was blocked by command block user
        /// </summary>
        ManuallyBlocked = 1 << 0,
        /// <summary>
        /// Now is out of validity range
        /// </summary>
        OutOfValidityRange = 1 << 1,
        /// <summary>
        /// Now is out of validity range
        /// </summary>
        OutOfAuthPolicyValidityRange = 1 << 2,
        /// <summary>
        /// The user is blocked beacuse his domain is blocked
        /// </summary>
        BlockedDomain = 1 << 3,
        /// <summary>
        /// The user is blocked beacuse was too many of invalid password login attempts
        /// </summary>
        TooManyInvalidLogins = 1 << 4,
    }
}

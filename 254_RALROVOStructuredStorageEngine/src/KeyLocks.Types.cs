using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace RALROVO.StructuredStorage.Engine
{
    /// <summary>
    /// Result of checking a key's lock from the view of the asking client.
    /// </summary>
    public enum KeyLockStatus
    {
        /// <summary>
        ///     The key is not locked by anyone.
        /// </summary>
        NotLocked = 0,

        /// <summary>
        ///     The key is locked by the current client.
        /// </summary>
        LockedByCurrentClient = 1,

        /// <summary>
        ///     The key is locked by another client.
        /// </summary>
        LockedByOtherClient = 2
    }

    /// <summary>
    /// Members are not numbered 0 and 1, so default(KeyLockType) and casts of small integers match
    /// no member.
    /// </summary>
    public enum KeyLockType
    {
        /// <summary>
        ///     S-type lock. A lock that can be shared among multiple clients or by one client.
        /// </summary>
        SharedLock = 83,

        /// <summary>
        ///     X-type lock. An exclusive lock, can only be held by one client at the given moment.
        /// </summary>
        ExclusiveLock = 69
    }

    /// <summary>
    /// Receives the id of the lock being released.
    /// </summary>
    public delegate void KeyLocksOnUnlockDelegate(string lockId);
}

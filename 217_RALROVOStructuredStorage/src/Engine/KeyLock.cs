/*
 * Lock kinds stored as the char codes 'S' and 'E', a three-way lock status, and a callback
 * delegate that takes a lock id.
 */
using RALROVO.Core.Utilities;
using RALROVO.StructuredStorage.Shared;
using RALROVO.Core.Extensions;
using RALROVO.Core.Serialization;
using RALROVO.Core.Logging;

namespace RALROVO.StructuredStorage.Engine {
    enum KeyLockType {
        SharedLock = 'S',

        ExclusiveLock = 'E'
    }

    enum KeyLockStatus {
        /// <summary>
        /// Because this is 0, a default KeyLockStatus means not locked.
        /// </summary>
        NotLocked = 0,

        LockedByCurrentClient,

        LockedByOtherClient
    }

    delegate void KeyLocksOnUnlockDelegate(string lockId);
}

/*
 * Tracks key locks held by numeric lock ids across databases and projects, and blocks callers
 * until their keys are free. Lock expands each key into a name built from lock type, database,
 * token, key and project. It waits in a loop until no conflicting name is held, then records a
 * KeyLockInfo for the id and adds the id to each name's holder list. Unlock and CleanUp remove an
 * id from every holder list and from the info map, pulse a shared event so waiting Lock calls
 * recheck, and raise OnUnlock. Both dictionaries are guarded by locking m_KeyLocks_ReqLock, while
 * id generation locks the Random instance instead.
 */
using RALROVO.Core.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace RALROVO.StructuredStorage.Engine
{
    public class KeyLocks
    {
        private ILogger m_Logger;
        private Microsoft.Extensions.Logging.ILoggerFactory m_LoggerFactory;
        /// <summary>
        /// Running total that each new id is built from; it is read and written only inside the
        /// lock on m_Rnd_ReqLock.
        /// </summary>
        private long m_LastId;
        private Random m_Rnd_ReqLock;
        /// <summary>
        /// CleanUp applies this one limit to every lock by comparing it with LastActivityAt; it is
        /// 15 seconds unless the constructor is given a value.
        /// </summary>
        private TimeSpan m_InactivityTimeout;
        /// <summary>
        /// Maps a lock id to its metadata; an id stays here from a successful Lock until Unlock or
        /// CleanUp removes it.
        /// </summary>
        private Dictionary<long, KeyLockInfo> m_LockIds_ReqKeyLock;
        /// <summary>
        /// Maps an expanded lock name to the ids holding it. A name is removed once its list
        /// empties, so a present name always means the key is held. Names compare
        /// case-insensitively, so keys that differ only by case share one lock.
        /// </summary>
        private Dictionary<string, List<long>> m_KeyLocks_ReqLock;
        /// <summary>
        /// Pulsed by Set followed at once by Reset after unlocks, to wake Lock calls blocked in
        /// WaitOne.
        /// </summary>
        private ManualResetEvent m_KeyLocksUnlockEvent;
        /// <summary>
        /// Invoked with the hex string form of a lock id after Unlock or CleanUp frees it, always
        /// outside the dictionary lock.
        /// </summary>
        public KeyLocksOnUnlockDelegate OnUnlock;

        public KeyLocks(Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, TimeSpan? tableLockInactivityTimeout)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<KeyLocks>();
            m_LastId = 0;
            m_LockIds_ReqKeyLock = new Dictionary<long, KeyLockInfo>();
            m_KeyLocks_ReqLock = new Dictionary<string, List<long>>(StringComparer.InvariantCultureIgnoreCase);
            m_Rnd_ReqLock = new Random(Environment.TickCount + 23470);
            m_KeyLocksUnlockEvent = new ManualResetEvent(false);
            TimeSpan defaultInactivityTimeout = TimeSpan.FromSeconds(15);
            m_InactivityTimeout = tableLockInactivityTimeout.HasValue ? tableLockInactivityTimeout.Value : defaultInactivityTimeout;
            m_Logger?.LogInformation("TableLockInactivityTimeout={0}", m_InactivityTimeout);
        }

        public string GenerateNextIdStr()
        {
            return ConvertId(GenerateNextId());
        }

        private long GenerateNextId()
        {
            // Each id is the previous one plus a random step from 1,000,000 to 9,999,999, since
            // the upper bound of Next is exclusive, so ids rise unpredictably; starting from 0, a
            // step of 3,000,000 yields 3000000.
            lock (m_Rnd_ReqLock)
            {
                m_LastId += m_Rnd_ReqLock.Next(1000000, 10000000);
                // Keeps 0 from being issued; 0 is also what ConvertId(string) yields for text it
                // cannot parse.
                m_LastId = m_LastId != 0 ? m_LastId : m_Rnd_ReqLock.Next(1000000, 10000000);
                return m_LastId;
            }
        }

        private String ConvertId(long id)
        {
            // Uppercase hex with no prefix, so 3000000 becomes "2DC6C0".
            return id.ToString("X");
        }

        private long ConvertId(String idStr)
        {
            long result;
            // Parses the hex form back; null or non-hex text gives 0.
            if (Int64.TryParse(idStr, System.Globalization.NumberStyles.HexNumber, null, out result))
            {
                return result;
            }
            return 0;
        }

        private String ExpandLockName(KeyLockType lockType, String databaseName, Guid databaseToken, Guid? projectId, String lockName)
        {
            // For key Orders in database Db1 with no project this gives "<type
            // char>.Db1.<token>.Orders.central". The type prefix keeps shared and exclusive
            // entries for the same key apart, and a null project maps to "central".
            return $"{(char)lockType}.{databaseName}.{databaseToken:D}.{lockName}.{(projectId == null ? "central" : projectId.Value.ToString("D"))}";
        }

        private String[] ExpandLockNames(KeyLockType lockType, String databaseName, Guid databaseToken, Guid? projectId, String[] lockNames)
        {
            // Null or empty input yields null, which Lock treats as having no keys of that kind.
            if (lockNames == null || lockNames.Length == 0)
            {
                return null;
            }
            var result = new String[lockNames.Length];
            if (lockNames != null)
                for (int i = 0; i < lockNames.Length; i++)
                {
                    result[i] = this.ExpandLockName(lockType, databaseName, databaseToken, projectId, lockNames[i]);
                }
            return result;
        }

        /// <summary>
        /// Blocks until the shared and exclusive keys can be taken, registers newLockId as their
        /// holder and returns the inactivity timeout for it: 30 minutes for implicit locks,
        /// otherwise the configured value. A null newLockId takes nothing and returns
        /// TimeSpan.Zero.
        /// </summary>
        public TimeSpan Lock(bool implicitLock, String newLockId, String databaseName, Guid databaseToken, Action<String, Guid, LogScope> autoCmdDone, Guid? projectId, String[] sharedKeys, String[] exclusiveKeys, String currentLockId, CancellationToken cancellationToken, LogScope logScope = null)
        {
            if (newLockId == null)
            {
                return TimeSpan.Zero;
            }
            // Throws only when neither list is usable, meaning each is null or contains a blank
            // key; one usable list is enough to proceed.
            if ((sharedKeys == null || sharedKeys.Any(k => String.IsNullOrWhiteSpace(k))) &&
                (exclusiveKeys == null || exclusiveKeys.Any(k => String.IsNullOrWhiteSpace(k))))
            {
                throw new StructuredStorageServerException(StructuredStorage.Shared.StructuredStorageResultCode.InvalidParameters, "Keys for lock cannot be null or empty.");
            }
            // Each of the two key lists is expanded under both lock types, so a request can be
            // checked against holders of the opposite kind as well as its own.
            var sharedKeyLockNames = ExpandLockNames(KeyLockType.SharedLock, databaseName, databaseToken, projectId, sharedKeys);
            var exclusiveSharedLockNames = ExpandLockNames(KeyLockType.SharedLock, databaseName, databaseToken, projectId, exclusiveKeys);
            var sharedExclusiveLockNames = ExpandLockNames(KeyLockType.ExclusiveLock, databaseName, databaseToken, projectId, sharedKeys);
            var exclusiveLockNames = ExpandLockNames(KeyLockType.ExclusiveLock, databaseName, databaseToken, projectId, exclusiveKeys);
            String logMessage = null;
            TimeSpan newInactivityTimeout = implicitLock ? TimeSpan.FromMinutes(30) : m_InactivityTimeout;
            var newLockIdNum = ConvertId(newLockId);

            var mustWait = false;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (true)
            {
                lock (m_KeyLocks_ReqLock)
                {
                    mustWait = false;
                    // A shared key conflicts only with an exclusive holder of the same key; other
                    // shared holders do not block it.
                    if (sharedExclusiveLockNames != null)
                    {
                        for (int i = 0; i < sharedExclusiveLockNames.Length; i++)
                        {
                            if (m_KeyLocks_ReqLock.ContainsKey(sharedExclusiveLockNames[i]))
                            {
                                mustWait = true;
                                break;
                            }
                        }
                    }
                    // An exclusive key conflicts with any shared or exclusive holder. Both arrays
                    // come from exclusiveKeys, so index i refers to the same key in each.
                    if (!mustWait && exclusiveSharedLockNames != null)
                    {
                        for (int i = 0; i < exclusiveSharedLockNames.Length; i++)
                        {
                            if (m_KeyLocks_ReqLock.ContainsKey(exclusiveSharedLockNames[i]) ||
                                m_KeyLocks_ReqLock.ContainsKey(exclusiveLockNames[i]))
                            {
                                mustWait = true;
                                break;
                            }
                        }
                    }
                    // The conflict check, the registration and the holder-list updates all happen
                    // inside one lock, so no other Lock call can take a conflicting key between
                    // the check and the insert.
                    if (!mustWait)
                    {
                        if (m_LockIds_ReqKeyLock.ContainsKey(newLockIdNum))
                        {
                            m_Logger?.ScopeLogDebug(logScope, "ups");
                        }
                        var lockInactivityNow = DateTime.UtcNow;
                        m_LockIds_ReqKeyLock.Add(newLockIdNum, new KeyLockInfo()
                        {
                            RootLockId = null,
                            CreatedAt = lockInactivityNow,
                            LastActivityAt = lockInactivityNow,
                            DatabaseName = databaseName,
                            DatabaseToken = databaseToken,
                            ProjectId = projectId,
                            AutoCmdDone = autoCmdDone,
                        });
                        if (sharedKeyLockNames != null)
                        {
                            for (int i = 0; i < sharedKeyLockNames.Length; i++)
                            {
                                var sharedKeyLockName = sharedKeyLockNames[i];
                                List<long> locked;
                                // Holder lists let several lock ids share a shared key at the same
                                // time.
                                if (!m_KeyLocks_ReqLock.TryGetValue(sharedKeyLockName, out locked))
                                {
                                    locked = new List<long>();
                                    m_KeyLocks_ReqLock.Add(sharedKeyLockName, locked);
                                }
                                locked.Add(newLockIdNum);
                                m_Logger?.ScopeLogTrace(logScope, "Locked: {0}", sharedKeyLockName);
                            }
                        }
                        if (exclusiveLockNames != null)
                        {
                            for (int i = 0; i < exclusiveLockNames.Length; i++)
                            {
                                var exLockName = exclusiveLockNames[i];
                                List<long> locked;
                                if (!m_KeyLocks_ReqLock.TryGetValue(exLockName, out locked))
                                {
                                    locked = new List<long>();
                                    m_KeyLocks_ReqLock.Add(exLockName, locked);
                                    m_Logger?.ScopeLogTrace(logScope, "Locked: {0}", exLockName);
                                }
                                locked.Add(newLockIdNum);
                            }
                        }
                        return newInactivityTimeout;
                    }
                }

                // Waits for an unlock pulse or for 10 seconds, then loops to recheck; a pulse that
                // lands between leaving the lock and starting the wait is covered by the timeout.
                if (!this.m_KeyLocksUnlockEvent.WaitOne(10000))
                {
                    // The message is built once, with {0} left for the elapsed time; the doubled
                    // braces keep that placeholder through interpolation. A warning is logged
                    // after every 10-second wait that ends without a pulse.
                    logMessage = logMessage ??
                        $"Still waiting to KeyLock (Duration: {{0}}, DB:{databaseName}/{databaseToken}, Proj:{projectId}, SharedKeys:{(sharedKeys == null ? "null" : String.Join(", ", sharedKeys))}, ExclusiveKeys:{(exclusiveKeys == null ? "null" : String.Join(", ", exclusiveKeys))}).";
                    m_Logger?.ScopeLogWarning(logScope, String.Format(logMessage, sw.Elapsed));
                }
                // Cancellation is checked only after each wait, so it can take up to 10 seconds to
                // be noticed.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        // lockIdStr is used only for logging
        private Tuple<bool, KeyLockInfo> Unlock_ReqLocked(long lockId, String lockIdStr, LogScope logScope = null)
        {
            // The caller must hold the lock on m_KeyLocks_ReqLock. Returns whether any holder
            // entry was removed, together with the removed KeyLockInfo or null.
            var unlockedAtLeastOne = false;
            // Matching entries are copied with ToList first, because entries are removed from the
            // dictionary inside the loop.
            foreach (var kv in m_KeyLocks_ReqLock.Where(kv => kv.Value != null && kv.Value.Contains(lockId)).ToList())
            {
                List<long> locked;
                if (m_KeyLocks_ReqLock.TryGetValue(kv.Key, out locked) && locked != null)
                {
                    unlockedAtLeastOne |= locked.Remove(lockId);
                    if (unlockedAtLeastOne)
                    {
                        m_Logger?.ScopeLogTrace(logScope, "{0}KeyLock[{1}] - unlocked item: {2}", logScope == null ? "CleanUp - " : String.Empty, lockIdStr, kv.Key);
                    }
                    // Empty lists are dropped so that ContainsKey in Lock sees the key as free.
                    if (locked.Count == 0)
                    {
                        m_KeyLocks_ReqLock.Remove(kv.Key);
                    }
                }
            }

            KeyLockInfo item;
            // The info entry is removed even when no key entry held the id.
            m_LockIds_ReqKeyLock.TryGetValue(lockId, out item);
            m_LockIds_ReqKeyLock.Remove(lockId);
            return Tuple.Create(unlockedAtLeastOne, item);
        }

        /// <summary>
        /// Releases every key held by lockId and returns its KeyLockInfo, or null when the id is
        /// unknown or lockId is null.
        /// </summary>
        public KeyLockInfo Unlock(String lockId, LogScope logScope = null)
        {
            if (lockId == null)
            {
                return null;
            }

            var unlockedAtLeastOne = false;
            var lockIdNum = ConvertId(lockId);
            Tuple<bool, KeyLockInfo> res;
            lock (m_KeyLocks_ReqLock)
            {
                res = Unlock_ReqLocked(lockIdNum, lockId, logScope);
                unlockedAtLeastOne = res.Item1;
            }
            // Waiters are woken and OnUnlock is raised only when a key was actually freed, and
            // only after the dictionary lock has been released.
            if (unlockedAtLeastOne)
            {
                this.m_KeyLocksUnlockEvent.Set();
                this.m_KeyLocksUnlockEvent.Reset();
                this.OnUnlock?.Invoke(lockId);
            }
            return res.Item2;
        }

        /// <summary>
        /// Returns the numeric form of a registered lock id; otherwise it throws LockIdNotFound or
        /// returns null, depending on throwIfNotExists.
        /// </summary>
        public long? Find(String lockId, bool throwIfNotExists)
        {
            var lockIdNum = ConvertId(lockId);
            lock (m_KeyLocks_ReqLock)
            {
                if (m_LockIds_ReqKeyLock.ContainsKey(lockIdNum))
                {
                    return lockIdNum;
                }
                else if (throwIfNotExists)
                {
                    throw new StructuredStorageServerException(StructuredStorage.Shared.StructuredStorageResultCode.LockIdNotFound, $"Lock '{lockId}' not found (or was cancelled and unlocked).");
                }
                return null;
            }
        }

        /// <summary>
        /// Reports whether key is held under lockType; a single matching holder equal to
        /// currentLockId is enough for LockedByCurrentClient.
        /// </summary>
        public KeyLockStatus GetKeyLockStatus(KeyLockType lockType, string databaseName, Guid databaseToken, Guid? projectId, String key, long? currentLockId)
        {
            var keyLockName = ExpandLockName(lockType, databaseName, databaseToken, projectId, key);
            lock (m_KeyLocks_ReqLock)
            {
                List<long> locks;
                if (!m_KeyLocks_ReqLock.TryGetValue(keyLockName, out locks))
                {
                    return KeyLockStatus.NotLocked;
                }
                return (currentLockId != null && locks.Contains(currentLockId.Value)) ? KeyLockStatus.LockedByCurrentClient : KeyLockStatus.LockedByOtherClient;
            }
        }

        /// <summary>
        /// Postpones CleanUp expiry by refreshing LastActivityAt; a null or unknown id is ignored.
        /// </summary>
        public void ResetInactiveTimeout(long? lockIdNum)
        {
            if (lockIdNum == null)
            {
                return;
            }
            lock (m_KeyLocks_ReqLock)
            {
                KeyLockInfo ki;
                if (m_LockIds_ReqKeyLock.TryGetValue(lockIdNum.Value, out ki))
                {
                    ki.LastActivityAt = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Unlocks every lock idle longer than m_InactivityTimeout and runs its AutoCmdDone
        /// callback with a null scope while still under the lock. It then pulses waiters once and
        /// raises OnUnlock for each id outside the lock.
        /// </summary>
        public void CleanUp()
        {
            var utcNow = DateTime.UtcNow;
            List<long> keys = null;
            List<String> luids = null;
            lock (m_KeyLocks_ReqLock)
            {
                // Expired ids are collected first, because Unlock_ReqLocked removes entries from
                // the dictionary this loop enumerates.
                foreach (var ki in m_LockIds_ReqKeyLock)
                {
                    if ((utcNow - ki.Value.LastActivityAt) > m_InactivityTimeout)
                    {
                        keys = keys ?? new List<long>();
                        keys.Add(ki.Key);
                    }
                }
                if (keys != null)
                {
                    foreach (var k in keys)
                    {
                        // The hex string form is used for logging and for OnUnlock, matching what
                        // Unlock passes.
                        var kToken = ConvertId(k);
                        var res = Unlock_ReqLocked(k, kToken);
                        if (res.Item2?.AutoCmdDone != null)
                        {
                            res.Item2.AutoCmdDone(res.Item2.DatabaseName, res.Item2.DatabaseToken, null);
                        }
                        luids = luids ?? new List<String>();
                        luids.Add(kToken);
                        m_Logger?.LogWarning("KeyLock[{0}] exceeded inactivity timeout and was unlocked.", kToken);
                    }
                    this.m_KeyLocksUnlockEvent.Set();
                    this.m_KeyLocksUnlockEvent.Reset();
                }
            }
            if (this.OnUnlock != null && luids != null)
            {
                foreach (var luid in luids)
                {
                    OnUnlock.Invoke(luid);
                }
            }
        }
    }
}

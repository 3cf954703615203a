/*
 * Grants named key locks per database, token and project, where many holders may share a key but
 * an exclusive holder shuts out everyone else. Lock loops, checking two dictionaries under one
 * monitor. On success it registers the lock id; otherwise it waits on a manual-reset event that
 * Unlock and CleanUp pulse after releasing entries. Ids are hex strings from GenerateNextIdStr
 * that callers pass back to Unlock, Find and ResetInactiveTimeout. CleanUp releases locks whose
 * LastActivityAt, refreshed by ResetInactiveTimeout, is older than the inactivity timeout, and
 * reports each release through AutoCmdDone and OnUnlock.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Logging;
using RALROVO.StructuredStorage.Shared;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Linq;

namespace RALROVO.StructuredStorage.Engine
{
    /// <summary>
    /// Bookkeeping for one granted lock id, stored in m_LockIds_ReqKeyLock; Lock sets RootLockId to
    /// null, and CleanUp compares LastActivityAt with the inactivity timeout.
    /// </summary>
    class KeyLockInfo
    {
        public long? RootLockId;
        public DateTime CreatedAt, LastActivityAt;

        public string DatabaseName;
        public Guid DatabaseToken;
        public Guid? ProjectId;
        /// <summary>
        /// Invoked by CleanUp with the database name, the token and a null log scope when this lock
        /// expires through inactivity.
        /// </summary>
        public Action<string, Guid, LogScope> AutoCmdDone;
    }

    class KeyLocks
    {
        ILogger m_Logger;
        ILoggerFactory m_LoggerFactory;
        long m_LastId;
        /// <summary>
        /// Seeded from the tick count plus a fixed offset; the same instance is the monitor that
        /// serializes id generation.
        /// </summary>
        Random m_Rnd_ReqLock = new Random(Environment.TickCount + 23470);
        TimeSpan m_InactivityTimeout;

        /// <summary>
        /// Lock id to its info; guarded by the monitor on m_KeyLocks_ReqLock, not by its own
        /// instance.
        /// </summary>
        Dictionary<long, KeyLockInfo> m_LockIds_ReqKeyLock = new Dictionary<long, KeyLockInfo>();
        /// <summary>
        /// Expanded lock name to the ids holding it; the case-insensitive comparer treats names
        /// differing only in case as one lock. This instance is the monitor for both dictionaries,
        /// and a name is removed once its list empties, so ContainsKey means the name is held.
        /// </summary>
        Dictionary<string, List<long>> m_KeyLocks_ReqLock = new Dictionary<string, List<long>>(System.StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Pulsed with Set then Reset after releases; a waiter that misses the pulse still
        /// re-checks when its 10-second wait expires.
        /// </summary>
        ManualResetEvent m_KeyLocksUnlockEvent = new ManualResetEvent(false);
        
        internal KeyLocksOnUnlockDelegate OnUnlock;

        public KeyLocks(ILoggerFactory loggerFactory, TimeSpan? tableLockInactivityTimeout)
        {
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<KeyLocks>();

            m_LastId = 0;

            TimeSpan defInactive = TimeSpan.FromSeconds(15);
            // A null argument selects 15 seconds; CleanUp enforces this value for every lock, and
            // Lock returns it for non-implicit locks.
            m_InactivityTimeout = tableLockInactivityTimeout.HasValue ? tableLockInactivityTimeout.Value : defInactive;
            m_Logger?.LogInformation("TableLockInactivityTimeout={0}", m_InactivityTimeout);
        }

        internal string GenerateNextIdStr()
        {
            return ConvertId(GenerateNextId());
        }

        /// <summary>
        /// Adds a random step of 1,000,000 to 9,999,999 (Next excludes the upper bound) to the last
        /// id, so ids increase until the long overflows; a sum of 0 is replaced by a fresh step, so
        /// no generated id is 0, the value ConvertId returns for an unparsable string.
        /// </summary>
        private long GenerateNextId()
        {
            lock (m_Rnd_ReqLock)
            {
                m_LastId += m_Rnd_ReqLock.Next(1000000, 10000000);
                m_LastId = m_LastId != 0 ? m_LastId : m_Rnd_ReqLock.Next(1000000, 10000000);
                return m_LastId;
            }
        }

        /// <summary>
        /// Uppercase hex without a prefix, e.g. 11259375 becomes "ABCDEF"; the string overload
        /// parses it back.
        /// </summary>
        string ConvertId(long id)
        {
            return id.ToString("X");
        }
        /// <summary>
        /// Parses the hex form; null or non-hex input yields 0.
        /// </summary>
        long ConvertId(string idStr)
        {
            long id;
            if (System.Int64.TryParse(idStr, System.Globalization.NumberStyles.HexNumber, null, out id))
            {
                return id;
            }
            return 0;
        }
        /// <summary>
        /// Builds "type.database.token.key.project", with the token in hyphenated D form and
        /// "central" when there is no project; the type character keeps the shared and exclusive
        /// names of one key apart.
        /// </summary>
        string ExpandLockName(KeyLockType lockType, string databaseName, Guid databaseToken, Guid? projectId, string lockName)
        {
            return string.Format("{0}.{1}.{2:D}.{3}.{4}", (char)lockType, databaseName, databaseToken, lockName, projectId.HasValue ? projectId.Value.ToString("D") : "central");
        }
        /// <summary>
        /// Returns null for a null or empty array, so callers skip that name set; otherwise the
        /// result is parallel to lockNames.
        /// </summary>
        string[] ExpandLockNames(KeyLockType lockType, string databaseName, Guid databaseToken, Guid? projectId, string[] lockNames)
        {
            if (lockNames == null || lockNames.Length == 0)
            {
                return null;
            }
            string[] expandLockNames = new string[lockNames.Length];
            if (lockNames != null)
            {
                for (int i = 0; i < lockNames.Length; i++)
                {
                    expandLockNames[i] = ExpandLockName(lockType, databaseName, databaseToken, projectId, lockNames[i]);
                }
            }
            return expandLockNames;
        }

        /// <summary>
        /// Blocks until every requested key can be taken, then registers newLockId under the
        /// shared-type names of sharedKeys and the exclusive-type names of exclusiveKeys. Returns
        /// 30 minutes for implicit locks or the inactivity timeout otherwise. The wait itself has
        /// no limit and ends only by success or cancellation; currentLockId is not read here.
        /// </summary>
        internal TimeSpan Lock(bool implicitLock, string newLockId, string databaseName, Guid databaseToken, Action<string, Guid, LogScope> autoCmdDone, Guid? projectId, string[] sharedKeys, string[] exclusiveKeys, string currentLockId, CancellationToken cancellationToken, LogScope logScope = null)
        {
            // A null id returns at once with a zero timeout and takes no lock.
            if (newLockId == null) {
                return TimeSpan.Zero;
            }
            // Throws only when neither list is usable, that is, each one is null or contains a
            // blank key.
            if ((sharedKeys == null || sharedKeys.Any(k => string.IsNullOrWhiteSpace(k))) && (exclusiveKeys == null || exclusiveKeys.Any(k => string.IsNullOrWhiteSpace(k))))
            {
                throw new StructuredStorageServerException(StructuredStorageResultCode.ClientFailure, "Keys for lock cannot be null or empty.");
            }

            // Each key gets a name in both namespaces: a shared request conflicts with the
            // exclusive name of its key, and an exclusive request conflicts with both names of its
            // key.
            string[] lockSharedSharedNames = ExpandLockNames(KeyLockType.SharedLock, databaseName, databaseToken, projectId, sharedKeys);
            string[] lockExpclusiveSharedNames = ExpandLockNames(KeyLockType.SharedLock, databaseName, databaseToken, projectId, exclusiveKeys);

            string[] lockSharedExclusiveNames = ExpandLockNames(KeyLockType.ExclusiveLock, databaseName, databaseToken, projectId, sharedKeys);
            string[] lockExclusiveExclusiveNames = ExpandLockNames(KeyLockType.ExclusiveLock, databaseName, databaseToken, projectId, exclusiveKeys);
            
            string logMsg = null;
            TimeSpan timeout = implicitLock ? TimeSpan.FromMinutes(30) : this.m_InactivityTimeout;
            long lockIdNum = ConvertId(newLockId);
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            while (true) // wait until resource lock can be acquired
            {
                // Checking and registering happen within one monitor hold, so no other thread can
                // take a conflicting name in between.
                lock (m_KeyLocks_ReqLock)
                {
                    bool isWaiting = false;
                    // A shared request waits while any of its keys is held exclusively.
                    if(lockSharedExclusiveNames != null)
                        for (int i = 0; i < lockSharedExclusiveNames.Length; i++)
                            if (m_KeyLocks_ReqLock.ContainsKey(lockSharedExclusiveNames[i]))
                            {
                                isWaiting = true;
                                break; // waiting for unlock events
                            }
                    // An exclusive request waits while any of its keys is held in either mode; the
                    // two arrays can share one index because both come from exclusiveKeys.
                    if (!isWaiting && lockExpclusiveSharedNames != null)
                        for (int i = 0; i < lockExpclusiveSharedNames.Length; i++)
                            if (m_KeyLocks_ReqLock.ContainsKey(lockExpclusiveSharedNames[i]) || m_KeyLocks_ReqLock.ContainsKey(lockExclusiveExclusiveNames[i]))
                            {
                                isWaiting = true;
                                break; // waiting for unlock events
                            }

                    if (!isWaiting)
                    {
                        // found, lock and return..
                        if (m_LockIds_ReqKeyLock.ContainsKey(lockIdNum))
                        {
                            m_Logger?.ScopeLogDebug(logScope, "ups");
                        }
                        DateTime now = DateTime.UtcNow;
                        // The registration time starts the inactivity clock that CleanUp checks.
                        m_LockIds_ReqKeyLock.Add(lockIdNum, new KeyLockInfo() { RootLockId = null, CreatedAt = now, LastActivityAt = now, DatabaseName = databaseName, DatabaseToken=databaseToken, ProjectId = projectId, AutoCmdDone = autoCmdDone });

                        // Shared holders append to one list per name, so several ids can hold a
                        // key together; for the exclusive names below, the checks above guarantee
                        // the name was free.
                        if (lockSharedSharedNames != null)
                        {
                            for (int i = 0; i < lockSharedSharedNames.Length; i++) // one service key for shared 
                            {
                                string key = lockSharedSharedNames[i];
                                List<long> lockIds;
                                if (!m_KeyLocks_ReqLock.TryGetValue(key, out lockIds))
                                {
                                    lockIds = new List<long>();
                                    m_KeyLocks_ReqLock.Add(key, lockIds);
                                }
                                lockIds.Add(lockIdNum);
                                m_Logger?.ScopeLogTrace(logScope, "Locked: {0}", key);
                            }
                        }

                        if (lockExclusiveExclusiveNames != null)
                        {
                            for (int i = 0; i < lockExclusiveExclusiveNames.Length; i++) // one service key for exclusive
                            {
                                string key = lockExclusiveExclusiveNames[i];
                                List<long> lockIds;
                                if (!m_KeyLocks_ReqLock.TryGetValue(key, out lockIds))
                                {
                                    lockIds = new List<long>();
                                    m_KeyLocks_ReqLock.Add(key, lockIds);
                                    m_Logger?.ScopeLogTrace(logScope, "Locked: {0}", key);
                                }
                                lockIds.Add(lockIdNum);
                            }
                        }
                        break;
                    }
                }
                // Waits outside the monitor for up to 10 seconds, then loops to re-check even on
                // timeout; e.g. a caller blocked for 25 seconds has logged two warnings, near 10
                // and 20 seconds elapsed.
                if (!m_KeyLocksUnlockEvent.WaitOne(10000))
                {
                    // The message is built once with {0} left in place, then filled with the
                    // stopwatch time on each warning.
                    logMsg = logMsg ?? string.Format("Still waiting to KeyLock (Duration: {0}, DB:{1}/{2}, Proj:{3}, SharedKeys:{4}, ExclusiveKeys:{5}).", "{0}", databaseName, databaseToken, projectId, sharedKeys == null ? "null" : string.Join(", ", sharedKeys), exclusiveKeys == null ? "null" : string.Join(", ", exclusiveKeys));
                    m_Logger?.ScopeLogWarning(logScope, string.Format(logMsg, sw.Elapsed));
                }
                // Cancellation is seen only between waits, so a cancelled caller can stay blocked
                // up to 10 seconds before it throws.
                cancellationToken.ThrowIfCancellationRequested();
            }
            return timeout;
        }

        /// <summary>
        /// Caller must hold the m_KeyLocks_ReqLock monitor. Removes lockId from every name list,
        /// drops names left empty and removes the info. Returns whether any name entry was removed,
        /// plus the info, or null if the id was not registered.
        /// </summary>
        Tuple<bool, KeyLockInfo> Unlock_ReqLocked(long lockId, string lockIdStr, LogScope logScope = null)
        {
            bool removed = false;
            // Matches are copied with ToList first because names are removed from the dictionary
            // inside the loop.
            foreach (KeyValuePair<string, List<long>> kv in m_KeyLocks_ReqLock.Where(kv => kv.Value != null && kv.Value.Contains(lockId)).ToList())
            {
                List<long> items;
                if (m_KeyLocks_ReqLock.TryGetValue(kv.Key, out items) && items != null)
                {
                    removed |= items.Remove(lockId);
                    if (removed)
                    {
                        m_Logger?.ScopeLogTrace(logScope, "{0}KeyLock[{1}] - unlocked item: {2}", (logScope == null) ? "CleanUp - " : System.String.Empty, lockIdStr, kv.Key);
                    }
                    if (items.Count == 0)
                    {
                        m_KeyLocks_ReqLock.Remove(kv.Key);
                    }
                }
            }
            KeyLockInfo lockInfoToReturn = null;
            m_LockIds_ReqKeyLock.TryGetValue(lockId, out lockInfoToReturn);
            m_LockIds_ReqKeyLock.Remove(lockId);
            return Tuple.Create(removed, lockInfoToReturn);
        }
        /// <summary>
        /// Returns the released lock's info, or null for a null or unknown id.
        /// </summary>
        internal KeyLockInfo Unlock(string lockId, LogScope logScope = null)
        {
            if (lockId == null)
            {
                return null;
            }
            bool removed = false;
            long lockIdNum = ConvertId(lockId);
            Tuple<bool, KeyLockInfo> rl_result;
            lock (m_KeyLocks_ReqLock)
            {
                rl_result = Unlock_ReqLocked(lockIdNum, lockId, logScope);
                removed = rl_result.Item1;
            }
            if(removed) // Inform new waiting processes, or decrease waiting time of waiting process
            {
                // Set then Reset releases threads already blocked in Lock's WaitOne; OnUnlock runs
                // after the monitor is released.
                m_KeyLocksUnlockEvent.Set();
                m_KeyLocksUnlockEvent.Reset();

                OnUnlock?.Invoke(lockId);
            }
            return rl_result.Item2;
        }
        /// <summary>
        /// Returns the numeric id if it is registered; an unparsable id becomes 0, which matches no
        /// generated id.
        /// </summary>
        internal long? Find(string lockId, bool throwIfNotExists)
        {
            long lockIdNum = ConvertId(lockId);
            lock (m_KeyLocks_ReqLock)
            {
                if (m_LockIds_ReqKeyLock.ContainsKey(lockIdNum))
                {
                    return lockIdNum;
                }
                else if (throwIfNotExists)
                {
                    throw new StructuredStorageServerException(StructuredStorageResultCode.LockNotFound, string.Format("Lock '{0}' not found (or was cancelled and unlocked).", lockId)); // cannot lock now as server thinks it is now NOT locked
                }
                return null;
            }
        }
        /// <summary>
        /// Checks one expanded name: NotLocked when nobody holds it, Locked when currentLockId is
        /// among its holders even if others share it, otherwise LockedByOtherToken.
        /// </summary>
        public KeyLockStatus GetKeyLockStatus(KeyLockType lockType, string databaseName, Guid databaseToken, Guid? projectId, string key, long? currentLockId)
        {
            string lockName = ExpandLockName(lockType, databaseName, databaseToken, projectId, key);
            lock (m_KeyLocks_ReqLock)
            {
                List<long> lockIds;
                if (!m_KeyLocks_ReqLock.TryGetValue(lockName, out lockIds))
                {
                    return KeyLockStatus.NotLocked;
                }
                return ((currentLockId.HasValue && lockIds.Contains(currentLockId.Value)) ? KeyLockStatus.Locked : KeyLockStatus.LockedByOtherToken);
            }
        }

        /// <summary>
        /// Refreshes the activity time so CleanUp keeps the lock; null or unknown ids are ignored.
        /// </summary>
        public void ResetInactiveTimeout(long? lockIdNum)
        {
            if (!lockIdNum.HasValue)
                return;
            lock (m_KeyLocks_ReqLock)
            {
                KeyLockInfo lockInfo;
                if (m_LockIds_ReqKeyLock.TryGetValue(lockIdNum.Value, out lockInfo))
                    lockInfo.LastActivityAt = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Expired ids are collected first, because the dictionary cannot change while it is being
        /// enumerated, then each is released in the same monitor hold. AutoCmdDone runs while the
        /// monitor is held, OnUnlock after it is released. E.g. with the 15-second default, a lock
        /// last active 16 seconds ago is released and one active 14 seconds ago is kept.
        /// </summary>
        internal void CleanUp()
        {
            DateTime now = DateTime.UtcNow;
            List<long> unlockLockIds = null;
            List<string> removedLockIdsStr = null;
            lock (m_KeyLocks_ReqLock) // implicit shorter lock
            {
                foreach (KeyValuePair<long, KeyLockInfo> kv in m_LockIds_ReqKeyLock)
                {
                    if (now - kv.Value.LastActivityAt > m_InactivityTimeout)
                    {
                        unlockLockIds = unlockLockIds ?? new List<long>();
                        unlockLockIds.Add(kv.Key);
                    }
                }

                if (unlockLockIds != null)
                {
                    foreach (long remLockId in unlockLockIds)
                    {
                        string remLockIdStr = ConvertId(remLockId);
                        Tuple<bool, KeyLockInfo> ex = Unlock_ReqLocked(remLockId, remLockIdStr);
                        if (ex.Item2 != null)
                        {
                            ex.Item2.AutoCmdDone?.Invoke(ex.Item2.DatabaseName, ex.Item2.DatabaseToken, null);
                        }
                        if (removedLockIdsStr == null)
                        {
                            removedLockIdsStr = new List<string>();
                        }
                        removedLockIdsStr.Add(remLockIdStr);
                        m_Logger?.LogWarning("KeyLock[{0}] exceeded inactivity timeout and was unlocked.", remLockIdStr);
                    }
                    // A single pulse wakes waiters for all the expired locks at once.
                    m_KeyLocksUnlockEvent.Set();
                    m_KeyLocksUnlockEvent.Reset();
                }
            }
            if (OnUnlock != null && removedLockIdsStr != null)
            {
                foreach (string removedLockId in removedLockIdsStr)
                {
                    OnUnlock.Invoke(removedLockId);
                }
            }
        }
    }
}

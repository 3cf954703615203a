/*
 * Holds a value with a linear history of committed versions plus at most one staged pending
 * change. Set and UnSet stage a pending value or its absence and signal pending; CommitSelf
 * appends the staged value as a new entry, RollbackSelf discards it, and the clear methods trim
 * history. Reads with a null version see the pending value first and then the newest committed
 * one, while reads with a version get the newest entry at or below it. The object monitor guards
 * the pending info and m_HasNoData, and a reader-writer lock guards the version list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RALROVO.Service.Shared.Cache.Obsolete
{
    public struct VersionedObjectVersionInfo<T>
    {
        public bool IsPending;
        public bool HasData;
        public T? Data;
        public VersionedObjectVersionInfo(bool isPending, bool hasData, in T? data)
        {
            IsPending = isPending;
            HasData = hasData;
            Data = data;
        }
    }

    public class CacheVersionedObject<T> : CacheNode
    {
        /// <summary>
        /// Cached result of HasNoData_AlreadyLockedR. It is recomputed under the write lock and
        /// published under the monitor, so HasNoData need not take the reader-writer lock.
        /// </summary>
        bool m_HasNoData = true;
        VersionedObjectVersionInfo<T> m_VersionInfo_ReqLockByThis = default;
        ReaderWriterLockSlim m_ReadWriteVersionsLock;
        List<CacheSingleObjectVersion<T>> m_Versions_ReqRWLock;
        /// <summary>
        /// Invoked after each successful commit with the new entry, outside both locks.
        /// </summary>
        public Action<CacheSingleObjectVersion<T>>? CommitSelfAction;
        public CacheVersionedObject()
        {
            ClearPendingInfo();

            m_Versions_ReqRWLock = new List<CacheSingleObjectVersion<T>>();
            m_ReadWriteVersionsLock = new ReaderWriterLockSlim();
        }

        void ClearPendingInfo()
        {
            lock(this)
                m_VersionInfo_ReqLockByThis = new VersionedObjectVersionInfo<T>(false, false, default);
        }

        public VersionedObjectVersionInfo<T> GetVersionInfo()
        {
            lock (this)
            {
                return m_VersionInfo_ReqLockByThis;
            }
        }

        public bool HasNoData
        {
            get
            {
                lock (this)
                {
                    return m_HasNoData;
                }
            }
        }

        public void Set(in T data)
        {
            STATS.SetCount++;
            lock (this)
                m_VersionInfo_ReqLockByThis = new VersionedObjectVersionInfo<T>(true, true, data);

            SignalPending();
        }

        /// <summary>
        /// Stages removal as a pending entry without data. Null-version reads then return nothing
        /// until another Set or a rollback, and a commit records a version with HasData false.
        /// </summary>
        public void UnSet()
        {
            STATS.SetCount++;
            lock (this)
                m_VersionInfo_ReqLockByThis = new VersionedObjectVersionInfo<T>(true, false, default);

            SignalPending();
        }

        /// <summary>
        /// The pending snapshot is taken before the write lock, so a Set between the two is left
        /// pending for the next version: ClearPendingInfo runs only while the snapshot is still staged.
        /// </summary>
        protected override bool CommitSelf(int version)
        {
            bool hasNoData;

            var versionInfo = GetVersionInfo();
            CacheSingleObjectVersion<T>? coVersion = null;
            m_ReadWriteVersionsLock.EnterWriteLock();
            try
            {
                if (!versionInfo.IsPending) return false;

                // A staged value that is itself a CacheNode is committed at the same version and
                // attached as a child before its entry is recorded.
                if (versionInfo.Data is CacheNode nd)
                {
                    nd.Commit(version);
                    AddChild(nd);
                }

                // Entries are appended, so the list stays ordered oldest to newest as long as
                // commits arrive with rising versions, which the binary search relies on.
                m_Versions_ReqRWLock.Add(coVersion = new CacheSingleObjectVersion<T>(version, versionInfo.HasData, versionInfo.Data!));
                STATS.CommitCount++;

                hasNoData = HasNoData_AlreadyLockedR();
            }
            finally
            { m_ReadWriteVersionsLock.ExitWriteLock(); }

            lock(this)
                m_HasNoData = hasNoData;

            if (CommitSelfAction is not null)
                CommitSelfAction(coVersion!);

            // The struct comparison checks field by field, with Data compared by its own Equals.
            // For reference types, a later Set of the same instance therefore counts as unchanged
            // and is cleared here too.
            lock (this)
                if (m_VersionInfo_ReqLockByThis.Equals(versionInfo))
                    ClearPendingInfo();

            return true;
        }

        protected override void RollbackSelf()
        {
            ClearPendingInfo();
        }

        /// <summary>
        /// Drops history older than the entry that answers reads at firstVersionToKeep, keeping
        /// that entry. Example: versions [1,3,5] with 4 keep [3,5] and return 1; with 0 no entry
        /// qualifies and nothing is removed.
        /// </summary>
        protected override int ClearSelf(int firstVersionToKeep)
        {
            var cntRealyRemoved = 0;
            m_ReadWriteVersionsLock.EnterWriteLock();
            bool hasNoData;
            try
            {
                var index = GetIndexOfCommitedVersion_AlreadyLockedR(firstVersionToKeep);
                if (index >= 0)
                {                    
                    //Remove all versions prior index! (Versions are stored from older to newer)
                    m_Versions_ReqRWLock.RemoveRange(0, index);
                    cntRealyRemoved = index;
                }

                hasNoData = HasNoData_AlreadyLockedR();
            }
            finally 
            { m_ReadWriteVersionsLock.ExitWriteLock(); }

            lock (this)
                m_HasNoData = hasNoData;

            return cntRealyRemoved;
        }

        /// <summary>
        /// Collapses history to the last committed value, relabelled as resetToVersion. With no
        /// entries, nothing changes.
        /// </summary>
        protected override int ClearKeepOnlyLastVersionAndResetSelf(int resetToVersion)
        {
            var cntRealyRemoved = 0;
            m_ReadWriteVersionsLock.EnterWriteLock();
            bool hasNoData;
            try
            { 
                if (m_Versions_ReqRWLock.Count >= 1) 
                {                    
                    var last = m_Versions_ReqRWLock[m_Versions_ReqRWLock.Count - 1];
                    var newVO = new CacheSingleObjectVersion<T>(resetToVersion, last.HasData, last.Data);
                    // Example: versions [1,3,5] reset to 10 leave a single entry labelled 10
                    // holding version 5's value, and the method returns 2.
                    cntRealyRemoved = m_Versions_ReqRWLock.Count - 1;
                    m_Versions_ReqRWLock.RemoveRange(0, m_Versions_ReqRWLock.Count);
                    m_Versions_ReqRWLock.Add(newVO);
                }
                hasNoData = HasNoData_AlreadyLockedR();
            }
            finally
            { m_ReadWriteVersionsLock.ExitWriteLock(); }

            lock (this)
                m_HasNoData = hasNoData;

            return cntRealyRemoved;
        }

        /// <summary>
        /// No data means no entries, or a single entry marked without data. Several entries that
        /// all lack data still count as having data.
        /// </summary>
        bool HasNoData_AlreadyLockedR() => m_Versions_ReqRWLock.Count == 0 || (m_Versions_ReqRWLock.Count == 1 && !m_Versions_ReqRWLock[0].HasData);

        public T Get(int? version, T defaultValue)
        {
            if (TryGet(version, out T result))
                return result;

            return defaultValue;
        }

        public T GetOrThrow(int? version)
        {
            if (TryGet(version, out T result))
                return result;

            throw new Exception("No version of object found.");
        }

        /// <summary>
        /// Copies the pending info under the monitor first, then reads the version list under the
        /// read lock. A null version takes the pending-aware lookup, and any other value goes to
        /// the committed history.
        /// </summary>
        public bool TryGet(int? version, out T obj)
        {
            bool hasNoData;
            VersionedObjectVersionInfo<T> versionInfo_ReqLockByThis;
            lock (this)
            {
                versionInfo_ReqLockByThis = m_VersionInfo_ReqLockByThis;
                hasNoData = m_HasNoData;
            }

            m_ReadWriteVersionsLock.EnterReadLock();
            STATS.GetCount++;
            try
            {
                if (!version.HasValue)
                {
                    return TryGetLastVersion_AlreadyLockedR(versionInfo_ReqLockByThis, out obj);
                }
                else
                {
                    return TryGetCommitedVersion_AlreadyLockedR(version.Value, out obj);
                }
            }
            finally
            { m_ReadWriteVersionsLock.ExitReadLock(); }
        }

        /// <summary>
        /// A pending entry wins even when it stages removal; in that case this reports no value
        /// without looking at committed history.
        /// </summary>
        private bool TryGetLastVersion_AlreadyLockedR(VersionedObjectVersionInfo<T> versionInfo, out T obj)
        {
            if (versionInfo.IsPending)
            {
                if (versionInfo.HasData)
                {
                    obj = versionInfo.Data!;
                    return true;
                }
                else
                {
                    obj = default;
                    return false;
                }
            }

            var cnt = m_Versions_ReqRWLock.Count;
            if (cnt > 0)
            {
                var vo = m_Versions_ReqRWLock[cnt - 1];
                if (vo.HasData)
                {
                    obj = vo.Data!;
                    return true;
                }
            }
            obj = default;
            return false;
        }

        /// <summary>
        /// Checks the newest entry first, so reads at the latest version skip the binary search.
        /// Otherwise it returns the newest entry at or below version, or -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetIndexOfCommitedVersion_AlreadyLockedR(int version)
        {
            int index;
            int count = m_Versions_ReqRWLock.Count;
            if (count == 0) return -1;

            if (version == m_Versions_ReqRWLock[count - 1].Version)
            {
                index = m_Versions_ReqRWLock.Count - 1;
            }
            else
            {
                index = CacheUtils.VersionBinarySearch(m_Versions_ReqRWLock, version);
                if (index < 0) return -1; ;
            }

            return index;
        }

        private bool TryGetCommitedVersion_AlreadyLockedR(int version, out T obj)
        {
            var index = GetIndexOfCommitedVersion_AlreadyLockedR(version);
            if (index != -1)
            {
                var vo = m_Versions_ReqRWLock[index];
                if (vo.HasData)
                {
                    obj = vo.Data!;
                    return true;
                }
            }
            obj = default;
            return false;
        }
    }
}

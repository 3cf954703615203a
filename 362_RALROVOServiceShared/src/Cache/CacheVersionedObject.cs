/*
 * Keeps one cached value as a pending staged change plus an ordered list of committed versions.
 * Set and UnSet stage a change under lock(this). The commit override then appends that change to
 * the version list under the reader-writer lock, and the clear overrides trim the list. TryGet
 * reads either the newest state, with the staged change first, or one committed version. This
 * object's two locks are taken one after the other and not nested. m_HasNoData is recomputed under
 * the write lock and then published under lock(this).
 */
using RALROVO.Service.Shared.General;
using RALROVO.Service.Shared.Rest.V3;
using System;
using System.Collections.Generic;
using System.Threading;

namespace RALROVO.Service.Shared.Cache
{
    /// <summary>
    /// Overrides CacheNode's self hooks; each version number passed to CommitSelf is stored as
    /// given.
    /// </summary>
    public class CacheVersionedObject<T> : CacheNode
    {
        /// <summary>
        /// Cached result of HasNoData_AlreadyLockedR, read under lock(this) so HasNoData needs no
        /// reader-writer lock. It is true only with no versions or with a single version without
        /// data: versions 3 (data) and 5 (no data) give false. It starts true because nothing is
        /// committed yet.
        /// </summary>
        private bool m_HasNoData;

        /// <summary>
        /// Staged change not yet committed; guarded by lock(this) and replaced as a whole by Set,
        /// UnSet and ClearPendingInfo.
        /// </summary>
        private VersionedObjectVersionInfo<T> m_VersionInfo_ReqLockByThis;

        /// <summary>
        /// Guards m_Versions_ReqRWLock only; every _AlreadyLockedR helper assumes it is held.
        /// </summary>
        private ReaderWriterLockSlim m_ReadWriteVersionsLock;

        /// <summary>
        /// Committed versions, appended in commit order. The binary search in
        /// GetIndexOfCommitedVersion_AlreadyLockedR needs them sorted by version, which holds while
        /// commits arrive with rising version numbers.
        /// </summary>
        private List<CacheSingleObjectVersion<T>> m_Versions_ReqRWLock;

        // poser un warning au dev car ça nuit à l'autonomie de cache
        // on peut passer un CacheVersionedObjectBridge, à partir du cache, pour que ça aille au bon endroit
        public Action<CacheSingleObjectVersion<T>> CommitSelfAction;

        public CacheVersionedObject()
        {
            m_HasNoData = true;
            // Starts with nothing staged, so TryGet(null) falls through to the committed list,
            // which is still empty.
            ClearPendingInfo();

            m_Versions_ReqRWLock = new List<CacheSingleObjectVersion<T>>();
            m_ReadWriteVersionsLock = new ReaderWriterLockSlim();
        }

        private void ClearPendingInfo()
        {
            lock (this)
            {
#pragma warning disable CS8601 // Un argument possiblement une référence null est passé en paramètre.
                // Not pending and without data: the neutral state that makes TryGet(null) read the
                // last committed version.
                m_VersionInfo_ReqLockByThis = new VersionedObjectVersionInfo<T>(false, false, default);
#pragma warning restore CS8601 // Un argument possiblement une référence null est passé en paramètre.
            }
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

        /// <summary>
        /// Pending set: not contained in commited versions yet
        /// </summary>
        // on passe pas en ref, car ça ne dispensait pas d'une copie, mais pb avec les struct readonly en plus de la complexité
        public void Set(in T data)
        {
            // Stages data so TryGet(null) returns it at once, while reads of an explicit version
            // still see only committed data until the next commit; a second Set before that commit
            // replaces the first.
            STATS.SetCount++;
            lock (this)
            {
                m_VersionInfo_ReqLockByThis = new VersionedObjectVersionInfo<T>(true, true, data);
            }
            // Called after lock(this) is released, so the pending signal runs without holding this
            // object's lock.
            SignalPending();
        }

        /// <summary>
        /// Pending unset: not contained in commited versions yet
        /// </summary>
        public void UnSet()
        {
            // Stages a removal: TryGet(null) returns false right away even when a committed
            // version has data; like Set, it counts toward SetCount.
            STATS.SetCount++;
            lock (this)
            {
                m_VersionInfo_ReqLockByThis = new VersionedObjectVersionInfo<T>(true, false, default);
            }
            SignalPending();
        }

        /// <summary>
        /// Turns the staged change into a committed version numbered version and returns true, or
        /// returns false and adds nothing when no change is staged. Example: Set(x) then
        /// CommitSelf(7) appends (7, has data, x), and a later TryGet(7) returns x.
        /// </summary>
        protected override bool CommitSelf(int version)
        {
            // Snapshot taken before the write lock; the same snapshot is compared at the end to
            // decide whether the pending state may be cleared.
            VersionedObjectVersionInfo<T> versionInfo = GetVersionInfo();

            CacheSingleObjectVersion<T>? lastCommitedVersion = null;
            bool hasNoData;

            m_ReadWriteVersionsLock.EnterWriteLock();

            try
            {
                if (!versionInfo.IsPending)
                {
                    return false;
                }

                // A staged value that is itself a cache node is committed with the same version
                // number and attached as a child before it is stored.
                if (versionInfo.Data is CacheNode node)
                {
                    node.Commit(version);
                    AddChild(node, true);
                }

                lastCommitedVersion = new CacheSingleObjectVersion<T>(version, versionInfo.HasData, versionInfo.Data);
                m_Versions_ReqRWLock.Add(lastCommitedVersion);
                STATS.CommitCount++;
                // Computed while the list is still write-locked, so the flag matches the list just
                // appended to.
                hasNoData = HasNoData_AlreadyLockedR();
            }
            finally
            {
                m_ReadWriteVersionsLock.ExitWriteLock();
            }

            lock (this)
            {
                m_HasNoData = hasNoData;
            }

            if (CommitSelfAction != null)
            {
                CommitSelfAction(lastCommitedVersion);
            }
            // Clearing only when the staged change is still the committed snapshot keeps a Set that
            // arrives during the commit staged for the next version.
            lock (this)
            {
                if (m_VersionInfo_ReqLockByThis.Equals(versionInfo))
                {
                    ClearPendingInfo();
                }
            }
            return true;
        }

        /// <summary>
        /// Drops the staged change; committed versions stay as they are.
        /// </summary>
        protected override void RollbackSelf()
        {
            ClearPendingInfo();
        }

        /// <summary>
        /// Removes every committed entry stored before the one found for firstVersionToKeep and
        /// returns how many were removed; when no entry is found, nothing is removed and 0 is
        /// returned. Example: versions 3, 5 and 8 with firstVersionToKeep 8 hit the last-version
        /// shortcut at index 2, so two entries go and 8 remains.
        /// </summary>
        protected override int ClearSelf(int firstVersionToKeep)
        {
            int removedObjectCount = 0;
            m_ReadWriteVersionsLock.EnterWriteLock();
            bool hasNoData;
            try
            {
                int versionIdx = GetIndexOfCommitedVersion_AlreadyLockedR(firstVersionToKeep);
                if (versionIdx >= 0)
                {
                    m_Versions_ReqRWLock.RemoveRange(0, versionIdx);
                    removedObjectCount = versionIdx;
                }
                // si au final, anciennes versions supprimées, il peut ne plus y avoir de data
                hasNoData = HasNoData_AlreadyLockedR();
            }
            finally
            {
                m_ReadWriteVersionsLock.ExitWriteLock();
            }

            lock (this)
            {
                m_HasNoData = hasNoData;
            }
            return removedObjectCount;
        }

        /// <summary>
        /// Collapses the list to its last committed version, renumbered to resetToVersion, and
        /// returns how many entries were dropped. Example: versions 3, 5 and 8 with resetToVersion
        /// 1 leave one entry numbered 1 holding version 8's data, and the method returns 2. The
        /// staged change is left untouched.
        /// </summary>
        protected override int ClearKeepOnlyLastVersionAndResetSelf(int resetToVersion)
        {
            int versionCleared = 0;
            m_ReadWriteVersionsLock.EnterWriteLock();
            bool hasNoData;
            try
            {
                // With zero versions nothing changes; a single version is renumbered too.
                if (m_Versions_ReqRWLock.Count >= 1)
                {
                    int previousVersionCount = m_Versions_ReqRWLock.Count;
                    CacheSingleObjectVersion<T> lastVersion = m_Versions_ReqRWLock[m_Versions_ReqRWLock.Count - 1];
                    CacheSingleObjectVersion<T> resetedVersion = new(resetToVersion, lastVersion.HasData, lastVersion.Data);
                    m_Versions_ReqRWLock.RemoveRange(0, m_Versions_ReqRWLock.Count);
                    m_Versions_ReqRWLock.Add(resetedVersion);
                    versionCleared = previousVersionCount - 1;
                }
                // si au final, anciennes versions supprimées, il peut ne plus y avoir de data
                hasNoData = HasNoData_AlreadyLockedR();
            }
            finally
            {
                m_ReadWriteVersionsLock.ExitWriteLock();
            }

            lock (this)
            {
                m_HasNoData = hasNoData;
            }
            return versionCleared;
        }

        /// <summary>
        /// Signature for "Already Locked" methods:
        /// HasNoData_AlreadyLockedR()
        ///     can be called only under
        ///         m_ReadWriteVersionsLock.EnterReadLock()
        ///         or m_ReadWriteVersionsLock.EnterWriteLock()
        /// </summary>
        /// <returns></returns>
        private bool HasNoData_AlreadyLockedR()
        {
            // si au final, anciennes versions supprimées, il peut ne plus y avoir de data
            return
                m_Versions_ReqRWLock.Count == 0 ||
                (m_Versions_ReqRWLock.Count == 1 && !m_Versions_ReqRWLock[0].HasData);
        }

        /// <summary>
        /// retourne defaultValue si pas de valeur dispo
        /// </summary>
        public T Get(int? version, T defaultValue)
        {
            // Any miss yields defaultValue, whether the version is missing or the version or
            // pending state has no data.
            if (TryGet(version, out T data))
            {
                return data;
            }
            return defaultValue;
        }

        public T GetOrThrow(int? version)
        {
            if (TryGet(version, out T data))
            {
                return data;
            }
            // Thrown for the same misses that make Get fall back to its default.
            throw new Exception("No version of object found.");
        }

        /// <summary>
        /// A null version reads the newest state, with the staged change first; a number reads only
        /// the committed list and ignores anything staged.
        /// </summary>
        public bool TryGet(int? version, out T obj)
        {
            bool hasNoDataInfoInp;
            VersionedObjectVersionInfo<T> versionInfo;
            // Pending info is copied under lock(this), and that lock is released before the read
            // lock is taken.
            lock (this)
            {
                versionInfo = m_VersionInfo_ReqLockByThis;
                hasNoDataInfoInp = m_HasNoData;
            }
            m_ReadWriteVersionsLock.EnterReadLock();
            STATS.GetCount++;
            try
            {
                if (version is null)
                {
                    return TryGetLastVersion_AlreadyLockedR(versionInfo, out obj);
                }
                else
                {
                    return TryGetCommitedVersion_AlreadyLockedR(version.Value, out obj);
                }
            }
            finally
            {
                m_ReadWriteVersionsLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Signature for "Already Locked" methods:
        /// TryGetLastVersion_AlreadyLockedR()
        ///     can be called only under
        ///         m_ReadWriteVersionsLock.EnterReadLock()
        ///         or m_ReadWriteVersionsLock.EnterWriteLock()
        /// </summary>
        private bool TryGetLastVersion_AlreadyLockedR(VersionedObjectVersionInfo<T> versionInfo, out T obj)
        {
            // A staged change overrides the committed list: a staged removal returns false even
            // when the last committed version has data.
            if (versionInfo.IsPending)
            {
                if (versionInfo.HasData)
                {
                    obj = versionInfo.Data;
                    return true;
                }

#pragma warning disable CS8601 // Un argument possiblement une référence null est passé en paramètre.
                obj = default;
#pragma warning restore CS8601 // Un argument possiblement une référence null est passé en paramètre.
                return false;
            }

            // With nothing staged, the answer is the last committed version; an empty list or a
            // last version without data returns false.
            int commitedVersionCount = this.m_Versions_ReqRWLock.Count;
            if (commitedVersionCount > 0)
            {
                CacheSingleObjectVersion<T> lastVersion = m_Versions_ReqRWLock[commitedVersionCount - 1];
                if (lastVersion.HasData)
                {
                    obj = lastVersion.Data;
                    return true;
                }
            }

#pragma warning disable CS8601 // Un argument possiblement une référence null est passé en paramètre.
            obj = default;
#pragma warning restore CS8601 // Un argument possiblement une référence null est passé en paramètre.
            return false;
        }

        /// <summary>
        /// Returns the list index of version, or -1 when the list is empty or the search gives a
        /// negative result; asking for the newest version skips the binary search.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private int GetIndexOfCommitedVersion_AlreadyLockedR(int version)
        {
            int versionIdx;
            int commitedVersionCount = this.m_Versions_ReqRWLock.Count;
            if (commitedVersionCount == 0)
            {
                return -1;
            }

            int lastVersion = m_Versions_ReqRWLock[commitedVersionCount - 1].Version;

            if (version == lastVersion)
            {
                versionIdx = m_Versions_ReqRWLock.Count - 1;
            }
            else
            {
                versionIdx = CacheUtils.VersionBinarySearch(m_Versions_ReqRWLock, version);
                if (versionIdx < 0)
                {
                    return -1;
                }
            }
            return versionIdx;
        }

        /// <summary>
        /// Signature for "Already Locked" methods:
        /// TryGetCommitedVersion_AlreadyLockedR()
        ///     can be called only under
        ///         m_ReadWriteVersionsLock.EnterReadLock()
        ///         or m_ReadWriteVersionsLock.EnterWriteLock()
        /// </summary>
        private bool TryGetCommitedVersion_AlreadyLockedR(int version, out T obj)
        {
            // A found entry without data counts as a miss, the same as no entry.
            int versionIdx = GetIndexOfCommitedVersion_AlreadyLockedR(version);
            if (versionIdx != -1)
            {
                CacheSingleObjectVersion<T> cachedVersion = m_Versions_ReqRWLock[versionIdx];
                if (cachedVersion.HasData)
                {
                    obj = cachedVersion.Data;
                    return true;
                }
            }
#pragma warning disable CS8601 // Un argument possiblement une référence null est passé en paramètre.
            obj = default;
#pragma warning restore CS8601 // Un argument possiblement une référence null est passé en paramètre.
            return false;
        }
    }
}

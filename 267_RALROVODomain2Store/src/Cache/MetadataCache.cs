/*
 * Keeps a per-process, per-user in-memory copy of user metadata that is loaded from the store on
 * first use and guarded by a single async lock. Reads return copies filtered by application, while
 * updates and deletes change the cached lists in place. Inserts go to the store first and then
 * drop the user's cached entry, so the next read reloads it. Deletes change the cache at once and
 * queue the store deletion as a lazy operation. Every public method reaches the shared dictionary
 * only while holding the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.LazyOperations;

namespace RALROVO.Domain2.Store.Cache
{
    class MetadataCache
    {
        /// <summary>
        /// Guards only the creation of the single instance in GetInstance.
        /// </summary>
        private static object m_constructorLock = new object();
        static MetadataCache m_Instance = null;
        /// <summary>
        /// Maps a user id to the live list of that user's metadata, one element per application; it
        /// is filled lazily and never expires here.
        /// </summary>
        Dictionary<Guid, List<UserMetadataInfo>> m_MetadataCache = null;
        /// <summary>
        /// Created with a count of one, so at most one caller at a time works on the dictionary or
        /// its lists; the async wait lets callers await it across the store calls.
        /// </summary>
        System.Threading.SemaphoreSlim m_CacheLock = null;

        /// <summary>
        /// Taking the lock on every call means two concurrent first callers still get the same
        /// instance.
        /// </summary>
        public static MetadataCache GetInstance()
        {
            lock (m_constructorLock)
            {
                if (m_Instance == null){
                    m_Instance = new MetadataCache();
                }
            }
            return m_Instance;
        }

        private MetadataCache() {
            m_CacheLock = new System.Threading.SemaphoreSlim(1, 1);
            m_MetadataCache = new Dictionary<Guid, List<UserMetadataInfo>>();
        }


        /// <summary>
        /// The caller must already hold m_CacheLock, since both the check-then-add and the returned
        /// live list are shared state. On a miss, the user's full metadata is fetched from the
        /// store and kept.
        /// </summary>
        async Task<List<UserMetadataInfo>> GetMetadataInternal_NeedToLock(Guid user)
        {
            if (!m_MetadataCache.ContainsKey(user))
            {
                m_MetadataCache.Add(user, await StoreProvider.GetProvider().GetStore().GetUserMetadataInfoAsync(user, null, null, null));
            }

            // Returns the cached list itself, not a copy, so callers that edit it change the
            // cache.
            return m_MetadataCache[user];
        }

        public async Task<IEnumerable<UserMetadataInfo>> GetMetadata(Guid user, uint? appId, AuditMessageCtx auditMessageCtx)
        {
            using var statOper = new StoreStatisticsOperator("", "MetadataCache.GetMetadata", auditMessageCtx);
            await m_CacheLock.WaitAsync();
            try
            {
                // Each element is copied so callers can change the result without touching the
                // cached data.
                var res = (await GetMetadataInternal_NeedToLock(user)).Select(x => x.Copy()).ToList();
                if (appId != null)
                {
                    // For example, if the user has cached entries for applications 5 and 7 and
                    // appId is 5, only the copy for 5 is returned; entries with no ApplicationInfo
                    // never match. When appId is null, both entries are returned.
                    return res.Where(x => x.ApplicationInfo != null && x.ApplicationInfo.Id == appId).AsEnumerable();
                }
                return res;
            }
            finally
            {
                m_CacheLock.Release();
            }
        }

        /// <summary>
        /// Works only on the cached list and calls no store method.
        /// </summary>
        public async Task UpdateMetadata(Guid user, UserMetadataInfo metadata, AuditMessageCtx auditMessageCtx)
        {
            using var statOper = new StoreStatisticsOperator("", "MetadataCache.UpdateMetadata", auditMessageCtx);
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MetadataCache.UpdateMetadata");
            try
            {
                // Requires an application and at least one metadata item; otherwise it throws
                // before the lock is taken.
                if (metadata.ApplicationInfo == null || metadata.Metadata == null || metadata.Metadata.Count == 0)
                {
                    throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "metadata.ApplicationInfo and metadata.Metadata can not be null or emty");
                }
                var cachedOrigMetadata = new UserMetadataInfo();
                cachedOrigMetadata.ApplicationInfo = metadata.ApplicationInfo;
                cachedOrigMetadata.Metadata = new List<UserMetadataInfoData>();
                await m_CacheLock.WaitAsync();
                try
                {
                    // Loads the user's metadata on a miss, then picks the first cached entry for
                    // the same application id.
                    var toUpdate = (await GetMetadataInternal_NeedToLock(user)).FirstOrDefault(m => m.ApplicationInfo != null && m.ApplicationInfo.Id == metadata.ApplicationInfo.Id);
                    if (toUpdate != null)
                    {
                        for (int i = 0; i < toUpdate.Metadata.Count; i++)
                        {
                            var inDBMetadata = toUpdate.Metadata[i];
                            for (int j = 0; j < metadata.Metadata.Count; j++)
                            {
                                var newMeta = metadata.Metadata[j];
                                // Items are matched by Guid, and cached items with a null Guid
                                // never match. For example, if the cached items have Guids A and B
                                // and the input has one item with Guid B, only the B slot is
                                // replaced; input items with new Guids are not added.
                                if (inDBMetadata.Guid != null && inDBMetadata.Guid == newMeta.Guid)
                                {
                                    cachedOrigMetadata.Metadata.Add(inDBMetadata.Copy());
                                    // Stores the caller's object itself, so later changes the
                                    // caller makes to it show up in the cache.
                                    toUpdate.Metadata[i] = newMeta;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    m_CacheLock.Release();
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MetadataCache.UpdateMetadata");
            }
        }

        public async Task InsertMetadata(Guid user, UserMetadataInfo metadata, AuditMessageCtx auditMessageCtx)
        {
            using var statOper = new StoreStatisticsOperator("", "MetadataCache.InsertMetadata", auditMessageCtx);
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MetadataCache.InsertMetadata");
            try
            {
                if (metadata.ApplicationInfo == null)
                {
                    throw new DomainException(DomainExceptionType.USR_NO_RIGHT, "metadata.ApplicationInfo can not be null");
                }
                // The store is written before the cache is touched. If this call throws, the
                // cached entry is left as it was.
                await StoreProvider.GetProvider().GetStore().InsertUserMetadataInfoAsync(user, metadata, true, null, auditMessageCtx);
                await m_CacheLock.WaitAsync();
                try
                {
                    // Removing the whole user entry, rather than adding the item, makes the next
                    // read fetch fresh data from the store.
                    if (m_MetadataCache.ContainsKey(user))
                    {
                        m_MetadataCache.Remove(user);
                    }
                }
                finally
                {
                    m_CacheLock.Release();
                }
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MetadataCache.InsertMetadata");
            }
        }

        public async Task DeleteMetadata(Guid user, Guid metadataGuid, AuditMessageCtx auditMessageCtx)
        {
            using var statOper = new StoreStatisticsOperator("", "MetadataCache.DeleteMetadata", auditMessageCtx);
            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MetadataCache.DeleteMetadata");
            try
            {
                UserMetadataInfoData metadataToDelete = null;

                await m_CacheLock.WaitAsync();
                try
                {
                    var appMetadata = await GetMetadataInternal_NeedToLock(user);
                    UserMetadataInfo applicationMetadataToDeleteFrom = null;
                    // Stops at the first item whose Guid matches, searching the applications in
                    // list order. If nothing matches, the cache is left unchanged, but the store
                    // deletion below is still queued.
                    foreach (var metas in appMetadata)
                    {
                        foreach (var meta in metas.Metadata)
                        {
                            if (meta.Guid != null && meta.Guid == metadataGuid)
                            {
                                metadataToDelete = meta;
                                break;
                            }
                        }

                        if (metadataToDelete != null)
                        {
                            applicationMetadataToDeleteFrom = metas;
                            break;
                        }
                    }

                    if (applicationMetadataToDeleteFrom != null)
                    {
                        applicationMetadataToDeleteFrom.Metadata.Remove(metadataToDelete);
                    }
                }
                finally
                {
                    m_CacheLock.Release();
                }

                // The store deletion runs later through the lazy operation manager, with its own
                // copy of the audit context, after the cache lock has been released.
                LazyOperationManager.AddAction((string lazyTransactionName) => {
                    var auditMessageCtxForLazyOperation = LazyOperationManager.CreateCustomCopyOfAuditMessageCtxForLazyOper(auditMessageCtx);
                    try
                    {
                        // The lazy action is synchronous, so it blocks on the async store delete.
                        StoreProvider.GetProvider().GetStore().DeleteUserMetadataAsync(metadataGuid, user, lazyTransactionName, auditMessageCtxForLazyOperation).Wait();
                    }
                    finally
                    {
                        // Closes the timing for the copied context whether or not the delete
                        // succeeds.
                        TimePerformanceVer2.GetInstance.StopWholeParent(auditMessageCtxForLazyOperation?.DebugDiagnostic?.DebugDiagnosticId, () => { return String.Empty; });
                    }
                }, false);

            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MetadataCache.DeleteMetadata");
            }
        }
    }
}

/*
 * Writes domain and system limitation sets with an audit record of old and new values, and reads
 * group data through an in-memory group cache guarded by a single lock object. Domain limitation
 * updates open and commit their own transaction when the caller has none, then clear that domain's
 * cached limitations and raise a change notice. Group reads try the cache first and fall back to
 * the underlying store when the entry is missing or lacks a requested part. Every group loaded
 * from the store goes through SetOrUpdateGroupCacheGetCopy, which computes missing effective
 * permissions, merges new data into the cached entry and returns a copy. Each public method
 * records statistics, times itself, and turns any non-domain exception into a DomainException with
 * STORE_ERROR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Store.Changes;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// domainGuid null means the system-wide default set; it is shown as "SYSTEM" in the audit
        /// text, and no cache entry is cleared for it. isInsertDomainOperation skips reading the
        /// current limitations, so the audit gets null as the old value.
        /// </summary>
        public async Task UpdateDomainLimitationsAsync(List<DomainLimitation> domainLimitation, Guid? domainGuid, string transactionName, AuditMessageCtx auditMessageCtx, bool isInsertDomainOperation)
        {
            try
            {

                // A transaction is owned here only when the caller has not already started one
                // under this name. Commit and rollback below run only for an owned transaction,
                // and a caller's transaction is left for the caller to finish.
                bool isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    // The random Guid suffix gives each owned transaction a distinct name, such as
                    // "UpdateDomainLimitationsAsync_" followed by 36 characters.
                    transactionName = "UpdateDomainLimitationsAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName);
                }

                using (new StoreStatisticsOperator(transactionName, "UpdateDomainLimitations", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDomainLimitations");
                    try
                    {
                        /* audit */
                        await StoreRules.InsertAuditDataMessageAsync(
                            auditMessageCtx,
                            string.Format("Update domain default limitation: {0}", domainGuid.HasValue ? domainGuid.ToString() : "SYSTEM"),
                            transactionName,
                            (IKVData)null,
                            (IKVData)null,
                            isInsertDomainOperation ? null : await GetDomainLimitationsAsync(domainGuid, transactionName, auditMessageCtx),
                            domainLimitation);
                        /* ~audit */

                        await StoreProvider.GetProvider().GetStore().UpdateDomainLimitationsAsync(domainLimitation, domainGuid, transactionName, auditMessageCtx);

                        // The cache clear and the change notice happen before an owned transaction
                        // commits. The next read of this domain's limitations therefore goes past
                        // the cache, and listeners registered for any change type are told the
                        // domain changed.
                        if (domainGuid.HasValue)
                        {
                            m_DomainLimitationCache.ClearCachedItem(domainGuid.Value, transactionName);
                            ChangeController.Instance.DomainChanged(domainGuid.Value, ChangeController.ChangeRegisterType.All);
                        }

                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch (Exception)
                    {
                        // The rollback covers only an owned transaction. The exception is then
                        // rethrown and reaches the outer handlers.
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateDomainLimitations");
                    }
                }
            }
            catch (DomainException de)
            {
                throw de;
            }
            catch (Exception ex)
            {
                // Errors from starting the transaction, from the audit write or from the provider
                // all end here when they are not already DomainExceptions, so callers see only
                // DomainException.
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// Unlike the domain variant, this method starts, commits and rolls back no transaction; it
        /// passes the caller's transactionName straight to the audit and the provider. The current
        /// system limitations are always read first as the audit's old value.
        /// </summary>
        public async Task UpdateSystemLimitationsAsync(List<SystemLimitation> systemLimitation, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                using (new StoreStatisticsOperator(transactionName, "UpdateSystemLimitations", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateSystemLimitations");
                    try
                    {
                        /* audit */
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Update system default limitation: SYSTEM", transactionName, (IKVData)null, (IKVData)null, await GetSystemLimitationsAsync(transactionName, auditMessageCtx), systemLimitation);
                        /* ~audit */

                        await StoreProvider.GetProvider().GetStore().UpdateSystemLimitationsAsync(systemLimitation, transactionName, auditMessageCtx);
                    }
                    catch (Exception)
                    {
                        // Rethrown unchanged so the outer handlers can pass DomainException
                        // through or wrap anything else as STORE_ERROR.
                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateSystemLimitations");
                    }
                }
            }
            catch (DomainException de)
            {
                throw de;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
            }
        }

        /// <summary>
        /// This must run before any group cache method. They all lock on m_GroupCacheLock, and C#
        /// throws ArgumentNullException when asked to lock a null reference.
        /// </summary>
        private void InitializeStoreGroupCache(CacheConfig cacheConfig)
        {
            m_GroupCache = new GroupCache(cacheConfig);
            m_GroupCacheLock = new object();
        }


        /// <summary>
        /// Callers must pass a group with a non-null Guid, the cache key. The copy flags choose
        /// which parts of the cached entry the returned copy carries. With returnObject false the
        /// cache is still updated, but the method returns null.
        /// </summary>
        async Task<GroupInfo> SetOrUpdateGroupCacheGetCopy(GroupInfo group, string transactionName, AuditMessageCtx auditMessageCtx, bool copyGroupParentTreeToo, bool copyGroupChildrenTreeToo, bool copyEffectivePermissionsToo, bool returnObject, bool test = false)
        {
            // The empty string stands in the transaction name slot of the statistics record, while
            // transactionName itself is still passed on to the permission computation.
            using (new StoreStatisticsOperator("", "SetOrUpdateGroupCacheGetCopy", auditMessageCtx))
            {
                // Collects the names of parts merged into the cache, joined for the timing record
                // in finally. For example, "PermissionInfo_Diff,ParentGroups" or "NewObject".
                var diagnosticAdditionalInfo = new List<String>();
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GroupCache.SetOrUpdateGroupCacheGetCopy", $"cGPTT={copyGroupParentTreeToo}, cGChTT={copyGroupChildrenTreeToo}, cEPT={copyEffectivePermissionsToo}");
                try
                {
                    // Effective permissions are computed only when the incoming group has none and
                    // carries a diff list to compute them from. Even then the computation is
                    // skipped when the cache already holds effective permissions for this group.
                    if (group.PermissionInfo_Effective == null || group.PermissionInfo_Effective.Count == 0)
                    {//check if effective permission is missing, if is mising then compute them

                        //cached is missing effective too, so compute effective permission if permission informaion was specified
                        if (group.PermissionInfo_Diff != null)
                        {

                            bool needToCompute = false;
                            // The cache check runs under the lock, but the computation below runs
                            // outside it because C# does not allow await inside a lock block.
                            // Another caller can fill the entry in the meantime, and the second
                            // lock section below copes with that by only filling parts that are
                            // still null.
                            lock (m_GroupCacheLock)
                            {
                                var cached = m_GroupCache.GetCachedItem(group.Guid.Value);
                                needToCompute = cached == null || cached.PermissionInfo_Effective == null;
                            }

                            if (needToCompute)
                            {
                                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GroupCache.SetOrUpdateGroupCacheGetCopy.ComputeGroupPermission");
                                try
                                {
                                    String tid = null;
                                    if (test)
                                    {
                                        // The random suffix gives each test run its own timer key,
                                        // so overlapping calls do not stop each other's timings.
                                        tid = "__" + CallIdentifier.GetInstance.GetRandomString();

                                        Domain2.Shared.DebugDiagnostic.TimePerformance.GetInstance.Start("Store.ComputeGroupPermission.0" + tid);
                                        m_Logger.LogTrace("{0} ({1})", "ComputeGroupPermission.0", auditMessageCtx?.Id);
                                    }
                                    // Fills group.PermissionInfo_Effective on the incoming object.
                                    // The merge below then copies it into the cache when the
                                    // cached entry lacks it.
                                    await StoreRules.ComputeGroupPermission(group, transactionName, auditMessageCtx);

                                    if (test)
                                    {
                                        Domain2.Shared.DebugDiagnostic.TimePerformance.GetInstance.Stop("Store.ComputeGroupPermission.0" + tid);
                                    }
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GroupCache.SetOrUpdateGroupCacheGetCopy.ComputeGroupPermission");
                                }
                            }
                        }
                    }


                    // The cache is read again here rather than reusing the earlier check, because
                    // the entry may have been added or changed while the permission computation
                    // was awaited.
                    lock (m_GroupCacheLock)
                    {
                        GroupInfo cachedGroup = m_GroupCache.GetCachedItem(group.Guid.Value);

                        if (cachedGroup != null)
                        {
                            // The return copy is taken before merging. Each merge step therefore
                            // writes both to the cached entry and to this copy, and the copy takes
                            // the caller's own lists while the cache takes Copy() results.
                            var cachedGroupToReturn = returnObject ? cachedGroup.Copy(copyGroupParentTreeToo, copyGroupChildrenTreeToo, copyEffectivePermissionsToo) : null;

                            // A merge only fills a part that is missing in the cache; a part the
                            // cache already holds is never overwritten here. Parent and child
                            // lists are the exception, replaced when the check below reports a
                            // change.
                            if (cachedGroup.DomainInfoRole.DomainInfo == null && group.DomainInfoRole.DomainInfo != null)
                            {
                                cachedGroup.DomainInfoRole.DomainInfo = group.DomainInfoRole.DomainInfo.Copy();
                                diagnosticAdditionalInfo.Add("DomainInfo");
                                if (returnObject) cachedGroupToReturn.DomainInfoRole.DomainInfo = group.DomainInfoRole.DomainInfo;
                            }

                            if (cachedGroup.PermissionInfo_Diff == null && group.PermissionInfo_Diff != null)
                            {
                                cachedGroup.PermissionInfo_Diff = group.PermissionInfo_Diff.Select(x => x.Copy()).ToList();
                                diagnosticAdditionalInfo.Add("PermissionInfo_Diff");
                                if (returnObject) cachedGroupToReturn.PermissionInfo_Diff = group.PermissionInfo_Diff;
                            }
                            if (cachedGroup.PermissionInfo_Effective == null && group.PermissionInfo_Effective != null)
                            {
                                cachedGroup.PermissionInfo_Effective = group.PermissionInfo_Effective.Select(x => x.Copy()).ToList();
                                // The returned copy gets the effective permissions only when the
                                // caller asked for them. Otherwise the copy keeps whatever Copy()
                                // produced with copyEffectivePermissionsToo false.
                                if (copyEffectivePermissionsToo && returnObject) cachedGroupToReturn.PermissionInfo_Effective = group.PermissionInfo_Effective;
                                diagnosticAdditionalInfo.Add("PermissionInfo_Effective");
                            }
                            // The arrays compared are those from GetAllParentGroups, not the
                            // direct ParentGroups lists, but the replacement copies only the
                            // direct list. A true result needs group.ParentGroups to be non-null,
                            // which the check below guarantees.
                            if (CheckGroupListChangedForCacheUpdate_NeedToGroupCacheLock(cachedGroup.ParentGroups == null ? null : cachedGroup.GetAllParentGroups().ToArray(), group.ParentGroups == null ? null : group.GetAllParentGroups().ToArray()))
                            {
                                cachedGroup.ParentGroups = group.ParentGroups.Select(x => x.Copy()).ToList();
                                if (copyGroupParentTreeToo && returnObject) cachedGroupToReturn.ParentGroups = group.ParentGroups;
                                diagnosticAdditionalInfo.Add("ParentGroups");
                            }

                            if (CheckGroupListChangedForCacheUpdate_NeedToGroupCacheLock(cachedGroup.ChildGroups == null ? null : cachedGroup.GetAllChildGroups().ToArray(), group.ChildGroups == null ? null : group.GetAllChildGroups().ToArray()))
                            {
                                cachedGroup.ChildGroups = group.ChildGroups.Select(x => x.Copy()).ToList();
                                if (copyGroupChildrenTreeToo && returnObject) cachedGroupToReturn.ChildGroups = group.ChildGroups;
                                diagnosticAdditionalInfo.Add("ChildGroups");
                            }

                            return cachedGroupToReturn;
                        }
                        else
                        {
                            // A cache miss stores a copy and returns the caller's own object.
                            // Later edits by the caller therefore do not reach the cached entry.
                            m_GroupCache.SetItemToCache(group.Guid.Value, group.Copy());
                            diagnosticAdditionalInfo.Add("NewObject");
                            return returnObject ? group : null;
                        }
                    }
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GroupCache.SetOrUpdateGroupCacheGetCopy", String.Join(",", diagnosticAdditionalInfo));
                }
            }
        }

        //cached group is not really changed if groups are sorted as they are in cache
        bool CheckGroupListChangedForCacheUpdate_NeedToGroupCacheLock(GroupInfo[] fromCache, GroupInfo[] fromOutside)
        {
            // Examples: cache null and outside [a] gives true; cache [a,b] and outside null gives
            // false; cache [a,b] and outside [c,d] gives false because only lengths are compared;
            // cache [a] and outside [a,b] gives true.
            if (fromCache == null) return fromOutside != null;
            if (fromOutside == null) return false;
            return !(fromCache.Length == fromOutside.Length);
        }


        /// <summary>
        /// The two dictionaries at the end are only forwarded to GetGroupInfoInternalAsync. The
        /// including flags decide both what is loaded and what is left on the returned objects.
        /// </summary>
        public async Task<List<GroupInfo>> GetGroupInfoAsync(Guid? domainGuid, Guid? groupGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo, bool includingPermissions, bool includingDomainInfoDetail, bool includingParentTree, bool includingChildTree, string transactionName, AuditMessageCtx auditMessageCtx, Dictionary<Guid, GroupInfo> computedParentsFlatListForRecursion = null, Dictionary<Guid, GroupInfo> computedChildrenFlatListForRecursion = null)
        {

            using (new StoreStatisticsOperator(transactionName, "GetGroupInfo", auditMessageCtx))
            {
                // A random suffix gives overlapping calls under the same diagnostic id separate
                // timer names.
                string callingDiagKey = CallIdentifier.GetInstance.GetRandomString();
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupInfo_" + callingDiagKey);
                List<GroupInfo> result = new List<GroupInfo>();
                try
                {
                    if (groupGuid.HasValue)
                    {
                        GroupInfo groupCopyFromCache = null;

                        lock (m_GroupCacheLock)
                        {
                            var cachedItemToCopy = m_GroupCache.GetCachedItem(groupGuid.Value);

                            if (cachedItemToCopy != null)
                            {
                                // The domain check runs only on a cache hit. On a miss, domainGuid
                                // is passed to the store query, which is left to apply it. The
                                // exception thrown inside the lock releases the lock and passes
                                // through the DomainException handler unchanged.
                                if (domainGuid.HasValue && domainGuid.Value != cachedItemToCopy.OwnerContext_Domain)
                                {
                                    throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT, "Domain guid mismatch");
                                }

                                groupCopyFromCache = cachedItemToCopy.Copy(includingParentTree, includingChildTree, includingPermissions);
                            }
                        }

                        // The store is queried again when the cache has no entry, or when the copy
                        // lacks a part the caller asked for. For example, includingChildTree true
                        // with ChildGroups null in the copy forces a reload.
                        if (groupCopyFromCache == null || (
                                 (includingDomainInfoDetail && groupCopyFromCache.DomainInfoRole.DomainInfo == null) ||
                                 (includingPermissions && groupCopyFromCache.PermissionInfo_Diff == null) ||
                                 (includingParentTree && groupCopyFromCache.ParentGroups == null) ||
                                 (includingChildTree && groupCopyFromCache.ChildGroups == null)
                                ))
                        {
                            List<GroupInfo> tmp = await GetGroupInfoInternalAsync(domainGuid, groupGuid, filter, orderBy, pageFrom, pageTo, includingPermissions, includingDomainInfoDetail, includingParentTree, includingChildTree, transactionName, auditMessageCtx, computedParentsFlatListForRecursion, computedChildrenFlatListForRecursion).ConfigureAwait(false);
                            if (tmp == null || tmp.Count == 0)
                            {
                                // An empty result for a specific group is reported as no data
                                // right rather than as a store failure.
                                throw new DomainException(DomainExceptionType.USR_NO_DATA_RIGHT);
                            }
                            else if (tmp.Count > 1)
                            {//something wrong, to many objects has came
                                throw new DomainException(DomainExceptionType.STORE_ERROR, "Too many objects found");
                            }
                            else
                            {
                                // Passing includingPermissions as copyEffectivePermissionsToo and
                                // true for returnObject makes the freshly loaded group return in
                                // the same shape as a cache hit.
                                groupCopyFromCache = await SetOrUpdateGroupCacheGetCopy(tmp[0], transactionName, auditMessageCtx, includingParentTree, includingChildTree, includingPermissions, true);
                            }
                        }

                        if (groupCopyFromCache != null)
                        {
                            result.Add(groupCopyFromCache);
                        }
                    }
                    else
                    {
                        // Filtering, ordering and paging are done entirely by the store query.
                        // Each row is then merged into the cache and replaced by its returned
                        // copy, keeping the store's order.
                        List<GroupInfo> groups = await GetGroupInfoInternalAsync(domainGuid, groupGuid, filter, orderBy, pageFrom, pageTo, includingPermissions, includingDomainInfoDetail, includingParentTree, includingChildTree, transactionName, auditMessageCtx, computedParentsFlatListForRecursion, computedChildrenFlatListForRecursion).ConfigureAwait(false);
                        foreach (var group in groups)
                        {
                            GroupInfo ret = await SetOrUpdateGroupCacheGetCopy(group, transactionName, auditMessageCtx, includingParentTree, includingChildTree, includingPermissions, true);
                            result.Add(ret);
                        }
                    }

                    // Parts the caller did not ask for are removed from the returned objects only.
                    // Cache entries are held as separate Copy() results, so this trimming does not
                    // remove them from the cache.
                    foreach (var g in result)
                    {
                        if (!includingDomainInfoDetail) g.DomainInfoRole.DomainInfo = null;
                        if (!includingPermissions)
                        {
                            g.PermissionInfo_Effective = null;
                            g.PermissionInfo_Diff = null;
                        }
                    }

                    return result;
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupInfo_" + callingDiagKey);
                }
            }
        }

        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupUsersAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetGroupUsers", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupUsers");
                try
                {
                    // A straight pass-through to the provider with no caching. Each tuple pairs a
                    // Guid with a nullable DateTime as the provider returns them.
                    return await StoreProvider.GetProvider().GetStore().GetGroupUsersAsync(groupGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupUsers");
                }
            }
        }

        public async Task<List<DomainInfoRole>> GetGroupExternalDomainsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetGroupExternalDomains", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupExternalDomains");
                try
                {
                    // Also uncached. The provider's list of DomainInfoRole entries for the group
                    // is returned as is.
                    return await StoreProvider.GetProvider().GetStore().GetGroupExternalDomainsAsync(groupGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupExternalDomains");
                }
            }
        }

        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupGroupsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetGroupGroups", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupGroups");
                try
                {
                    // Also uncached, so repeated calls query the provider every time, unlike
                    // GetGroupInfoAsync.
                    return await StoreProvider.GetProvider().GetStore().GetGroupGroupsAsync(groupGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupGroups");
                }
            }
        }

        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupParentGroupsAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetGroupParentGroups", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupParentGroups");
                try
                {
                    // Reads parent groups from the provider rather than from a cached entry's
                    // ParentGroups, so this result does not depend on the group cache.
                    return await StoreProvider.GetProvider().GetStore().GetGroupParentGroupsAsync(groupGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetGroupParentGroups");
                }
            }
        }

    }//partial

}//namespace

/*
 * Implements store-layer operations for log records, role default and limit permissions, a
 * database ping and registration links; each forwards the actual data work to the provider store
 * obtained through StoreProvider.GetProvider().GetStore(). Most methods share one shape: a
 * StoreStatisticsOperator scope, a TimePerformanceVer2 Start/Stop pair keyed by the audit
 * context's diagnostic id, DomainException passed through unchanged and any other exception
 * wrapped as UNKNOWN_ERROR. Methods that change permissions, registration links or clear logs
 * inline open their own GUID-named transaction when the caller has none, and commit or roll back
 * only a transaction they opened. The permission and link writes record an audit message through
 * StoreRules before calling the provider. Default permissions of domain roles are cached per
 * domain and role in m_DomainRoleDefaultPermissionCache and dropped from it on update. Log
 * insertion and log cleanup can be queued on LazyOperationManager instead of run inline.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared.DataModel;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.LazyOperations;

namespace RALROVO.Domain2.Store
{
    /// <summary>
    /// Class that represents storage for data around the system and conducts logic operations under data.
    /// This layer stands between domains and DB providers implementations.
    /// </summary>
    public partial class Store
    {
        #region Public methods
        /// <summary>
        /// Method for inserting new log information
        /// </summary>
        public async Task InsertLogInfoAsync(LogInfo logInfo, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            //----
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "InsertLogInfo", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertLogInfo");

                // Any DomainException from the body is rethrown as it is, and any other exception
                // is wrapped in a DomainException of type UNKNOWN_ERROR. The finally block always
                // stops the timer started just above.
                try
                {
                    // The trace markers numbered 0 to 3 are written only when the caller passes
                    // isMarkToLog. They pair markToLog with the audit context id, so a run can be
                    // followed through the branches.
                    if (isMarkToLog)
                        m_Logger.LogTrace(" >> DEBUG Ili 0 ({0}) ({1})", markToLog, auditMessageCtx?.Id);

                    //----
                    if (!doItLazily)
                    {
                        //---- Original regular call
                        await StoreProvider.GetProvider().GetStore().
                            InsertLogInfoAsync(logInfo, transactionName, auditMessageCtx).
                            ConfigureAwait(false);

                        // On the direct path, marker 1 is written only after the provider insert
                        // has completed.
                        if (isMarkToLog)
                            m_Logger.LogTrace(" >> DEBUG Ili 1 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
                    }
                    else
                    {
                        //---- Lazy async call 
                        LazyOperationManager.AddAction((lazyTransactionName) =>
                        {
                            //----
                            AuditMessageCtx auditMessageCtxTmp = LazyOperationManager.CreateCustomCopyOfAuditMessageCtxForLazyOper(auditMessageCtx);

                            //----
                            try
                            {
                                //----
                                StoreProvider.GetProvider().GetStore().
                                    InsertLogInfoAsync(logInfo, lazyTransactionName, auditMessageCtxTmp).Wait();
                            }
                            finally
                            {
                                //----
                                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.
                                    StopWholeParent(auditMessageCtxTmp?.DebugDiagnostic?.DebugDiagnosticId, 
                                        () => string.Empty, false);
                            }
                        }, true);

                        // On the lazy path, the provider insert runs later inside the queued
                        // delegate, and this method does not await it. The delegate uses the
                        // transaction name given by LazyOperationManager and a custom copy of the
                        // audit context. It blocks on Wait() because the delegate is synchronous,
                        // and it closes that copy's diagnostics with StopWholeParent. Marker 2
                        // therefore means only that the action was queued.
                        if (isMarkToLog)
                            m_Logger.LogTrace(" >> DEBUG Ili 2 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
                    }

                    //---- Ensure that old log records are cleared if needed
                    await StoreRules.ClearOldLogRecordsIfNeededAsync(transactionName, auditMessageCtx, true, isMarkToLog, markToLog);

                    // The old-log cleanup check above runs after both the direct and the lazy
                    // branch, using the caller's transactionName. Marker 3 follows it.
                    if (isMarkToLog)
                        m_Logger.LogTrace(" >> DEBUG Ili 3 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertLogInfo");
                }
            }
        }

        /// <summary>
        /// Method for clear old log records according to parameters specified
        /// </summary>
        public async Task<int> ClearOldLogRecordsAsync(DateTime dateHorizonUtc, List<LogInfo.LogInfoKeys_OperationType> filterType,
            List<LogInfo.LogInfoKeys_OperationScope> filterScope, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily, bool isMarkToLog = false, string markToLog = null)
        {
            //----
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "ClearOldLogRecords", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.ClearOldLogRecords");

                // This uses the same exception and timing wrapper as InsertLogInfoAsync. The
                // direct branch returns the provider's delete count, and the lazy branch always
                // returns 0.
                try
                {
                    // Markers 0 to 6 trace this method when isMarkToLog is set. Marker 5 is
                    // written from inside the lazy delegate, using the copied audit context's id.
                    if (isMarkToLog)
                        m_Logger.LogTrace(" >> DEBUG Colr 0 ({0}) ({1})", markToLog, auditMessageCtx?.Id);

                    //----
                    if (!doItLazily)
                    {
                        //----
                        bool isTransactionSet = IsTransactionSet(transactionName);

                        // Transaction ownership rule: when the caller's transactionName is not an
                        // active transaction, this method owns a new one. It must commit that
                        // transaction on success and roll it back on failure, and it must leave a
                        // caller's transaction untouched.
                        if (!isTransactionSet)
                        {
                            // The generated name is "ClearOldLogRecordsAsync_" followed by a new
                            // GUID string. The new GUID keeps two concurrent calls from sharing
                            // one transaction name.
                            transactionName = $"{ nameof(ClearOldLogRecordsAsync) }_{Guid.NewGuid().ToString()}";
                            // From here on, transactionName refers to the new transaction. The
                            // provider delete and the audit message below both run inside it.
                            StartTransaction(transactionName);

                            // Marker 1 appears only when this method opened its own transaction.
                            if (isMarkToLog)
                                m_Logger.LogTrace(" >> DEBUG Colr 1 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
                        }

                        //----
                        try
                        {
                            // The provider deletes log records older than dateHorizonUtc that
                            // match the type and scope filters, and it reports how many were
                            // removed.
                            int delCount = await StoreProvider.GetProvider().GetStore().
                                ClearOldLogRecordsAsync(dateHorizonUtc, filterType, filterScope, transactionName, auditMessageCtx).
                                ConfigureAwait(false);

                            // Marker 2 confirms that the provider delete returned.
                            if (isMarkToLog)
                                m_Logger.LogTrace(" >> DEBUG Colr 2 ({0}) ({1})", markToLog, auditMessageCtx?.Id);

                            // The audit entry records the count, for example "Old log record
                            // deleted: 12" when twelve rows were removed. It goes into the same
                            // transaction, so a rollback discards it together with the delete.
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Old log record deleted: {delCount.ToString()}", transactionName);

                            // Marker 3 follows the audit insert.
                            if (isMarkToLog)
                                m_Logger.LogTrace(" >> DEBUG Colr 3 ({0}) ({1})", markToLog, auditMessageCtx?.Id);

                            //----
                            if (!isTransactionSet)
                            {
                                // The commit happens only for a transaction opened above, and only
                                // after both the delete and the audit insert succeeded.
                                CommitTransaction(transactionName);

                                // Marker 4 means the owned transaction was committed.
                                if (isMarkToLog)
                                    m_Logger.LogTrace(" >> DEBUG Colr 4 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
                            }

                            //----
                            return delCount;
                        }
                        catch
                        {
                            // A failure in the delete or the audit insert rolls back only an owned
                            // transaction. A caller's transaction is left for the caller to
                            // resolve.
                            if (!isTransactionSet)
                                RollbackTransaction(transactionName);
                            // The original exception is rethrown, and the outer catch blocks then
                            // pass it through or wrap it.
                            throw;
                        }
                    }
                    else
                    {
                        //----
                        LazyOperationManager.AddAction((lazyTransactionName) =>
                        {
                            //----
                            AuditMessageCtx auditMessageCtxTmp = LazyOperationManager.CreateCustomCopyOfAuditMessageCtxForLazyOper(auditMessageCtx);

                            //----
                            try
                            {
                                //----
                                int delCount = StoreProvider.GetProvider().GetStore().
                                    ClearOldLogRecordsAsync(dateHorizonUtc, filterType, filterScope, lazyTransactionName, auditMessageCtxTmp).Result;

                                // The lazy delegate repeats the delete-then-audit sequence. It
                                // blocks on Result and Wait() because the delegate is synchronous,
                                // and it uses the lazy transaction name and the copied audit
                                // context instead of the caller's.
                                StoreRules.InsertAuditDataMessageAsync(auditMessageCtxTmp, $"Old log record deleted: {delCount.ToString()}", lazyTransactionName).Wait();

                                // Marker 5 is written only when the queued work has completed its
                                // delete and audit insert.
                                if (isMarkToLog)
                                    m_Logger.LogTrace(" >> DEBUG Colr 5 ({0}) ({1})", markToLog, auditMessageCtxTmp?.Id);
                            }
                            finally
                            {
                                //----
                                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.
                                    StopWholeParent(auditMessageCtxTmp?.DebugDiagnostic?.DebugDiagnosticId, 
                                        () => string.Empty, false);
                            }
                        }, true);

                        // Marker 6 means the cleanup was queued, not that it finished.
                        if (isMarkToLog)
                            m_Logger.LogTrace(" >> DEBUG Colr 6 ({0}) ({1})", markToLog, auditMessageCtx?.Id);
                    }

                    // This point is reached only on the lazy branch, because the direct branch
                    // returns or throws inside its own try. The 0 is returned because no delete
                    // count is available yet.
                    return 0;
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.ClearOldLogRecords");
                }
            }
        }

        /// <summary>
        /// Method for receive role default permissions from special table
        /// </summary>
        public async Task<List<PermissionInfo>> GetRoleDefaultPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, string[] appNames, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // A statistics scope is opened for the read under the caller's transaction name.
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "GetRoleDefaultPermissions", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetRoleDefaultPermissions");

                // This uses the same exception and timing wrapper as the other store methods.
                try
                {
                    // Only domain roles, where domainGuid is not null, go through the cache. A
                    // null domainGuid means a system role, which is read from the provider every
                    // time.
                    if (domainGuid != null)
                    {
                        //---- Caching only for domain roles

                        Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> cacheKey = new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(domainGuid.Value, role);

                        // The cache key is the pair (domain, role). appNames is not part of the
                        // key, so the cache holds the full permission list and the app filter is
                        // applied after the lookup.
                        List<PermissionInfo> list = m_DomainRoleDefaultPermissionCache.GetCachedItem(cacheKey);

                        // On a cache miss, the provider is queried with domain, role and
                        // transaction only; appNames is not passed to it.
                        if (list == null)
                        {
                            //---- Entry is not in the cache - receive it and put in cache
                            list = await StoreProvider.GetProvider().GetStore().
                                GetRoleDefaultPermissionsAsync(domainGuid, role, transactionName, auditMessageCtx);

                            // Only non-empty lists are stored in the cache, so a role without
                            // default permissions is fetched from the provider again on every
                            // call.
                            if (list != null && list.Count > 0)
                                m_DomainRoleDefaultPermissionCache.SetItemToCache(cacheKey, list);
                        }

                        //---- Receive relevant list
                        List<PermissionInfo> listReturn = new List<PermissionInfo>(list.Count);

                        // The loop builds a separate result list from what Copy() returns for each
                        // matching entry.
                        foreach (PermissionInfo permission in list)
                        {
                            // A null or empty appNames keeps every entry. Example: with appNames
                            // ["A"] and cached entries for apps A, B and A, two entries are
                            // returned.
                            if (appNames == null || appNames.Length == 0 || appNames.Contains(permission.AppName))
                                listReturn.Add(permission.Copy());
                        }

                        //----
                        return listReturn;
                    }
                    else
                    {
                        //---- System role - not cache it
                        return await StoreProvider.GetProvider().GetStore().
                                GetRoleDefaultPermissionsAsync(domainGuid, role, transactionName, auditMessageCtx);
                    }
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetRoleDefaultPermissions");
                }
            }
        }

        /// <summary>
        /// Method for update(really - insert) default permissions for needed role and user or group
        /// </summary>
        public async Task UpdateRoleDefaultPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, List<PermissionInfo> permissions, string[] appNames, string transactionName, AuditMessageCtx auditMessageCtx, bool isInsertDomainOperation)
        {
            // The statistics scope opens under the caller's transaction name, before any owned
            // transaction is started below.
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "UpdateRoleDefaultPermissions", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateRoleDefaultPermissions");

                // This method derives missing appNames, reads the old values, runs the audit plus
                // the provider update in a transaction, and then invalidates caches and signals a
                // domain change.
                try
                {
                    //---- Define the appNames if not defined 
                    if (appNames == null || appNames.Length == 0)
                        appNames = permissions.Select((x) => x.AppName).Distinct().ToArray();

                    //----
                    List<PermissionInfo> oldPermissions = null;

                    // The current defaults are read only for an existing domain. They become the
                    // "old" side of the audit record, and for a domain insert that side is null.
                    // The read is cached and filtered by the appNames resolved just above.
                    if (!isInsertDomainOperation)
                        oldPermissions = await GetRoleDefaultPermissionsAsync(domainGuid, role, appNames, transactionName, auditMessageCtx);

                    //----
                    bool isTransactionSet = IsTransactionSet(transactionName);

                    // This follows the same ownership rule as the log cleanup: a GUID-named
                    // transaction is created only when the caller has none, and it is committed or
                    // rolled back only here.
                    if (!isTransactionSet)
                    {
                        // The name is "UpdateRoleDefaultPermissionsAsync_" plus a new GUID.
                        transactionName = $"{ nameof(UpdateRoleDefaultPermissionsAsync) }_{Guid.NewGuid().ToString()}";
                        StartTransaction(transactionName);
                    }

                    // Any failure from the audit insert through the cache invalidation rolls back
                    // an owned transaction.
                    try
                    {
                        // The audit message is written before the provider update, inside the same
                        // transaction, and carries the old and new permission lists. A null
                        // domainGuid is shown as "SYSTEM". Example: appNames derived from
                        // permissions for apps X, Y and X give "for Apps X,Y".
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Update role default permission: {(domainGuid != null ? domainGuid.ToString() : "SYSTEM")} for Apps {string.Join(",", appNames)}", transactionName, null, null, oldPermissions, permissions);
                        // When appNames was empty on entry, it now holds the distinct AppName
                        // values of permissions, so an empty permissions list yields an empty
                        // array here.
                        await StoreProvider.GetProvider().GetStore().UpdateRoleDefaultPermissionsAsync(domainGuid, role, permissions, appNames, transactionName, auditMessageCtx);

                        // Cache and change handling apply only to domain roles, because system
                        // roles are never cached.
                        if (domainGuid != null)
                        {
                            //---- Remove from cache
                            Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> cacheKey = new Tuple<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>(domainGuid.Value, role);
                            // Dropping the (domain, role) entry makes the next
                            // GetRoleDefaultPermissionsAsync call reload the list from the
                            // provider. The transaction name is passed along with the key.
                            m_DomainRoleDefaultPermissionCache.ClearCachedItem(cacheKey, transactionName);

                            //---- Reset all cached
                            if (!isInsertDomainOperation)
                            {
                                // For an existing domain, the user and group caches are reset
                                // entirely. For a domain insert they are left alone.
                                m_UserCache.ResetCache(transactionName);
                                m_GroupCache.ResetCache(transactionName);
                            }

                            //----
                            ChangeController.Instance.DomainChanged(domainGuid.Value, RALROVO.Domain2.Store.Changes.ChangeController.ChangeRegisterType.All);
                        }

                        // The commit happens after the audit, the update, the cache invalidation
                        // and the change notification have all succeeded.
                        if (!isTransactionSet)
                            CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // Only an owned transaction is rolled back here. The cache clears and the
                        // change notification already issued are not undone by the rollback.
                        if (!isTransactionSet)
                            RollbackTransaction(transactionName);
                        // The exception is rethrown unchanged for the outer catch blocks.
                        throw;
                    }
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateRoleDefaultPermissions");
                }
            }
        }

        /// <summary>
        /// Method is getting default limit permissions for given domain and role from Database
        /// </summary>
        public async Task<List<PermissionInfo>> GetRoleLimitPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, string[] appNames, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // A statistics scope is opened for the read.
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "GetRoleLimitPermissions", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetRoleLimitPermissions");

                // This uses the same exception and timing wrapper as the other store methods.
                try
                {
                    // The limit permissions go straight to the provider with appNames; unlike
                    // default permissions, nothing is cached for either domain or system roles.
                    return await StoreProvider.GetProvider().GetStore().GetRoleLimitPermissionsAsync(domainGuid, role, appNames, transactionName, auditMessageCtx);
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetRoleLimitPermissions");
                }
            }
        }

        /// <summary>
        /// Method is setting/updating default limit permissions  for given domain and role to Database
        /// </summary>
        public async Task UpdateRoleLimitPermissionsAsync(Guid? domainGuid, DomainInfoRole.DomainInfoRoleKeys_Role role, List<PermissionInfo> permissions, string[] appNames, string transactionName, AuditMessageCtx auditMessageCtx, bool isInsertDomainOperation)
        {
            // The statistics scope opens under the caller's transaction name.
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "UpdateRoleLimitPermissions", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateRoleLimitPermissions");

                // This mirrors UpdateRoleDefaultPermissionsAsync, except that no cache is
                // involved, so only a domain change is signalled afterwards.
                try
                {
                    //---- Define the appNames if not defined 
                    if (appNames == null || appNames.Length == 0)
                        appNames = permissions.Select((x) => x.AppName).Distinct().ToArray();

                    //----
                    List<PermissionInfo> origPermissions = null;

                    // The current limit permissions are read only for an existing domain. They
                    // become the original side of the audit record.
                    if (!isInsertDomainOperation)
                        origPermissions = await GetRoleLimitPermissionsAsync(domainGuid, role, appNames, transactionName, auditMessageCtx);

                    //----
                    bool isTransactionSet = IsTransactionSet(transactionName);

                    // The transaction ownership rule here is the same as in the other write
                    // methods.
                    if (!isTransactionSet)
                    {
                        transactionName = $"{ nameof(UpdateRoleLimitPermissionsAsync) }_{Guid.NewGuid().ToString()}";
                        StartTransaction(transactionName);
                    }

                    try
                    {
                        // The audit entry goes in first, inside the transaction, and holds the
                        // original and the new lists. A null domainGuid is written as "SYSTEM".
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Update role limit permission: {(domainGuid != null ? domainGuid.ToString() : "SYSTEM")} for Apps {string.Join(",", appNames)}", transactionName, null, null, origPermissions, permissions);
                        // The provider stores the limits for the role and the resolved appNames.
                        await StoreProvider.GetProvider().GetStore().UpdateRoleLimitPermissionsAsync(domainGuid, role, permissions, appNames, transactionName, auditMessageCtx);

                        // A domain change is signalled only for domain roles. It happens before
                        // the commit, so a later commit failure still leaves the notification
                        // issued.
                        if (domainGuid != null)
                            ChangeController.Instance.DomainChanged(domainGuid.Value, RALROVO.Domain2.Store.Changes.ChangeController.ChangeRegisterType.All);

                        // Only a transaction opened by this method is committed here.
                        if (!isTransactionSet)
                            CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // A failure rolls back only an owned transaction, and the exception is
                        // then rethrown.
                        if (!isTransactionSet)
                            RollbackTransaction(transactionName);
                        throw;
                    }
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateRoleLimitPermissions");
                }
            }
        }

        /// <summary>
        /// Method for try to ping a DB
        /// </summary>
        public async Task<bool> PingAsync()
        {
            // No transaction name or audit context is available here, so the statistics scope
            // receives nulls. No TimePerformanceVer2 timing is done.
            using (var storeStatOper = new StoreStatisticsOperator(null, "Ping", null))
            {
                // The result stays false unless the provider ping completes.
                bool retVal = false;

                // Unlike the other methods, this one never throws: every exception is logged and
                // reported as false.
                try
                {
                    // Any exception thrown by the provider ping skips the assignment below.
                    await StoreProvider.GetProvider().GetStore().PingAsync();
                    retVal = true;
                }
                catch (DomainException ex)
                {
                    // DomainException and other exceptions are logged the same way.
                    m_Logger.LogError(ex, "Ping error");
                }
                catch (Exception ex)
                {
                    m_Logger.LogError(ex, "Ping error");
                }

                // The method returns true only when the provider ping completed without an
                // exception.
                return retVal;
            }
        }

        /// <summary>
        /// Method to receive registration link information
        /// </summary>
        public async Task<RegistrationLink> GetRegistrationLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // A statistics scope is opened for the read.
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "GetRegistrationLink", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetRegistrationLink");

                // This uses the same exception and timing wrapper as the other store methods.
                try
                {
                    // Before each lookup, the provider's DeleteAllInvalidRegistrationLinksAsync
                    // runs under the same transaction name, so a link removed by that purge is not
                    // returned.
                    await StoreProvider.GetProvider().GetStore().DeleteAllInvalidRegistrationLinksAsync(transactionName, auditMessageCtx);
                    // The result comes from the provider, looked up by code.
                    return await StoreProvider.GetProvider().GetStore().GetRegistrationLinkAsync(code, transactionName, auditMessageCtx);
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetRegistrationLink");
                }
            }
        }

        /// <summary>
        /// Method to insert registration link information
        /// </summary>
        public async Task InsertRegistrationLinkAsync(RegistrationLink resetLink, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The statistics scope opens under the caller's transaction name.
            using (var storeStatOper = new StoreStatisticsOperator(transactionName, "InsertRegistrationLink", auditMessageCtx))
            {
                //----
                RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertRegistrationLink");

                // Duplicate codes are rejected before any owned transaction is opened.
                try
                {
                    // The lookup also runs the invalid-link purge first, so only a link that
                    // survives the purge counts as existing. A match raises a DomainException of
                    // type UNKNOWN_ERROR.
                    if (await GetRegistrationLinkAsync(resetLink.Code, transactionName, auditMessageCtx) != null)
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "This link already exists");

                    //----
                    bool isTransactionSet = IsTransactionSet(transactionName);

                    // The transaction ownership rule here is the same as in the other write
                    // methods.
                    if (!isTransactionSet)
                    {
                        transactionName = $"{ nameof(InsertRegistrationLinkAsync) }_{Guid.NewGuid().ToString()}";
                        StartTransaction(transactionName);
                    }

                    try
                    {
                        // The audit entry is written before the provider insert, inside the same
                        // transaction, and carries the new link. The message uses resetLink.User.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Reset link for user {resetLink.User.ToString()} inserted", transactionName, null, resetLink);
                        await StoreProvider.GetProvider().GetStore().InsertRegistrationLinkAsync(resetLink, transactionName, auditMessageCtx);

                        // Only a transaction opened by this method is committed; a failure rolls
                        // it back and rethrows.
                        if (!isTransactionSet)
                            CommitTransaction(transactionName);
                    }
                    catch
                    {
                        if (!isTransactionSet)
                            RollbackTransaction(transactionName);
                        throw;
                    }
                }
                catch (DomainException ex) { throw ex; }
                catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
                finally
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertRegistrationLink");
                }
            }
        }

        /// <summary>
        /// Method to removed registration link information
        /// </summary>
        public async Task DeleteRegistrationLinkAsync(string code, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // This method reverses the usual order: the owned transaction is opened first, and the
            // statistics scope and timing then use the resulting transactionName.
            try
            {
                //----
                bool isTransactionSet = IsTransactionSet(transactionName);

                // The name is "DeleteRegistrationLinkAsync_" plus a new GUID when the caller has
                // no active transaction.
                if (!isTransactionSet)
                {
                    transactionName = $"{ nameof(DeleteRegistrationLinkAsync) }_{Guid.NewGuid().ToString()}";
                    StartTransaction(transactionName);
                }

                //----
                using (var storeStatOper = new StoreStatisticsOperator(transactionName, "DeleteRegistrationLink", auditMessageCtx))
                {
                    //----
                    RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteRegistrationLink");

                    try
                    {
                        // The link is read, which runs the invalid-link purge first, before it is
                        // deleted. That way the audit record carries the row being removed.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Reset link deleted", transactionName, await GetRegistrationLinkAsync(code, transactionName, auditMessageCtx));
                        await StoreProvider.GetProvider().GetStore().DeleteRegistrationLinkAsync(code, transactionName, auditMessageCtx);

                        // The commit happens only for an owned transaction, after both the audit
                        // insert and the provider delete.
                        if (!isTransactionSet)
                            CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // A failure rolls back only an owned transaction. The exception is then
                        // rethrown and, outside the statistics scope, passed through or wrapped as
                        // UNKNOWN_ERROR.
                        if (!isTransactionSet)
                            RollbackTransaction(transactionName);
                        throw;
                    }
                    finally
                    {
                        //----
                        RALROVO.Domain2.Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteRegistrationLink");
                    }
                }
            }
            catch (DomainException ex) { throw ex; }
            catch (Exception ex) { throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex); }
        }
        #endregion Public methods
    }
}

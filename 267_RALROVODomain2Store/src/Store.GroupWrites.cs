/*
 * Implements the group write operations of the store: updating group details, stamping a group's
 * last-update fields (immediately or later), changing a group's role in a domain, inserting a
 * group, nesting one group under another, and moving a group to another domain. Each public method
 * wraps its work in a StoreStatisticsOperator and a TimePerformanceVer2 Start/Stop pair. Each
 * passes DomainException through and wraps any other exception as STORE_ERROR. Most take a
 * per-group lock from m_GroupItemLock and check rules through StoreRules. Several open their own
 * transaction when the caller has none. Persistence goes to
 * StoreProvider.GetProvider().GetStore(), then audit, cache and ChangeController updates follow.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.Cache.Lock;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Store.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.DataModel.DomainLimitation;
using static RALROVO.Domain2.Shared.DataModel.GroupInfo;
using static RALROVO.Domain2.Shared.DataModel.GroupDetail;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        #region Update

        /// <summary>
        /// Validates, locks the group, writes an audit entry, delegates the write to the provider
        /// store, reprocesses the group tree, and then clears caches; the audit and the write share
        /// one transaction.
        /// </summary>
        public async Task UpdateGroupInfoAsync(GroupInfo groupInfo, List<GroupDetailKeys> keysToUpdate, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            {
                using (new StoreStatisticsOperator(transactionName, "UpdateGroupInfo", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateGroupInfo");
                    try
                    {
                        // The Guid is needed both for the item lock and for reading the stored
                        // group, so the check runs before any other work.
                        if (!groupInfo.Guid.HasValue)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "Guid can't be null on UPDATE");

                        // A non-empty keysToUpdate always proceeds. With no keys, the call
                        // continues only if there are permission diffs or a DomainInfoRole with a
                        // Role value; for example, null keys, an empty PermissionInfo_Diff and a
                        // null DomainInfoRole return at once without locking or auditing.
                        if (keysToUpdate != null && keysToUpdate.Count > 0)
                        {
                        }
                        else if ((groupInfo.PermissionInfo_Diff == null || groupInfo.PermissionInfo_Diff.Count == 0) && (groupInfo.DomainInfoRole == null || !groupInfo.DomainInfoRole.Role.HasValue))
                        {
                            //nothing to do, return
                            return;
                        }

                        // The lock is keyed on the group Guid and the transaction name, which
                        // serializes concurrent writes to the same group until the using block
                        // ends, including the cache clearing after commit.
                        using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, groupInfo.Guid.Value, transactionName))
                        {

                            //name letters and unique check
                            if (keysToUpdate != null && keysToUpdate.Contains(GroupDetailKeys.Name))
                            {
                                // Name validation runs only when Name is among the keys to update;
                                // other key sets skip both the letters and the uniqueness checks.
                                StoreRules.CheckGroupNameLetters(groupInfo);
                                // Passes true here, whereas InsertGroupAsync passes false for the
                                // same check.
                                await StoreRules.CheckGroupNameUniqueness(groupInfo, true, transactionName, auditMessageCtx);
                            }

                            // Recorded before the write, so that afterwards it can decide whether
                            // the whole user cache must be reset.
                            bool permissionChanged = false;
                            if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
                            {
                                permissionChanged = true;
                            }

                            // When the caller supplies no active transaction, a uniquely named one
                            // is created and used for every later call in this method; only that
                            // self-created transaction is committed or rolled back here.
                            var isTransactionSet = IsTransactionSet(transactionName);
                            if (!isTransactionSet)
                            {
                                transactionName = "UpdateGroupInfoAsync_" + Guid.NewGuid().ToString();
                                StartTransaction(transactionName, false);
                            }

                            try
                            {
                                //Audit message
                                var change = groupInfo.Copy(false, false, false);
                                // Reads the stored group before the provider update so that the
                                // audit entry holds the state before the change; indexing [0]
                                // assumes the lookup returns at least one group, and a failure
                                // here rolls back and surfaces as STORE_ERROR.
                                var currentUser = (await GetGroupInfoAsync(null, groupInfo.Guid.Value, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx))[0];
                                await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Group updated", transactionName, null, change, new GroupInfo[] { currentUser }, null);

                                // Passes the original groupInfo and keysToUpdate through
                                // unchanged; the audit copy made above is not what gets stored.
                                await StoreProvider.GetProvider().GetStore().UpdateGroupInfoAsync(groupInfo, keysToUpdate, transactionName, auditMessageCtx);

                                // Runs inside the same transaction as the write, so a failure
                                // while processing the tree also rolls back the update when this
                                // method owns the transaction.
                                await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);

                                if (!isTransactionSet)
                                    CommitTransaction(transactionName);
                            }
                            catch (Exception)
                            {
                                // An outer caller's transaction is left for the caller to roll
                                // back; the exception is rethrown either way.
                                if (!isTransactionSet) RollbackTransaction(transactionName);
                                throw;
                            }

                            //clear cache
                            if (permissionChanged)
                            {
                                // Cache clearing happens after the commit and still under the
                                // group lock. Permission changes reset the whole user cache, while
                                // the group cache drops only this group's entry.
                                m_UserCache.ResetCache(transactionName);
                            }
                            m_GroupCache.ClearCachedItem(groupInfo.Guid.Value, transactionName);

                        }
                    }
                    catch (DomainException e)
                    {
                        // DomainExceptions pass out without further wrapping, so callers see their
                        // original type and message.
                        throw e;
                    }
                    catch (Exception e)
                    {
                        // Any other failure, such as a null reference on groupInfo, reaches
                        // callers as a STORE_ERROR DomainException.
                        throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                    }
                    finally
                    {
                        // Runs on every exit path, including the early return for an empty update,
                        // so every Start has a matching Stop.
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateGroupInfo");
                    }
                }
            }
        }
        /// <summary>
        /// Writes only the LastUpdate and LastUpdater detail fields of a group. It calls the
        /// provider store directly, so there is no lock, no name check, no audit, no cache clearing
        /// and no transaction of its own.
        /// </summary>
        public async Task UpdateGroupLastUpdateAsync(Guid authUserGuid, Guid groupGuid, DateTime lastUpdate, string transactionName, AuditMessageCtx auditMessageCtx, bool doItLazily)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateGroupLastUpdate", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateGroupLastUpdate");
                try
                {

                    // The record carries the current UTC time and authUserGuid, and the key list
                    // below limits the provider update to exactly those two fields.
                    GroupInfo dataToUpdate = new GroupInfo()
                    {
                        Guid = groupGuid,
                        GroupDetail = new GroupDetail()
                        {
                            Guid = groupGuid,
                            LastUpdate = DateTime.UtcNow,
                            LastUpdater = authUserGuid
                        }
                    };
                    List<GroupDetailKeys> keysToUpdate = new List<GroupDetailKeys>()
                    {
                        GroupDetailKeys.LastUpdate,
                        GroupDetailKeys.LastUpdater
                    };

                    // With doItLazily false the write completes before this method returns.
                    // Otherwise the work is queued on LazyOperationManager and the method returns
                    // at once, so errors from the queued write never reach this method's catch
                    // blocks.
                    if (!doItLazily)
                        await StoreProvider.GetProvider().GetStore().UpdateGroupInfoAsync(dataToUpdate, keysToUpdate, transactionName, auditMessageCtx);
                    else
                        LazyOperationManager.AddAction((lazyTransactionName) =>
                        {
                            // The queued action gets its own copy of the audit context and the
                            // transaction name supplied by LazyOperationManager rather than the
                            // caller's, since it runs after this call has finished.
                            var lazyAuditMessageCtx = LazyOperationManager.CreateCustomCopyOfAuditMessageCtxForLazyOper(auditMessageCtx);
                            try
                            {
                                // The action delegate is synchronous, so it blocks on the provider
                                // task until the update finishes.
                                StoreProvider.GetProvider().GetStore().UpdateGroupInfoAsync(dataToUpdate, keysToUpdate, lazyTransactionName, lazyAuditMessageCtx).Wait();
                            }
                            finally
                            {
                                // Closes the timing for the copied context's diagnostic id whether
                                // or not the lazy update succeeded.
                                TimePerformanceVer2.GetInstance.StopWholeParent(lazyAuditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, () => string.Empty);
                            }
                        }, true);
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.UpdateGroupLastUpdate");
                }
            }
        }

        /// <summary>
        /// Sets the group's role in the given domain and audits the old and new role. Unlike the
        /// insert and update paths, it opens no transaction of its own and runs under whatever
        /// transactionName the caller passes.
        /// </summary>
        public async Task ChangeGroupDomainRoleAsync(GroupInfo groupInfo, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {

            {
                using (new StoreStatisticsOperator(transactionName, "ChangeGroupDomainRole", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.ChangeGroupDomainRole");
                    try
                    {

                        // Requires a domain Guid and a new role on domainInfoRole, and a Guid and
                        // a current role on groupInfo. A null domainInfoRole or groupInfo instead
                        // fails with a null reference, which is wrapped as STORE_ERROR.
                        if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue || !domainInfoRole.Role.HasValue ||
                            groupInfo.Guid == null || !groupInfo.Guid.HasValue || groupInfo.DomainInfoRole == null || !groupInfo.DomainInfoRole.Role.HasValue)
                            throw new DomainException(DomainExceptionType.STORE_ERROR, "domainInfoRole and groupInfo can't be null on UPDATE");

                        using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, groupInfo.Guid.Value, transactionName))
                        {
                            // The old role defaults to the group's role in its owning domain and
                            // is replaced only when the target domain differs from
                            // OwnerContext_Domain.
                            var oldValue = groupInfo.DomainInfoRole.Role.Value;
                            if (groupInfo.OwnerContext_Domain != domainInfoRole.DomainInfo.Guid)
                            {
                                // For a domain other than the owner, the old role comes from the
                                // group's external domain entries matched on OwnerContext_Domain.
                                // Having no entry means the role can only be changed, not created,
                                // here, so NO_DATA_FOUND is thrown.
                                var domainRole = (await GetGroupExternalDomainsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx)).FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid);
                                if (domainRole == null)
                                    throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "Group hasn't role in this domain yet");

                                oldValue = domainRole.Role.Value;
                            }

                            //Audit message
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("Group {3} role in domain {0} changed: {1} => {2}", domainInfoRole.DomainInfo.Guid.ToString(), oldValue, domainInfoRole.Role, groupInfo.Guid.ToString()), transactionName);

                            // The audit text above fills its placeholders out of order, producing
                            // for group G in domain D "Group G role in domain D changed: Old =>
                            // New". It is written before the provider change, so it shares the
                            // caller's transaction with it.
                            await StoreProvider.GetProvider().GetStore().ChangeGroupDomainRoleAsync(groupInfo, domainInfoRole, transactionName, auditMessageCtx);

                            //clear cache
                            m_GroupCache.ResetCache(transactionName);
                            // Both caches are reset completely rather than per item, because a
                            // role change can affect what cached users and groups see.
                            m_UserCache.ResetCache(transactionName);

                            // Runs after the cache reset so that processing the tree does not read
                            // stale cached entries.
                            await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);
                        }
                    }
                    catch (DomainException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.ChangeGroupDomainRole");
                    }
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Validates the new group, checks the domain's group limit, and stores the group in a
        /// transaction. It audits with the new Guid, notifies the owning domain and returns the
        /// Guid from the provider.
        /// </summary>
        public async Task<Guid> InsertGroupAsync(GroupInfo groupInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "InsertGroup", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertGroup");
                try
                {
                    // No item lock is taken here because the group has no Guid until the provider
                    // creates it.
                    StoreRules.CheckGroupNameLetters(groupInfo);
                    await StoreRules.CheckGroupNameUniqueness(groupInfo, false, transactionName, auditMessageCtx);

                    // Fails only when both domain sources are missing. A DomainInfo Guid or a
                    // non-empty OwnerContext_Domain is enough on its own; a null DomainInfoRole
                    // throws a null reference that becomes STORE_ERROR.
                    if ((groupInfo.DomainInfoRole.DomainInfo == null || !groupInfo.DomainInfoRole.DomainInfo.Guid.HasValue) && groupInfo.OwnerContext_Domain == Guid.Empty)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Store error: Domain not found");
                    if (!groupInfo.DomainInfoRole.Role.HasValue)
                        throw new DomainException(DomainExceptionType.STORE_ERROR, "Store error: Role in domain not found");

                    //check limitations
                    await StoreRules.CheckDomainLimits(groupInfo.OwnerContext_Domain, DomainLimitationsKeys_Key.Groups, transactionName, auditMessageCtx);

                    // All validation above runs before any transaction exists, so a rejected
                    // insert never opens or rolls back a transaction.
                    var isTransactionSet = IsTransactionSet(transactionName);
                    if (!isTransactionSet)
                    {
                        transactionName = "InsertGroupAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }

                    try
                    {
                        // The audit entry follows the insert because its message needs the
                        // generated Guid.
                        Guid groupGuid = await StoreProvider.GetProvider().GetStore().InsertGroupAsync(groupInfo, transactionName, auditMessageCtx);

                        //Audit message
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "Group inserted: " + groupGuid.ToString(), transactionName, null, groupInfo);

                        //clear cache
                        ChangeController.Instance.DomainChanged(groupInfo.OwnerContext_Domain);

                        // Commit happens only after the audit and the domain notification have
                        // succeeded, so a failing audit undoes the insert when this method owns
                        // the transaction.
                        if (!isTransactionSet)
                            CommitTransaction(transactionName);

                        return groupGuid;
                    }
                    catch (Exception)
                    {
                        // The catch also covers the return path, so any failure after the insert
                        // rolls back a self-started transaction before rethrowing.
                        if (!isTransactionSet) RollbackTransaction(transactionName);
                        throw;
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.InsertGroup");
                }
            }
        }

        /// <summary>
        /// Makes group a member of parentGroup, unless it already is or the link would form a
        /// cycle, then resets caches and reprocesses the child group's tree.
        /// </summary>
        public async Task AssignGroupToGroupAsync(Guid group, Guid parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Assigning a group to itself returns silently, before statistics, timing or locking
            // start.
            if (group == parentGroup)
                return;

            using (new StoreStatisticsOperator(transactionName, "AssignGroupToGroup", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.AssignGroupToGroup");
                try
                {
                    // Only the child group is locked; parentGroup is not locked while the
                    // membership and cycle checks run.
                    using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, group, transactionName))
                    {
                        // When the membership check already returns true, the whole block is
                        // skipped: no transaction, audit, cache reset or tree processing happens.
                        if (!await StoreRules.CheckGroupInGroup(group, parentGroup, transactionName, auditMessageCtx))
                        {

                            //check circular references
                            if (await StoreRules.CheckCircularReferencesInGroup(group, parentGroup, transactionName, auditMessageCtx))
                                throw new DomainException(DomainExceptionType.STORE_ERROR, $"One or more groups have circular reference. Group={group.ToString()}, parentGroup={parentGroup.ToString()}");

                            // The transaction is opened only after both rule checks pass, so
                            // rejected assignments leave no transaction behind.
                            var isTransactionSet = IsTransactionSet(transactionName);
                            if (!isTransactionSet)
                            {
                                transactionName = "AssignGroupToGroupAsync_" + Guid.NewGuid().ToString();
                                StartTransaction(transactionName, false);
                            }

                            try
                            {
                                //assign
                                await StoreProvider.GetProvider().GetStore().AssignGroupToGroupAsync(group, parentGroup, transactionName, auditMessageCtx);

                                //Audit message
                                await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("Group {0} assigned to {1}", group, parentGroup), transactionName);

                                //clear cache
                                m_GroupCache.ResetCache(transactionName);
                                // Both caches are reset inside the transaction, before the commit,
                                // and the tree is then processed starting from the child group.
                                m_UserCache.ResetCache(transactionName);

                                //there was some changes
                                await ChangeController.Instance.GroupChanged_ProcessWholeTree(group, transactionName, auditMessageCtx);

                                if (!isTransactionSet)
                                    CommitTransaction(transactionName);
                            }
                            catch (Exception)
                            {
                                if (!isTransactionSet) RollbackTransaction(transactionName);
                                throw;
                            }
                        }
                    }
                }
                catch (DomainException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.STORE_ERROR, e);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.AssignGroupToGroup");
                }
            }
        }

        /// <summary>
        /// Moves a group to a new owning domain after checking the new domain's group limit and the
        /// name's uniqueness there. It passes the permission and old-domain membership flags to the
        /// provider, then resets caches and notifies both domains and the group tree.
        /// </summary>
        public async Task MoveGroupToAnotherDomainAsync(GroupInfo groupInfo, Guid newDomainGuid, bool moveGroupPermissions, bool removeGroupFromOldDomainGroups, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // Requires a group Guid, both domain Guids and a non-empty GroupDetail.Name,
                // because the uniqueness check below uses the name against the new domain.
                if (!groupInfo.Guid.HasValue || groupInfo.OwnerContext_Domain == Guid.Empty || newDomainGuid == Guid.Empty || groupInfo.GroupDetail == null || string.IsNullOrEmpty(groupInfo.GroupDetail.Name))
                    throw new DomainException(DomainExceptionType.STORE_ERROR, "Group, domain guid and GroupDetail.Name can't be empty on MOVING to another domain");
                // Moving to the domain the group already belongs to is rejected rather than
                // treated as a no-op.
                if (groupInfo.OwnerContext_Domain == newDomainGuid)
                    throw new DomainException(DomainExceptionType.STORE_ERROR, "Old and new domain are the same");

                // Unlike the other methods, validation and locking happen before statistics and
                // timing start, so rejected calls are not measured.
                using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, groupInfo.Guid.Value, transactionName))
                {
                    // The limit check runs before a transaction is opened, so a full target domain
                    // fails without starting one.
                    await StoreRules.CheckDomainLimits(newDomainGuid, DomainLimitationsKeys_Key.Groups, transactionName, auditMessageCtx);

                    var isTransactionSet = IsTransactionSet(transactionName);
                    if (!isTransactionSet)
                    {
                        transactionName = "MoveGroupToAnotherDomainAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }
                    // Statistics are created after any self-generated transaction name is
                    // assigned, so they record the name actually in use.
                    using (new StoreStatisticsOperator(transactionName, "MoveGroupToAnotherDomain", auditMessageCtx))
                    {
                        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MoveGroupToAnotherDomain");
                        try
                        {
                            // This overload takes the name, the target domain and the group's own
                            // Guid explicitly, since the name must be checked against the new
                            // domain rather than the group's current one.
                            await StoreRules.CheckGroupNameUniqueness(groupInfo.GroupDetail.Name, newDomainGuid, true, groupInfo.Guid.Value, transactionName, auditMessageCtx);

                            //Audit message
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, string.Format("Group moved to another domain: {0} => {1}", groupInfo.OwnerContext_Domain, newDomainGuid), transactionName);

                            // The audit entry is written before the provider move so that it falls
                            // inside the same transaction.
                            await StoreProvider.GetProvider().GetStore().MoveGroupToAnotherDomainAsync(groupInfo, newDomainGuid, moveGroupPermissions, removeGroupFromOldDomainGroups, transactionName, auditMessageCtx);

                            //clear cache
                            m_UserCache.ResetCache(transactionName);
                            m_GroupCache.ResetCache(transactionName);

                            // Both the old and the new domain are notified, because the group
                            // leaves one and joins the other.
                            ChangeController.Instance.DomainChanged(groupInfo.OwnerContext_Domain);
                            ChangeController.Instance.DomainChanged(newDomainGuid);
                            await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);

                            if (!isTransactionSet)
                                CommitTransaction(transactionName);
                        }
                        catch (Exception)
                        {
                            if (!isTransactionSet) RollbackTransaction(transactionName);
                            throw;
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.MoveGroupToAnotherDomain");
                        }
                    }
                }
            }
            catch (DomainException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Failures from validation, locking and the limit check, which happen outside the
                // inner try, are also wrapped here as STORE_ERROR unless they are already
                // DomainExceptions.
                throw new DomainException(DomainExceptionType.STORE_ERROR, e);
            }
        }
    }
}

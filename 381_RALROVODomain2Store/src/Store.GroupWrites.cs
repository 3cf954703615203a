/*
 * Group reads and writes for the store, each handed on to the provider's store from
 * StoreProvider.GetProvider().GetStore(), mostly inside a StoreStatisticsOperator scope.
 * DomainException passes through unchanged, and any other exception is wrapped as
 * DomainStoreError. Write methods validate input and run StoreRules checks (name letters and
 * uniqueness, domain limits, cycles) before writing. They then write an audit message and do the
 * store write in the caller's transaction or in one they start and own. After the write they
 * invalidate m_GroupCache, m_UserCache or m_UserGroupsCache and notify ChangeController, either
 * per domain or for the whole group tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared.Exception;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.GroupDetail;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Core.Base;
using RALROVO.Domain2.Store.LazyOperations;
using RALROVO.Domain2.Shared.DataModel.DomainLimitation;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Changes;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Gets ALL groups in group including subnodes (as a tree)
        /// </summary>
        /// <returns>
        /// List of groups and subgroups in group
        /// </returns>
        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupGroupsAsync(
            Guid groupGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The statistics scope is keyed by the caller's transaction name and an operation
            // label; the using block disposes it on normal return and on exception alike.
            using (new StoreStatisticsOperator(transactionName, "GetGroupGroups"))
            {
                try
                {
                    // The provider returns the whole subtree as (group Guid, nullable DateTime)
                    // tuples; nothing here filters or caches the result.
                    return await StoreProvider.GetProvider().GetStore().GetGroupGroupsAsync(groupGuid, transactionName);
                }
                catch (DomainException ex)
                {
                    // Domain errors raised by the provider keep their own type, so only the catch
                    // below turns other exception types into DomainStoreError.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

        /// <summary>
        /// Gets ALL parent groups of group
        /// </summary>
        public async Task<List<Tuple<Guid, DateTime?>>> GetGroupParentGroupsAsync(
            Guid groupGuid,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetGroupParentGroups"))
            {
                try
                {
                    // Same wrapping as GetGroupGroupsAsync, but walking upward to every ancestor
                    // group instead of the subtree.
                    return await StoreProvider.GetProvider().GetStore().GetGroupParentGroupsAsync(groupGuid, transactionName);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

        /// <summary>
        /// Updates group info and detail info
        /// </summary>
        /// <param name="groupInfo">Group with information to update</param>
        /// <param name="keysToUpdate">if NULL - all editable info will be updated, else - only specified keys</param>
        public async Task UpdateGroupInfoAsync(
            GroupInfo groupInfo,
            List<GroupDetailKeys> keysToUpdate,
            string transactionName, AuditMessageCtx auditMessageCtx
            )
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateGroupInfo"))
            {
                try
                {
                    // A Guid is required because the audit lookup, the whole-tree processing and
                    // the cache clearing all read groupInfo.Guid.Value.
                    if (!groupInfo.Guid.HasValue)
                    {
                        throw new DomainException(DomainExceptionType.DomainStoreError, "Guid can't be null on UPDATE");
                    }
                    //if NAME updation is required
                    if (keysToUpdate != null && keysToUpdate.Contains(GroupDetailKeys.Name))
                    {
                        // The name rules run only when keysToUpdate is non-null and lists Name;
                        // the letter check throws first, before the asynchronous uniqueness
                        // lookup.
                        StoreRules.CheckGroupNameLetters(groupInfo);
                        await StoreRules.CheckGroupNameUniqueness(groupInfo, transactionName, auditMessageCtx);
                    }
                    bool needToResetCache = false;
                    // A non-empty permission diff means user-level caches hold stale permissions;
                    // the flag is only recorded here and acted on after the write succeeds.
                    if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
                    {
                        needToResetCache = true;
                    }
                    //transaction setup
                    bool isTransactionSet = IsTransactionSet(transactionName);
                    // With no open transaction under the caller's name, a new one is started under
                    // a unique generated name and owned by this method: committed on success,
                    // rolled back on failure. A caller's transaction is never committed or rolled
                    // back here.
                    if (!isTransactionSet)
                    {
                        transactionName = "UpdateGroupInfoAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }
                    //try
                    try
                    {
                        // The prior state for the audit comes from GetGroupInfoAsync, called
                        // inside the same transaction before the store update runs, so it still
                        // holds the old values; swapping the order would make the audit record new
                        // values as old.
                        await
                        StoreRules.InsertAuditDataMessageAsync(
                            auditMessageCtx,
                             "Group updated",
                            transactionName
                            , null
                            , groupInfo
                            , await GetGroupInfoAsync(null, groupInfo.Guid, null, null, null, null, true, false, false, false, transactionName, auditMessageCtx),
                            null);
                        await StoreProvider.GetProvider().GetStore().UpdateGroupInfoAsync(groupInfo, keysToUpdate, transactionName);
                        // Whole-tree change processing runs inside the transaction, so with an
                        // owned transaction a failure here rolls back the update as well.
                        await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);
                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        // Only an owned transaction is rolled back; the bare throw passes the
                        // original exception on to the outer catch blocks.
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                    // This point is reached only when the inner try completed, so a failed update
                    // leaves the user caches untouched.
                    if (needToResetCache)
                    {
                        m_UserCache.ResetCache();
                        m_UserGroupsCache.ResetCache();
                    }
                    // The group's cache entry is dropped on every successful update, whatever keys
                    // were changed.
                    m_GroupCache.ClearCachedItem(groupInfo.Guid.Value);
                    return;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

        /// <summary>
        ///  Updates group last update
        /// </summary>
        public async Task UpdateGroupLastUpdateAsync(
            Guid authUserGuid,
            Guid groupGuid, DateTime lastUpdate,
            string transactionName, AuditMessageCtx auditMessageCtx,
            bool doItLazily
            )
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateGroupLastUpdate"))
            {
                try
                {
                    // Only the Guid and two detail fields are filled; the timestamp is
                    // DateTime.UtcNow read when this object is built, so a lazy write still stores
                    // the time of this call.
                    var dataToUpdate = new GroupInfo
                    {
                        Guid = groupGuid,
                        GroupDetail = new GroupDetail
                        {
                            Guid = groupGuid,
                            LastUpdate = DateTime.UtcNow,
                            LastUpdater = authUserGuid
                        }
                    };
                    // The key list limits the provider update to LastUpdate and LastUpdater,
                    // leaving the rest of the detail as stored.
                    var keysToUpdate = new List<GroupDetailKeys>(new[] { GroupDetailKeys.LastUpdate, GroupDetailKeys.LastUpdater });
                    // The direct path writes at once in the caller's transaction, with no audit
                    // message and no cache clearing.
                    if (!doItLazily)
                    {
                        await StoreProvider.GetProvider().GetStore().UpdateGroupInfoAsync(
                                    dataToUpdate,
                                    keysToUpdate, transactionName);
                    }
                    else
                    {
                        // The queued action gets its transaction name from LazyOperationManager
                        // and blocks on Wait; it captures dataToUpdate and keysToUpdate, and any
                        // exception it throws surfaces when it runs, not in the catch blocks of
                        // this method.
                        LazyOperationManager.AddAction((lazyTransactionName) =>
                            StoreProvider.GetProvider().GetStore().UpdateGroupInfoAsync(
                                    dataToUpdate,
                                    keysToUpdate, lazyTransactionName).Wait());
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

        /// <summary>
        /// Updates group domain role
        /// </summary>
        /// <param name="groupInfo">Changed group info</param>
        /// <param name="domainInfoRole">New role of group in DOMAIN</param>
        public async Task ChangeGroupDomainRoleAsync(
            GroupInfo groupInfo,
            DomainInfoRole domainInfoRole,
            string transactionName, AuditMessageCtx auditMessageCtx
            )
        {
            using (new StoreStatisticsOperator(transactionName, "ChangeGroupDomainRole"))
            {
                try
                {
                    // The new role needs a domain Guid and a role value, and the group needs a
                    // Guid and a current own role. Any gap throws before any lookup or write.
                    if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue
                        || !domainInfoRole.Role.HasValue
                        || groupInfo.Guid == null || groupInfo.DomainInfoRole == null
                        || !groupInfo.DomainInfoRole.Role.HasValue
                        )
                    {
                        throw new DomainException(DomainExceptionType.DomainStoreError, "domainInfoRole and groupInfo can't be null on UPDATE");
                    }
                    // The group's own role is the default old value; it is used only in the audit
                    // text.
                    DomainInfoRoleKeys_Role oldRole = groupInfo.DomainInfoRole.Role.Value;
                    // For a domain other than the owner, the old role comes from the
                    // external-domain list. Example: owner A, target B looks for the entry whose
                    // OwnerContext_Domain is B and throws DomainRoleNotFound when the group has
                    // none there.
                    if (groupInfo.OwnerContext_Domain != domainInfoRole.DomainInfo.Guid.Value)
                    {
                        DomainInfoRole currRole = (await GetGroupExternalDomainsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx))
                            .FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid);
                        if (currRole == null)
                        {
                            throw new DomainException(DomainExceptionType.DomainRoleNotFound, "Group hasn't role in this domain yet");
                        }
                        oldRole = currRole.Role.Value;
                    }
                    // Format placeholders are out of order: {3} is the group, {0} the domain, {1}
                    // the old role and {2} the new one.
                    await
                    StoreRules.InsertAuditDataMessageAsync(
                         auditMessageCtx,
                         string.Format("Group {3} role in domain {0} changed: {1} => {2}"
                                , domainInfoRole.DomainInfo.Guid.ToString(), oldRole, domainInfoRole.Role, groupInfo.Guid.ToString()),
                         transactionName);
                    // No transaction is started here, so the audit and the role change share only
                    // whatever transaction the caller passed in.
                    await StoreProvider.GetProvider().GetStore().ChangeGroupDomainRoleAsync(groupInfo, domainInfoRole, transactionName);
                    // The cache entry is cleared before tree processing, so that processing cannot
                    // read the old cached role.
                    m_GroupCache.ClearCachedItem(groupInfo.Guid.Value);
                    //Change changes 
                    await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

        /// <summary>
        /// Inserts new Group info in some domain
        /// </summary>
        /// <param name="groupInfo"></param>
        /// <returns>Guid of newly inserted group</returns>
        public async Task<Guid> InsertGroupAsync(GroupInfo groupInfo, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "InsertGroup"))
            {
                try
                {
                    // Name rules run first, ahead of the domain, role and limit checks and outside
                    // any transaction, so a rejected name writes nothing.
                    StoreRules.CheckGroupNameLetters(groupInfo);
                    await StoreRules.CheckGroupNameUniqueness(groupInfo, transactionName, auditMessageCtx);
                    // Either DomainInfoRole.DomainInfo.Guid or OwnerContext_Domain must name a
                    // domain; the error comes only when the first is missing and the second is
                    // Guid.Empty.
                    if (groupInfo.DomainInfoRole.DomainInfo == null || !groupInfo.DomainInfoRole.DomainInfo.Guid.HasValue)
                    {
                        if (groupInfo.OwnerContext_Domain == Guid.Empty)
                        {
                            throw new DomainException(DomainExceptionType.DomainStoreError, "Store error: Domain not found");
                        }
                    }
                    // A role in the domain is always required, whichever way the domain was given.
                    if (!groupInfo.DomainInfoRole.Role.HasValue)
                    {
                        throw new DomainException(DomainExceptionType.DomainStoreError, "Store error: Role in domain not found");
                    }
                    // The group-count limit is checked against OwnerContext_Domain before the
                    // transaction opens, so a full domain fails without starting one.
                    await StoreRules.CheckDomainLimits(groupInfo.OwnerContext_Domain, DomainLimitationsKeys_Key.DomainLimitationsKeys_GroupCount, transactionName, auditMessageCtx);
                    //transaction setup
                    bool isTransactionSet = IsTransactionSet(transactionName);
                    if (!isTransactionSet)
                    {
                        transactionName = "InsertGroupAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }
                    //try
                    try
                    {
                        // The provider assigns the new Guid, which the audit message and the
                        // return value then use.
                        Guid groupGuid = await StoreProvider.GetProvider().GetStore().InsertGroupAsync(groupInfo, transactionName);
                        await
                        StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx,
                             string.Format("Group inserted: {0}", groupGuid.ToString()),
                            transactionName
                            , null
                            , groupInfo);
                        //Notify about user tree changes
                        ChangeController.Instance.DomainChanged(groupInfo.OwnerContext_Domain);
                        // The domain notification above is raised before this commit, and before
                        // the rollback on a later failure.
                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                        // With an owned transaction the Guid is returned only after a successful
                        // commit.
                        return groupGuid;
                    }
                    catch
                    {
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

        public async Task AssignGroupToGroupAsync(Guid group, Guid parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Assigning a group to itself returns at once, with no statistics scope, no rule
            // checks and no audit.
            if (group == parentGroup)
            {
                return;
            }
            using (new StoreStatisticsOperator(transactionName, "AssignGroupToGroup"))
            {
                try
                {
                    // An existing membership makes the call a no-op with no audit, so repeated
                    // assignments are harmless.
                    if (await StoreRules.CheckGroupInGroup(group, parentGroup, transactionName, auditMessageCtx))
                    {
                        return;
                    }
                    // A detected cycle is rejected before any transaction is started.
                    if (await StoreRules.CheckCircularReferencesInGroup(group, parentGroup, transactionName, auditMessageCtx))
                    {
                        throw new DomainException(DomainExceptionType.DomainStoreError, string.Format("One or more groups have circular reference. Group={0}, parentGroup={1}", group.ToString(), parentGroup.ToString()));
                    }
                    //transaction setup
                    bool isTransactionSet = IsTransactionSet(transactionName);
                    if (!isTransactionSet)
                    {
                        transactionName = "AssignGroupToGroupAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }
                    //try
                    try
                    {
                        // Order inside the transaction: write the link, audit, reset caches, then
                        // process the child group's tree.
                        await StoreProvider.GetProvider().GetStore().AssignGroupToGroupAsync(group, parentGroup, transactionName);
                        await
                        StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx,
                             string.Format("Group {0} assigned to {1}", group, parentGroup),
                             transactionName);
                        // All three caches are reset fully rather than by item, and this happens
                        // before the commit, so a later rollback still finds them cleared.
                        m_GroupCache.ResetCache();
                        m_UserCache.ResetCache();
                        m_UserGroupsCache.ResetCache();
                        //Change changes 
                        await ChangeController.Instance.GroupChanged_ProcessWholeTree(group, transactionName, auditMessageCtx);
                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                    return;
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

        /// <summary>
        /// Moves group to another domain
        /// </summary>
        public async Task MoveGroupToAnotherDomainAsync(
            GroupInfo groupInfo, Guid newDomainGuid,
            bool moveGroupPermissions, bool removeGroupFromOldDomainGroups,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // Moving needs the group Guid, both domain Guids and a non-empty name, since the
                // name is re-checked for uniqueness in the destination.
                if (!groupInfo.Guid.HasValue ||
                    groupInfo.OwnerContext_Domain == Guid.Empty ||
                    newDomainGuid == Guid.Empty ||
                    groupInfo.GroupDetail == null ||
                    string.IsNullOrEmpty(groupInfo.GroupDetail.Name))
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, "Group, domain guid and GroupDetail.Name can't be empty on MOVING to another domain");
                }
                // A move to the current domain is rejected rather than treated as a no-op.
                if (groupInfo.OwnerContext_Domain == newDomainGuid)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, "Old and new domain are the same");
                }
                // The destination's group-count limit is checked before any transaction; the
                // source domain is not checked.
                await StoreRules.CheckDomainLimits(newDomainGuid, DomainLimitationsKeys_Key.DomainLimitationsKeys_GroupCount, transactionName, auditMessageCtx);
                //transaction setup
                bool isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    transactionName = "MoveGroupToAnotherDomainAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }
                // The statistics scope opens after transaction setup, so it records the generated
                // name when this method owns the transaction.
                using (new StoreStatisticsOperator(transactionName, "MoveGroupToAnotherDomain"))
                {
                    //try
                    try
                    {
                        // Uniqueness is checked against the destination domain by name, inside the
                        // transaction, so a clash rolls back an owned transaction.
                        await StoreRules.CheckGroupNameUniqueness(groupInfo.GroupDetail.Name, newDomainGuid, transactionName, auditMessageCtx);
                        //do it
                        await StoreRules.InsertAuditDataMessageAsync(
                                   auditMessageCtx,
                                    string.Format("Group moved to another domain: {0} => {1}", groupInfo.OwnerContext_Domain, newDomainGuid),
                                   transactionName);
                        // The two flags go to the provider unchanged; how permissions and
                        // old-domain membership are handled there is decided by the provider.
                        await StoreProvider.GetProvider().GetStore().MoveGroupToAnotherDomainAsync(groupInfo, newDomainGuid, moveGroupPermissions, removeGroupFromOldDomainGroups, transactionName);
                        m_UserCache.ResetCache();
                        m_UserGroupsCache.ResetCache();
                        m_GroupCache.ResetCache();
                        // Both source and destination domains are notified, since the group leaves
                        // one and joins the other.
                        ChangeController.Instance.DomainChanged(groupInfo.OwnerContext_Domain);
                        ChangeController.Instance.DomainChanged(newDomainGuid);
                        // Tree processing runs last, after caches are reset and both domains are
                        // notified, still inside the transaction.
                        await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);
                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                }
            }
            catch (DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new DomainException(DomainExceptionType.DomainStoreError, ex);
            }
        }

        /// <summary>
        /// Adds group to another domain
        /// </summary>
        public async Task AddGroupToDomainAsync(
            GroupInfo groupInfo,
            DomainInfoRole domainInfoRole,
            string transactionName, AuditMessageCtx auditMessageCtx
            )
        {
            using (new StoreStatisticsOperator(transactionName, "AddGroupToDomain"))
            {
                try
                {
                    if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue
                        || !domainInfoRole.Role.HasValue
                        || groupInfo.Guid == null || groupInfo.DomainInfoRole == null
                        || !groupInfo.DomainInfoRole.Role.HasValue
                        )
                    {
                        throw new DomainException(DomainExceptionType.DomainStoreError, "domainInfoRole and groupInfo can't be null on UPDATE");
                    }
                    // The group-count limit is checked both before and after the add. The check
                    // after the add, together with the external-group limit, sees the group as
                    // already counted. Without a caller transaction, the add runs in one started here.
                    await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitationsKeys_Key.DomainLimitationsKeys_GroupCount, transactionName, auditMessageCtx);
                    // The duplicate check covers the group's own role plus every external role.
                    // Example: with an own role in A and an external role in B, adding B throws,
                    // while adding C proceeds.
                    List<DomainInfoRole> existingRoles = new List<DomainInfoRole>();
                    existingRoles.Add(groupInfo.DomainInfoRole);
                    existingRoles.AddRange(await GetGroupExternalDomainsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx));
                    if (existingRoles.FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid) != null)
                    {
                        throw new DomainException(DomainExceptionType.DomainStoreError, "this group already have an role in this domain");
                    }
                    // The limits are re-checked after the add. If one fails, the added role is
                    // undone by rolling back the transaction.
                    //transaction setup
                    bool isTransactionSet = IsTransactionSet(transactionName);
                    if (!isTransactionSet)
                    {
                        transactionName = "AddGroupToDomainAsync_" + Guid.NewGuid().ToString();
                        StartTransaction(transactionName, false);
                    }
                    try
                    {
                        // The add runs before the later limit checks, so those checks count the
                        // new role.
                        await StoreProvider.GetProvider().GetStore().AddGroupToDomainAsync(groupInfo, domainInfoRole, transactionName);
                        //Check limits - after add
                        await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitationsKeys_Key.DomainLimitationsKeys_GroupCount, transactionName, auditMessageCtx);
                        // The external-groups limit is checked only here, after the add.
                        await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitationsKeys_Key.DomainLimitationsKeys_ExternalGroupsInDomain, transactionName, auditMessageCtx);
                        await
                        StoreRules.InsertAuditDataMessageAsync(
                             auditMessageCtx,
                             string.Format("Group {2} role in domain {0} added: {1}"
                                    , domainInfoRole.DomainInfo.Guid.ToString(), domainInfoRole.Role, groupInfo.Guid.ToString()),
                             transactionName);

                        // Only this group's cache entry is cleared; user caches are left as they
                        // are.
                        m_GroupCache.ClearCachedItem(groupInfo.Guid.Value);
                        //Notify about user tree changes
                        ChangeController.Instance.DomainChanged(domainInfoRole.DomainInfo.Guid.Value);
                        //Change changes 
                        await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);
                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.DomainStoreError, ex);
                }
            }
        }

    }
}

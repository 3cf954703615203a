/*
 * Handles group deletion and removal, clearing group DIFF permissions, loading groups with
 * optional domain detail and parent or child trees, reading and writing role default and limit
 * permissions, and named transactions. Every data access goes to the store returned by
 * StoreProvider.GetProvider().GetStore(). Most mutating methods follow one sequence: join the
 * caller's named transaction or open one with a generated name, write an audit message through
 * StoreRules, call the provider, reset or trim the shared caches (m_UserCache, m_UserGroupsCache,
 * m_GroupCache, m_DomainRoleDefaultPermissionCache), and notify ChangeController. They commit or
 * roll back only a transaction they opened themselves. The public API methods pass DomainException
 * through and wrap any other exception as SystemError.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Log;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Cache.Overlay;
using RALROVO.Domain2.Store.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using static RALROVO.Domain2.Shared.DataModel.GroupDetail;
using static RALROVO.Domain2.Shared.DataModel.GroupInfo;
using static RALROVO.Domain2.Shared.DataModel.UserInfo;
using static RALROVO.Domain2.Shared.DataModelKeys;
using static RALROVO.Domain2.Shared.Exception.DomainException;
using static RALROVO.Domain2.Shared.Permissions.PermissionTree;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        #region private member
        /// <summary>
        /// Creates the user cache, its lock object, and the last-login and last-access maps keyed
        /// first by user Guid and then by AuthInfoKeys_Type. This must run before anything reads
        /// these fields. Calling it again replaces every one of them, so entries still waiting in
        /// m_UserAuthInfoLastLogin_ForDbUpdate are dropped.
        /// </summary>
        private void InitializeStoreUserCache()
        {
            m_UserCache = new UserCache();
            m_UserCacheLock = new Object();

            //still waiting for db commit; <AuthInfoKeys_Type; <LoginAccessAt, LastAccessAt>>
            m_UserAuthInfoLastLogin_ForDbUpdate = new Dictionary<Guid, Dictionary<AuthInfoKeys_Type, Tuple<DateTime, DateTime>>>();
            // Unlike the pending map above, these two keep a single timestamp per auth type rather
            // than a login/access pair.
            m_UserAuthInfoLastLogin = new Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>>();
            m_UserAuthInfoLastAccess = new Dictionary<Guid, Dictionary<AuthInfoKeys_Type, DateTime>>();
            // This is a separate lock from m_UserCacheLock; ReaderWriterLockSlim lets many readers
            // hold it at once while a writer holds it alone.
            m_UserAuthInfoLastLoginLock = new ReaderWriterLockSlim();
        }
        #endregion
        #region api

        /// <summary>
        /// Loads the whole permission table straight from the provider with no caching at this
        /// layer. The statistics operator wraps the call under the given transaction name.
        /// </summary>
        public async Task<PermissionDataModel.Permission[]> GetPermissionDatabaseAsync(string transactionName)
        {
            using (new StoreStatisticsOperator(transactionName, "GetPermissionDatabase"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetPermissionDatabaseAsync(transactionName, null);
                }
                catch (DomainException de)
                {
                    // A DomainException passes through with its type kept. Any other exception is
                    // wrapped below as SystemError with the original as the inner exception, and
                    // every public method in this file repeats this pattern.
                    throw de;
                }
                catch (Exception e)
                {
                    throw new DomainException(
                       DomainExceptionType.SystemError, e
                       );
                }
            }
        }

        /// <summary>
        /// Deletes a group inside the caller's named transaction, or inside one it opens and owns
        /// when the provider does not know the name. The group is removed physically when
        /// m_PermanentlyDeleteUserOrDomain is set or the store rule asks for it. Otherwise it is
        /// only marked DELETED and given a DeleteAfter time.
        /// </summary>
        public async Task DeleteGroupAsync(
            Guid groupGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // The method joins the caller's transaction only when the provider knows this
                // name. Otherwise a fresh name with a Guid suffix makes the new transaction
                // unique, and transactionIsSet stays false so this method alone commits or rolls
                // it back.
                bool transactionIsSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);

                if (!transactionIsSet)
                {
                    transactionName = "DeleteGroupAsync_" + System.Guid.NewGuid().ToString();
                    StartTransaction(transactionName);
                }

                using (new StoreStatisticsOperator(transactionName, "DeleteGroup"))
                {
                    try
                    {
                        // The rule check runs inside the transaction, so a rejection throws into
                        // the catch below and rolls back a transaction this method opened.
                        if (!await Rules.StoreRules.CanDeleteGroup(groupGuid, transactionName, auditMessageCtx))
                        {
                            throw new DomainException(DomainExceptionType.SystemError, "This group couldn't be deleted: " + groupGuid.ToString());
                        }

                        // The group is read with permissions included and without domain detail or
                        // trees. If the provider returns an empty list, [0] throws; the catch
                        // rolls back and the exception surfaces as SystemError.
                        List<GroupInfo> group2deleteOrigs = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(null, groupGuid, null, null, null, null, true, false, false, false, transactionName, null);
                        GroupInfo group2deleteOrig = group2deleteOrigs[0];

                        // Because || short-circuits, the store rule is not consulted at all when
                        // the flag is true. In the physical branch the audit entry is written
                        // first, with the group as it was read, and the delete follows in the same
                        // transaction.
                        if (m_PermanentlyDeleteUserOrDomain || await Rules.StoreRules.PermanentlyDeleteGroupOrUpdateStateOnly(groupGuid, transactionName, auditMessageCtx))
                        {
                            //AUDIT      
                            await Rules.StoreRules.InsertAuditDataMessageAsync(
                            auditMessageCtx,
                            "Group deleted",
                            transactionName,
                            group2deleteOrig
                            );

                            //DELETE PHYSICALLY
                            await StoreProvider.GetProvider().GetStore().DeleteGroupAsync(groupGuid, transactionName, null);
                        }
                        else
                        {
                            // Soft deletion: with m_MaxDaysToPermanentDeleteUserOrDomain at 30,
                            // DeleteAfter becomes the current UTC time plus 30 days.
                            group2deleteOrig.GroupDetail.State = GroupDetailKeys_State.DELETED;
                            group2deleteOrig.GroupDetail.DeleteAfter = DateTime.UtcNow.AddDays(m_MaxDaysToPermanentDeleteUserOrDomain);

                            // These two keys are the ones named as editable in the
                            // UpdateGroupInfoAsync call below.
                            var editableFields = new List<GroupDetailKeys>()
                            {
                                GroupDetailKeys.DeleteAfter,
                                GroupDetailKeys.State
                            };

                            //irrelevant fields
                            group2deleteOrig.PermissionInfo_Diff = null;
                            group2deleteOrig.DomainInfoRole = null;

                            await UpdateGroupInfoAsync(group2deleteOrig, editableFields, transactionName, auditMessageCtx);
                        }

                        // The whole user and user-group caches are reset because any member of the
                        // group may be affected, while the group cache loses only this group's
                        // entry.
                        m_UserCache.ResetCache();
                        m_UserGroupsCache.ResetCache();
                        m_GroupCache.ClearCachedItem(groupGuid);

                        // Tree processing is awaited inside the transaction. GroupRemoved is then
                        // signalled with the owner domain taken from group2deleteOrig, which is
                        // still readable after a physical delete.
                        await Changes.ChangeController.Instance.GroupChanged_ProcessWholeTree(groupGuid, transactionName, auditMessageCtx);
                        Changes.ChangeController.Instance.GroupRemoved(group2deleteOrig.OwnerContext_Domain, groupGuid);                        

                        // The commit comes after the change processing, so an exception thrown
                        // there still rolls back the write.
                        if (!transactionIsSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        // A caller's transaction is left open for the caller to handle. The bare
                        // throw keeps the original exception for the outer handlers.
                        if (!transactionIsSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
            }
            catch (DomainException de)
            {
                throw de;
            }
            catch (Exception e)
            {
                throw new DomainException(
                   DomainExceptionType.SystemError, e
                   );
            }
        }

        /// <summary>
        /// Detaches group from parentGroup only when the StoreRules check confirms that relation.
        /// The check runs under the caller's name before any transaction is opened. When it returns
        /// false, the method returns without a transaction, audit entry or cache change.
        /// </summary>
        public async Task RemoveGroupFromGroupAsync(
            Guid group,
            Guid parentGroup,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            try
            {
                if (await Rules.StoreRules.CheckGroupInGroup(group, parentGroup, transactionName, auditMessageCtx))
                {
                    // This goes through the IsTransactionSet wrapper below, which forwards to the
                    // same provider call that DeleteGroupAsync makes directly.
                    bool transactionIsSet = IsTransactionSet(transactionName);

                    if (!transactionIsSet)
                    {
                        transactionName = "RemoveGroupFromGroupAsync_" + System.Guid.NewGuid().ToString();
                        StartTransaction(transactionName);
                    }

                    using (new StoreStatisticsOperator(transactionName, "RemoveGroupFromGroup"))
                    {
                        try
                        {
                            // Here the provider removal comes before the audit entry, the reverse
                            // of ClearGroupDiffPermissionsAsync; both still run in one
                            // transaction.
                            await StoreProvider.GetProvider().GetStore().RemoveGroupFromGroupAsync(
                                group,
                                parentGroup,
                                transactionName,
                                null
                                );

                            //AUDIT      
                            await Rules.StoreRules.InsertAuditDataMessageAsync(
                            auditMessageCtx,
                            (string.Format("Group {0} removed from {1}", group, parentGroup)),
                            transactionName
                            );

                            // The whole group cache is reset rather than a single item, since both
                            // the child's and the parent's entries can hold the old relation.
                            m_GroupCache.ResetCache();
                            m_UserCache.ResetCache();
                            m_UserGroupsCache.ResetCache();

                            // Only the detached group's tree is reprocessed; parentGroup is not
                            // passed to the change controller.
                            await Changes.ChangeController.Instance.GroupChanged_ProcessWholeTree(
                                group,
                                transactionName,
                                auditMessageCtx
                                );

                            if (!transactionIsSet)
                            {
                                CommitTransaction(transactionName);
                            }
                        }
                        catch
                        {
                            if (!transactionIsSet)
                            {
                                RollbackTransaction(transactionName);
                            }

                            throw;
                        }
                    }
                }
            }
            catch (DomainException de)
            {
                throw de;
            }
            catch (Exception e)
            {
                throw new DomainException(
                   DomainExceptionType.SystemError, e
                   );
            }
        }

        /// <summary>
        /// Clears the group's DIFF permissions for the given domain. It uses the same join-or-open
        /// transaction handling as DeleteGroupAsync, and the audit entry is written before the
        /// provider call inside that transaction.
        /// </summary>
        public async Task ClearGroupDiffPermissionsAsync(
            Guid groupGuid,
            Guid domainGuid,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            try
            {
                bool transactionIsSet = IsTransactionSet(transactionName);

                if (!transactionIsSet)
                {
                    transactionName = "ClearGroupDiffPermissionsAsync_" + System.Guid.NewGuid().ToString();
                    StartTransaction(transactionName);
                }

                using (new StoreStatisticsOperator(transactionName, "ClearGroupDiffPermissions"))
                {
                    try
                    {
                        //AUDIT      
                        await Rules.StoreRules.InsertAuditDataMessageAsync(
                        auditMessageCtx,
                        "Group DIFF permissions cleared",
                        transactionName
                        );

                        // domainGuid goes only to the provider; the cache invalidation and change
                        // processing below are keyed by the group alone.
                        await StoreProvider.GetProvider().GetStore().ClearGroupDiffPermissionsAsync(groupGuid, domainGuid, transactionName, null);

                        m_UserCache.ResetCache();
                        m_UserGroupsCache.ResetCache();
                        m_GroupCache.ClearCachedItem(groupGuid);

                        await Changes.ChangeController.Instance.GroupChanged_ProcessWholeTree(
                                           groupGuid,
                                           transactionName,
                                           auditMessageCtx
                                           );

                        if (!transactionIsSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (!transactionIsSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
            }
            catch (DomainException de)
            {
                throw de;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.SystemError, e);
            }
        }

        /// <summary>
        /// Removes the group's role in a domain after validating the input. Unlike the other
        /// mutating methods, it opens no transaction of its own, so the audit entry and the
        /// provider call run under whatever transaction name the caller gave.
        /// </summary>
        public async Task RemoveGroupFromDomainAsync(
            GroupInfo groupInfo,
            Guid domain,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "RemoveGroupFromDomain"))
            {
                try
                {
                    // All three values must be present. The SystemError thrown here is caught by
                    // the DomainException handler below and passes through unchanged.
                    if (!groupInfo.Guid.HasValue || groupInfo.DomainInfoRole == null || !groupInfo.DomainInfoRole.Role.HasValue)
                    {
                        throw new DomainException(DomainExceptionType.SystemError, "domainInfoRole can't be null on Remove");
                    }
                    else
                    {
                        DomainInfoRoleKeys_Role originRole = groupInfo.DomainInfoRole.Role.Value;

                        // For the owner domain no lookup is made. For any other domain, the
                        // group's external domains must already include a role there; otherwise
                        // NotPermitted is thrown before any audit or write.
                        if (groupInfo.OwnerContext_Domain != domain)
                        {
                            //external domain; check the role in this domain
                            DomainInfoRole originDomainInfoRole = (await GetGroupExternalDomainsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx)).FirstOrDefault(
                                x => x.OwnerContext_Domain == domain
                                );

                            if (originDomainInfoRole == null)
                            {
                                throw new DomainException(DomainExceptionType.NotPermitted, "Group hasn't role in this domain yet");
                            }
                            else
                            {
                                DomainInfoRoleKeys_Role oldRole = originDomainInfoRole.Role.Value;
                            }
                        }
                    }

                    //AUDIT      
                    await Rules.StoreRules.InsertAuditDataMessageAsync(
                        auditMessageCtx,
                        (string.Format("Group {1} role in domain {0} cleared", domain.ToString(), groupInfo.Guid.ToString())),
                        transactionName
                        );

                    // Only this group's cache entry is cleared; the user and user-group caches are
                    // not reset here.
                    await StoreProvider.GetProvider().GetStore().RemoveGroupFromDomainAsync(groupInfo, domain, transactionName, null);
                    m_GroupCache.ClearCachedItem(groupInfo.Guid.Value);

                    await Changes.ChangeController.Instance.GroupChanged_ProcessWholeTree(
                        groupInfo.Guid.Value,
                        transactionName,
                        auditMessageCtx
                        );
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception e)
                {
                    throw new DomainException(
                       DomainExceptionType.SystemError, e
                       );
                }
            } //stat operator        
        }

        /// <summary>
        /// Fetches groups from the provider with their base data and optional permissions. Domain
        /// detail and parent and child trees are filled in here rather than by the provider, which
        /// receives false for those three flags. The first fetch runs under the caller's
        /// transaction name, before the check below.
        /// </summary>
        private async Task<List<GroupInfo>> GetGroupInfoInternalAsync(
            Guid? domainGuid,
            Guid? groupGuid,
            Dictionary<string, string> filter,
            Dictionary<string, string> orderBy,
            uint? pageFrom,
            uint? pageTo,
            bool includingPermissions,
            bool includingDomainInfoDetail,
            bool includingParentTree,
            bool includingChildTree,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            List<GroupInfo> groups = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(
                        domainGuid: domainGuid,
                        groupGuid: groupGuid,
                        filter: filter,
                        orderBy: orderBy,
                        pageFrom: pageFrom,
                        pageTo: pageTo,
                        includingPermissions: includingPermissions,
                        includingDomainInfoDetail: false,
                        includingParentTree: false,
                        includingChildTree: false,
                        transactionName,
                        null
                        ).ConfigureAwait(false);

            // Extra reads happen only when at least one of the three flags is set. They run under
            // the caller's transaction or a read-only one opened here, and the finally commits it
            // even if a read throws.
            if (includingDomainInfoDetail || includingParentTree || includingChildTree)
            {
                bool transactionIsSet = IsTransactionSet(transactionName);

                if (!transactionIsSet)
                {
                    transactionName = "GetGroupInfoInternalAsync_" + System.Guid.NewGuid().ToString();
                    StartTransaction(transactionName, true);
                }

                try
                {
                    foreach (var groupInfo in groups)
                    {
                        if (includingDomainInfoDetail)
                        {
                            var domainInfoRole = groupInfo.DomainInfoRole;
                            // Domain detail is looked up by the group's owner domain, and the
                            // first returned entry is attached to the group's existing
                            // DomainInfoRole.
                            var domainInfos = await GetDomainInfoDetailAsync(groupInfo.OwnerContext_Domain, null, null, null, null, transactionName, auditMessageCtx);
                            domainInfoRole.DomainInfo = domainInfos[0];
                        }

                        if (includingParentTree)
                        {
                            groupInfo.ParentGroups = new List<GroupInfo>();
                            // Each parent's Item1 is fed back into GetGroupInfoAsync. Parents are
                            // loaded without child trees and children without parent trees, so the
                            // recursion only climbs from a parent and only descends from a child,
                            // never back toward the group it started from.
                            var parentGrOrDom = await GetGroupParentGroupsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx);

                            foreach (var dmOrGr in parentGrOrDom)
                            {
                                groupInfo.ParentGroups.Add((await GetGroupInfoAsync(null, dmOrGr.Item1, null, null, null, null, includingPermissions, includingDomainInfoDetail, includingParentTree, false, transactionName, auditMessageCtx))[0]);
                            }
                        }

                        if (includingChildTree)
                        {
                            groupInfo.ChildGroups = new List<GroupInfo>();
                            var childGroups = await GetGroupGroupsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx);
                            foreach (var group in childGroups)
                            {
                                // Children keep includingChildTree, so the subtree below is loaded
                                // one level per recursive call.
                                groupInfo.ChildGroups.Add((await GetGroupInfoAsync(null, group.Item1, null, null, null, null, includingPermissions, includingDomainInfoDetail, false, includingChildTree, transactionName, auditMessageCtx))[0]);
                            }

                        }
                    }
                }
                finally
                {
                    if (!transactionIsSet)
                    {
                        CommitTransaction(transactionName);
                    }
                }
            }

            // When none of the extra flags is set, the provider's list is returned as is, possibly
            // empty.
            return groups;
        }

        /// <summary>
        /// For a domain, results are cached per (domain Guid, role) pair. A null domainGuid, which
        /// the audit texts label SYSTEM, always goes to the provider and is never cached.
        /// </summary>
        public async Task<List<PermissionInfo>> GetRoleDefaultPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRoleKeys_Role role,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetRoleDefaultPermissions"))
            {
                try
                {
                    if (domainGuid != null)
                    {
                        var cacheKey = new Tuple<Guid, DomainInfoRoleKeys_Role>(domainGuid.Value, role);
                        // On a miss, the provider result is stored as returned. Callers never
                        // receive the cached list itself, only a new list holding Copy() of each
                        // entry.
                        var cacheItems = m_DomainRoleDefaultPermissionCache.GetCachedItem(cacheKey);

                        if (cacheItems == null)
                        {
                            cacheItems = await StoreProvider.GetProvider().GetStore().GetRoleDefaultPermissionsAsync(domainGuid, role, transactionName, null);
                            m_DomainRoleDefaultPermissionCache.SetItemToCache(cacheKey, cacheItems);
                        }

                        // For example, a cached list of 3 entries yields a new list with capacity
                        // 3 holding 3 copies.
                        List<PermissionInfo> retItems = new List<PermissionInfo>(cacheItems.Count);

                        foreach (var item in cacheItems)
                        {
                            retItems.Add(item.Copy());
                        }

                        return retItems;
                    }

                    // On the null-domain path, the provider's list is returned directly, without
                    // copies.
                    return await StoreProvider.GetProvider().GetStore().GetRoleDefaultPermissionsAsync(domainGuid, role, transactionName, null);
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception e)
                {
                    throw new DomainException(
                       DomainExceptionType.SystemError, e
                       );
                }
            }
        }

        /// <summary>
        /// Reads the current defaults first, through the cache and under the caller's name, so the
        /// audit can record the old and new values. It then drops the cache entry, writes in a
        /// joined or own transaction, and on success clears the entry again and raises
        /// DomainChanged.
        /// </summary>
        public async Task UpdateRoleDefaultPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRoleKeys_Role role,
            List<PermissionInfo> permissions,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "UpdateRoleDefaultPermissions"))
            {
                try
                {
                    //AUDIT      
                    var origPermission = await GetRoleDefaultPermissionsAsync(domainGuid, role, transactionName, auditMessageCtx);

                    if (domainGuid != null)
                    {
                        var cacheKey = new Tuple<Guid, DomainInfoRoleKeys_Role>(domainGuid.Value, role);
                        // This first clear removes the entry that the read above may have just
                        // filled on a cache miss.
                        m_DomainRoleDefaultPermissionCache.ClearCachedItem(cacheKey);
                    }

                    bool transactionIsSet = IsTransactionSet(transactionName);

                    if (!transactionIsSet)
                    {
                        transactionName = "UpdateRoleDefaultPermissionsAsync_" + System.Guid.NewGuid().ToString();
                        StartTransaction(transactionName);
                    }

                    try
                    {
                        //AUDIT      
                        await Rules.StoreRules.InsertAuditDataMessageAsync(
                        auditMessageCtx,
                        (string.Format("Update role default permission: {0}", domainGuid != null ? domainGuid.ToString() : "SYSTEM")),
                        transactionName,
                        null,
                        null,
                        origPermission,
                        permissions
                        );

                        // The audit entry above records origPermission as the old values and
                        // permissions as the new ones, in the same transaction as this write.
                        await StoreProvider.GetProvider().GetStore().UpdateRoleDefaultPermissionsAsync(domainGuid, role, permissions, transactionName, null);

                        // When joined to a caller's transaction, no commit happens here, so the
                        // cache clear and DomainChanged below run while that transaction is still
                        // open.
                        if (!transactionIsSet)
                        {
                            CommitTransaction(transactionName);
                        }

                        // The cache entry is dropped again after the write and DomainChanged is
                        // signalled, so reads made meanwhile do not keep the old defaults.
                        if (domainGuid != null)
                        {
                            m_DomainRoleDefaultPermissionCache.ClearCachedItem(new Tuple<Guid, DomainInfoRoleKeys_Role>(domainGuid.Value, role));
                            Changes.ChangeController.Instance.DomainChanged(domainGuid.Value);
                        }
                    }
                    catch
                    {
                        if (!transactionIsSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception e)
                {
                    throw new DomainException(
                       DomainExceptionType.SystemError, e
                       );
                }
            }
        }

        /// <summary>
        /// Limits are not cached, and a null domainGuid is passed straight through to the provider.
        /// </summary>
        public async Task<List<PermissionInfo>> GetRoleLimitPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRoleKeys_Role role,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "GetRoleLimitPermissions"))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetRoleLimitPermissionsAsync(domainGuid, role, transactionName, null);                   
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception e)
                {
                    throw new DomainException(
                       DomainExceptionType.SystemError, e
                       );
                }
            }
        }


        /// <summary>
        /// Follows the same read, audit and write sequence as UpdateRoleDefaultPermissionsAsync,
        /// without any cache handling. origPermission is read before any transaction of this
        /// method's own is opened.
        /// </summary>
        public async Task UpdateRoleLimitPermissionsAsync(
            Guid? domainGuid,
            DomainInfoRoleKeys_Role role,
            List<PermissionInfo> permissions,
            string transactionName,
            AuditMessageCtx auditMessageCtx)
        { 
            using (new StoreStatisticsOperator(transactionName, "UpdateRoleLimitPermissions"))
            {
                try
                {
                    //AUDIT      
                    var origPermission = await GetRoleLimitPermissionsAsync(domainGuid, role, transactionName, auditMessageCtx);

                    bool transactionIsSet = IsTransactionSet(transactionName);

                    if (!transactionIsSet)
                    {
                        transactionName = "UpdateRoleLimitPermissionsAsync_" + System.Guid.NewGuid().ToString();
                        StartTransaction(transactionName);
                    }

                    try
                    {
                        await Rules.StoreRules.InsertAuditDataMessageAsync(
                                auditMessageCtx,
                                (string.Format("Update role limit permission: {0}", domainGuid != null ? domainGuid.ToString() : "SYSTEM")),
                                transactionName,
                                null,
                                null,
                                origPermission,
                                permissions
                                );

                        await StoreProvider.GetProvider().GetStore().UpdateRoleLimitPermissionsAsync(domainGuid, role, permissions, transactionName, null);
                        // Here DomainChanged is raised before the commit, and only for a non-null
                        // domain; a SYSTEM-level update signals no change.
                        if ( domainGuid != null)
                        { 
                            Changes.ChangeController.Instance.DomainChanged(domainGuid.Value);
                        }

                        if (!transactionIsSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        if (!transactionIsSet)
                        {
                            RollbackTransaction(transactionName);
                        }

                        throw;
                    }
                }
                catch (DomainException de)
                {
                    throw de;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.SystemError, e);
                }
            }
        }

        #endregion

        #region transaction
        /// <summary>
        /// Transactions are identified only by name, and every call forwards to the provider store,
        /// which holds the transaction state. Within this file, only GetGroupInfoInternalAsync
        /// passes true for a read-only transaction.
        /// </summary>
        public void StartTransaction(string transactionName, bool isReadOnlyTransaction = false)
        {
            StoreProvider.GetProvider().GetStore().StartTransaction(transactionName, isReadOnlyTransaction);        
        }

        public void CommitTransaction(string transactionName)
        {
            StoreProvider.GetProvider().GetStore().CommitTransaction(transactionName);
        }

        public void RollbackTransaction(string transactionName)
        {
            StoreProvider.GetProvider().GetStore().RollbackTransaction(transactionName);
        }

        /// <summary>
        /// This check is what lets the methods above join a caller's transaction instead of opening
        /// a new one.
        /// </summary>
        public bool IsTransactionSet(string transactionName)
        {
            return StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
        }
        #endregion
    }
}

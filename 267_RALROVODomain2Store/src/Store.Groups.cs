/*
 * Group operations for the Store: giving a group a role in another domain, deleting it either
 * permanently or by marking it deleted, taking it out of a parent group, clearing its diff
 * permissions, removing its domain role, and loading groups with their domain detail and parent
 * and child trees. The public methods follow one pattern: a statistics scope and a timing
 * Start/Stop pair, a per-group lock from m_GroupItemLock keyed by the group guid, the provider
 * store call, an audit message, cache invalidation and change notification. Delete,
 * remove-from-group and clear-diff open their own uniquely named transaction when the caller's
 * name has none, commit it on success and roll it back on failure. Public methods rethrow
 * DomainException unchanged and wrap any other exception into an UNKNOWN_ERROR DomainException.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Store.Cache.Lock;
using RALROVO.Domain2.Store.Changes;
using RALROVO.Domain2.Store.Rules;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        #region [ Group api ]
        /// <summary>
        /// Gives an existing group an extra role in another domain. It opens no transaction of its
        /// own, so every step runs under the transactionName the caller passes.
        /// </summary>
        public async Task AddGroupToDomainAsync(GroupInfo groupInfo, DomainInfoRole domainInfoRole, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "AddGroupToDomain", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.AddGroupToDomain", null);
                try
                {
                    // All required values are checked before the lock is taken. The target domain
                    // guid and role, the group guid, and the group's own home role are all
                    // required. A missing one throws right away, and the finally block still stops
                    // the timer.
                    if (domainInfoRole.DomainInfo == null || !domainInfoRole.DomainInfo.Guid.HasValue || !domainInfoRole.Role.HasValue
                        || !groupInfo.Guid.HasValue || groupInfo.DomainInfoRole == null || !groupInfo.DomainInfoRole.Role.HasValue)
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"domainInfoRole and groupInfo can't be null on UPDATE");

                    // The lock is keyed by the group guid, so operations on the same group through
                    // these methods run one at a time. It is released only after the caches are
                    // reset and the change notifications have run.
                    using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, groupInfo.Guid.Value, transactionName))
                    {
                        // The Groups limit for the target domain is checked before anything is
                        // written.
                        await StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.Groups, transactionName, auditMessageCtx);

                        // The candidate list holds the group's home role first, then every
                        // external domain role the group already has.
                        List<DomainInfoRole> existingRoles = new List<DomainInfoRole>();
                        existingRoles.Add(groupInfo.DomainInfoRole);
                        // Example: a group owned by domain A that already has an external role in
                        // domain B. A request for A or for B matches one of these entries and
                        // throws on the next lines, while a request for domain C goes on to the
                        // insert.
                        existingRoles.AddRange(await this.GetGroupExternalDomainsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx));

                        //check for DomainInfo.DomainInfoKeys.Guid, because on creation, domainInfoRole.Guid is null and must be here, but
                        //inside provider.AddGroupToDomain, it will be filled with DomainInfo.DomainInfoKeys.Guid value
                        var existingDomainInfoRole = existingRoles.FirstOrDefault(x => x.OwnerContext_Domain == domainInfoRole.DomainInfo.Guid);
                        // Duplicates are found by OwnerContext_Domain matching the target domain
                        // guid. A group can therefore hold at most one role per domain.
                        if (existingDomainInfoRole != null)
                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"this group already have an role in this domain");

                        //add it
                        await StoreProvider.GetProvider().GetStore().AddGroupToDomainAsync(groupInfo, domainInfoRole, transactionName, auditMessageCtx);

                        // Both limits are checked again after the provider insert has run under
                        // transactionName. An exception here leaves undoing the insert to the
                        // caller's transaction.
                        await Rules.StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.Groups, transactionName, auditMessageCtx);
                        await Rules.StoreRules.CheckDomainLimits(domainInfoRole.DomainInfo.Guid.Value, DomainLimitation.DomainLimitationsKeys_Key.MaxPermissionPerGroup, transactionName, auditMessageCtx);

                        // The audit text records the group guid, the domain guid and the role that
                        // was granted.
                        await Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Group {groupInfo.Guid.ToString()} role in domain {domainInfoRole.DomainInfo.Guid.ToString()} added: {domainInfoRole.Role}", transactionName);

                        //I need drop complete cache for group ... due I'm addin group as child to lower permission in domain in which user/group will obtain really low permissions, needs to be recomputed
                        m_GroupCache.ResetCache(transactionName);
                        // Both caches are reset whole rather than per item. The new role can
                        // change effective permissions for members anywhere under the group, and
                        // those members are not enumerated here.
                        m_UserCache.ResetCache(transactionName);

                        //change
                        ChangeController.Instance.DomainChanged(domainInfoRole.DomainInfo.Guid.Value, ChangeController.ChangeRegisterType.All);
                        // DomainChanged is a plain call. The whole-tree group change is awaited,
                        // so the method does not return before the tree has been processed.
                        await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);

                    }
                }
                catch (DomainException)
                {
                    // A DomainException is rethrown as is, so a validation or duplicate message
                    // reaches the caller unwrapped.
                    throw;
                }
                catch (Exception e)
                {
                    // Any other exception is wrapped with UNKNOWN_ERROR, and the original is kept
                    // as the inner exception.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    // This sits in finally so it pairs with the Start above on every path,
                    // failures included.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.AddGroupToDomain", null);
                }
            }
        }

        /// <summary>
        /// Deletes a group. Depending on the flag and the rules, the delete is either permanent or
        /// only sets State to DELETED with a DeleteAfter date. The transaction is settled before
        /// the statistics scope opens, so statistics are recorded under the name actually used.
        /// </summary>
        public async Task DeleteGroupAsync(Guid groupGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                //
                // THIS NEEDS TRANSACTION!
                //
                bool isTransactionSet = StoreProvider.GetProvider().GetStore().IsTransactionSet(transactionName);
                // When the caller has no transaction open under this name, the method creates its
                // own and becomes responsible for committing or rolling it back.
                if (isTransactionSet == false)
                {
                    // A fresh Guid in the name keeps concurrent deletes from sharing a transaction
                    // name.
                    transactionName = $"DeleteGroupAsync_{Guid.NewGuid().ToString()}";
                    this.StartTransaction(transactionName);
                }

                using (new StoreStatisticsOperator(transactionName, "DeleteGroup", auditMessageCtx))
                {
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteGroup", null);
                    try
                    {

                        // The group lock is held for the whole delete, commit included.
                        using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, groupGuid, transactionName))
                        {
                            // When the rules refuse the delete, a DomainException is thrown. The
                            // inner catch rolls back an owned transaction and the outer catch
                            // passes the exception through unchanged.
                            if (!await StoreRules.CanDeleteGroup(groupGuid, transactionName, auditMessageCtx))
                            {
                                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"This group couldn't be deleted: {groupGuid.ToString()}");
                            }

                            // The group is loaded by guid alone, with permissions and without
                            // domain detail or trees. Index 0 is read directly, so an empty result
                            // throws. That exception is rolled back by the inner catch and then
                            // wrapped as UNKNOWN_ERROR by the outer one.
                            List<GroupInfo> resA = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync(null, groupGuid, null, null, null, null, true, false, false, false,
                                transactionName, auditMessageCtx);
                            // This object serves as the audit "orig" snapshot and is also edited
                            // for a soft delete. The whole-tree change runs before any delete, so
                            // listeners still see the group with its domain role.
                            GroupInfo group2deleteOrig = resA[0];

                            //pokud ma change listener (na webu je), provede change - DomainInfoRole dokud guid jeste neni null
                            await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupGuid, transactionName, auditMessageCtx);

                            // When m_PermanentlyDeleteUserOrDomain is true, the delete is always
                            // permanent and the rules are not consulted. Otherwise the rules
                            // decide per group.
                            bool deletePermanently = m_PermanentlyDeleteUserOrDomain;
                            if (deletePermanently == false)
                                deletePermanently = await StoreRules.PermanentlyDeleteGroupOrUpdateStateOnly(groupGuid, transactionName, auditMessageCtx);

                            // On the permanent path the audit row is written before the provider
                            // delete, while the original record still exists.
                            if (deletePermanently)
                            {
                                //audit
                                await Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Group deleted", transactionName, orig: group2deleteOrig);

                                await StoreProvider.GetProvider().GetStore().DeleteGroupAsync(groupGuid, transactionName, auditMessageCtx);
                            }
                            else
                            {
                                //update status to delete

                                group2deleteOrig.GroupDetail.State = GroupDetail.GroupDetailKeys_State.DELETED;                                
                                // The cutoff is counted from UtcNow. For example, a field value of
                                // 30 sets DeleteAfter thirty days after the moment of the call.
                                group2deleteOrig.GroupDetail.DeleteAfter = DateTime.UtcNow.AddDays(m_MaxDaysToPermanentDeleteUserOrDomain);

                                // Only these two keys are passed as changed, so the update touches
                                // State and DeleteAfter and nothing else.
                                List<GroupDetail.GroupDetailKeys> changedKeys = new List<GroupDetail.GroupDetailKeys>()
                                {
                                    GroupDetail.GroupDetailKeys.State,
                                    GroupDetail.GroupDetailKeys.DeleteAfter,
                                };
                                //in this function on parameter group have to be ONLY props for diff - means only groupDetail props, others props must stay null
                                group2deleteOrig.PermissionInfo_Diff = null;
                                // Clearing the diff permissions and the role leaves only detail
                                // properties for the update to diff. This goes through the Store's
                                // own UpdateGroupInfoAsync rather than the provider, under the
                                // same transaction.
                                group2deleteOrig.DomainInfoRole = null;
                                await this.UpdateGroupInfoAsync(group2deleteOrig, changedKeys, transactionName, auditMessageCtx);

                            }

                            //cache ... 
                            m_UserCache.ResetCache(transactionName);
                            // The user cache is reset whole, but only this group's entry leaves
                            // the group cache. GroupRemoved is then told the owner domain taken
                            // from the snapshot loaded before the delete.
                            m_GroupCache.ClearCachedItem(groupGuid, transactionName);

                            //change
                            //group has provident domainguid in guid.domain
                            ChangeController.Instance.GroupRemoved(group2deleteOrig.OwnerContext_Domain, groupGuid);

                            //end transaction - commit - I created it
                            if (isTransactionSet == false)
                            {
                                // The commit happens only for a transaction this method opened,
                                // and it happens inside the lock. A caller's transaction is left
                                // for the caller to commit.
                                CommitTransaction(transactionName);
                            }

                        }
                    }
                    catch (Exception)
                    {
                        // Rollback likewise happens only when the transaction is this method's
                        // own. A caller's transaction stays open so the caller can decide.
                        if (isTransactionSet == false)
                        {
                            RollbackTransaction(transactionName);
                        }
                        // The exception is rethrown unchanged, so the outer handler decides
                        // whether it gets wrapped.
                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.DeleteGroup", null);
                    }
                }
            }
            catch (DomainException)
            {
                // A DomainException from the rules or from the inner block passes through
                // unwrapped.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception, such as an empty lookup result, becomes an UNKNOWN_ERROR
                // DomainException that keeps the original as its inner exception.
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
            }
        }

        /// <summary>
        /// Detaches a group from one parent group. Unlike DeleteGroupAsync, the lock is taken
        /// before the transaction is decided.
        /// </summary>
        public async Task RemoveGroupFromGroupAsync(Guid group, Guid parentGroup, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, group, transactionName))
                {
                    // When the group is not in the parent, the method returns quietly. It throws
                    // nothing, opens no transaction and records no statistics.
                    if (await StoreRules.CheckGroupInGroup(group, parentGroup, transactionName, auditMessageCtx))
                    {
                        // The transaction check runs only after the membership check passes, so
                        // the no-op path never creates a transaction.
                        bool isTransactionSet = this.IsTransactionSet(transactionName);
                        if (isTransactionSet == false)
                        {
                            // A generated unique name marks the transaction as owned by this
                            // method.
                            transactionName = $"RemoveGroupFromGroupAsync_{Guid.NewGuid().ToString()}";
                            this.StartTransaction(transactionName);
                        }

                        // The statistics scope uses the possibly regenerated transaction name.
                        using (new StoreStatisticsOperator(transactionName, "RemoveGroupFromGroup", auditMessageCtx))
                        {
                            TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.RemoveGroupFromGroup", null);
                            try
                            {
                                // The provider call, the audit row and the change processing all
                                // share one transaction.
                                await StoreProvider.GetProvider().GetStore().RemoveGroupFromGroupAsync(group, parentGroup, transactionName, auditMessageCtx);

                                //audit
                                await Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Group {group} removed from {parentGroup}", transactionName);

                                //cach
                                m_GroupCache.ResetCache(transactionName);
                                // Both caches are reset whole, because members of the child group
                                // may lose permissions they inherited through the parent.
                                m_UserCache.ResetCache(transactionName);

                                //change
                                await ChangeController.Instance.GroupChanged_ProcessWholeTree(group, transactionName, auditMessageCtx);

                                //end transaction - commit - I created it
                                if (isTransactionSet == false)
                                {
                                    // The commit happens only for a self-opened transaction, after
                                    // the change tree has been processed.
                                    CommitTransaction(transactionName);
                                }
                            }
                            catch (Exception)
                            {
                                // Rollback happens only for a transaction this method opened.
                                if (isTransactionSet == false)
                                {
                                    this.RollbackTransaction(transactionName);
                                }
                                throw;
                            }
                            finally
                            {
                                // The timing Stop runs even when the provider call or the audit
                                // write fails.
                                TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.RemoveGroupFromGroup", null);
                            }

                        }
                    }
                }
            }
            catch (DomainException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
            }
        }

        /// <summary>
        /// Clears the diff permissions a group holds for one domain. The audit row is written
        /// first, in the same transaction as the provider call.
        /// </summary>
        public async Task ClearGroupDiffPermissionsAsync(Guid groupGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // The lock is acquired before the transaction is decided, matching
                // RemoveGroupFromGroupAsync.
                using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, groupGuid, transactionName))
                {
                    // Transaction ownership is recorded here. It controls both the commit and the
                    // rollback below.
                    bool isTransactionSet = this.IsTransactionSet(transactionName);
                    if (isTransactionSet == false)
                    {
                        // A unique generated name gives this call a transaction of its own when
                        // the caller has none.
                        transactionName = $"ClearGroupDiffPermissionsAsync_{Guid.NewGuid().ToString()}";
                        this.StartTransaction(transactionName);
                    }

                    using (new StoreStatisticsOperator(transactionName, "ClearGroupDiffPermissions", auditMessageCtx))
                    {
                        TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.ClearGroupDiffPermissions", null);
                        try
                        {
                            //audit
                            await Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Group DIFF permissions cleared", transactionName);

                            // The provider clears the permissions for the given domain only.
                            await StoreProvider.GetProvider().GetStore().ClearGroupDiffPermissionsAsync(groupGuid, domainGuid, transactionName, auditMessageCtx);

                            //cach
                            m_UserCache.ResetCache(transactionName);
                            // Only this group's entry leaves the group cache, but every cached
                            // user is dropped, since user permissions may derive from it.
                            m_GroupCache.ClearCachedItem(groupGuid, transactionName);

                            //change
                            await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupGuid, transactionName, auditMessageCtx);

                            //end transaction - commit - I created it
                            if (isTransactionSet == false)
                            {
                                // The commit happens only when this method created the
                                // transaction.
                                CommitTransaction(transactionName);
                            }
                        }
                        catch (Exception)
                        {
                            if (isTransactionSet == false)
                            {
                                // Rollback of an owned transaction also undoes the audit row
                                // written earlier in the same transaction.
                                this.RollbackTransaction(transactionName);
                            }
                            throw;
                        }
                        finally
                        {
                            // The timing Stop is paired with the Start above and runs on success
                            // and failure alike.
                            TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.ClearGroupDiffPermissions", null);
                        }
                    }
                }
            }
            catch (DomainException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
            }
        }

        /// <summary>
        /// Removes a group's role in one domain. It opens no transaction itself and relies on
        /// transactionName as given.
        /// </summary>
        public async Task RemoveGroupFromDomainAsync(GroupInfo groupInfo, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (new StoreStatisticsOperator(transactionName, "RemoveGroupFromDomain", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.RemoveGroupFromDomain", null);
                try
                {
                    // The group guid and the group's home role with a value are required. When
                    // either is missing, the method throws before locking.
                    if (!groupInfo.Guid.HasValue
                        || groupInfo.DomainInfoRole == null || !groupInfo.DomainInfoRole.Role.HasValue)
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, $"domainInfoRole can't be null on Remove");

                    // The lock serializes this with the other per-group operations on the same
                    // guid.
                    using (await ItemLock.WaitAndCreateLock(m_GroupItemLock, groupInfo.Guid.Value, transactionName))
                    {
                        //Exists?
                        if (groupInfo.OwnerContext_Domain != domain)
                        {
                            //check in external
                            DomainInfoRole domainInfoRole = (await this.GetGroupExternalDomainsAsync(groupInfo.Guid.Value, transactionName, auditMessageCtx))
                                .FirstOrDefault(x => x.OwnerContext_Domain == domain);
                            // When the domain is the group's home domain, no lookup is made.
                            // Otherwise it must appear among the external roles. Example: a group
                            // owned by A with an external role in B passes for A or B and throws
                            // NO_DATA_FOUND for C.
                            if (domainInfoRole == null)
                                throw new DomainException(DomainExceptionType.NO_DATA_FOUND, $"Group hasn't role in this domain yet");
                        }


                        //audit
                        await Rules.StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"Group {groupInfo.Guid.ToString()} role in domain {domain.ToString()} cleared", transactionName);

                        // The audit message is written before the provider removal, in the same
                        // transaction name.
                        await StoreProvider.GetProvider().GetStore().RemoveGroupFromDomainAsync(groupInfo, domain, transactionName, auditMessageCtx);

                        //cach - this has to be update from scratch : Dont know (together with groupInfo.DomainInfoRole) about all childs of group (and child groups + users and these childs..) to drop some groups from caches
                        //      Some child groups nad users could be still valid (in child tree) and some could be droped (when being member of group only through removing group)
                        m_GroupCache.ResetCache(transactionName);
                        // Both caches are reset whole, since which members stay valid cannot be
                        // told without walking the tree.
                        m_UserCache.ResetCache(transactionName);

                        //change
                        await ChangeController.Instance.GroupChanged_ProcessWholeTree(groupInfo.Guid.Value, transactionName, auditMessageCtx);
                    }
                }
                catch (DomainException)
                {
                    // A DomainException such as NO_DATA_FOUND passes through unchanged.
                    throw;
                }
                catch (Exception e)
                {
                    // Other exceptions are wrapped as UNKNOWN_ERROR with the original kept inside.
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, e);
                }
                finally
                {
                    // The timing Stop sits in finally so it always pairs with the Start.
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.RemoveGroupFromDomain", null);
                }
            }
        }

        /// <summary>
        /// Loads groups from the provider, then fills domain detail, ParentGroups and ChildGroups
        /// on the same objects. Nested lookups go through GetGroupInfoAsync and carry the two
        /// dictionaries along, so a group already met in the walk is reused instead of loaded
        /// again.
        /// </summary>
        private async Task<List<GroupInfo>> GetGroupInfoInternalAsync(Guid? domainGuid, Guid? groupGuid, Dictionary<string, string> filter, Dictionary<string, string> orderBy,
            uint? pageFrom, uint? pageTo,
            bool includingPermissions, bool includingDomainInfoDetail, bool includingParentTree, bool includingChildTree, string transactionName, AuditMessageCtx auditMessageCtx,
            Dictionary<Guid, GroupInfo> computedParentsFlatListForRecursion = null, Dictionary<Guid, GroupInfo> computedChildrenFlatListForRecursion = null)
        {
            // The provider is always asked without domain detail and without trees. Those three
            // parts are built here, where recursion and caching can be controlled.
            var groups = await StoreProvider.GetProvider().GetStore().GetGroupInfoAsync
                (domainGuid, groupGuid, filter, orderBy, pageFrom, pageTo, includingPermissions, false, false, false, transactionName, auditMessageCtx).ConfigureAwait(false);

            //child/parent
            if (includingDomainInfoDetail || includingParentTree || includingChildTree)
            {
                // A transaction is only needed when enrichment is requested. A plain query returns
                // straight after the provider call.
                bool isTransactionSet = this.IsTransactionSet(transactionName);
                if (isTransactionSet == false)
                {
                    transactionName = $"GetGroupInfoInternalAsync_{Guid.NewGuid().ToString()}";
                    // The self-opened transaction is started with an extra true argument and
                    // committed in the finally block below.
                    this.StartTransaction(transactionName, true);
                }

                try
                {
                    // Each group is enriched in place, so the returned list carries the added
                    // data.
                    foreach (var group in groups)
                    {
                        if (includingDomainInfoDetail)
                        {
                            // The group's own role object is reused, and its DomainInfo is
                            // replaced by the first detail entry for the owner domain.
                            DomainInfoRole domainInfoRole = group.DomainInfoRole;
                            var domainInfoDetail = await this.GetDomainInfoDetailAsync(group.OwnerContext_Domain, null, null, null, null, transactionName, auditMessageCtx, true);
                            // Index 0 is read directly, so the detail lookup must return at least
                            // one entry.
                            domainInfoRole.DomainInfo = domainInfoDetail[0];
                        }

                        //parent tree
                        if (includingParentTree)
                        {
                            // The dictionary is created lazily by the outermost call, then shared
                            // with every recursive call.
                            if (computedParentsFlatListForRecursion == null)
                                computedParentsFlatListForRecursion = new Dictionary<Guid, GroupInfo>();

                            // The group registers itself before visiting its parents, so a cycle
                            // back to it resolves to this same object. Example: A has parent B and
                            // B has parent A. Loading A adds A, then loads B with the dictionary.
                            // B finds A already present and links to it, and the recursion stops.
                            if(!computedParentsFlatListForRecursion.ContainsKey(group.Guid.Value))
                                computedParentsFlatListForRecursion.Add(group.Guid.Value, group); //add itself for recursion can use it

                            // The list is rebuilt from scratch on every call, replacing any
                            // ParentGroups already on the object.
                            group.ParentGroups = new List<GroupInfo>(); 
                            var groupParents = await GetGroupParentGroupsAsync(group.Guid.Value, transactionName, auditMessageCtx);
                            foreach (var groupParent in groupParents)
                            {
                                // A parent seen earlier is linked by reference, which stops self
                                // and cross recursion.
                                if (computedParentsFlatListForRecursion.ContainsKey(groupParent.Item1)) //prevent self or cross recursion
                                    group.ParentGroups.Add(computedParentsFlatListForRecursion[groupParent.Item1]);
                                else
                                {
                                    // Parent recursion passes includingChildTree as false, so
                                    // climbing the parents never starts a child walk.
                                    var groupParentInfo = await this.GetGroupInfoAsync(null, groupParent.Item1, null, null, null, null,
                                        includingPermissions, includingDomainInfoDetail, includingParentTree, false, transactionName, auditMessageCtx, computedParentsFlatListForRecursion, computedChildrenFlatListForRecursion);
                                    // The first result is taken. Registration inside the nested
                                    // call makes it visible to later siblings.
                                    group.ParentGroups.Add(groupParentInfo[0]);
                                }
                            }

                            //put all parents to cach ... now one call added more than one parent groups
                            //so put them to cache (to not have to call it again ... and even with "expected" recursion - cycle in cycle...)
                            //But I have to do it after all group processed in recursion
                            var childrenGroups = computedParentsFlatListForRecursion.Where(x => x.Key != group.Guid.Value);
                            // Every group gathered so far except the current one is written to the
                            // cache. Each recursion level repeats this over the shared dictionary,
                            // so one group may be written more than once.
                            foreach (var cg in childrenGroups)
                            {
                                await SetOrUpdateGroupCacheGetCopy(cg.Value, transactionName, auditMessageCtx,
                                    includingParentTree, includingChildTree, includingPermissions, false, false);
                            }
                        }

                        //child tree
                        if (includingChildTree)
                        {
                            // The child dictionary mirrors the parent one. It is created once and
                            // then handed down.
                            if (computedChildrenFlatListForRecursion == null)
                                computedChildrenFlatListForRecursion = new Dictionary<Guid, GroupInfo>();

                            // Self-registration plays the same role here as in the parent walk,
                            // ending cycles among children.
                            if (!computedChildrenFlatListForRecursion.ContainsKey(group.Guid.Value))
                                computedChildrenFlatListForRecursion.Add(group.Guid.Value, group); //add itself

                            // ChildGroups is rebuilt fresh on this object.
                            group.ChildGroups = new List<GroupInfo>();
                            var groupChildren = await GetGroupGroupsAsync(group.Guid.Value, transactionName, auditMessageCtx);
                            foreach (var groupChild in groupChildren)
                            {
                                // A child already gathered is linked by reference instead of
                                // loaded again.
                                if (computedChildrenFlatListForRecursion.ContainsKey(groupChild.Item1))
                                    group.ChildGroups.Add(computedChildrenFlatListForRecursion[groupChild.Item1]);
                                else
                                {
                                    // Child recursion passes includingParentTree as false, so
                                    // descending never triggers a parent walk.
                                    var groupChildInfo = await this.GetGroupInfoAsync(null, groupChild.Item1, null, null, null, null,
                                        includingPermissions, includingDomainInfoDetail, false, includingChildTree, transactionName, auditMessageCtx, computedParentsFlatListForRecursion, computedChildrenFlatListForRecursion);
                                    // The first entry of the nested result is added as the child.
                                    group.ChildGroups.Add(groupChildInfo[0]);
                                }
                            }

                            //put all children to cach ... now one call added more than one child groups
                            //so put them to cache (to not have to call it again ... and even with "expected" recursion - cycle in cycle...)
                            //But I have to do it after all group processed in recursion
                            var childrenGroups = computedChildrenFlatListForRecursion.Where(x => x.Key != group.Guid.Value);
                            // Children gathered during the walk, except the current group, are
                            // written to the cache with the same flags.
                            foreach (var cg in childrenGroups)
                            {
                                await SetOrUpdateGroupCacheGetCopy(cg.Value, transactionName, auditMessageCtx,
                                    includingParentTree, includingChildTree, includingPermissions, false, false);
                            }
                        }
                    }
                }
                finally
                {
                    // The finally block commits a self-opened transaction even when enrichment
                    // throws. Nothing is rolled back here.
                    if (isTransactionSet == false)
                    {
                        CommitTransaction(transactionName);
                    }
                }
            }

            // The same list the provider returned is handed back, now enriched in place.
            return groups;
        }

        #endregion
    }
}

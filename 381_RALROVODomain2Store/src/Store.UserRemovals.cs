/*
 * Holds the removal operations of the Store partial class, plus a few lookups and helpers.
 * DeleteUserAuthInfoAsync, RemoveUserFromGroupAsync and ClearUserDiffPermissionsAsync share one
 * pattern. Each reuses the caller's transaction when IsTransactionSet finds it, or opens its own
 * uniquely named one. It then writes an audit message and calls the provider store under that
 * name, clears the affected local caches and notifies ChangeController. Last, it commits or rolls
 * back only a transaction it opened itself. The other removals run under whatever transaction name
 * the caller passed. Each public method times its work with a StoreStatisticsOperator, rethrows
 * DomainException unchanged and wraps any other exception as a DomainException of type unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Interfaces;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Store.Cache;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store
{
    /// <summary>
    /// Store cache implementation
    /// </summary>
    public partial class Store
    {
        /// <summary>
        /// Delete UserAuthInfo
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="authInfo"></param>
        /// <param name="transactionName"></param>
        /// <param name="auditMessageCtx"></param>
        /// <returns></returns>
        public async Task DeleteUserAuthInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // The outer try wraps the whole body so that the validation error, transaction start
            // failures and anything rethrown by the inner catch all leave as DomainException.
            try
            {
                // auth can't be null
                if (!authInfo.Type.HasValue || !authInfo.Guid.HasValue)
                {
                    // Type is used both in the audit text and in the token lookup, and Guid
                    // identifies the record to delete, so a partly filled AuthInfo is rejected
                    // before any transaction is opened.
                    throw new DomainException(DomainExceptionType.unknown, "On deleting authInfo Type and Guid must be set");
                }
                // transaction
                bool transactionWasSet = IsTransactionSet(transactionName);
                // When no transaction exists under the given name, this call becomes its owner and
                // must commit or roll it back itself; otherwise the caller keeps that duty.
                if (!transactionWasSet)
                {
                    // The random Guid suffix keeps concurrent calls from colliding on the same
                    // transaction name.
                    transactionName = "DeleteUserAuthInfoAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }
                // The statistics operator is created after the name is settled, so a self-opened
                // transaction is recorded under its generated name.
                using (var statsOperator = new StoreStatisticsOperator(transactionName, "DeleteUserAuthInfo"))
                {
                    try
                    {
                        // this area should be in transaction
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                            string.Format("Users authInfo ({0}) deleted", authInfo.Type),
                            transactionName);
                        // The audit insert comes first and the provider delete second, both under
                        // the same transaction name, so committing or rolling back that
                        // transaction settles them together.
                        await StoreProvider.GetProvider().GetStore().DeleteUserAuthInfoAsync(userGuid, authInfo, transactionName);

                        // Tokens are looked up by user and by the same auth type that was just
                        // deleted, and each is removed one at a time through TokenCache under the
                        // same transaction and audit context; zero tokens simply skips the loop.
                        var tokens = await TokenCache.GetInstance().GetTokens(userGuid, authInfo.Type);
                        foreach (var a in tokens)
                        {
                            await TokenCache.GetInstance().DeleteToken(a.Token, transactionName, auditMessageCtx);
                        }

                        // The auth info cache entry for the user is dropped before the commit, so
                        // the next read goes back to the store rather than serving the deleted
                        // record.
                        m_UserAuthInfoCache.ClearCachedItem(userGuid);
                        await RALROVO.Domain2.Store.Changes.ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);
                        // A caller-supplied transaction is left open here; the caller commits it
                        // along with its other work.
                        if (!transactionWasSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        // unable to do anything with internal exceptions
                        if (!transactionWasSet)
                        {
                            // Only a transaction opened by this call is rolled back; the bare
                            // throw keeps the original exception so the outer handlers can pass or
                            // wrap it.
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                }
            }
            catch (DomainException)
            {
                // DomainException passes through unchanged so its type and message reach the
                // caller.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, including ones from the provider or TokenCache, is wrapped
                // with type unknown and the original as inner exception.
                throw new DomainException(DomainExceptionType.unknown, e);
            }
        }

        /// <summary>
        /// Unlike DeleteUserAuthInfoAsync, this requires only the Guid, opens no transaction,
        /// writes no audit message and touches no cache; it forwards the caller's transaction name
        /// unchanged to the provider.
        /// </summary>
        public async Task DeleteUserAuthHistoryInfoAsync(Guid userGuid, AuthInfo authInfo, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (var statsOperator = new StoreStatisticsOperator(transactionName, "DeleteUserAuthHistoryInfo"))
            {
                try
                {
                    // auth can't be null
                    if (!authInfo.Guid.HasValue)
                    {
                        // A missing Guid is reported before the provider is called, inside the
                        // try, so it leaves through the DomainException rethrow.
                        throw new DomainException(DomainExceptionType.unknown, "On deleting authInfoHistory Guid must be set");
                    }
                    await StoreProvider.GetProvider().GetStore().DeleteUserAuthHistoryInfoAsync(userGuid, authInfo, transactionName);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.unknown, e);
                }
            }
        }

        /// <summary>
        /// Removes user from group
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="groupGuid"></param>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        public async Task RemoveUserFromGroupAsync(Guid userGuid, Guid groupGuid, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // The statistics operator records under the name passed in, because a self-opened
            // transaction name is generated later inside the membership check.
            using (var statsOperator = new StoreStatisticsOperator(transactionName, "RemoveUserFromGroup"))
            {
                try
                {
                    // When CheckUserInGroup returns false, the method returns without error and
                    // without audit, store call, cache change or notification, so removing a
                    // non-member is a no-op.
                    if (await StoreRules.CheckUserInGroup(userGuid, groupGuid, transactionName, auditMessageCtx))
                    {
                        // transaction
                        bool transactionWasSet = IsTransactionSet(transactionName);
                        if (!transactionWasSet)
                        {
                            // Same ownership rule as the other removals: a new uniquely named
                            // transaction is opened only when the caller's name is not a live
                            // transaction.
                            transactionName = "RemoveUserFromGroupAsync_" + Guid.NewGuid().ToString();
                            StartTransaction(transactionName, false);
                        }
                        try
                        {
                            // this area should be in transaction
                            await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                                string.Format("User {0} removed from {1}", userGuid, groupGuid),
                                transactionName);
                            // The store removal runs after the audit insert under the same
                            // transaction name, keeping the audit row and the membership change
                            // together.
                            await StoreProvider.GetProvider().GetStore().RemoveUserFromGroupAsync(userGuid, groupGuid, transactionName);
                            // update cache
                            m_UserCache.ClearCachedItem(userGuid);
                            // Both the user cache and the user's group list cache are cleared,
                            // because group membership can appear in either.
                            m_UserGroupsCache.ClearCachedItem(userGuid);
                            await RALROVO.Domain2.Store.Changes.ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);
                            // Both sides of the membership change are announced, the user first
                            // and then the group, each under the same transaction and audit
                            // context.
                            await RALROVO.Domain2.Store.Changes.ChangeController.Instance.GroupChanged(groupGuid, transactionName, auditMessageCtx);
                            // end transaction
                            if (!transactionWasSet)
                            {
                                // Commit happens only after cache clearing and both notifications
                                // succeed; a throw from any of them leads to rollback of an owned
                                // transaction.
                                CommitTransaction(transactionName);
                            }
                        }
                        catch
                        {
                            // unable to do anything with internal exceptions
                            if (!transactionWasSet)
                            {
                                // Rollback is limited to an owned transaction; a caller's
                                // transaction is left for the caller to roll back.
                                RollbackTransaction(transactionName);
                            }
                            throw;
                        }
                    }
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.unknown, e);
                }
            }	// using
        }

        /// <summary>
        /// Delete user metadata
        /// </summary>
        /// <param name="metadataGuid"></param>
        /// <param name="userGuid"></param>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        public async Task DeleteUserMetadataAsync(Guid metadataGuid, Guid userGuid, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (var statsOperator = new StoreStatisticsOperator(transactionName, "DeleteUserMetadata"))
            {
                try
                {
                    // SelectMany flattens the metadata of every entry MetadataCache returns for
                    // the user into one sequence to search.
                    var allMetadata = (await MetadataCache.GetInstance().GetMetadata(userGuid)).SelectMany(x => x.Metadata);
                    // The existence check turns a delete of an unknown metadata Guid into a
                    // DomainException before MetadataCache is asked to delete anything.
                    if (null == allMetadata.FirstOrDefault(x => x.Guid == metadataGuid))
                    {
                        throw new DomainException(DomainExceptionType.unknown, "Internal store error: original metadata not found");
                    }
                    // The delete goes through MetadataCache with only the audit context; the
                    // transaction name is passed solely to the change notification that follows.
                    await MetadataCache.GetInstance().DeleteMetadata(userGuid, metadataGuid, auditMessageCtx);
                    await RALROVO.Domain2.Store.Changes.ChangeController.Instance.UserChanged(userGuid, transactionName, auditMessageCtx);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.unknown, e);
                }
            }	// using
        }

        /// <summary>
        /// Clear user DIFF permission's mask
        /// </summary>
        /// <param name="userGuid"></param>
        /// <param name="domainGuid"></param>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        public async Task ClearUserDiffPermissionsAsync(Guid userGuid, Guid domainGuid, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // transaction
                bool transactionWasSet = IsTransactionSet(transactionName);
                if (!transactionWasSet)
                {
                    // The generated name is used for the statistics operator, the audit insert and
                    // the provider call alike.
                    transactionName = "ClearUserDiffPermissionsAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName, false);
                }
                using (var statsOperator = new StoreStatisticsOperator(transactionName, "ClearUserDiffPermissions"))
                {
                    try
                    {
                        // this area should be in transaction
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                            "User DIFF permissions cleared",
                            transactionName);
                        // The store clears the user's DIFF permissions for the given domain only,
                        // after the audit message is written in the same transaction.
                        await StoreProvider.GetProvider().GetStore().ClearUserDiffPermissionsAsync(userGuid, domainGuid, transactionName);
                        // update cache
                        m_UserCache.ClearCachedItem(userGuid);
                        // This uses the UserChanged overload keyed by domain and user Guids, not
                        // the transaction and audit context overload used by the other removals.
                        RALROVO.Domain2.Store.Changes.ChangeController.Instance.UserChanged(domainGuid, userGuid);
                        // end transaction
                        if (!transactionWasSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        // unable to do anything with internal exceptions
                        if (!transactionWasSet)
                        {
                            // As in the other owned-transaction methods, rollback is skipped when
                            // the transaction belongs to the caller.
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                }
            }
            catch (DomainException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new DomainException(DomainExceptionType.unknown, e);
            }
        }

        /// <summary>
        /// Removes user from domain (with role clearance)
        /// </summary>
        /// <param name="userInfoBase"></param>
        /// <param name="domain"></param>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        public async Task RemoveUserFromDomainAsync(UserInfoBase userInfoBase, Guid domain, string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            using (var statsOperator = new StoreStatisticsOperator(transactionName, "RemoveUserFromDomain"))
            {
                try
                {
                    // checks
                    if (!userInfoBase.Guid.HasValue || userInfoBase.DomainInfoRole == null || !userInfoBase.DomainInfoRole.Role.HasValue)
                    {
                        // Guid, DomainInfoRole and its Role must all be present; a missing one is
                        // reported before any lookup or write.
                        throw new DomainException(DomainExceptionType.unknown, "domainInfoRole can't be null on Remove");
                    }
                    var delRole = userInfoBase.DomainInfoRole.Role.Value;
                    // When the target domain differs from the user's owner domain, an external
                    // domain membership is being removed, and the user must already have a role
                    // there.
                    if (userInfoBase.OwnerContext_Domain != domain)
                    {
                        // we are removing external domain from user, so it should be registered for user
                        var currRole = (await GetUserExternalDomainsAsync(userInfoBase.Guid.Value, transactionName, auditMessageCtx))
                            .FirstOrDefault(x => x.OwnerContext_Domain == domain);
                        if (currRole == null)
                        {
                            // Reported as InvalidInput rather than unknown because the request
                            // names a domain the user has no external role in.
                            throw new DomainException(DomainExceptionType.InvalidInput, "User hasn't role in this domain yet");
                        }
                        var c_rm = currRole.Role.Value;
                    }
                    // The format indexes are swapped: {1} receives the user Guid and {0} the
                    // domain, so user U in domain D reads "User U role in domain D cleared".
                    await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx,
                        string.Format("User {1} role in domain {0} cleared", domain.ToString(), userInfoBase.Guid.ToString()),
                        transactionName);
                    // No transaction is opened here; the audit insert and the store removal both
                    // run under whatever name the caller supplied.
                    await StoreProvider.GetProvider().GetStore().RemoveUserFromDomainAsync(userInfoBase, domain, transactionName);
                    // update cache
                    m_UserCache.ClearCachedItem(userInfoBase);
                    RALROVO.Domain2.Store.Changes.ChangeController.Instance.UserChanged(domain, userInfoBase.Guid.Value);
                    // After the user and the domain are announced as changed, the user's cached
                    // permission data for that domain is dropped through PermissionManager.
                    RALROVO.Domain2.Store.Changes.ChangeController.Instance.DomainChanged(domain);
                    // change user permission cache
                    RALROVO.Domain2.Shared.Permissions.PermissionManager.RemoveUsersCachedData(userInfoBase, domain);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.unknown, e);
                }
            }	// using
        }

        /// <summary>
        /// Returns known users (with limited user info data)
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="userGuid"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        /// <param name="pageFrom"></param>
        /// <param name="pageTo"></param>
        /// <returns></returns>
        private async Task<List<UserInfoBase>> GetUserInfoBaseInternalAsync(Guid? domainGuid, Guid? userGuid,
            Dictionary<string, string> filter, Dictionary<string, string> orderBy, uint? pageFrom, uint? pageTo,
            bool includingDomainInfoDetail, bool includingUserInfoBaseData, bool includingUserInfoDetail, bool includingPermissions,
            string transactionName, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            // The provider is always asked for users without domain detail (the literal false);
            // when includingDomainInfoDetail is set, that detail is filled in below.
            var users = await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(domainGuid, userGuid,
                filter, orderBy, pageFrom, pageTo, false, includingUserInfoBaseData, includingUserInfoDetail, includingPermissions, transactionName).ConfigureAwait(false);

            if (includingDomainInfoDetail)
            {
                // transaction
                bool transactionWasSet = IsTransactionSet(transactionName);
                // A transaction is opened only for the detail lookups, and only when the caller's
                // name is not already a live transaction.
                if (!transactionWasSet)
                {
                    transactionName = "GetGroupInfoInternalAsync_" + Guid.NewGuid().ToString();
                    // The second StartTransaction argument is true here, while the removal methods
                    // pass false.
                    StartTransaction(transactionName, true);
                }
                try
                {
                    // One GetDomainInfoDetailAsync call runs per user, so N users cost N lookups,
                    // all under the same transaction name.
                    foreach (var user in users)
                    {
                        var role = user.DomainInfoRole;
                        // now get domain info separately
                        var domainInfos = await GetDomainInfoDetailAsync(user.OwnerContext_Domain, null, null, null, null, transactionName, auditMessageCtx);
                        // The first entry of the returned list becomes the role's DomainInfo; the
                        // user's DomainInfoRole must be non-null and the list non-empty for this
                        // line to succeed.
                        role.DomainInfo = domainInfos[0];
                    }
                }
                finally
                {
                    if (!transactionWasSet)
                    {
                        // The transaction this method opened is committed in the finally block, so
                        // it is committed when the loop ends by an exception as well, and it is
                        // never rolled back.
                        CommitTransaction(transactionName);
                    }
                }
            }
            // The same list the provider returned is handed back, with DomainInfo filled in on
            // each role when detail was requested.
            return users;
        }


        /// <summary>
        /// Is login concrete (contains no unescaped wildcards)
        /// </summary>
        /// <param name="login"></param>
        /// <returns></returns>
        private bool IsConcreteLogin(string login)
        {
            // generate random replacement
            var ssGuid = Guid.NewGuid();
            // The escaped forms "/%" and "/_" are replaced by a Guid string, which holds only hex
            // digits and hyphens, so only unescaped wildcard characters can remain afterwards.
            var newValue = login.Replace("/%", ssGuid.ToString()).Replace("/_", ssGuid.ToString());
            // For example, "ab/_c" becomes "ab" plus the Guid plus "c", which has no wildcard and
            // yields true, while "ab_c" or "ab%" still contain one and yield false.
            return !newValue.Contains('%') && !newValue.Contains('_');
        }

        /// <summary>
        /// Static, so a single lock object is shared by all Store instances.
        /// </summary>
        static object m_constructorLock = new object();

        public static bool SaveMonitoringToStatServer_StoreExtraStats = false;


        /// <summary>
        /// Get all external DOMAIN users
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(Guid domainGuid, string transactionName)
        {
            using (var statsOperator = new StoreStatisticsOperator(transactionName, "GetDomainExternalUsers"))
            {
                try
                {
                    // The provider's pair of Guid-to-role dictionaries is returned as is; only
                    // exception wrapping and statistics timing are added here.
                    return await StoreProvider.GetProvider().GetStore().GetDomainExternalUsersAsync(domainGuid, transactionName);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.unknown, e);
                }
            }	// using
        }

        /// <summary>
        /// Get all external DOMAIN groups
        /// </summary>
        /// <param name="domainGuid"></param>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(Guid domainGuid, string transactionName)
        {
            using (var statsOperator = new StoreStatisticsOperator(transactionName, "GetDomainExternalGroups"))
            {
                try
                {
                    // Same pass-through as the external users lookup, only for groups of the
                    // domain.
                    return await StoreProvider.GetProvider().GetStore().GetDomainExternalGroupsAsync(domainGuid, transactionName);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.unknown, e);
                }
            }	// using
        }

        /// <summary>
        /// Get database permission
        /// </summary>
        /// <param name="transactionName"></param>
        /// <returns></returns>
        public async Task<RALROVO.Domain2.Shared.Permissions.PermissionDataModel.Permission[]> GetPermissionDatabaseAsync(string transactionName)
        {
            using (var statsOperator = new StoreStatisticsOperator(transactionName, "GetPermissionDatabase"))
            {
                try
                {
                    // The permission array comes straight from the provider under the given
                    // transaction name, with no caching at this level.
                    return await StoreProvider.GetProvider().GetStore().GetPermissionDatabaseAsync(transactionName);
                }
                catch (DomainException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new DomainException(DomainExceptionType.unknown, e);
                }
            }	// using
        }
    }
}

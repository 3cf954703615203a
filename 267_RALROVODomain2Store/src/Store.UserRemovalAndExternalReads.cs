/*
 * Wraps provider-store calls that remove a user's diff permissions or domain role, and that read a
 * domain's external users, external groups and permission lists. Each public call runs inside a
 * StoreStatisticsOperator scope, and most also run inside a named timing measurement. A
 * DomainException is rethrown, and any other exception is wrapped as UNKNOWN_ERROR. The two
 * removal methods write an audit message and then delegate to the provider store. After that they
 * drop the user's cache entry and raise ChangeController notifications, so later reads and
 * listeners see the new state. ClearUserDiffPermissionsAsync and the private user loader start
 * their own transaction only when the caller's transaction name is not already active, and only
 * then do they close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Store.Changes;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.Domain2.Store
{
    public partial class Store
    {
        /// <summary>
        /// Static, so a single lock object is shared by every Store instance.
        /// </summary>
        private static object m_constructorLock = new object();
        /// <summary>
        /// Static switch that starts as false; one setting applies to all Store instances in the
        /// process.
        /// </summary>
        public static bool SaveMonitoringToStatServer_StoreExtraStats = false;


        /// <summary>
        /// Removes the user's diff permissions in the given domain. It works inside the caller's
        /// transaction when one is active, and otherwise inside a private transaction that it
        /// commits on success and rolls back on failure.
        /// </summary>
        public async Task ClearUserDiffPermissionsAsync(Guid userGuid, Guid domainGuid, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            try
            {
                // When the caller already owns this transaction, the method only joins it and
                // leaves commit and rollback to the caller.
                bool isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    // A fresh Guid suffix keeps concurrent calls from sharing or colliding on one
                    // transaction name.
                    transactionName = "ClearUserDiffPermissionsAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName);
                }

                using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "ClearUserDiffPermissions", auditMessageCtx))
                {
                    // Starts a timing entry that the finally block stops under the same key, so
                    // every exit path closes the measurement.
                    TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, ("Store.ClearUserDiffPermissions"), null);
                    try
                    {
                        // The audit row is written before the provider change, under the same
                        // transaction name as the change.
                        await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, "User DIFF permissions cleared", transactionName, orig: null, change: null, origs: null, changes: null);

                        await StoreProvider.GetProvider().GetStore().ClearUserDiffPermissionsAsync(userGuid, domainGuid, transactionName, auditMessageCtx);

                        // Drops the cached user so the next read goes back to the store and no
                        // longer sees the cleared permissions.
                        m_UserCache.ClearCachedItem(userGuid, null, transactionName);

                        // Notifies listeners that everything about this user in the domain may
                        // have changed.
                        Changes.ChangeController.Instance.UserChanged(domainGuid, userGuid, ChangeController.ChangeRegisterType.All);

                        if (!isTransactionSet)
                        {
                            CommitTransaction(transactionName);
                        }
                    }
                    catch
                    {
                        // A rollback happens only for a transaction this method started itself; a
                        // caller's transaction is left for the caller to handle.
                        if (!isTransactionSet)
                        {
                            RollbackTransaction(transactionName);
                        }
                        throw;
                    }
                    finally
                    {
                        TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.ClearUserDiffPermissions", null);
                    }
                } //using (new StoreStatisticsOperator(transactionName, "ClearUserDiffPermissions", auditMessageCtx))
            }
            catch (DomainException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Any non-domain failure reaches callers as a DomainException of type
                // UNKNOWN_ERROR, with the original exception attached.
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
            }
        }

        /// <summary>
        /// Removes the user's role in a domain. It starts no transaction of its own and passes the
        /// caller's transactionName straight through to the audit, the lookup and the provider.
        /// </summary>
        public async Task RemoveUserFromDomainAsync(UserInfoBase userInfoBase, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "RemoveUserFromDomain", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, ("Store.RemoveUserFromDomain"), null);
                try
                {
                    // Preconditions: the user Guid, DomainInfoRole and its Role must all be set.
                    // If any one is missing, the method throws UNKNOWN_ERROR before anything is
                    // written.
                    if (userInfoBase.Guid.HasValue == false ||
                    userInfoBase.DomainInfoRole == null ||
                    userInfoBase.DomainInfoRole.Role.HasValue == false)
                    {
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "domainInfoRole can't be null on Remove");
                    }

                    DomainInfoRole.DomainInfoRoleKeys_Role domainInfoRoleCode = userInfoBase.DomainInfoRole.Role.Value;

                    // When the domain is not the user's owner domain, the user must already hold
                    // an external role there. For example, a user owned by domain A who is removed
                    // from domain B must appear among A's external roles for B.
                    if (userInfoBase.OwnerContext_Domain != domain)
                    {
                        var userExternalDomainsRoles = await GetUserExternalDomainsAsync(userInfoBase, false, transactionName, auditMessageCtx);
                        DomainInfoRole externalDomainRole = userExternalDomainsRoles.FirstOrDefault(x => x.OwnerContext_Domain == domain);
                        if (externalDomainRole == null)
                        {
                            // Throwing here stops the method before the audit or provider call, so
                            // nothing is changed for a user without a role in the domain.
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "User hasn't role in this domain yet");
                        }

                        var externalDomainCode = externalDomainRole.Role.Value;
                    }

                    await StoreRules.InsertAuditDataMessageAsync(auditMessageCtx, $"User {userInfoBase.Guid.ToString()} role in domain {domain.ToString()} cleared", transactionName, orig: null, change: null, origs: null, changes: null);

                    await StoreProvider.GetProvider().GetStore().RemoveUserFromDomainAsync(userInfoBase, domain,
                        transactionName, auditMessageCtx);

                    // This overload clears the cache by the UserInfoBase object, whereas the
                    // diff-permission path clears it by Guid.
                    m_UserCache.ClearCachedItem(userInfoBase, transactionName);

                    Changes.ChangeController.Instance.UserChanged(domain, userInfoBase.Guid.Value,
                        ChangeController.ChangeRegisterType.All);

                    // The domain itself is also signalled, because its membership changed as well
                    // as the user.
                    Changes.ChangeController.Instance.DomainChanged(domain, ChangeController.ChangeRegisterType.All);

                    // Drops cached permission data for this user and domain, so later permission
                    // checks do not use the removed role.
                    PermissionManager.RemoveUsersCachedData(userInfoBase, domain);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.RemoveUserFromDomain", null);
                }
            } //using (new StoreStatisticsOperator(transactionName, "RemoveUserFromDomain", auditMessageCtx))
        }

        #region Read Group

        /// <summary>
        /// Returns a pair of dictionaries, each mapping a Guid to a role, exactly as the provider
        /// store builds them. Only exception wrapping and timing are added here.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>,
            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalUsersAsync(
            Guid domainGuid, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "GetDomainExternalUsers", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, ("Store.GetDomainExternalUsers"), null);
                try
                {
                    return await StoreProvider.GetProvider().GetStore().
                        GetDomainExternalUsersAsync(domainGuid, transactionName,
                            auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainExternalUsers", null);
                }
            } //using (new StoreStatisticsOperator(transactionName, "GetDomainExternalUsers", auditMessageCtx))
        }

        /// <summary>
        /// Same pass-through as GetDomainExternalUsersAsync, but for groups. The result is again
        /// two Guid-to-role dictionaries taken directly from the provider.
        /// </summary>
        public async Task<Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>,
            Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>>> GetDomainExternalGroupsAsync(Guid domainGuid, string transactionName,
            AuditMessageCtx auditMessageCtx)
        {
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "GetDomainExternalGroups", auditMessageCtx))
            {
                TimePerformanceVer2.GetInstance.Start(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, ("Store.GetDomainExternalGroups"), null);
                try
                {
                    return await StoreProvider.GetProvider().GetStore().
                        GetDomainExternalGroupsAsync(domainGuid, transactionName,
                            auditMessageCtx);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
                finally
                {
                    TimePerformanceVer2.GetInstance.Stop(auditMessageCtx?.DebugDiagnostic?.DebugDiagnosticId, "Store.GetDomainExternalGroups", null);
                }
            } //using (new StoreStatisticsOperator(transactionName, "GetDomainExternalGroups", auditMessageCtx))
        }
        #endregion

        //Get all entities
        public async Task<Permission[]> GetPermissionListAsync(string[] appNames, string transactionName)
        {
            // Runs with no audit context and no timing entry, so only the statistics scope and
            // exception wrapping surround the provider call.
            using (var storeStatisticsOperator = new StoreStatisticsOperator(transactionName, "GetPermissionList", null))
            {
                try
                {
                    return await StoreProvider.GetProvider().GetStore().GetPermissionListAsync(appNames, transactionName);
                }
                catch (DomainException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, ex);
                }
            }
        }

        //Auth
        private async Task<List<UserInfoBase>> GetUserInfoBaseInternalAsync(Guid? domainGuid, Guid? userGuid,
                                                 Dictionary<string,string> filter,
                                                 Dictionary<string,string> orderBy,
                                                 uint? pageFrom, uint? pageTo,
                                                 bool includingDomainInfoDetail,
                                                 bool includingUserInfoBaseData,
                                                 bool includingUserInfoDetail,
                                                 bool includingPermissions,
                                                 string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // The provider is always asked without domain detail, because that detail is attached
            // below, one user at a time, only when it is requested.
            var users = await StoreProvider.GetProvider().GetStore().GetUserInfoBaseAsync(domainGuid, userGuid, filter,
                                                        orderBy, pageFrom, pageTo, false,
                                                        includingUserInfoBaseData, includingUserInfoDetail,
                                                        includingPermissions, transactionName, auditMessageCtx).ConfigureAwait(false);

            if (includingDomainInfoDetail)
            {
                // The per-user domain lookups share one transaction, either the caller's or a new
                // one that this method owns.
                bool isTransactionSet = IsTransactionSet(transactionName);
                if (!isTransactionSet)
                {
                    transactionName = "GetGroupInfoInternalAsync_" + Guid.NewGuid().ToString();
                    StartTransaction(transactionName);
                }

                try
                {

                    // Each user causes one GetDomainInfoDetailAsync call. With three users, that
                    // means three lookups inside the same transaction.
                    foreach (var user in users)
                    {
                        var domainInfoRole = user.DomainInfoRole;
                        var domainInfoDetail = await GetDomainInfoDetailAsync(user.OwnerContext_Domain, null, null, null, null, transactionName, auditMessageCtx, true);
                        // Only the first element of the lookup result is used, and it is attached
                        // to the user's existing DomainInfoRole.
                        domainInfoRole.DomainInfo = domainInfoDetail[0];
                    }
                }
                finally
                {
                    // The owned transaction is committed in finally, whether or not the loop
                    // completed. A caller's transaction is left open.
                    if (!isTransactionSet)
                    {
                        CommitTransaction(transactionName);
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Returns true when the helper finds none of its filter characters in the login. In that
        /// case the login is taken as one exact name rather than a pattern.
        /// </summary>
        private bool IsConcreteLogin(string login)
        {
            return DataModelHelpers.CheckIfStringContainsCharsForFilter(login) == false;
        }

    }
}

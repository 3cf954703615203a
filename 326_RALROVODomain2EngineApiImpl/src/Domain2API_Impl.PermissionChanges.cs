/*
 * Applies one requested state to a set of permissions for a single user or group within a domain,
 * and looks up a user by fully qualified name through the auth provider. The user and group paths
 * follow the same order: record the permission type on the audit context, load the target, check
 * that the caller is permitted and within its limits, merge the requests into the target's
 * differential list, let StoreRules recompute it, then persist it or clear it when empty. A second
 * pass reloads the target and re-adds any request that the resulting effective permissions do not
 * reflect. The last update is then stamped with the caller's Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Auth;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using static RALROVO.Domain2.Shared.DataModel.UserInfoBase;
using static RALROVO.Domain2.Shared.DataModel.PermissionInfo;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        #region CHANGE USER PERMISSIONS
        /// <summary>
        /// Both DomainException checks run before this method writes anything, and every store call
        /// shares transactionName and auditMessageCtx.
        /// </summary>
        private async Task ChangeUserPermissionAsync(UserInfoBase authUser, PermissionContext permissionCtx, Guid user, Guid domain, Guid[] reqPermissions, PermissionInfoKeys_State state, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var permissionType = authUser.DeterminePermissionType(permissionCtx, userGuid: user);
            auditMessageCtx.PermType = permissionType;

            // Only the first result is used, so an empty result makes the indexer throw
            // ArgumentOutOfRangeException.
            List<UserInfoBase> query = await Store.Store.GetInstance().GetUserInfoBaseAsync(userGuid: user, noPermissions: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
            UserInfoBase user2update = query[0];
            
            List<PermissionInfo> permissions = new List<PermissionInfo>();
            // Every request gets the same state and domain, with domain and user as owner context;
            // a Guid repeated in reqPermissions produces repeated entries.
            foreach (Guid guid in reqPermissions)
            {
                PermissionInfo permission = new PermissionInfo { OwnerContext_Domain = domain, OwnerContext_User = user, Guid = guid, State = state, Domain = domain };
                permissions.Add(permission);
            }

            // The target has to be loaded first because the check is evaluated against it for the
            // PermissionInfo_Diff key.
            if (!PermissionManager.IsPermitted(authUser, user2update, UserInfoBaseKeys.PermissionInfo_Diff, permissionType, permissionCtx))
            {
                throw new DomainException(DomainExceptionType.CallerError_PermissionDenied, string.Format("ChangeUserPermission -> PermissionInfo@{0}:Guid", permissionType.ToString()));
            }
            //Use check limits to see if user can change permissions of other person
            var keysToUpdate = new List<UserInfoBaseKeys>(new UserInfoBaseKeys[] { UserInfoBaseKeys.PermissionInfo_Diff });

            // Limits are checked against the caller's role in the domain; the target user's own
            // role is fetched afterwards, only for the diff computation.
            var authenticatedDomainRole = await GetUserRoleInDomainAsync(authUser, domain, transactionName, auditMessageCtx);
            if (!(await CheckPermissionLimitsAsync(authUser, permissions, domain, authenticatedDomainRole, transactionName, auditMessageCtx)))
            {
                throw new DomainException(DomainExceptionType.CallerError_PermissionLimitExceeded, "User hasn't rights or hasn't role for permission change");
            }
            var user2updateDomainRole = await GetUserRoleInDomainAsync(user2update, domain, transactionName, auditMessageCtx);
            // Because all requests share one state, this collects the Guids of existing diff
            // entries in this domain that hold the opposite state.
            var permissionsWithAnotherState = user2update.PermissionInfo_Diff.Where(x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain && x.State != y.State) != null).Select(x => (Guid)x.Guid).ToList();
            // Drops every existing diff entry in this domain whose Guid is requested, whatever its
            // state.
            user2update.PermissionInfo_Diff = user2update.PermissionInfo_Diff.Where(x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
            // Re-adds the requests except those whose state flipped, so a request opposite to an
            // existing entry cancels it. Example: the diff holds P1 and P2 in state A; requesting
            // P1 and P3 in state B removes P1, keeps P2 and adds only P3.
            user2update.PermissionInfo_Diff.AddRange(permissions.Where(x => !permissionsWithAnotherState.Contains((Guid)x.Guid)));
            //Compute DIFF
            await StoreRules.ComputeUserDIFFPermision(user2update, domain, user2updateDomainRole, transactionName, auditMessageCtx);

            // Only the PermissionInfo_Diff key is written. Count cannot be negative, so when the
            // recomputed list is empty the else branch always clears the stored diff for this user
            // and domain.
            if (user2update.PermissionInfo_Diff.Count > 0)
            {
                await Store.Store.GetInstance().UpdateUserInfoBaseAsync(user2update, keysToUpdate, null, null, transactionName, auditMessageCtx);
            }
            else if (user2update.PermissionInfo_Diff.Count == 0)
            {
                //Clearing of differential permissions...
                await Store.Store.GetInstance().ClearUserDiffPermissionsAsync(user, domain, transactionName, auditMessageCtx);
            }

            //2nd round... Effective Permissions are updated,so we have to do additional check for possible chagnes...
            var user2updateRefreshed = (await Store.Store.GetInstance().GetUserInfoBaseAsync(userGuid: user, noPermissions: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];
            // The reloaded user shows what actually became effective; each request is compared
            // with its effective entry in this domain.
            var permissionsToProcess2ndRound = new List<PermissionInfo>();
            foreach (var permission in permissions)
            {
                //Compare permissions to those effective permissions..
                var pToCheck = user2updateRefreshed.PermissionInfo_Effective.FirstOrDefault(p => p.Guid == permission.Guid && p.Domain == domain);

                if (pToCheck != null)
                {
                    // An effective entry whose state differs from the request means the first
                    // round did not take hold for that permission.
                    if (pToCheck.State != permission.State)
                    {
                        permissionsToProcess2ndRound.Add(permission);
                    }
                }
                else
                {
                    // A request with the enum's default state that has no effective entry at all
                    // is also treated as not applied.
                    if (permission.State == default(PermissionInfoKeys_State))
                    {
                        permissionsToProcess2ndRound.Add(permission);
                    }
                }
            }
            if (permissionsToProcess2ndRound.Count > 0)
            {
                // Replaces any diff entries in this domain for those Guids with the requests,
                // skipping both the cancel rule and the StoreRules recomputation of the first
                // round.
                user2updateRefreshed.PermissionInfo_Diff = user2updateRefreshed.PermissionInfo_Diff.Where(x => permissionsToProcess2ndRound.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
                user2updateRefreshed.PermissionInfo_Diff.AddRange(permissionsToProcess2ndRound);
                await Store.Store.GetInstance().UpdateUserInfoBaseAsync(user2updateRefreshed, keysToUpdate, null, null, transactionName, auditMessageCtx);
            }
            
            // Runs after all writes, recording the caller as the last updater of the target user.
            await UpdateUserLastUpdateAsync((Guid)authUser.Guid, user);
        }
        
        /// <summary>
        /// Same flow as ChangeUserPermissionAsync for a group. Here the permission type is
        /// determined from the domain, not the target. Requests carry no user owner context, and
        /// the group's own domain role drives the diff computation. Updates write the GroupInfo
        /// without a key list.
        /// </summary>
        private async Task ChangeGroupPermissionAsync(UserInfoBase authUser, PermissionContext permissionCtx, Guid group, Guid domain, Guid[] reqPermissions, PermissionInfoKeys_State state, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var permissionType = authUser.DeterminePermissionType(permissionCtx, domainGuid: domain);
            auditMessageCtx.PermType = permissionType;

            List<GroupInfo> query = await Store.Store.GetInstance().GetGroupInfoAsync(groupGuid: group, noPermissions: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
            // An empty result makes the indexer throw before any check runs.
            GroupInfo group2update = query[0];

            var permissions = new List<PermissionInfo>();
            foreach (Guid guid in reqPermissions)
            {
                PermissionInfo permission = new PermissionInfo { OwnerContext_Domain = domain, Guid = guid, State = state, Domain = domain };
                permissions.Add(permission);
            }
            // Denial is checked against the loaded group and its PermissionInfo_Diff key, before
            // the caller's limits.
            if (!PermissionManager.IsPermitted(authUser, group2update, GroupInfo.GroupInfoKeys.PermissionInfo_Diff, permissionType, permissionCtx))
            {
                throw new DomainException(DomainExceptionType.CallerError_PermissionDenied, string.Format("ChangeUserPermission -> PermissionInfo@{0}:Guid", permissionType.ToString()));
            }
            //Use check limits to see if user can change permissions of other person
            //Chek if all permissions are in domain user subscribedTo and if user has needed role for it.. with domain subscribption
            var authenticatedDomainRole = await GetUserRoleInDomainAsync(authUser, domain, transactionName, auditMessageCtx);
            if (!(await CheckPermissionLimitsAsync(authUser, permissions, domain, authenticatedDomainRole, transactionName, auditMessageCtx)))
            {
                throw new DomainException(DomainExceptionType.CallerError_PermissionLimitExceeded, "User hasn't rights or hasn't role for permission change");
            }
            // The group's role, unlike the caller's role used for the limits check, is what
            // StoreRules uses to recompute the diff.
            var groupDomainRole = await GetGroupRoleInDomainAsync(group2update, domain, transactionName, auditMessageCtx);
           
            // As for users, this holds the Guids of existing diff entries in this domain whose
            // state is opposite to the request.
            var permissionsWithAnotherState = group2update.PermissionInfo_Diff.Where(x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain && x.State != y.State) != null).Select(x => (Guid)x.Guid).ToList();

            group2update.PermissionInfo_Diff = group2update.PermissionInfo_Diff.Where(x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
            // Opposite-state requests cancel the stored entry instead of replacing it, and the
            // rest replace or add entries.
            group2update.PermissionInfo_Diff.AddRange(permissions.Where(x => !permissionsWithAnotherState.Contains((Guid)x.Guid)));
            //ComputeDIFF
            await StoreRules.ComputeGroupDIFFPermision(group2update, domain, groupDomainRole, transactionName, auditMessageCtx);

            // The whole group record is written when entries remain; an empty diff is cleared for
            // this group and domain instead.
            if (group2update.PermissionInfo_Diff.Count > 0)
            {
                await Store.Store.GetInstance().UpdateGroupInfoAsync(group2update, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
            }
            else if(group2update.PermissionInfo_Diff.Count == 0)
            {
                await Store.Store.GetInstance().ClearGroupDiffPermissionsAsync(group, domain, transactionName, auditMessageCtx);
            }
            //2nd round... Effective Permissions are updated,so we have to do additional check for possible chagnes...
            var group2updateRefreshed = (await Store.Store.GetInstance().GetGroupInfoAsync(groupGuid: group, noPermissions: true, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];
            // The reloaded group's effective permissions decide which requests need a forced
            // second write.
            var permissionsToProcess2ndRound = new List<PermissionInfo>();
            foreach (var permission in permissions)
            {
                //Compare permissions to those effective permissions..
                var pToCheck = group2updateRefreshed.PermissionInfo_Effective.FirstOrDefault(p => p.Guid == permission.Guid && p.Domain == domain);

                if (pToCheck != null)
                {
                    if (pToCheck.State != permission.State)
                    {
                        permissionsToProcess2ndRound.Add(permission);
                    }
                }
                else
                {
                    // A missing effective entry only counts as unapplied when the requested state
                    // is the enum's default value.
                    if (permission.State == default(PermissionInfoKeys_State))
                    {
                        permissionsToProcess2ndRound.Add(permission);
                    }
                }
            }
            // The forced entries overwrite any diff entries in this domain for the same Guids,
            // without recomputation.
            if (permissionsToProcess2ndRound.Count > 0)
            {
                group2updateRefreshed.PermissionInfo_Diff = group2updateRefreshed.PermissionInfo_Diff.Where(x => permissionsToProcess2ndRound.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
                group2updateRefreshed.PermissionInfo_Diff.AddRange(permissionsToProcess2ndRound);
                await Store.Store.GetInstance().UpdateGroupInfoAsync(group2updateRefreshed, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
            }
            
            // Stamped last, after every write for the group has completed.
            await UpdateGroupLastUpdateAsync((Guid)authUser.Guid, group);
        }
        #endregion
        #region WORKING WITH GROUPS
        /// <summary>
        /// Thin wrapper that awaits the AuthProvider singleton's lookup, passing the same
        /// transaction and audit context.
        /// </summary>
        private async Task<UserInfoBase> GetUserByFullyQualifiedName(string fullyQualifiedName, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            return await AuthProvider.GetInstance().GetUserByFullyQualifiedName(fullyQualifiedName, transactionName, auditMessageCtx);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using RALROVO.Domain2.Auth;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
	    #region User permission change


	    /// <summary>
	    /// Change user permission in Domain scope - assign or remove permission
	    /// </summary>
	    /// <param name="authUser">Auth to check admin rights to the change</param>
	    /// <param name="permissionCtx">PermissionsContext for Auth</param>
	    /// <param name="user">Change rights for this user</param>
	    /// <param name="domain">Domain context</param>
	    /// <param name="reqPermissions">Permission guids for processing</param>
	    /// <param name="state">Add or Remove permissions</param>
	    /// <param name="transactionName">Name of transaction for audit purpose</param>
	    /// <param name="auditMessageCtx">For the store setting audit</param>
	    /// <returns></returns>
	    private async Task ChangeUserPermissionAsync(UserInfoBase authUser, PermissionDataKeys.PermissionContext permissionCtx, Guid user, Guid domain, Guid[] reqPermissions,
		    PermissionInfo.PermissionInfoKeys_State state, String transactionName, AuditMessageCtx auditMessageCtx)
	    {
		    // Permission type is determined against the target user with no domain. The group path
		    // passes the domain instead.
		    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, user, null);
		    auditMessageCtx.PermType = permissionType;
		    //Get user to update permission for
		    List<UserInfoBase> users = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user, null, null, null, null, false,
			    false, false, true, transactionName, auditMessageCtx);
		    // Assumes the lookup returns the user. An empty list throws
		    // ArgumentOutOfRangeException here before any check or write.
		    UserInfoBase user2update = users[0];

		    // One entry per requested guid. A repeated guid yields repeated entries and all of
		    // them are merged. An empty array leaves the diff as it was, though it is still saved
		    // or cleared.
		    List<PermissionInfo> permissions = new List<PermissionInfo>();
		    foreach (Guid p in reqPermissions)
		    {
			    PermissionInfo permissionInfo = new PermissionInfo
			    {
				    OwnerContext_Domain = domain,
				    OwnerContext_User = user,
				    Guid = p,
				    State = state,
				    Domain = domain
			    };
			    permissions.Add(permissionInfo);
		    }

		    //Check permissions, admin can give any permission to subordinate user.
		    if (!PermissionManager.IsPermitted(authUser, user2update, UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff, permissionType, permissionCtx))
		    {
			    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, String.Format("ChangeUserPermission -> PermissionInfo@{0}:Guid",
				    permissionType.ToString()));
		    }

		    PermissionInfo byGroup = null;
		    if (byGroup == null)
		    {
				// Both updates below write only the diff field of the user.
				List<UserInfoBase.UserInfoBaseKeys> keysToUpdate = new List<UserInfoBase.UserInfoBaseKeys>
				    {
					    UserInfoBase.UserInfoBaseKeys.PermissionInfo_Diff
				    };

			    //Reason - by Role
			    DomainInfoRole.DomainInfoRoleKeys_Role userRole = await GetUserRoleInDomainAsync(authUser, domain, transactionName, auditMessageCtx);

			    //Check if user hasn't rights or no role for this operation
			    if (!await CheckPermissionLimitsAsync(authUser, permissions, domain, userRole, transactionName, auditMessageCtx))
			    {
				    // Both the field-level check above and this role-limit check run before
				    // anything is written, so a refusal leaves stored data unchanged.
				    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, 
					    "User hasn't rights or hasn't role for permission change");
			    }

			    // The target's role is read before the merge because ComputeUserDIFFPermision
			    // needs it to recheck the merged diff.
			    DomainInfoRole.DomainInfoRoleKeys_Role user2updateRole = await GetUserRoleInDomainAsync(user2update, domain,
				    transactionName, auditMessageCtx);

			    //Compare DiffUsers with new perms
			    List<Guid> permissionsWithAnotherState = user2update.PermissionInfo_Diff.Where(
				    x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain &&
				                                         y.State != x.State) != null)
				    .Select(x => x.Guid.Value).ToList();

			    //set new permissions
			    user2update.PermissionInfo_Diff = user2update.PermissionInfo_Diff.Where(x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
			    // Merge rule for this domain. A requested guid whose stored entry has the opposite
			    // state cancels it, so both disappear. Otherwise the request replaces the stored
			    // entry or is added. Example: stored G1 REMOVE plus request G1 ADD leaves no G1
			    // entry; stored G2 ADD plus request G2 ADD leaves one new G2 ADD. Entries of other
			    // domains are kept untouched.
			    user2update.PermissionInfo_Diff.AddRange(permissions.Where(x => permissionsWithAnotherState.Contains(x.Guid.Value) == false));

			    //Need to recheck deletions
			    await Store.Rules.StoreRules.ComputeUserDIFFPermision(user2update, domain, user2updateRole, transactionName, auditMessageCtx);

			    //Save new data - if any
			    if (user2update.PermissionInfo_Diff.Count > 0)
			    {
				    // An empty diff is cleared through its own call rather than saved as an empty
				    // list. The choice is made only after ComputeUserDIFFPermision has run.
				    await
					    Store.Store.GetInstance()
						    .UpdateUserInfoBaseAsync(user2update, keysToUpdate, null, null, transactionName, auditMessageCtx);
			    }
			    else if (user2update.PermissionInfo_Diff.Count == 0)
			    {
				    await
					    Store.Store.GetInstance()
						    .ClearUserDiffPermissionsAsync(user, domain, transactionName, auditMessageCtx);
			    }

			    //Get data for update purpose - old eff permissions
			    UserInfoBase user2updateFinal = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user, null,
				    null, null, null, false,
				    false, false, true, transactionName, auditMessageCtx))[0];

			    List<PermissionInfo> permissionsToProcess2ndRound = new List<PermissionInfo>();
			    foreach (PermissionInfo permission in permissions)
			    {
				    // The user is read again after the save so effective permissions reflect the
				    // merged diff. The lookup is limited to this domain.
				    PermissionInfo oldEffectivePermission = user2updateFinal.PermissionInfo_Effective.FirstOrDefault(p => p.Guid == permission.Guid &&
				                                                                                                           p.Domain == domain);
				    //Exist in eff
				    if (oldEffectivePermission != null)
				    {
					    //And State differs
					    if (permission.State != oldEffectivePermission.State)
					    {
						    permissionsToProcess2ndRound.Add(permission);
					    }
					    //No change needed
				    }
				    //This permission isn't effective yet - so only add and not remove
				    else
				    {
					    // A REMOVE for a permission that is not effective already has its result,
					    // so only ADD is forced.
					    if (permission.State == PermissionInfo.PermissionInfoKeys_State.ENABLE)
					    {
						    permissionsToProcess2ndRound.Add(permission);
					    }
				    }
			    }

			    if (permissionsToProcess2ndRound.Count > 0)
			    {
				    // Any requested permission whose effective state still differs from the
				    // request is written into the diff as is. This replaces any entry of the same
				    // guid in this domain, then saves a second time.
				    user2updateFinal.PermissionInfo_Diff = user2updateFinal.PermissionInfo_Diff.Where(x => permissionsToProcess2ndRound.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
				    user2updateFinal.PermissionInfo_Diff.AddRange(permissionsToProcess2ndRound);

				    await
					    Store.Store.GetInstance()
						    .UpdateUserInfoBaseAsync(user2updateFinal, keysToUpdate, null, null, transactionName, auditMessageCtx);
			    }
				
				//Update User last access after corrections
				await UpdateUserLastUpdateAsync(authUser.Guid.Value, user);

		    }
		    else
		    {
			    throw new DomainException(DomainExceptionType.INPUT_ERROR, "User already have one or more of these permissions: " +
				    byGroup.Guid.ToString());
		    }
	    }

	    #endregion
	    #region Group permission management

	    /// <summary>
	    /// Same flow as ChangeUserPermissionAsync for a group. It checks rights and role limits,
	    /// merges into the stored diff, rechecks, saves or clears, then forces entries whose
	    /// effective state still differs and records the last change.
	    /// </summary>
	    private async Task ChangeGroupPermissionAsync(UserInfoBase authUser, PermissionDataKeys.PermissionContext permissionCtx, Guid group, Guid domain,
			Guid[] reqPermissions, PermissionInfo.PermissionInfoKeys_State state, String transactionName, AuditMessageCtx auditMessageCtx)
	    {
		    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, null, domain);
		    auditMessageCtx.PermType = permissionType;

			//Get group to update permissions for
		    List<GroupInfo> groups = await Store.Store.GetInstance().GetGroupInfoAsync(null, group, null, null, null, null, true,
			    false, false, false, transactionName, auditMessageCtx);
		    // Assumes the lookup returns the group. An empty list throws
		    // ArgumentOutOfRangeException before any check or write.
		    GroupInfo group2update = groups[0];

			List<PermissionInfo> permissions = new List<PermissionInfo>();
		    foreach (Guid p in reqPermissions)
		    {
				// Group entries carry only the domain as owner context, with no owner user.
				PermissionInfo permissionInfo = new PermissionInfo
			    {
				    OwnerContext_Domain = domain,
				    Guid = p,
				    State = state,
				    Domain = domain
			    };
			    permissions.Add(permissionInfo);
		    }

			//Check permissions, admin can give any permission to subordinate user.
			if (!PermissionManager.IsPermitted(authUser, group2update, GroupInfo.GroupInfoKeys.PermissionInfo_Diff, permissionType, permissionCtx))
		    {
			    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, String.Format("ChangeUserPermission -> PermissionInfo@{0}:Guid",
				    permissionType.ToString()));
		    }

		    //Reason - by Role
		    DomainInfoRole.DomainInfoRoleKeys_Role userRole = await GetUserRoleInDomainAsync(authUser, domain, transactionName,
			    auditMessageCtx);
			
			//Check if user hasn't rights or no role for this operation
			if (!await CheckPermissionLimitsAsync(authUser, permissions, domain, userRole, transactionName, auditMessageCtx))
		    {
			    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, 
					"User hasn't rights or hasn't role for permission change");
			}

		    // The group's role is read before the merge for ComputeGroupDIFFPermision. Save or
		    // clear is decided only after that call.
		    DomainInfoRole.DomainInfoRoleKeys_Role group2updateRole = await GetGroupRoleInDomainAsync(group2update, domain,
			    transactionName, auditMessageCtx);

		    //Compare DiffUsers with new perms
		    List<Guid> permissionsWithAnotherState = group2update.PermissionInfo_Diff.Where(
				x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain &&
				                                     y.State != x.State) != null)
			    .Select(x => x.Guid.Value).ToList();

			//set new permissions
		    group2update.PermissionInfo_Diff = group2update.PermissionInfo_Diff.Where(x => permissions.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
		    // Same merge rule as for users. An opposite stored state in this domain cancels out,
		    // and a matching or absent one is replaced by the request.
		    group2update.PermissionInfo_Diff.AddRange(permissions.Where(x => permissionsWithAnotherState.Contains(x.Guid.Value) == false));

		    //Need to recheck deletions
		    await Store.Rules.StoreRules.ComputeGroupDIFFPermision(group2update, domain, group2updateRole, transactionName, auditMessageCtx);

		    //Save new data - if any
		    if (group2update.PermissionInfo_Diff.Count > 0)
		    {
			    // A non-empty diff is saved, and an empty one is cleared through
			    // ClearGroupDiffPermissionsAsync.
			    await
				    Store.Store.GetInstance()
					    .UpdateGroupInfoAsync(group2update, null, transactionName, auditMessageCtx);
		    }
		    else if (group2update.PermissionInfo_Diff.Count == 0)
		    {
			    await
				    Store.Store.GetInstance()
					    .ClearGroupDiffPermissionsAsync(group, domain, transactionName, auditMessageCtx);
		    }

		    //Get data for update purpose
		    GroupInfo group2updateFinal = (await Store.Store.GetInstance().GetGroupInfoAsync(null, group, null, null, null, null, true,
			    false, false, false, transactionName, auditMessageCtx))[0];

			//Get permissions to diffUsers
		    List<PermissionInfo> permissionsToProcess2ndRound = new List<PermissionInfo>();
		    foreach (PermissionInfo permission in permissions)
		    {
				//It is effective
			    PermissionInfo oldEffectivePermission = group2updateFinal.PermissionInfo_Effective.FirstOrDefault(p => p.Guid == permission.Guid &&
			                                                                                                          p.Domain == domain);
			    //Exist in eff
			    if (oldEffectivePermission != null)
			    {
				    //And State differs
				    if (permission.State != oldEffectivePermission.State)
				    {
					    permissionsToProcess2ndRound.Add(permission);
				    }
				    //No change needed
			    }
				//This permission isn't effective yet - so only add and not remove
			    else
			    {
				    // A REMOVE for a permission that is not effective needs no second round.
				    if (permission.State == PermissionInfo.PermissionInfoKeys_State.ENABLE)
				    {
					    permissionsToProcess2ndRound.Add(permission);
				    }
			    }
		    }

		    //Save new diff and effective
		    if (permissionsToProcess2ndRound.Count > 0)
		    {
			    // Requested permissions whose effective state still differs replace same-guid
			    // entries in this domain and are saved again.
			    group2updateFinal.PermissionInfo_Diff = group2updateFinal.PermissionInfo_Diff.Where(x => permissionsToProcess2ndRound.FirstOrDefault(y => y.Guid == x.Guid && x.Domain == domain) == null).ToList();
			    group2updateFinal.PermissionInfo_Diff.AddRange(permissionsToProcess2ndRound);

			    await
				    Store.Store.GetInstance()
					    .UpdateGroupInfoAsync(group2updateFinal, null, transactionName, auditMessageCtx);
		    }

			//Update Group last access after corrections
		    await UpdateGroupLastUpdateAsync(authUser.Guid.Value, group);
		}


		#endregion

		#region Other things

		/// <summary>
		/// Returns user by fully qualified name.
		/// </summary>
		/// <param name="fullyQualifiedName"></param>
		/// <param name="transactionName"></param>
		/// <param name="auditMessageCtx"></param>
		/// <returns></returns>
		private async Task<UserInfoBase> GetUserByFullyQualifiedName(string fullyQualifiedName, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			return await AuthProvider.GetInstance().GetUserByFullyQualifiedName(fullyQualifiedName, transactionName, auditMessageCtx);			
		}
		#endregion
	}


}

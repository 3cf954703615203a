/*
 * Implements two remote API operations of the engine. ChangeGroupDomainRole validates the request
 * and opens a store transaction. It then resolves the target domain and each listed group (by Guid
 * or by fully qualified name), checks the caller's right for each group against the domain's owner
 * context, writes the new role and commits. Any exception rolls back the whole transaction.
 * GetPermissionList reads the permission database, optionally narrows it by application name, and
 * returns the entries after a READ permission check against the caller; both methods record the
 * permission type they evaluated on the audit context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Data;
using RALROVO.Domain2.Shared.Audit;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

namespace RALROVO.Domain2.Engine
{
	/// <summary>
	/// Domain2 remote api implement
	/// </summary>
	public partial class Domain2ApiImpl
	{
		#region implement api interface

		#region Domain2.Domain

		#endregion Domain2.Domain

		#region Domain2.Group

		public async Task<ChangeGroupDomainRoleResponse> ChangeGroupDomainRole(ChangeGroupDomainRoleRequest req
                            , UserInfoBase authUser
                            , bool authUserChangeAfter1stLogin
                            , AuditMessageCtx auditMessageCtx)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.ChangeGroupDomainRole; // The operation this method implements
            string transactionId = null;
            DomainInfoRoleKeys_Role roleForCheckInput = default(DomainInfoRoleKeys_Role);

            // Each predicate returns true for a value that must be rejected. Here the list must be
            // non-empty, and every entry must carry either a group Guid or a non-empty fully
            // qualified name. These checks run before any transaction is opened, so a rejected
            // request leaves nothing to roll back.
            req.Groups.CheckInputValue("Group/GroupFullyQualifiedName"
                , x => x == null || x.Length == 0
                    || x.Any(y => y == null
                        || (!y.Group.HasValue && string.IsNullOrEmpty(y.GroupFullyQualifiedName))));
            req.Domain.CheckInputValue("Domain"
                , x => x == Guid.Empty);
            // The request role is converted through its string name into DomainInfoRoleKeys_Role.
            // roleForCheckInput only receives the TryParse output, and the value actually used is
            // parsed again for each group inside the loop.
            req.Groups.CheckInputValue("Role"
                , x => x == null || x.Length == 0
                    || x.Any(y => !Enum.TryParse(y.Role.ToString(), out roleForCheckInput)));

            // A fresh Guid suffix keeps each call's transaction id unique. The same id is passed
            // to every store call below, so they all join one transaction.
            transactionId = "ChangeGroupDomainRole_" + Guid.NewGuid().ToString();
            Store.Store.GetInstance().StartTransaction(transactionId
                , false);

            try
            {
                // Only the first returned domain is used. Its OwnerContext_Domain becomes the
                // scope for the permission type, the role relation and the per-group permission
                // check.
                DomainInfoDetail targetDomain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain
                                           , null
                                           , null
                                           , null
                                           , null
                                           , transactionId
                                           , auditMessageCtx
                                           , true))[0];
                    // The permission type is decided once for the whole request, before the loop,
                    // and reused for every group.
                    PermissionDataKeys.PermissionTypes authPermType = authUser.DeterminePermissionType(permissionCtx
                                    , null
                                    , targetDomain.OwnerContext_Domain
                                    , null);
                auditMessageCtx.PermType = authPermType;

                foreach (GroupsDomainRoleForRequests reqGroup in req.Groups)
                {
                    DomainInfoRoleKeys_Role role = (DomainInfoRoleKeys_Role)Enum.Parse(typeof(DomainInfoRoleKeys_Role)
                                                                                        , reqGroup.Role.ToString());
                    GroupInfo targetGroup = null;
                    // A group Guid takes precedence. The fully qualified name is only consulted
                    // when no Guid is given, matching the input check that requires one of the
                    // two.
                    if (reqGroup.Group != null)
                    {
                        targetGroup = (await Store.Store.GetInstance().GetGroupInfoAsync(null
                                                                                  , reqGroup.Group
                                                                                  , null
                                                                                  , null
                                                                                  , null
                                                                                  , null
                                                                                  , false
                                                                                  , false
                                                                                  , false
                                                                                  , false
                                                                                  , transactionId
                                                                                  , auditMessageCtx
                                                                                  , null
                                                                                  , null))[0];
                    }
                    else if (!string.IsNullOrEmpty(reqGroup.GroupFullyQualifiedName))
                    {
                        targetGroup = await this.GetGroupByFullyQualifiedName(reqGroup.GroupFullyQualifiedName
                                                                        , transactionId
                                                                        , auditMessageCtx);
                    }

                    // A null here means the name lookup found nothing. The error message names
                    // whichever identifier the request used.
                    if (targetGroup == null)
                        throw new DomainException(DomainExceptionType.NO_DATA_FOUND
                                                  , "Group not found in request: " + (reqGroup.Group != null ? reqGroup.Group.ToString() : reqGroup.GroupFullyQualifiedName));

                    // Both OwnerContext_Domain and Guid of the relation are set to the domain's
                    // owner context. The same object is checked for permission and then handed to
                    // the store.
                    DomainInfoRole roleRelation = new DomainInfoRole()
                    {
                        OwnerContext_Domain = targetDomain.OwnerContext_Domain,
                        Guid = targetDomain.OwnerContext_Domain,
                        Role = role,
						DomainInfo = targetDomain
                    };

                    // This GroupInfo is a temporary object built only for the permission check. It
                    // carries the target domain's owner context and the requested role rather than
                    // the stored group's data, so the right is judged on the domain and role being
                    // assigned.
                    GroupInfo targetGroupRelation = new GroupInfo()
                    {
                        OwnerContext_Domain = targetDomain.OwnerContext_Domain
                        ,DomainInfoRole = roleRelation
                    };

                    // A refusal for any one group throws, which lands in the catch below and rolls
                    // back role changes already written for earlier groups in this request.
                    if (!PermissionManager.IsPermitted(authUser
                                                , targetGroupRelation
                                                , GroupInfo.GroupInfoKeys.DomainInfoRole
                                                , authPermType
                                                , permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS
                                                    , "User hasn't right for changing role of group in this domain");
                    }

                    await Store.Store.GetInstance().ChangeGroupDomainRoleAsync(targetGroup
                                                                    , roleRelation
                                                                    , transactionId
                                                                    , auditMessageCtx);
                    // Runs after the role change for each group, passing the acting user's Guid
                    // and the group's Guid.
                    await this.UpdateGroupLastUpdateAsync(authUser.Guid.Value
                                                , targetGroup.Guid.Value);
                }

                // The commit happens only after every group has succeeded, which makes the request
                // all-or-nothing.
                Store.Store.GetInstance().CommitTransaction(transactionId);
            }
            catch
            {
                // Rollback comes before the bare throw, which rethrows the original exception to
                // the caller with its stack trace intact.
                Store.Store.GetInstance().RollbackTransaction(transactionId);
                throw;
            }

            // Success is signalled by returning normally with an empty response; failures surface
            // only as exceptions.
            return new ChangeGroupDomainRoleResponse()
		    {
		    };
        }
        
		#endregion Domain2.Group

		#region Domain2.Permission

		public async Task<GetPermissionListResponse> GetPermissionList(GetPermissionListRequest req
                          , UserInfoBase authUser
                          , bool authUserChangeAfter1stLogin
                          , AuditMessageCtx auditMessageCtx)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.GetPermissionList; // The operation this method implements
            // The whole database is loaded on each call, and filtering happens in memory.
            var permList = AllPermissionDataBase.GetPermissionDatabase();


            // The always-true predicate makes the starting sequence the full list, so a null or
            // empty AppNames returns every permission.
            IEnumerable<Permission> permListForFilter 
                = permList.Where(x => true);
            if (req.AppNames != null && req.AppNames.Length > 0)
            {
                // The filter is applied to the full list and replaces the starting sequence. For
                // example, AppNames with two names keeps only permissions whose AppName equals one
                // of them.
                permListForFilter = permList.Where(x => req.AppNames.Contains(x.AppName));
            }

            // Only the Guid of each permission is copied into the PermissionInfo before the
            // frontend filter is applied.
            IEnumerable<PermissionInfo> permListForReturn = this.FilterPermissionListToFrontend(permListForFilter.Select(x =>
							new PermissionInfo()
                            {
                                Guid = x.Guid
                            }));

            // OWNED has no counterpart; READ is what 261's GetPermissionList relation requires
            var permType = PermissionDataKeys.PermissionTypes.READ;

            auditMessageCtx.PermType = permType;

            var resp = new GetPermissionListResponse();
            bool anyPermissionNotFulfilled = false;
            // The helper fills the response from the array and reports through the out flag
            // whether the caller lacked READ for at least one entry.
            resp.SetPermissionInfo_CheckPermission(permListForReturn.ToArray()
                                                    , authUser
                                                    , permType
                                                    , out anyPermissionNotFulfilled
                                                    , permissionCtx);
            // An unfulfilled permission does not throw. The response is still returned with its
            // GlobalResult set, and the caller must inspect the result code.
            if (anyPermissionNotFulfilled)
                resp.GlobalResult = new GlobalResult() { Result = 9 };

            // The method contains no other await, so the finished response is wrapped in a
            // completed task.
            return await Task.FromResult<GetPermissionListResponse>(resp);
        }

		#endregion Domain2.Permission

		#region Domain2.RoleDefaultSetting

		#endregion Domain2.RoleDefaultSetting

		#endregion implement api interface
	}
}

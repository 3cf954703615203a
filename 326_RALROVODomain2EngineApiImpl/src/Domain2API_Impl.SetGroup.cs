/*
 * Implements two group operations of the service on one shared service object that handles calls
 * concurrently, so both methods keep their per-call data in locals. SetGroupAsync validates the
 * request, works out the permission type and the domain whose rules apply, then either inserts a
 * new group with defaults filled in or updates an existing one, recomputing permission differences
 * in the group's own domain or in an external one. SetGroupUsersAndGroupsAsync loads a group and,
 * inside one named store transaction, makes its user and nested-group memberships match the lists
 * in the request. Both run their body as a lambda passed to EngineExtensions.BaseResponseCreator,
 * whose lambda parameters supply the authenticated user and the audit context.
 */
using System.ServiceModel.Activation;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.RemoteData.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.RemoteData;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared.Audit.Extensions;
using RALROVO.Domain2.Store;
using System.ServiceModel;
using RALROVO.Domain2.Shared.Audit;
using System.Web.Services;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.Extension;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    [ServiceBehavior(
        Namespace = "http://dev.vendor.example/DS_API_REST",
        ConcurrencyMode = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.Single,
        UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true
        )]
    public partial class Domain2API_Impl : I_DS_API
    {
        
        /// <summary>
        /// Creates a group (insert) or changes one (update), selected by OperType, and returns the
        /// GUID of the affected group in the response.
        /// </summary>
        public async Task<SetGroupResponse> SetGroupAsync(SetGroupRequest setGroupRequest)
        {
            var permissionCtx = PermissionContext.INT_API_SET_GROUP;

            // The whole operation is the lambda passed here; the SetGroupResponse it returns
            // becomes this method's result.
            return await EngineExtensions.BaseResponseCreator(setGroupRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // Filled by whichever switch branch runs: the store-generated GUID on insert,
                    // the request GUID on update.
                    Guid? responseGuid = null;

                    // The predicates passed here describe the rejected case: this one is true for
                    // any OperType other than insert or update, so the switch below only ever sees
                    // those two values.
                    req.OperType.CheckInputValue("operType",
                        x => x != CoreCommon.GlobalConstants.OPER_TYPE_INSERT
                        && x != CoreCommon.GlobalConstants.OPER_TYPE_UPDATE
                        );

                    //GUID required for update
                    req.OperType.CheckInputValue("guid",
                        x => x == CoreCommon.GlobalConstants.OPER_TYPE_UPDATE && req.Guid == null);

                    //Validate mandatory inputs
                    req.GetGroupInfoRaw().CheckInputValue("groupInfo");

                    // The request domain drives the permission type, the insert target domain, the
                    // limit check and the choice between own and external permission
                    // recomputation.
                    var groupDomain = req.Domain;

                    // An empty domain GUID is refused with BAD_INPUT_VALUE before any permission
                    // or store work is done.
                    if (groupDomain == Guid.Empty) 
                    {
                        throw new DomainException( 
                            DomainExceptionType.BAD_INPUT_VALUE, "Generic groups not implemented yet");
                    }

                    // Passes a null where other callers in this file also pass null, plus the
                    // target domain and the operation type, so insert and update can yield
                    // different permission types.
                    var permissionType = PermissionExtension.DeterminePermissionType(
                        authUser, 
                        permissionCtx,
                        null,
                        groupDomain,
                        req.OperType
                        );

                    // Recorded on the audit context before any store call, so every store call
                    // below that receives this context sees it.
                    auditMessageCtx.PermType = permissionType;

                    // Stays null on insert; only the update branch reads it, to take the stored
                    // group's role when recomputing permissions in its own domain.
                    var groupActual = (GroupInfo)null;

                    // The domain whose rules apply to the permission check below: the stored owner
                    // domain on update, the request domain on insert.
                    var envDomain = Guid.Empty;
                    // The stored group is looked up by GUID alone, with a null domain, and the
                    // first element of the result is taken.
                    if(req.OperType == CoreCommon.GlobalConstants.OPER_TYPE_UPDATE) //group exists, check it
                    {
                        //Check if update domain is designated domain
                        groupActual = (await Store.Store.GetInstance().GetGroupInfoAsync(
                            null, 
                            req.Guid.Value, //not null since validated in the beggining of this method
                            null,
                            null,
                            null,
                            null,
                            false,
                            false,
                            false,
                            false,
                            null,
                            auditMessageCtx
                            )
                        )[0];

                        // Using the owner domain of the stored group means an update is checked
                        // against the group's real home rather than the domain the request claims.
                        envDomain = groupActual.OwnerContext_Domain;
                    }
                    else //inserting new group
                    {
                        // A new group has no stored owner yet, so the request domain is the
                        // environment.
                        envDomain = req.Domain;
                    }

                    //Get true group info and also check permissions
                    var groupInfo = req.GetGroupInfo_CheckPermission(
                        authUser, 
                        permissionType,
                        permissionCtx,
                        envDomain);

                    //Check limits for domain
                    if (!await CheckPermissionLimitsAsync(authUser, groupInfo, req.Domain, null, auditMessageCtx))
                    {
                        // Raised when the limit check for the request domain returns false; the
                        // group is neither inserted nor updated.
                        throw new DomainException(DomainExceptionType.PERMISSION_CHANGE_DENIED,
                            "User hasn't rights or hasn't role for permission change");
                    }

                    // Only the insert and update cases exist; the check at the start of the lambda
                    // has already limited OperType to these two.
                    switch (req.OperType)
                    {
                        // Insert path: validates required fields, fills defaults and ownership
                        // data, computes permission differences, then stores the group.
                        case CoreCommon.GlobalConstants.OPER_TYPE_INSERT:

                            // Both invalidation keys must be present in the group info for an
                            // insert.
                            groupInfo.CheckInputsToNull(
                                GroupInfo.GroupInfoKeys.INVALIDATE_DEPENDENCIES,
                                GroupInfo.GroupInfoKeys.INVALIDATE_USER
                                );

                            // Description must be present; the method name indicates empty strings
                            // are checked as well as null.
                            groupInfo.GroupDetail.CheckInputsToNullAnToStringEmpty(
                                GroupDetail.GroupDetailKeys.DESCRIPTION
                                );

                            groupInfo.CheckInputsToNull(
                                GroupInfo.GroupInfoKeys.INVALIDATE_DEPENDENCIES
                                );

                            // The role must be set because it is cast to a role-in-target value
                            // for the permission computation below.
                            groupInfo.DomainInfoRole.CheckInputsToNullAnToStringEmpty(
                                DomainInfoRole.DomainInfoRoleKeys.ROLE
                                );

                            // context domain and Domain
                            groupInfo.DomainInfoRole.DomainInfo = new DomainInfoDetail()
                            {
                                Guid = req.Domain
                            };

                            // Every group inserted through this path is marked non-generic,
                            // matching the refusal of an empty domain above.
                            groupInfo.GroupDetail.IsGeneric = false;

                            // A caller may supply its own state; only a missing state defaults to
                            // ACTIVE.
                            if(!groupInfo.GroupDetail.State.HasValue)
                            {
                                groupInfo.GroupDetail.State 
                                    = (GroupDetail.GroupDetailKeys_State)GroupDetail.GroupDetailKeys_State.ACTIVE;
                            }

                            // Creator and creation time come from the authenticated caller and the
                            // server clock in UTC, overriding anything the request carried.
                            groupInfo.GroupDetail.Creator = authUser.Guid;
                            groupInfo.GroupDetail.Created = DateTime.UtcNow;
                            // Keeps the detail GUID equal to the group GUID, e.g. a detail
                            // carrying a different GUID is overwritten with the group's.
                            if (groupInfo.Guid != groupInfo.GroupDetail.Guid)
                            {
                                groupInfo.GroupDetail.Guid = groupInfo.Guid;
                            }

                            //compute new permissions
                            if (groupInfo.PermissionInfo_Diff != null &&
                                groupInfo.PermissionInfo_Diff.Count > 0)
                            {
                                // Runs only when the request carries permission differences; an
                                // empty or null diff list leaves permissions as they are. The role
                                // used is the one from the request, validated above.
                                await StoreRules.ComputeGroupDIFFPermision(
                                    groupInfo,
                                    req.Domain,
                                    (GroupInfo.GroupInfoKeys_RoleInTarget)groupInfo.DomainInfoRole.Role,
                                    null,
                                    auditMessageCtx
                                    );
                            }

                            // The store assigns the GUID of the new group and returns it.
                            var newGuid = await Store.Store.GetInstance().InsertGroupAsync(
                                groupInfo,
                                string.Empty,
                                auditMessageCtx);

                            // The store-generated GUID becomes the response value and replaces any
                            // GUID on the group info.
                            responseGuid = newGuid;
                            groupInfo.Guid = newGuid;

                            break;

                        // Update path: pins the target GUID, derives the detail keys to write,
                        // recomputes permission differences in the right domain, stores the change
                        // and stamps the last update.
                        case CoreCommon.GlobalConstants.OPER_TYPE_UPDATE:

                            // Whatever GUID the group info carried is overwritten, so the update
                            // always targets the GUID given in the request.
                            groupInfo.Guid = req.Guid.Value;

                            responseGuid = req.Guid.Value;

                            // Remains null when the request has no group detail; that null is then
                            // passed on to the store update.
                            List<GroupDetail.GroupDetailKeys> keysToUpdate = null;

                            if(
                             groupInfo.GroupDetail != null
                             )
                            {
                                // The keys are derived from the detail object itself, excluding
                                // the GUID as the method name states.
                                keysToUpdate = groupInfo.GroupDetail
                                  .GetKeysToUpdateByNullValueNoGuid<GroupDetail, GroupDetail.GroupDetailKeys>();
                                   
                                // An unset IsGeneric defaults to false; a value supplied by the
                                // caller is kept.
                                if(!groupInfo.GroupDetail.IsGeneric.HasValue)
                                {
                                    groupInfo.GroupDetail.IsGeneric = false;
                                }
                            }

                            if (groupInfo.PermissionInfo_Diff != null &&
                                groupInfo.PermissionInfo_Diff.Count > 0)
                            {
                                // When the group belongs to the request domain, the role comes
                                // from the stored group loaded earlier, not from the request.
                                if (groupInfo.OwnerContext_Domain == req.Domain)
                                {
                                    await StoreRules.ComputeGroupDIFFPermision(
                                        groupInfo,
                                        req.Domain,
                                        (GroupInfo.GroupInfoKeys_RoleInTarget)groupActual.DomainInfoRole.Role,
                                        null,
                                        auditMessageCtx
                                        );
                                }
                                else //check external
                                {
                                    // Otherwise the group must hold a role in the request domain
                                    // through its external domains; these are loaded for the group
                                    // GUID.
                                    var extRoles = await Store.Store.GetInstance()
                                        .GetGroupExternalDomainsAsync(groupInfo.Guid.Value, null, auditMessageCtx);

                                    DomainInfoRole extRoleDomainCtx = null;

                                    if (extRoles != null && extRoles.Count > 0)
                                    {
                                        // The first external role whose owner domain equals the
                                        // request domain is used; others are ignored.
                                        extRoleDomainCtx = extRoles.FirstOrDefault(x => 
                                            x.OwnerContext_Domain == req.Domain);
                                    }

                                    // No external roles at all, or none in the request domain,
                                    // both end here with BAD_INPUT_VALUE and nothing is written.
                                    if (extRoleDomainCtx == null)
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_VALUE,
                                            "Group hasn't role in this domain");
                                    }

                                    // Recomputes with the external domain and the role the group
                                    // holds there.
                                    await StoreRules.ComputeGroupDIFFPermision(
                                        groupInfo,
                                        extRoleDomainCtx.OwnerContext_Domain,
                                        (GroupInfo.GroupInfoKeys_RoleInTarget)extRoleDomainCtx.Role,
                                        null,
                                        auditMessageCtx
                                        );
                                }
                            }

                            // Writes the group with the derived key list; permission recomputation
                            // has already run by this point.
                            await Store.Store.GetInstance().UpdateGroupInfoAsync(
                                groupInfo,
                                keysToUpdate,
                                string.Empty,
                                auditMessageCtx);

                            //Update last update date
                            await UpdateGroupLastUpdateAsync(authUser.Guid.Value, groupInfo.Guid.Value);

                            break;
                    }
 
                   // Insert and update both reach this point with responseGuid set.
                   return new SetGroupResponse()
                    {
                        Guid = responseGuid
                    };
                }
            );
        }

        /// <summary>
        /// Replaces the user and group memberships of one group with the lists in the request; a
        /// null list leaves that kind of membership unchanged.
        /// </summary>
        public async Task<SetGroupUsersAndGroupsResponse> SetGroupUsersAndGroupsAsync(SetGroupUsersAndGroupsRequest setGroupUsersAndGroups)
        {
            // Uses its own permission context, separate from SetGroupAsync.
            var permissionCtx = PermissionContext.INT_API_SET_GROUP_USERS_AND_GROUPS;

            // The whole operation is the lambda passed here; its returned response becomes the
            // method result.
            return await EngineExtensions.BaseResponseCreator(setGroupUsersAndGroups, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //Load group
                    var groupInfo = (
                        await Store.Store.GetInstance().GetGroupInfoAsync(
                            req.Domain,
                            req.Guid,
                            null,
                            null,
                            null,
                            null,
                            false,
                            false,
                            false,
                            false,
                            null,
                            auditMessageCtx
                            )
                        )[0];

                    // The permission type is taken from the owner domain of the stored group
                    // rather than from the request domain.
                    PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(
                        authUser,
                        permissionCtx,
                        null,
                        groupInfo.OwnerContext_Domain
                        );

                    auditMessageCtx.PermType = permissionType;

                    // A new GUID in the name gives each call its own transaction, which matters
                    // because one service object serves concurrent calls.
                    var transactionName = "SetGroupUsersAndGroupsInfo_" + Guid.NewGuid().ToString();

                    // The group load and permission lookup above run before this, outside the
                    // transaction.
                    Store.Store.GetInstance().StartTransaction(transactionName, transactionRelevant: false);

                    // Any exception from either membership section reaches the catch, which rolls
                    // back every change made under this transaction name.
                    try
                    {
                        //Select existing user/groups and compare with list selected from GUI        
                        if (req.Users != null || req.Users_External != null) //null = do not change users
                        {
                            // Checked only when at least one user list is present, so a request
                            // that changes only groups does not need this right.
                            if (!PermissionManager.IsPermitted(
                                authUser,
                                groupInfo,
                                GroupInfo.GroupInfoKeys.GROUP_USER_UPDATE,
                                permissionType,
                                permissionCtx))
                            {
                                throw new DomainException(DomainExceptionType.PERMISSION_DENIED,
                                    "User hasn't right for assign/remove user to/from group: " + groupInfo.Guid.ToString());
                            }

                            // External users are resolved from fully qualified names; each one
                            // found is added here.
                            List<UserInfoBase> externalUsers = new List<UserInfoBase>();
                            if (req.Users_External != null)
                            {
                                foreach (var extuser in req.Users_External)
                                {
                                    //Get user by fully qualified name
                                    externalUsers.Add(await GetUserByFullyQualifiedName(extuser, transactionName, auditMessageCtx));
                                }
                            }

                            // Internal users are given as GUIDs and looked up in the request
                            // domain within the transaction.
                            List<UserInfoBase> internalUsers = new List<UserInfoBase>();
                            if (req.Users != null)
                            {
                                foreach (var trueuser in req.Users)
                                {
                                    var userGuid = trueuser;
                                    var trueuserData = await Store.Store.GetInstance().GetUserInfoBaseAsync(
                                            req.Domain,
                                            userGuid,
                                            null,
                                            null,
                                            null,
                                            null,
                                            false,
                                            false,
                                            false,
                                            false,
                                            transactionName,
                                            auditMessageCtx
                                            );

                                    // Exactly one match is required; zero or several results abort
                                    // with BAD_INPUT_VALUE naming the GUID, and the catch rolls
                                    // back.
                                    if (trueuserData.Count != 1)
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_VALUE, "True user not found: " + userGuid);
                                    }

                                    //Add user
                                    internalUsers.Add(trueuserData[0]);
                                }
                            }

                            // Current memberships are read inside the same transaction; Item1 of
                            // each relation is the member user's GUID.
                            var currentUsers = await Store.Store.GetInstance().GetGroupUsersAsync(
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx
                                    );

                            //We have list of users from GUI
                            //all users from store not in GUI list ==> we must delete it
                            //all users from store also in GUI ==> leave it                        
                            foreach (var currentRelation in currentUsers)
                            {
                                // A stored member is removed only when it is in neither the
                                // internal nor the external list. Example: stored A and B, request
                                // Users [B, C] gives A removed, then B and C assigned. An empty
                                // Users list with no external users removes every user.
                                if (internalUsers
                                        .FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null
                                    &&
                                    externalUsers
                                        .FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null
                                    )
                                {
                                    await Store.Store.GetInstance().RemoveUserFromGroupAsync(
                                    currentRelation.Item1,
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx);
                                }
                            }

                            //We have list of users from GUI
                            //all users from GUI not in store ==> we must add it

                            //Now insert user to group
                            foreach (var trueuser in internalUsers)
                            {
                                // Every listed internal user is assigned, including ones that were
                                // already members.
                                await Store.Store.GetInstance().AssignUserToGroupAsync(
                                    trueuser.Guid.Value,
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx
                                    );
                            }


                            //Now insert external user to group
                            foreach (var externalUser in externalUsers)
                            {
                                // The limit check runs once per external user, just before that
                                // user's assignment, against the group's owner domain; internal
                                // users are not checked. Three external users mean three checks.
                                await StoreRules.CheckDomainLimits(
                                    groupInfo.OwnerContext_Domain,
                                    DomainLimitation.DomainLimitationsKeys_Key.GROUPS_MAX_EXTERNAL_USER_ASSIGNMENTS_COUNT,
                                    transactionName,
                                    auditMessageCtx);

                                await Store.Store.GetInstance().AssignUserToGroupAsync(
                                    externalUser.Guid.Value,
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx
                                    );
                            }
                        }

                        //Select existing user/groups and compare with list selected from GUI        
                        if (req.Groups != null || req.Groups_External != null) //null = do not change groups
                        {
                            // Checked only when at least one group list is present, with a
                            // separate right from the user section.
                            if (!PermissionManager.IsPermitted(
                                authUser,
                                groupInfo,
                                GroupInfo.GroupInfoKeys.GROUP_GROUP_UPDATE,
                                permissionType,
                                permissionCtx))
                            {
                                throw new DomainException(DomainExceptionType.PERMISSION_DENIED,
                                    "User hasn't right for assign/remove group to/from group: " + groupInfo.Guid.ToString());
                            }

                            // External groups are resolved from fully qualified names, as external
                            // users are above.
                            List<GroupInfo> externalGroups = new List<GroupInfo>();
                            if (req.Groups_External != null)
                            {
                                foreach (var extgroup in req.Groups_External)
                                {
                                    //Get group by fully qualified name
                                    externalGroups.Add(await GetGroupByFullyQualifiedName(extgroup, transactionName, auditMessageCtx));
                                }
                            }

                            // Internal groups are given as GUIDs and looked up in the request
                            // domain within the transaction.
                            List<GroupInfo> internalGroups = new List<GroupInfo>();
                            if (req.Groups != null)
                            {
                                foreach (var truegroup in req.Groups)
                                {
                                    var userGuid = truegroup;
                                    var truegroupData = await Store.Store.GetInstance().GetGroupInfoAsync(
                                            req.Domain,
                                            userGuid,
                                            null,
                                            null,
                                            null,
                                            null,
                                            false,
                                            false,
                                            false,
                                            false,
                                            transactionName,
                                            auditMessageCtx
                                            );

                                    // Exactly one match is required; otherwise BAD_INPUT_VALUE
                                    // aborts the whole call and the transaction is rolled back.
                                    if (truegroupData.Count != 1)
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_VALUE, "True group not found: " + userGuid);
                                    }

                                    //Add group
                                    internalGroups.Add(truegroupData[0]);
                                }
                            }

                            // Item1 of each returned relation is the GUID of a member group.
                            var currentGroups = await Store.Store.GetInstance().GetGroupGroupsAsync(
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx
                                    );

                            //We have list of groups from GUI
                            //all groups from store not in GUI list ==> we must delete it
                            //all groups from store also in GUI ==> leave it                        
                            foreach (var currentRelation in currentGroups)
                            {
                                // Same rule as for users: a stored member group is kept only when
                                // it appears in either list.
                                if (internalGroups
                                        .FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null
                                    &&
                                    externalGroups
                                        .FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null
                                    )
                                {
                                    await Store.Store.GetInstance().RemoveGroupFromGroupAsync(
                                    currentRelation.Item1,
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx);
                                }
                            }

                            //We have list of Groups from GUI
                            //all Groups from GUI not in store ==> we must add it

                            //Now insert group to group
                            foreach (var truegroup in internalGroups)
                            {
                                // Every listed internal group is assigned, including ones that
                                // were already members.
                                await Store.Store.GetInstance().AssignGroupToGroupAsync(
                                    truegroup.Guid.Value,
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx
                                    );
                            }


                            //Now insert external group to group
                            foreach (var groupUser in externalGroups)
                            {
                                // One limit check per external group, just before its assignment,
                                // against the owner domain's limit on external group assignments.
                                await StoreRules.CheckDomainLimits(
                                    groupInfo.OwnerContext_Domain,
                                    DomainLimitation.DomainLimitationsKeys_Key.GROUPS_MAX_EXTERNAL_GROUPS_ASSIGNMENTS_COUNT,
                                    transactionName,
                                    auditMessageCtx);

                                await Store.Store.GetInstance().AssignGroupToGroupAsync(
                                    groupUser.Guid.Value,
                                    req.Guid,
                                    transactionName,
                                    auditMessageCtx
                                    );
                            }
                        }

                        // Commits only after both sections succeed, so user and group changes are
                        // stored together or not at all.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch 
                    {
                        // Rolls back every change made under this transaction name; the bare throw
                        // then rethrows the original exception.
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    // The response has no fields; success is signalled by returning without an
                    // exception.
                    return new SetGroupUsersAndGroupsResponse()
                    {

                    };
                }
            );
        }

    }
}

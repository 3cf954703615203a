/*
 * Implements two group endpoints: one creates or updates a group, the other replaces the users and
 * child groups that belong to a group. Each public method passes a permission context and a lambda
 * to BaseResponseCreator. That call supplies the authenticated user and an audit context, and the
 * lambda records its computed permission type in that audit context. SetGroupAsync validates the
 * request, picks the domain whose permissions apply, checks permission limits, then inserts or
 * updates through the store singleton, recomputing diff permissions when the request carries any.
 * SetGroupUsersAndGroupsAsync loads the target group, then removes relations missing from the
 * request and assigns the requested ones inside one named store transaction, rolling it back and
 * rethrowing on any failure.
 */
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Creates a group when OperType is 0 and updates the group named by req.Guid when it is 1,
        /// returning the affected group's Guid in the response.
        /// </summary>
        public async Task<SetGroupResponse> SetGroupAsync(SetGroupRequest setGroupRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            // Set by whichever switch branch runs; the OperType check below restricts the switch
            // to the two handled values.
            Guid? responseGuid = null;

            var permissionCtx = PermissionDataKeys.PermissionContext.SetGroup;
            return await setGroupRequest.BaseResponseCreator(this.Logger, permissionCtx, debugDiagnostic,
                async (SetGroupRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) =>
                {
                    // The predicate describes the rejected case, so any OperType other than 0 or 1
                    // fails here before anything is read or written.
                    req.OperType.CheckInputValue("operType", x => x != 0 && x != 1);

                    // An update must name its target, so OperType 1 without req.Guid is rejected
                    // and reported under the "guid" input name.
                    req.OperType.CheckInputValue("guid", x => x == 1 && !req.Guid.HasValue);
                    ((List<KeyValuePair<string, object>>)req.GetGroupInfoRaw()).CheckInputValue("groupInfo");

                    // An empty domain Guid would mean a generic group, which this method refuses.
                    // This is also why the create path below always sets IsGeneric to false.
                    if (req.Domain == Guid.Empty)
                    {
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Generic groups not implemented yet");
                    }

                    // OperType is passed in so the permission type can differ between create and
                    // update for the same domain.
                    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, null, req.Domain, req.OperType);
                    auditMessageCtx.PermType = permissionType;

                    GroupInfo groupActual = null;
                    Guid domainContext = Guid.Empty;

                    // For an update the existing group is loaded by its Guid alone, without a
                    // domain filter, and the first result is taken. Its owner domain, rather than
                    // req.Domain, then becomes the context for the permission check below.
                    if (req.OperType == 1)
                    {
                        var foundGroups = await Store.Store.GetInstance().GetGroupInfoAsync(null,
                                                                        req.Guid.Value,
                                                                        null,
                                                                        null,
                                                                        null,
                                                                        null,
                                                                        false,
                                                                        false,
                                                                        false,
                                                                        false,
                                                                        null,
                                                                        auditMessageCtx);
                        groupActual = foundGroups[0];
                        domainContext = ((KVDataBase<GroupInfo, GroupInfo.GroupInfoKeys>)groupActual).OwnerContext_Domain;
                    }
                    else
                    {
                        // For a create there is no stored group yet, so the requested domain is
                        // the owner context.
                        domainContext = req.Domain;
                    }

                    // Builds the group info from the request, checked against the permission type
                    // and the domain context chosen above.
                    var groupInfo = req.GetGroupInfo_CheckPermission(authUser, permissionType, permissionCtx, domainContext);

                    // A second, limit-based check over the same group info. A false result aborts
                    // before any store write.
                    if (!await CheckPermissionLimitsAsync(authUser, groupInfo, req.Domain, null, auditMessageCtx))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't rights or hasn't role for permission change");
                    }

                    switch (req.OperType)
                    {
                        case 0:
                            // Input checks on the create path for the listed keys. The steps below
                            // dereference DomainInfoRole and GroupDetail and read Role.Value, so
                            // those parts must be present.
                            groupInfo.CheckInputsToNull(new GroupInfo.GroupInfoKeys[]
                            {
                                GroupInfo.GroupInfoKeys.Guid,
                                GroupInfo.GroupInfoKeys.DomainInfoRole
                            });

                            groupInfo.GroupDetail.CheckInputsToNullAnToStringEmpty(new GroupDetail.GroupDetailKeys[]
                            {
                                GroupDetail.GroupDetailKeys.Guid
                            });

                            groupInfo.CheckInputsToNull(new GroupInfo.GroupInfoKeys[]
                            {
                                GroupInfo.GroupInfoKeys.GroupDetail
                            });

                            groupInfo.DomainInfoRole.CheckInputsToNullAnToStringEmpty(new DomainInfoRole.DomainInfoRoleKeys[]
                            {
                                DomainInfoRole.DomainInfoRoleKeys.Role
                            });

                            // The role's domain is always overwritten with the request domain,
                            // whatever the caller sent.
                            groupInfo.DomainInfoRole.DomainInfo = new DomainInfoDetail
                            {
                                Guid = req.Domain
                            };

                            groupInfo.GroupDetail.IsGeneric = false;

                            // A missing state defaults to OK; a state sent by the caller is kept.
                            if (!groupInfo.GroupDetail.State.HasValue)
                            {
                                groupInfo.GroupDetail.State = GroupDetail.GroupDetailKeys_State.OK;
                            }

                            // Creator and creation time come from the server, in UTC, not from the
                            // request.
                            groupInfo.GroupDetail.Creator = authUser.Guid;
                            groupInfo.GroupDetail.Created = DateTime.UtcNow;

                            // Keeps the detail's Guid equal to the group's Guid before the insert,
                            // so both carry the same value into the store.
                            if (groupInfo.Guid != groupInfo.GroupDetail.Guid)
                            {
                                groupInfo.GroupDetail.Guid = groupInfo.Guid;
                            }

                            // Diff permissions are computed only when at least one is present.
                            // They are computed against the request domain and the role supplied
                            // for the new group.
                            if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
                            {
                                await StoreRules.ComputeGroupDIFFPermision(groupInfo, req.Domain, groupInfo.DomainInfoRole.Role.Value, null, auditMessageCtx);
                            }

                            // The store returns the Guid the group was saved under. It is copied
                            // into the response and into groupInfo, replacing any caller value.
                            Guid groupGuidNew = await Store.Store.GetInstance().InsertGroupAsync(groupInfo, string.Empty, auditMessageCtx);
                            responseGuid = groupGuidNew;
                            groupInfo.Guid = groupGuidNew;
                            break;

                        case 1:
                            {
                                // The Guid from the request is authoritative for the update,
                                // overriding any Guid inside the group info.
                                groupInfo.Guid = req.Guid.Value;
                                responseGuid = req.Guid;

                                List<GroupDetail.GroupDetailKeys> keysToUpdate = null;
                                if (groupInfo.GroupDetail != null)
                                {
                                    // The keys to update are derived from the detail by the
                                    // extension. keysToUpdate stays null when no detail was sent,
                                    // and that null is what UpdateGroupInfoAsync receives.
                                    keysToUpdate = groupInfo.GroupDetail.GetKeysToUpdateByNullValueNoGuid<GroupDetail, GroupDetail.GroupDetailKeys>();
                                    // An update that leaves IsGeneric unset stores it as false.
                                    if (!groupInfo.GroupDetail.IsGeneric.HasValue)
                                        groupInfo.GroupDetail.IsGeneric = false;
                                }

                                if (groupInfo.PermissionInfo_Diff != null && groupInfo.PermissionInfo_Diff.Count > 0)
                                {
                                    // When the group info's owner domain equals the request
                                    // domain, the role comes from the stored group (groupActual)
                                    // loaded earlier, not from the request.
                                    if (((KVDataBase<GroupInfo, GroupInfo.GroupInfoKeys>)groupInfo).OwnerContext_Domain == req.Domain)
                                    {
                                        await StoreRules.ComputeGroupDIFFPermision(groupInfo, req.Domain, groupActual.DomainInfoRole.Role.Value, null, auditMessageCtx);
                                    }
                                    else
                                    {
                                        // Otherwise the role must be an external one. For example,
                                        // a group owned by domain A and edited under domain B
                                        // loads its external domain roles and uses the one owned
                                        // by B. If none exists, the update fails before any write.
                                        var groupExtRoles = await Store.Store.GetInstance().GetGroupExternalDomainsAsync(groupInfo.Guid.Value, null, auditMessageCtx);
                                        DomainInfoRole externalRoleOnDomain = null;
                                        if (groupExtRoles != null && groupExtRoles.Count > 0)
                                        {
                                            externalRoleOnDomain = groupExtRoles.FirstOrDefault(x => ((KVDataBase<DomainInfoRole, DomainInfoRole.DomainInfoRoleKeys>)x).OwnerContext_Domain == req.Domain);
                                        }

                                        if (externalRoleOnDomain == null)
                                        {
                                            throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Group hasn't role in this domain");
                                        }

                                        // The filter above guarantees that this role's owner
                                        // domain equals req.Domain, so diff permissions are
                                        // computed for the requested domain with the external
                                        // role.
                                        await StoreRules.ComputeGroupDIFFPermision(groupInfo, ((KVDataBase<DomainInfoRole, DomainInfoRole.DomainInfoRoleKeys>)externalRoleOnDomain).OwnerContext_Domain, externalRoleOnDomain.Role.Value, null, auditMessageCtx);
                                    }
                                }

                                // Writes the group with the key list worked out above.
                                await Store.Store.GetInstance().UpdateGroupInfoAsync(groupInfo, keysToUpdate, string.Empty, auditMessageCtx);

                                // Runs only on the update path, after the store update has
                                // returned, and passes the acting user's Guid and the group's
                                // Guid.
                                await UpdateGroupLastUpdateAsync(authUser.Guid.Value, groupInfo.Guid.Value);
                            }
                            break;
                    }

                    return new SetGroupResponse()
                    {
                        Guid = responseGuid
                    };
                },
                true, false, false, false, null
            );
        }

        /// <summary>
        /// Replaces a group's membership. A list pair left entirely null leaves that kind of member
        /// untouched. A non-null pair becomes the full new membership, and current members that are
        /// not listed are removed.
        /// </summary>
        public async Task<SetGroupUsersAndGroupsResponse> SetGroupUsersAndGroupsAsync(SetGroupUsersAndGroupsRequest setGroupUsersAndGroups, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.SetGroupUsersAndGroups;

            return await setGroupUsersAndGroups.BaseResponseCreator(this.Logger, permissionCtx, debugDiagnostic,
                async (SetGroupUsersAndGroupsRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) =>
                {
                    // The target group is read by domain and Guid before the transaction starts,
                    // and the first result is used.
                    var foundGroups = await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain,
                                                                                 req.Guid,
                                                                                 null, null,
                                                                                 null, null,
                                                                                 false, false,
                                                                                 false,
                                                                                 false,
                                                                                 null,
                                                                                 auditMessageCtx
                                                                                );
                    var groupInfo = foundGroups[0];

                    // The permission type is taken from the group's own owner domain, not from
                    // req.Domain.
                    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, null, ((KVDataBase<GroupInfo, GroupInfo.GroupInfoKeys>)groupInfo).OwnerContext_Domain);
                    auditMessageCtx.PermType = permissionType;

                    // A fresh Guid makes the transaction name unique per call. Every store call
                    // below passes this name so that all reads and writes join the same
                    // transaction.
                    string transactionName = "SetGroupUsersAndGroupsInfo_" + Guid.NewGuid().ToString();
                    Store.Store.GetInstance().StartTransaction(transactionName, false);
                    try
                    {
                        // Either list being non-null starts the user sync, and the other list then
                        // counts as empty. Sending only Users therefore removes every current
                        // external user who is not also in Users.
                        if (req.Users != null || req.Users_External != null)
                        {
                            // Changing user membership needs the ChildUsers right on this group.
                            // The exception is thrown inside the try, so the transaction is rolled
                            // back.
                            if (!PermissionManager.IsPermitted(authUser, groupInfo, GroupInfo.GroupInfoKeys.ChildUsers, permissionType, permissionCtx))
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for assign/remove user to/from group: " + groupInfo.Guid);
                            }

                            List<UserInfoBase> externalUsers = new List<UserInfoBase>();
                            if (req.Users_External != null)
                            {
                                foreach (var userEx in req.Users_External)
                                {
                                    // External users are resolved by fully qualified name inside
                                    // the transaction. All of them are resolved before anything is
                                    // removed or assigned.
                                    externalUsers.Add(await GetUserByFullyQualifiedName(userEx, transactionName, auditMessageCtx));
                                }
                            }

                            List<UserInfoBase> internalUsers = new List<UserInfoBase>();
                            if (req.Users != null)
                            {
                                foreach (var userGuid in req.Users)
                                {
                                    // Internal users are looked up in req.Domain, and exactly one
                                    // match is required. Zero or several matches abort the whole
                                    // call.
                                    var users = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain, userGuid,
                                                                                                     null,
                                                                                                     null,
                                                                                                     null,
                                                                                                     null,
                                                                                                     false,
                                                                                                     false,
                                                                                                     false,
                                                                                                     false,
                                                                                                     transactionName, auditMessageCtx, false);
                                    if (users.Count != 1)
                                    {
                                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "True user not found: " + userGuid);
                                    }

                                    internalUsers.Add(users[0]);
                                }
                            }

                            // Item1 of each current relation is the member user's Guid. Example:
                            // current members {u1, u2} and requested {u2, u3}: u1 is removed here,
                            // then u2 and u3 are assigned below.
                            foreach (var currentRelation in await Store.Store.GetInstance().GetGroupUsersAsync(req.Guid, transactionName, auditMessageCtx))
                            {
                                if (internalUsers.FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null &&
                                    externalUsers.FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null)
                                {
                                    await Store.Store.GetInstance().RemoveUserFromGroupAsync(currentRelation.Item1, req.Guid, transactionName, auditMessageCtx);
                                }
                            }

                            // Every requested internal user is assigned, including those already
                            // in the group.
                            foreach (var assignUser in internalUsers)
                            {
                                await Store.Store.GetInstance().AssignUserToGroupAsync(assignUser.Guid.Value, req.Guid, transactionName, auditMessageCtx);
                            }
                            foreach (var externalUser in externalUsers)
                            {
                                // The external-user limit of the group's owner domain is checked
                                // before each external assignment, not once for the whole batch.
                                await StoreRules.CheckDomainLimits(((KVDataBase<GroupInfo, GroupInfo.GroupInfoKeys>)groupInfo).OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MaximumExternalUsersInGroup, transactionName, auditMessageCtx);
                                await Store.Store.GetInstance().AssignUserToGroupAsync(externalUser.Guid.Value, req.Guid, transactionName, auditMessageCtx);
                            }

                        }

                        // Group membership follows the same rules as users: a non-null list pair
                        // replaces the whole set, and a list left null alongside a non-null one
                        // counts as empty.
                        if (req.Groups != null || req.Groups_External != null)
                        {
                            // Changing child groups needs the separate ChildGroups right, checked
                            // only when a group list was sent.
                            if (!PermissionManager.IsPermitted(authUser, groupInfo, GroupInfo.GroupInfoKeys.ChildGroups, permissionType, permissionCtx))
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for assign/remove group to/from group: " + groupInfo.Guid);
                            }

                            List<GroupInfo> externalGroups = new List<GroupInfo>();
                            if (req.Groups_External != null)
                            {
                                foreach (var groupEx in req.Groups_External)
                                {
                                    externalGroups.Add(await GetGroupByFullyQualifiedName(groupEx, transactionName, auditMessageCtx));
                                }
                            }

                            List<GroupInfo> internalGroups = new List<GroupInfo>();
                            if (req.Groups != null)
                            {
                                foreach (var groupGuid in req.Groups)
                                {
                                    var groups = await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain, groupGuid,
                                                                                                   null, null,
                                                                                                   null, null,
                                                                                                   false, false,
                                                                                                   false,
                                                                                                   false,
                                                                                                   transactionName,
                                                                                                   auditMessageCtx
                                                                                                  );
                                    // A requested internal group must match exactly once in
                                    // req.Domain, or the whole call fails and rolls back.
                                    if (groups.Count != 1)
                                    {
                                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "True group not found: " + groupGuid);
                                    }

                                    internalGroups.Add(groups[0]);
                                }
                            }

                            // Child groups not listed in either list are detached from this group;
                            // Item1 is the child group's Guid.
                            foreach (var currentRelation in await Store.Store.GetInstance().GetGroupGroupsAsync(req.Guid, transactionName, auditMessageCtx))
                            {
                                if (internalGroups.FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null &&
                                    externalGroups.FirstOrDefault(x => x.Guid.Value == currentRelation.Item1) == null)
                                {
                                    await Store.Store.GetInstance().RemoveGroupFromGroupAsync(currentRelation.Item1, req.Guid, transactionName, auditMessageCtx);
                                }
                            }

                            foreach (var add in internalGroups)
                            {
                                await Store.Store.GetInstance().AssignGroupToGroupAsync(add.Guid.Value, req.Guid, transactionName, auditMessageCtx);
                            }
                            foreach (var externalGroup in externalGroups)
                            {
                                // Each external child group is checked against the owner domain's
                                // member limit just before it is assigned.
                                await StoreRules.CheckDomainLimits(((KVDataBase<GroupInfo, GroupInfo.GroupInfoKeys>)groupInfo).OwnerContext_Domain, DomainLimitation.DomainLimitationsKeys_Key.MaximumMembersInGroup, transactionName, auditMessageCtx);
                                await Store.Store.GetInstance().AssignGroupToGroupAsync(externalGroup.Guid.Value, req.Guid, transactionName, auditMessageCtx);
                            }
                        }

                        // The commit runs only after both the user section and the group section
                        // have finished, so a failure in either leaves neither applied.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // Any exception, including the permission and lookup failures above, rolls
                        // back the named transaction. The bare throw then rethrows it with its
                        // original stack trace.
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    // The response carries no data; success is indicated by returning without an
                    // exception.
                    return new SetGroupUsersAndGroupsResponse();
                },
                true, false, false, false, null
            );
        }
    }
}

/*
 * Implements two asynchronous actions of the domain engine API: reading the user and group members
 * of a group, and assigning groups to a domain with a role. Each action runs its body through
 * Task.Run and opens a Store transaction whose key is an action prefix plus a fresh Guid, passing
 * that key to the store calls that take one. The read action checks permission first, then loads
 * the membership and wraps each member as key/value data filtered by the caller's permissions. The
 * write action validates its input before opening the transaction, then looks up, checks, adds and
 * touches each group, and either commits or rolls back as a whole.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ServiceModel.Web;
using System.ServiceModel;

using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Log;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Token;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.Groups;
using RALROVO.Domain2.Engine;
using RALROVO.Domain2.Engine.Extensions;
using System.Collections.Concurrent;
using RALROVO.Core.Data;
using RALROVO.Core.Data.Prop;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        #region action 3'
        /// <summary>
        /// Returns the users and groups of the requested group as raw key/value lists, and marks
        /// the response as a warning when permission filtering reported anything for any member.
        /// </summary>
        public async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroups(GetGroupUsersAndGroupsRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.Query_GroupsUsers;
            return await Task<GetGroupUsersAndGroupsResponse>.Run(async () =>
                {
                    // The per-user permission type uses this full-detail context, while
                    // permissionCtx is still used for the initial check and for wrapping both
                    // members and groups.
                    PermissionDataKeys.PermissionContext permissionContext = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionContext.Detail_UserFull;
                    // A probe user carrying only the caller's own owner contexts, so the check
                    // asks whether the caller may read full user detail within its own context.
                    var userTemp = new UserInfoFull()
                    {
                        OwnerContext_Domain = authUser.OwnerContext_Domain,
                        OwnerContext_User = authUser.OwnerContext_User
                    };
                    if (!PermissionManager.IsPermitted(authUser, userTemp, UserInfoFull.UserInfoFullKeys.Detail, PermissionDataKeys.PermissionTypes.Read, permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.NoRightsForQuery, "User hasn't right for reading members of group");
                    }

                    //load one transaction for all request
                    String transactionGuid = "GetGroupUsersAndGroups_" + Guid.NewGuid();
                    // The transaction is opened only after the permission check passes, so a
                    // denied caller never opens one; the finally block commits it even when an
                    // exception escapes.
                    Store.Store.GetInstance().StartTransaction(transactionGuid, true);
                    try
                    {
                        Dictionary<string, string> paramFilterProps = null;
                        Dictionary<string, string> paramOrderProps = null;

                        var req_group_guid = req.Guid;
                        await (Store.Store.GetInstance().GetGroupInfoAsync(req.Domain,
                                                                           req_group_guid,
                                                                           paramFilterProps,
                                                                           paramOrderProps,
                                                                           null,
                                                                           null,
                                                                           false,
                                                                           false,
                                                                           false,
                                                                           false,
                                                                           null,
                                                                           auditMessageCtx));

                        // Item1 holds the member users and Item2 the member groups; ResultType and
                        // the transaction key are passed straight through.
                        var infoMembersOfGroup = await this.CreateMembersGroupsAndUsersOfGroup(authUser, req.Guid, req.ResultType, transactionGuid, auditMessageCtx);

                        GetGroupUsersAndGroupsResponse response = new GetGroupUsersAndGroupsResponse();
                        // Collects the ref flags from both loops: if three users are wrapped and
                        // only the second sets userAuthTest, authtest becomes true and stays true.
                        bool authtest=false;

                        var users = new List<List<KeyValuePair<string, object>>>();
                        bool userAuthTest = false;
                        foreach (var u in infoMembersOfGroup.Item1)
                        {
                            // Each user's permission type depends on that user's own Guid and
                            // owner domain, so different members of one group can be filtered
                            // differently.
                            PermissionDataKeys.PermissionTypes userPermType = PermissionExtension.DeterminePermissionType(authUser, permissionContext, u.Guid, u.OwnerContext_Domain);
                            
                            users.Add(u.WrapKVData_CheckPermission(authUser, userPermType, ref userAuthTest, permissionCtx, true));
                            authtest |= userAuthTest;
                        }
                        response.SetUsersRaw(users.ToArray());

                        var groups = new List<List<KeyValuePair<string, object>>>();
                        bool groupAuthTest = false;
                        foreach (var gi in infoMembersOfGroup.Item2)
                        {
                            // Groups are judged in the ResponseMessageBase context with no Guid,
                            // so only the group's owner domain affects the permission type.
                            PermissionDataKeys.PermissionTypes domainPermType = PermissionExtension.DeterminePermissionType(authUser, PermissionDataKeys.PermissionContext.ResponseMessageBase, null, gi.OwnerContext_Domain);

                            groups.Add(gi.WrapKVData_CheckPermission(authUser, domainPermType, ref groupAuthTest, permissionCtx, true));
                            authtest |= groupAuthTest;
                        }
                        response.SetGroupsRaw(groups.ToArray());

                        // The warning does not remove entries; the response still carries every
                        // wrapped user and group.
                        if (authtest)
                        {
                            response.GlobalResult = new GlobalResult()
                            {
                                Result = (UInt32)GlobalResult.ResultCodeType.Warning_
                            };
                        }

                        return response;
                    }
                    finally
                    {
                        // close transaction in any situation
                        Store.Store.GetInstance().CommitTransaction(transactionGuid);
                    }
                });
        }
        #endregion

        #region action 6'
        /// <summary>
        /// Adds each requested group to the request's domain with its requested role inside one
        /// transaction; any failure, such as a missing group or a denied permission, rolls back
        /// every group already added by this call.
        /// </summary>
        public async Task<AddGroupToDomainResponse> AddGroupToDomain(AddGroupToDomainRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, bool deleteIfRollback, AuditMessageCtx auditMessageCtx)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.Query_GroupsUsers;
            return await Task<AddGroupToDomainResponse>.Run(async () =>
                {
                    // Serves only as the ref target for TryParseEnum during validation; its Reader
                    // value is never used afterwards.
                    RALROVO.Domain2.Shared.DataModel.DomainInfoRole.DomainInfoRoleKeys_Role roleForCheckInput = DomainInfoRole.DomainInfoRoleKeys_Role.Reader;
                    // First Check Inputs Value and null insides
                    req.Groups.CheckInputValue("Group/GroupFullyQualifiedName", (x) => x == null
                                                                                || x.Length == 0
                                                                                || x.Any(y => y == null
                                                                                            || (!y.Group.HasValue && string.IsNullOrEmpty(y.GroupFullyQualifiedName))));
                    // An empty Guid is rejected here, before any transaction or store access.
                    req.Domain.CheckInputValue("Domain", (x) => x == Guid.Empty);
                    // Each entry's Role must parse by its string form as a
                    // DomainInfoRoleKeys_Role, which lets the Enum.Parse inside the loop below
                    // assume a valid value.
                    req.Groups.CheckInputValue("Role", (x) => {
                                                          return x == null
                                                          || x.Length == 0
                                                          || x.Any(y => ! RALROVO.Domain2.Shared.DataModel.DataModelHelpers.TryParseEnum(y.Role.ToString(), ref roleForCheckInput));
                                                          });

                    // Set transactionGuid for Store aggregated modifications
                    String transactionGuid = "AddGroupToDomain_" + Guid.NewGuid();
                    // Opened after validation, so malformed input throws without a transaction to
                    // roll back.
                    Store.Store.GetInstance().StartTransaction(transactionGuid, false);
                    try
                    {
                        // Only the first returned detail is used; its OwnerContext_Domain scopes
                        // the role, the probe group and the permission type.
                        DomainInfoDetail domainDetail = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain,null, null, null, null,
                                                                                                                  transactionGuid,auditMessageCtx))[0];

                        // The permission type is determined once for the domain and reused for
                        // every group in the request.
                        PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, domainDetail.OwnerContext_Domain);

                        // Recording the type on the audit context lets the store calls below log
                        // under the same permission type.
                        auditMessageCtx.PermType = permissionType;

                        foreach (var g in req.Groups)
                        {
                            var roleEnum = (DomainInfoRole.DomainInfoRoleKeys_Role)Enum.Parse(typeof(DomainInfoRole.DomainInfoRoleKeys_Role), g.Role.ToString());
                            GroupInfo groupInfo = null;
                            // When both a Guid and a fully qualified name are given, the Guid wins
                            // and the name is ignored.
                            if (g.Group.HasValue)
                            {
                                groupInfo = (await Store.Store.GetInstance().GetGroupInfoAsync(null, g.Group.Value, null, null, null, null, false, false, false, false, transactionGuid, auditMessageCtx))[0];
                            } 
                            else if(g.Group.HasValue == false && !String.IsNullOrEmpty(g.GroupFullyQualifiedName))
                            {
                                groupInfo = await GetGroupByFullyQualifiedName(g.GroupFullyQualifiedName, transactionGuid, auditMessageCtx);
                            }
                            // Throwing here reaches the catch below, so groups added earlier in
                            // this loop are rolled back too.
                            if (groupInfo == null)
                            {
                                throw new DomainException(DomainExceptionType.NoGroupMemberAvailable, "Group not found in request: " + (g.Group?.ToString() ?? g.GroupFullyQualifiedName));
                            }
                            // Both the owner context and the Guid of the role record are set to
                            // the domain's owner context.
                            var dir = new DomainInfoRole()
                            {
                                OwnerContext_Domain = domainDetail.OwnerContext_Domain,
                                Guid = domainDetail.OwnerContext_Domain,
                                Role = roleEnum,
                                DomainInfo = domainDetail
                            };

                            // A probe group combining the target domain, the group's detail and
                            // the requested role, used only for the permission check; the store
                            // receives the looked-up groupInfo and dir.
                            var relevantGI = new GroupInfo()
                            {
                                OwnerContext_Domain = domainDetail.OwnerContext_Domain,
                                GroupDetail = groupInfo.GroupDetail,
                                DomainInfoRole = dir
                            };
                            if (!PermissionManager.IsPermitted(authUser, relevantGI, GroupInfo.GroupInfoKeys.InitContext, permissionType, permissionCtx))
                            {
                                throw new DomainException(DomainExceptionType.NoRightsForQuery, "User hasn't right for changing role of group in this domain");
                            }

                            await Store.Store.GetInstance().AddGroupToDomainAsync(groupInfo, dir,
                                                                                  transactionGuid, auditMessageCtx);

                            // Called without the transaction key; Guid.Value throws
                            // InvalidOperationException when either Guid is null, which the catch
                            // turns into a rollback.
                            await this.UpdateGroupLastUpdateAsync(authUser.Guid.Value, groupInfo.Guid.Value);
                        }

                        // Commit sits inside the try, so an exception thrown by the commit itself
                        // also leads to the rollback.
                        Store.Store.GetInstance().CommitTransaction(transactionGuid); 
                    }
                    catch
                    {
                        // Lets all the modifications from Transaction log file don't do the done  
                        Store.Store.GetInstance().RollbackTransaction(transactionGuid);
                        // and process error rethrow for Server management...
                        throw;
                    }
                    // Reached only when every group was added and the commit succeeded; the
                    // response carries no data of its own.
                    return new AddGroupToDomainResponse();
                });

        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using Newtonsoft.Json;

namespace RALROVO.Domain2.Engine
{
    // Moved out of Domain2ApiImpl.GroupInfo.cs and left out of the build: a second GetGroupUsersAndGroupsAsync
    // (LDAP items, a PostgreSQL IN clause, members nothing declares) that nothing calls; 25.cs holds the one
    // the engine runs
    public partial class Domain2ApiImpl : IDisposable
    {
        public async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            var rt = new GetGroupUsersAndGroupsResponse();

            // Local helper that merges one batch into rt. It runs once per requested kind, so a
            // later batch is appended after an earlier one.
            void fillGroupUsersAndGroups(GetGroupUsersAndGroupsResponse rtAdd)
            {

                PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.GetGroupUsersAndGroups;
                GetGroupUsersAndGroupsResponse rtTemp = new GetGroupUsersAndGroupsResponse();
                // Callers whose type for this context is read-only are refused before any group is
                // looked at.
                if (authUser.DeterminePermissionType(permissionCtx) == PermissionDataKeys.PermissionTypes.PermitReadOnly)
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "Insufficient user permission");

                // Holds the base64 Guids of groups and users already added, so an entry repeated
                // in the input or shared between groups is returned once. Groups and users share
                // this one list.
                List<string> listAdded = new List<string>();
                foreach (GroupInfo ldapItem in rtAdd.GroupInfo)
                {
                    if (ldapItem is GroupInfo dli)
                    {
                        // Any single group the caller may not read aborts the whole request
                        // instead of being left out.
                        if (!PermissionManager.IsPermitted(authUser, dli,  GroupInfo.GroupInfoKeys.InQuery, PermissionDataKeys.PermissionTypes.PermitReadOnly, permissionCtx))
                        {
                            var refGroup = PermissionManager.GetReferenceGroup(authUser, dli, permissionCtx);
                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User ({authUser.ObjAcl}) has not sufficient rights for group{dli.Guid} for the reference group{refGroup?.Guid}");
                        }

                        if (!listAdded.Contains(dli.Guid?.ToBase64()))
                        {
                            rtTemp.GroupInfo.Add(ldapItem);
                            listAdded.Add(dli.Guid?.ToBase64());
                            if (dli.GroupUsers != null)
                            {
                                foreach (var uli in dli.GroupUsers)
                                {
                                    // Members without loaded user details are skipped.
                                    if (uli.UserInfo != null && !listAdded.Contains(uli.UserInfo.Guid.ToBase64()))
                                    {
                                        rtTemp.UserInfo.Add(uli.UserInfo);
                                        listAdded.Add(uli.UserInfo.Guid.ToBase64());
                                    }
                                }
                            }
                        }
                    }
                }

                GetGroupUsersAndGroupsResponse rtCheckRights = null;
                rtCheckRights = new GetGroupUsersAndGroupsResponse();
                // The collected groups and users are checked again by the per-item permission
                // filter; a GlobalResult set by that check is treated as a refusal of the whole
                // request.
                rtCheckRights.SetGroupUsersAndGroups_CheckPermission(rtTemp.GetAllAsGroupInfo().ToArray(), rtTemp.GetAllAsUserInfo().ToArray(),
                                                    authUser, authUser.DeterminePermissionType(permissionCtx), null, permissionCtx);

                if (rtCheckRights.GlobalResult != null)
                {
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "Unsufficient rights for read");
                }
                rt.GroupInfo.AddRange(rtCheckRights != null ? rtCheckRights.GroupInfo : rtTemp.GroupInfo);
                rt.UserInfo.AddRange(rtCheckRights != null ? rtCheckRights.UserInfo : rtTemp.UserInfo);
            }

            if (req.Groups != null)
            {
                var store1 = Store.Store.GetInstance();
                // The Guids are passed as one IN-clause filter value. The first two flags load
                // permissions and domain info; parent and child trees are not loaded.
                List<GroupInfo> groupInfos = await store1.GetGroupInfoAsync(null, null, new Dictionary<string, string>
                    {
                        ["Guid"] = PostgreSQLDatabase.ConnectorPostgreSQLUtils.PostgreSQLConstructINClauseParam(req.Groups),
                    }, null, null, null,true, true, false, false, null, auditMessageCtx);

                fillGroupUsersAndGroups(new GetGroupUsersAndGroupsResponse()
                {
                    GroupInfo = new List<GroupInfo>(groupInfos),
                });
            }

            if (req.Users != null)
            {
                var store1 = Store.Store.GetInstance();
                List<UserInfo> lst = await store1.GetUserInfoAsync(new Dictionary<string, string>
                    {
                        ["Guid"] = PostgreSQLDatabase.ConnectorPostgreSQLUtils.PostgreSQLConstructINClauseParam(req.Users),
                    }, null, false, false, false, false, false, true, auditMessageCtx);

                fillGroupUsersAndGroups(new GetGroupUsersAndGroupsResponse()
                {
                    UserInfo = new List<UserInfo>(lst),
                });
            }

            // OK is set only after both parts have run; any refusal earlier leaves the method by
            // exception.
            rt.GlobalResult = new GlobalResult()
            {
                Result = (uint)GetGroupUsersAndGroupsResponse.RespResult.OK,
            };

            return rt;
        }
    }
}

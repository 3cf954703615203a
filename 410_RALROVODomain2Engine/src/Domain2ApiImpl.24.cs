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
    public partial class Domain2ApiImpl : IDisposable
    {
        #region Group
        public async Task<GetGroupInfoResponse> GetGroupInfoAsync(GetGroupInfoRequest req, UserInfoBase authUser, AuditMessageCtx auditMessageCtx)
        {
            var rt = new GetGroupInfoResponse();

            PermissionDataKeys.PermissionContext permissionCtxDomain = PermissionDataKeys.PermissionContext.GetGroupInfo;
            Dictionary<string, string> filter = req.Filter.ConvertToDictionary();
            // Tree or permission expansion over every group in every domain would be unbounded, so
            // it is refused unless a domain, a group Guid or a name filter narrows the query.
            if (req.Domain == null && req.Guid == null &&
                !filter.ContainsKey("GroupDetail.Name") && !filter.ContainsKey("GroupDetail.FullyQualifiedName") &&
                (req.IncludingChildTree == true || req.IncludingParentTree == true || req.IncludingPermission == true))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported params combination");
            }

            // permType governs the group checks and the response filtering; domPermType goes only
            // into the audit message and the optional domain check.
            var permType = authUser.DeterminePermissionType(permissionCtxGroup, null, req.Domain);
            var domPermType = authUser.DeterminePermissionType(permissionCtxDomain, null, req.Domain);
            auditMessageCtx.PermType = permType;
            auditMessageCtx.Message = string.Format("DomainPermType:{0}", domPermType.ToString());
            if (permType == PermissionDataKeys.PermissionTypes.PermitReadWrite)
            {
                // With no domain given, a fresh random Guid stands in as the owning domain, so the
                // check is made against a domain that matches no stored one.
                Guid guid = req.Domain ?? Guid.NewGuid();
                // Probe object: only the owning domain matters for this check, so the group Guid
                // is random.
                if (!PermissionManager.IsPermitted(authUser, new GroupInfo()
                {
                    Guid = Guid.NewGuid(),
                    OwnerContext_Domain = guid,
                }, GroupInfo.GroupInfoKeys.InQuery, permType, permissionCtxGroup))
                {
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reading groups in domain");
                }

                // The domain right is checked only when the caller's domain permission type is
                // read-write, and only inside the group read-write branch.
                if (domPermType == PermissionDataKeys.PermissionTypes.PermitReadWrite)
                {
                    if (!PermissionManager.IsPermitted(authUser, new DomainInfoDetail()
                    {
                        OwnerContext_Domain = guid,
                        Guid = guid,
                    }, DomainInfoDetail.DomainInfoDetailKeys.InQuery, domPermType, permissionCtxDomain))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reading domains");
                    }
                }
            }

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetGroupInfoAsync");

            var store = Store.Store.GetInstance();
            List<GroupInfo> groupInfos = await store.GetGroupInfoAsync(
                req.Domain, req.Guid, filter,
                req.OrderBy.ConvertToDictionary(), req.PageFrom, req.PageTo, req.IncludingPermission == true, req.IncludingDomainInfo == true, req.IncludingParentTree == true, req.IncludingChildTree == true, null, auditMessageCtx);

            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetGroupInfoAsync");
      
            // Same shape as the guard above, but narrowed only by name, which may still match many
            // groups; the count limit applies only in this case.
            if (req.Domain == null && req.Guid == null &&
                (filter.ContainsKey("GroupDetail.Name") || filter.ContainsKey("GroupDetail.FullyQualifiedName")) &&
                (req.IncludingChildTree == true || req.IncludingParentTree == true || req.IncludingPermission == true))
            {
                //protect of exhausting resources
                if (groupInfos.Count > m_EngineConfig.EngineRequestDeniedItemsCountLimit)
                {
                    throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Too many results");
                }
            }

            // Trimming to the requested applications happens only when permissions were loaded and
            // at least one application name was given; an empty AppNames keeps everything.
            if (req.IncludingPermission == true && req.AppNames?.Length > 0)
            {
                for (int i = 0; i < groupInfos.Count; i++)
                {
                    GroupInfo gi = groupInfos[i];
                    if (gi.PermissionInfo_Effective != null)
                    {
                        gi.PermissionInfo_Effective = gi.PermissionInfo_Effective.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                    }
                    if (gi.PermissionInfo_Diff != null)
                    {
                        gi.PermissionInfo_Diff = gi.PermissionInfo_Diff.Where(x => req.AppNames.Contains(x.AppName)).ToList();
                    }
                }
            }

            if (req.IncludingParentTreeResultType == (uint)GetGroupInfoRequest.IncludingParentTreeResultTypes.FlatList)
            {
                foreach (GroupInfo add in groupInfos)
                {
                    //make list of level 0 and +1, +2, ...
                    var finalFlatList = new List<GroupInfo>();
                    // Declared before it is assigned so the lambda can call itself through the
                    // variable.
                    Action<GroupInfo> fillFlatList = null;
                    fillFlatList = (GroupInfo gi) =>
                    {
                        if (gi.ParentGroups != null && gi.ParentGroups.Count > 0)
                        {
                            foreach (var parentGroup in gi.ParentGroups)
                            {
                                // Each parent is added only once across the whole walk, so a group
                                // reached through two branches appears once and a cycle in the
                                // parent links cannot recurse forever.
                                if (finalFlatList.FirstOrDefault(g => g.Guid == parentGroup.Guid) == null)
                                {
                                    finalFlatList.Add(parentGroup);
                                    fillFlatList(parentGroup);
                                }
                            }
                        }
                    };

                    fillFlatList(add);
                    // The nested parent tree is replaced by the flat list in visit order: direct
                    // parents first, each followed by its own ancestors.
                    add.ParentGroups = finalFlatList;
                }
            }

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Response");
            bool isPermitted = false;
            // Filters the groups by the caller's rights and reports the outcome through
            // isPermitted.
            rt.SetGroupInfo_CheckPermission(groupInfos.ToArray(), authUser, permType, ref isPermitted, permissionCtxGroup);
            if (isPermitted)
            {
                rt.GlobalResult = new GlobalResult()
                {
                    Result = (uint)GetGroupInfoResponse.RespResult.AccessDenied,
                };
            }            
            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Response");
            return rt;
        }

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
        #endregion
    }
}

/*
 * Answers a group lookup by checking the caller's rights, loading groups from the store, then
 * shaping the result before it is returned. The request is validated, and the permission types
 * worked out for the user are saved into the audit context. When a read-write type applies, probe
 * objects are tested against PermissionManager. After the store query, the result count may be
 * capped, permission entries filtered by application name, and parent trees flattened.
 * SetGroupInfo_CheckPermission fills the response last, and its out flag decides the global result
 * code; the store call and the response step are each timed under the request's diagnostic id.
 */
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
            // The operation this method implements, and the diagnostic BaseResponseCreator put in the audit context
            PermissionDataKeys.PermissionContext permissionCtxGroup = PermissionDataKeys.PermissionContext.GetGroupInfo;
            var debugDiagnostic = auditMessageCtx.DebugDiagnostic;
            Dictionary<string, string> filter = req.Filter.ConvertToDictionary();
            // With no domain, no guid and no name or fully qualified name filter, the tree and
            // permission expansions would run over every group, so this combination is refused up
            // front.
            if (req.Domain == null && req.Guid == null &&
                !filter.ContainsKey("GroupDetail.Name") && !filter.ContainsKey("GroupDetail.FullyQualifiedName") &&
                (req.IncludingChildTree == true || req.IncludingParentTree == true || req.IncludingPermission == true))
            {
                throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Unsupported params combination");
            }

            // Both permission types are worked out from the same context and the requested domain;
            // permType goes into the audit context, and domPermType is only written into the audit
            // message text.
            var permType = authUser.DeterminePermissionType(permissionCtxGroup, null, req.Domain);
            var domPermType = authUser.DeterminePermissionType(permissionCtxDomain, null, req.Domain);
            auditMessageCtx.PermType = permType;
            auditMessageCtx.Message = string.Format("DomainPermType:{0}", domPermType.ToString());
            if (permType == PermissionDataKeys.PermissionTypes.PermitReadWrite)
            {
                // Without a requested domain, a fresh random guid stands in as the owner domain,
                // so the probe is tested against a domain no group belongs to.
                Guid guid = req.Domain ?? Guid.NewGuid();
                // A probe group with a new guid owned by the domain is checked on its Guid key;
                // this asks whether the user may read groups in that domain at all. Other
                // permission types skip both probes.
                if (!PermissionManager.IsPermitted(authUser, new GroupInfo()
                {
                    Guid = Guid.NewGuid(),
                    OwnerContext_Domain = guid,
                }, GroupInfo.GroupInfoKeys.Guid, permType, permissionCtxGroup))
                {
                    throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reading groups in domain");
                }

                if (domPermType == PermissionDataKeys.PermissionTypes.PermitReadWrite)
                {
                    if (!PermissionManager.IsPermitted(authUser, new DomainInfoDetail()
                    {
                        OwnerContext_Domain = guid,
                        Guid = guid,
                    }, DomainInfoDetail.DomainInfoDetailKeys.Guid, domPermType, permissionCtxDomain))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reading domains");
                    }
                }
            }

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.GetGroupInfoAsync");

            var store = Store.Store.GetInstance();
            // Nullable flags compare with == true, so a null flag counts as false.
            List<GroupInfo> groupInfos = await store.GetGroupInfoAsync(
                req.Domain, req.Guid, filter,
                req.OrderBy.ConvertToDictionary(), req.PageFrom, req.PageTo, req.IncludingPermission == true, req.IncludingDomainInfo == true, req.IncludingParentTree == true, req.IncludingChildTree == true, null, auditMessageCtx);

            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.GetGroupInfoAsync");
      
            // This is the case let through at the start, a name-filtered search with expansions;
            // its size is checked only after the store has returned. For example, with a limit of
            // 100, a result of 101 groups is rejected.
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

            // Each group's effective and diff permission lists keep only entries whose AppName is
            // among the requested names; a null or empty AppNames leaves them whole.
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

            // Each result group's nested parent chain is replaced by one list of all its
            // ancestors.
            if (req.IncludingParentTreeResultType == (uint)GetGroupInfoRequest.IncludingParentTreeResultTypes.FlatList)
            {
                foreach (GroupInfo add in groupInfos)
                {
                    //make list of level 0 and +1, +2, ...
                    var finalFlatList = new List<GroupInfo>();
                    Action<GroupInfo> fillFlatList = null;
                    // Walks depth first: each parent is added, then its own parents, before the
                    // next sibling. A guid already in the list is skipped, so a shared ancestor
                    // appears once and a cycle stops. For example, if A has parents B and C and B
                    // also has parent C, A's list becomes B, C.
                    fillFlatList = (GroupInfo gi) =>
                    {
                        if (gi.ParentGroups != null && gi.ParentGroups.Count > 0)
                        {
                            foreach (var parentGroup in gi.ParentGroups)
                            {
                                if (finalFlatList.FirstOrDefault(g => g.Guid == parentGroup.Guid) == null)
                                {
                                    finalFlatList.Add(parentGroup);
                                    fillFlatList(parentGroup);
                                }
                            }
                        }
                    };

                    fillFlatList(add);
                    // Only the top group's ParentGroups is replaced; the ancestor objects in the
                    // list keep their own nested parents.
                    add.ParentGroups = finalFlatList;
                }
            }

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Response");
            bool isPermitted = false;
            rt.SetGroupInfo_CheckPermission(groupInfos.ToArray(), authUser, permType, out isPermitted, permissionCtxGroup);
            // The out flag from SetGroupInfo_CheckPermission decides whether the response carries
            // USR_PART_DATA_RIGHT as its global result; otherwise GlobalResult is left unset here.
            if (isPermitted)
            {
                rt.GlobalResult = new GlobalResult()
                {
                    Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT,
                };
            }            
            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Response");
            return rt;
        }

        #endregion
    }
}

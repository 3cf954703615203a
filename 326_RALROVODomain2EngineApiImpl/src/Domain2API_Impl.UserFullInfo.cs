/*
 * Implements two read-only API handlers: one returns full user records and one returns a domain's
 * user permissions. Both follow the same path. They work out the caller's permission type and
 * store it in the audit context, then reject callers who are forced to change their password
 * unless the request is narrow enough. Next they open a store transaction under a per-call lock
 * name, load data through the Store singleton and commit in a finally block. Last, they pass the
 * results to a response setter that checks permissions and reports a key-denied flag, which
 * becomes the response's GlobalResult.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;


// Reference to RALROVODomain20-STORE.
using RALROVO.Domain2.Store;

using RALROVO.Domain2.Engine.Extensions;

// Reference to RALROVODomain20-SHARED.
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Cache;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Messaging.BaseRequestResponseRabbit;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.Resource;
using RALROVO.Domain2.Shared.Services;
using RALROVO.Domain2.Shared.Utils;

using RALROVO.Core.Logging;
using RALROVO.Core.DSBase;


namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {        
        /// <summary>
        /// Returns full info for the users matched by the request's domain, guid, filter, order and
        /// paging, after checking the caller's rights, and leaves the permission type and domain
        /// permission text in auditMessageCtx.
        /// </summary>
        public async Task<GetUserFullInfoResponse> getUserFullInfo(GetUserFullInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // Numbered DEBUG markers tagged with req.MarkToLog let one request be followed through
            // the trace when IsTest_LogTRACEDebug is on.
            if (this.IsTest_LogTRACEDebug)
                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 1 ({0})", req.MarkToLog);

            // Both permission types come from the same context, guid and domain. reqPermType
            // drives the checks and the audit PermType. domainPermType goes into the audit message
            // and decides whether the extra domain check runs.
            PermissionContext permissionCtxUser = PermissionContext.API_GetUserFullInfo;
            PermissionTypes reqPermType = authUser.DeterminePermissionType(permissionCtxUser, req.Guid, req.Domain);
            PermissionTypes domainPermType = authUser.DeterminePermissionType(PermissionContext.API_GetUserFullInfo, req.Guid, req.Domain);
            
            Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, "TEST Guid: " + req.Guid);

            // The audit context is filled before any check can throw, so a denied call is still
            // audited with its permission type.
            auditMessageCtx.PermType = reqPermType;
            auditMessageCtx.Message = string.Format("DomainPermType:{0}", domainPermType.ToString());
                        
            Boolean ku;
            GetUserFullInfoResponse resp;

            // AuthUser password is forced to change => USER CAN ACCESS ONLY HIS USER INFO.
            if (authUserChangeAfter1stLogin)
            {
                // Comparisons use == true, so a null include flag counts as not requested. Access
                // is allowed only when the request is SELF and all seven include flags are false
                // or null. For example, SELF with IncludingGroupInfo = true still throws.
                bool onlyOwnBasicInfo = PermissionHelpers.IsPermissionType_SELF(reqPermType) &&
                    !(req.IncludingDomainInfo == true ||
                        req.IncludingExternalDomains == true ||
                        req.IncludingGroupGuidsOnly == true ||
                        req.IncludingGroupInfo == true ||
                        req.IncludingMetadataInfo == true ||
                        req.IncludingPermissionInfo == true ||
                        req.IncludingDeviceInfo == true);

                // USER WITHOUT RIGHTS FOR READING (PASSWORD CHANGE REQUESTED!)
                if (!onlyOwnBasicInfo)
                    throw new DomainException(DomainExceptionType.UserMustChangeAuthPassw, "User must change his authentication");
            }
            
            // Reading other users in the same domain needs two checks: the right to read users in
            // that domain, and, when domainPermType is also OtherInSameDomain, the right to read
            // the domain itself.
            if (reqPermType == PermissionTypes.OtherInSameDomain)
            {
                // When the request names no domain, a newly generated Guid is used as the domain
                // to check against.
                Guid domainToCheckPermFor = req.Domain ?? Guid.NewGuid();
                // A placeholder user with a new Guid, owned by the target domain, lets the check
                // test the right over any user of that domain rather than one real user.
                UserInfoBase userContext = new UserInfoBase() { Guid=Guid.NewGuid(), OwnerContext_Domain = domainToCheckPermFor };
                if (!PermissionManager.IsPermitted(authUser, userContext, UserInfoBase.UserInfoBaseKeys.Undefined, reqPermType, permissionCtxUser))
                    throw new DomainException(DomainExceptionType.PermissionUserDenied, "User hasn't right for reading other users in domain");
                
                if (domainPermType == PermissionTypes.OtherInSameDomain)
                {
                    // The domain object is built with its own Guid as owner domain, so the check
                    // applies to the domain as a whole.
                    DomainInfoDetail domainContext = new DomainInfoDetail() { Guid = domainToCheckPermFor, OwnerContext_Domain = domainToCheckPermFor };
                    if (!PermissionManager.IsPermitted(authUser, domainContext, DomainInfoDetail.DomainInfoDetailKeys.Undefined, domainPermType, PermissionContext.API_GetUserFullInfo))
                        throw new DomainException(DomainExceptionType.PermissionUserDenied, "User hasn't right for reading domains");
                }  
            }

            if (this.IsTest_LogTRACEDebug)
                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 2 ({0})", req.MarkToLog);

            List<UserInfoFull> ret_ListUserInfoFull = new List<UserInfoFull>();
            // The random suffix gives each call its own lock name, so concurrent calls never share
            // a transaction key.
            string transactionLock = "API_getUserFullInfo_" + Guid.NewGuid();

            try
            {
                // Everything the store reads below runs under this transaction, and the finally
                // block commits it even when a query or GetUserInfoFull throws.
                Store.GetInstance().StartTransaction(transactionLock, true);

                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 3 ({0})", req.MarkToLog);

                // Group guids and group info are always loaded here whatever the request asks. The
                // request's own group flags are applied later, per user, in GetUserInfoFull.
                List<UserInfoBase> ListUserInfoBase = await Store.GetInstance().GetUserInfoBaseAsync(
                    domainGuid: req.Domain, 
                    guid: req.Guid, 
                    filter: req.Filter.ConvertToDictionary(),
                    orderBy: req.OrderBy.ConvertToDictionary(), 
                    pageFrom: req.PageFrom,
                    pageTo: req.PageTo,
                    includingDomainInfo: req.IncludingDomainInfo == true ? true : false,
                    includingGroupGuidsOnly: true,
                    includingGroupInfo: true,
                    includingPermissionInfo: req.IncludingPermissionInfo == true ? true : false,
                    transactionLock: transactionLock,
                    auditMessageCtx: auditMessageCtx,
                    isTest_LogTRACEDebug: false);

                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 4 ({0})", req.MarkToLog);

                // Users are expanded one at a time with await, so the result list keeps the
                // store's order and paging.
                foreach (UserInfoBase ui in ListUserInfoBase)
                {
                    ret_ListUserInfoFull.Add(await GetUserInfoFull(authUser, ui, req.IncludingAuthInfo, req.IncludingGroupInfo, req.IncludingGroupGuidsOnly, req.IncludingGroupsResultType, req.IncludingExternalDomains, req.IncludingMetadataInfo, req.IncludingDeviceInfo, transactionLock, auditMessageCtx, req.MarkToLog));
                }

                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 5 ({0})", req.MarkToLog);
            }

            finally
            {
                Store.GetInstance().CommitTransaction(transactionLock);

                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 6 ({0})", req.MarkToLog);
            }

            resp = new GetUserFullInfoResponse();
            ku = false;
            // The setter receives ku by reference. When it comes back true, the response is marked
            // PermissionKeyUserDenied below.
            resp.SetUserInfoFull_CheckPermission(ret_ListUserInfoFull.ToArray(), authUser, reqPermType, ref ku, permissionCtxUser);

            if (this.IsTest_LogTRACEDebug)
                Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 8 ({0})", req.MarkToLog);

            // The forced-password-change result takes precedence. A caller in that state always
            // gets UserMustChangeAuthPassw, even when ku is also true.
            if (authUserChangeAfter1stLogin)
                resp.GlobalResult = new GlobalResult()
                { Result = (uint)DomainExceptionType.UserMustChangeAuthPassw };
            else
                if (ku)
                resp.GlobalResult = new GlobalResult()
                { Result = (uint)DomainExceptionType.PermissionKeyUserDenied };
            return resp;
        }

        /// <summary>
        /// Lists permissions for users of a domain. It either takes one user's permissions or
        /// collects one permission per user across the matched users. When group info is requested,
        /// it then resolves the groups those permissions point to.
        /// </summary>
        public async Task<GetUserPermissionListForDomainResponse> getUserPermissionListForDomain(GetUserPermissionListForDomainRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            PermissionContext permissionCtxUser = PermissionContext.API_GetUserPermissionListForDomain;
            // Here the permission type is derived from the request itself, not through authUser as
            // in getUserFullInfo.
            PermissionTypes reqPermType = req.DeterminePermissionType(authUser, permissionCtxUser);

            auditMessageCtx.PermType = reqPermType;

            Boolean ku;
            GetUserPermissionListForDomainResponse resp;

            // AuthUser password is forced to change => USER CAN ACCESS ONLY HIS USER INFO.
            if (authUserChangeAfter1stLogin && reqPermType <= PermissionTypes.OtherInExternalDomain)
                throw new DomainException(DomainExceptionType.UserMustChangeAuthPassw, "User must change his authentication");

            string transactionLock = "API_getUserPermissionListForDomain_" + Guid.NewGuid();

            List<PermissionInfo> ret_ListUserPermInfo = new List<PermissionInfo>();
           
            try
            {
                Store.GetInstance().StartTransaction(transactionLock, true);

                if (this.IsTest_LogTRACEDebug)
                    Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Information, System.Threading.Thread.CurrentThread.ManagedThreadId, " >> DEBUG Engine 3 ({0})", req.MarkToLog);


                // In this branch the query is expected to match exactly one user. Single() throws
                // InvalidOperationException if it returns more than one, and an empty result
                // leaves the list empty.
                if (req.IncludingUserForEachPermission == true)
                {
                    var tmpList = await Store.GetInstance().GetUserInfoBaseAsync(
                        domainGuid: req.Domain,
                        filter: req.Filter.ConvertToDictionary(),
                        orderBy: req.OrderBy.ConvertToDictionary(),
                        pageFrom: req.PageFrom,
                        pageTo: req.PageTo,
                        onlyEnable: true,
                        onlyDisabled: false,
                        onlyAdmins: false,
                        onlyServices: false,
                        onlyUsersWithBasicPermissions: false,
                        includingDomainInfo: false,
                        includingPassGuid: false,
                        includingGroupGuidsOnly: true,
                        includingGroupInfo: true,
                        includingMetadataInfo: false,
                        includingPermissionInfo: true,
                        includingDeviceInfo: false,
                        transactionLock: transactionLock,
                        isTest_LogTRACEDebug: false);
                    UserInfoBase[] ret_ListUserInfoBase = tmpList.ToArray();

                    if (ret_ListUserInfoBase.Length > 0)
                        if (ret_ListUserInfoBase.Single().Permissions != null)
                            foreach (PermissionInfo pi in ret_ListUserInfoBase.Single().Permissions)
                                ret_ListUserPermInfo.Add(pi);
                }
                else
                {
                    // This set keeps only the first permission seen for each ForUser_MemberOf
                    // guid. For example, if users U1 and U2 both carry permissions for user guid
                    // X, only U1's permission for X is kept.
                    HashSet<Guid> permissionUserGuids = new HashSet<Guid>();
                    
                        List<UserInfoBase> ListUserInfoBase = await Store.GetInstance().GetUserInfoBaseAsync(
                        domainGuid: req.Domain,
                        filter: req.Filter.ConvertToDictionary(),
                        orderBy: req.OrderBy.ConvertToDictionary(),
                        pageFrom: req.PageFrom,
                        pageTo: req.PageTo,
                        onlyEnable: true,
                        onlyDisabled: false,
                        onlyAdmins: false,
                        onlyServices: false,
                        onlyUsersWithBasicPermissions: false,
                        includingDomainInfo: false,
                        includingPassGuid: false,
                        includingGroupGuidsOnly: true,
                        includingGroupInfo: true,
                        includingMetadataInfo: false,
                        includingPermissionInfo: true,
                        includingDeviceInfo: false,
                        transactionLock: transactionLock,
                        isTest_LogTRACEDebug: false);

                    for (int i = 0; i < ListUserInfoBase.Count; i++)
                        if (ListUserInfoBase[i].Permissions != null)
                            foreach (PermissionInfo pi in ListUserInfoBase[i].Permissions)
                            {
                                // This reads .Value directly, so every permission in this branch
                                // must have a ForUser_MemberOf with a non-null guid.
                                Guid permUserGuid = pi.ForUser_MemberOf._Guid.Value;
                                if (permissionUserGuids.Add(permUserGuid))
                                    ret_ListUserPermInfo.Add(pi);
                            }
                }

                if (ret_ListUserPermInfo.Count > 0 && req.IncludingGroupInfo == true)
                {
                    // The role mapping is fetched for all collected permissions, but the groups
                    // below are resolved permission by permission.
                    Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role> tmpDomInfoRoleIdRole = await Store.GetInstance().GetRolesGuidForPermissionInfoAsync(req.Domain, ret_ListUserPermInfo, null, transactionLock);

                    // Groups are keyed by the string form of their Guid, matching the join key
                    // used below.
                    Dictionary<string, GroupInfo> tmpGuidGroup = new Dictionary<string, GroupInfo>();

                    for (int i = 0; i < ret_ListUserPermInfo.Count; i++)
                    {
                        List<GroupInfo> tmpGroups = await Store.GetInstance().GetGroupInfoListBaseForPermissionInfoAsync(req.Domain, ret_ListUserPermInfo[i], null, transactionLock);

                        // This is a left join of the groups already gathered against this
                        // permission's groups. Each gathered group missing from tmpGroups yields a
                        // null entry, and qCount counts those nulls.
                        var query = (from r1 in tmpGuidGroup
                                     join r2 in tmpGroups on r1.Key equals r2.Guid.ToString() into t
                                     from matchedGroup in t.DefaultIfEmpty()
                                     select matchedGroup).ToList();

                        var qCount = query.Count(val => val == null);

                        //at least some group has been changed...
                        if (qCount > 0 || tmpGuidGroup.Count == 0)
                        {
                            foreach (var v in tmpGroups)
                            {
                                // Assigning by key overwrites an existing entry, so the latest
                                // fetched copy of a group replaces the earlier one.
                                tmpGuidGroup[v.Guid.ToString()] = v;
                            }
                        }
                        else
                        {
                            // if not, stop repeatable cycle
                            break;
                        }
                    }

                    List<GroupInfo> ret_ListGroupInfo = tmpGuidGroup.Values.Select(item => item).ToList();

                    // Sorting by Guid gives the group array a stable order regardless of the order
                    // in which groups were fetched.
                    ret_ListGroupInfo.Sort(delegate (GroupInfo gi1, GroupInfo gi2) { return gi1.Guid.Value.CompareTo(gi2.Guid.Value); });

                    GroupInfo[] ListGroupInfo = ret_ListGroupInfo.ToArray();

                    ku = false;

                    foreach (PermissionInfo pi in ret_ListUserPermInfo)
                    {
                        // SingleOrDefault returns null when no gathered group has this
                        // permission's group guid, and throws if two share it. The map's unique
                        // keys rule the second case out.
                        GroupInfo gf = ListGroupInfo.Where(item => item._Guid.Equals(pi.ForGroup_MemberOf._Guid.Value)).SingleOrDefault();

                        // ku is an out parameter here, so each group's fill overwrites it. The
                        // flag is reset again before the response is built.
                        if (gf != null)
                            gf.FillInstanceValues_FromData_CheckPermission(authUser, out ku, permissionCtxUser);

                        if (gf != null && gf.ReferencedPermissionInfo != null)
                            foreach (PermissionInfo pi1 in gf.ReferencedPermissionInfo)
                            {
                                if (pi1.ForGroup_MemberOf != null)
                                {
                                    // Each nested group reference is replaced by the matching
                                    // entry from the resolved array, so a group reached twice is
                                    // the same filled instance.
                                    GroupInfo gf_inPerm = ListGroupInfo.Where(item => item._Guid.Equals((Guid)pi1.ForGroup_MemberOf._Guid)).SingleOrDefault();
                                    if (gf_inPerm != null)
                                        pi1.ForGroup_MemberOf = gf_inPerm;
                                }
                            }
                    }
                }
            }
            finally
            {
                // The commit runs in finally, so the transaction is released even when a store
                // call or the group resolution throws.
                Store.GetInstance().CommitTransaction(transactionLock);
            }

            resp = new GetUserPermissionListForDomainResponse();

            // TrimExcess shrinks the list's capacity to its count before it is copied into the
            // response.
            ret_ListUserPermInfo.TrimExcess();
            
            ku = false;
            // Permissions go out sorted by user guid. The group output type follows the request
            // only when IncludingGroupInfo is true; otherwise it is GroupGuidOnly.
            resp.SetPermissionInfoList_CheckPermission(ret_ListUserPermInfo.OrderBy(pi => pi.ForUser_MemberOf._Guid).ToArray(), authUser, req.IncludingGroupInfo == true ? req.IncludingGroupsResultType : RalrovoGroupStreamingOutputCollectionType.GroupGuidOnly, reqPermType, ref ku, permissionCtxUser);

            // As in getUserFullInfo, the password-change result overrides the key-denied flag.
            if (authUserChangeAfter1stLogin)
                resp.GlobalResult = new GlobalResult()
                { Result = (uint)DomainExceptionType.UserMustChangeAuthPassw };
            else
                if (ku)
                resp.GlobalResult = new GlobalResult()
                { Result = (uint)DomainExceptionType.PermissionKeyUserDenied };
            return resp;

        }
    }
} 

/*
 * Reads group information for the API service, using the singleton store as the only data source
 * and keeping no instance state of its own. For a group query, it works out the caller's
 * permission types, writes them into the audit context and, for domain-scoped callers, checks
 * permission on probe objects before asking the store. Parent trees can be flattened, and a
 * response setter then screens the results and signals omissions through a ref flag, which becomes
 * GlobalResult 9. A separate helper merges a domain's two external-group role maps, keeping the
 * higher role for each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Timers;
using System.ServiceProcess;
using RALROVO.Core.Logger;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.DatabaseStore.DatabaseStorageAPI;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Core.REST;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Shared.DataModel.Language;
using RALROVO.Domain2.Shared.DataModel.Contract;
using Newtonsoft.Json;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Auth;
using RALROVO.Domain2.Shared.DataModel.Auth;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel.Workflow;
using RALROVO.Domain2.Shared.Diag;
using RALROVO.Domain2.Shared.DataModel.DiagServer;
using RALROVO.StatServer.Shared;
using RALROVO.Domain2.Shared.DataModel.Platform;
using Microsoft.AspNet.SignalR.Client;
using RALROVO.Core;
using RALROVO.Domain2.Shared.Tools;
using RALROVO.Domain2.Engine.Platform;
using RALROVO.Domain2.Shared.DataModel.Definition;
using RALROVO.Domain2.Engine.Util;
using RALROVO.Domain2.Shared.Exception.Notification;
using RALROVO.Domain2.Shared.DataModel.Setting;
using System.Collections.Concurrent;
using RALROVO.Domain2.Shared.DataModel.Binding;
using RALROVO.Domain2.Shared.DataModel.Table;
using RALROVO.Domain2.Shared.Shared;
using System.Data.SqlClient;
using RALROVO.Domain2.Shared.Form;
using RALROVO.Domain2.Shared.Xacml.Model;
using RALROVO.Domain2.Shared.Xacml.Model.Policy;
using System.Data.SqlTypes;
using RALROVO.Domain2.Shared.DataModel.Scheduler;
using RALROVO.Domain2.Shared.Definition;
using System.Transactions;
using System.Security.AccessControl;
using RALROVO.Domain2.Shared.DataModel.FunctionSupport;
using RALROVO.Domain2.Shared.Xacml;
using RALROVO.Domain2.Shared.Xacml.Process;
using RALROVO.Domain2.Shared.DataModel.UserExperience;
using RALROVO.Domain2.Shared.DataModel.QueueBatch;

namespace RALROVO.Domain2.Engine.ApiImpl {
    [ServiceBehavior(
        Namespace = "http://dev.vendor.example/DS_API_REST",
        ConcurrencyMode = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.Single,
        UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true
    )]
    public partial class Domain2API_Impl : I_DS_API {
        #region private static async Task<Dictionary<Guid, DomainInfoRoleKeys_Role>> CalulateAvgBetweenPermissionContext(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        /// <summary>
        /// Metoda vrati slouceny seznam externich skupin domeny. Pokud je skupina v obou seznamech, ponecha se vyssi role.
        /// </summary>
        private static async Task<Dictionary<Guid, DomainInfoRoleKeys_Role>> CalulateAvgBetweenPermissionContext(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx) {
            // The null is never returned; it is overwritten by the store's first map before any
            // use.
            Dictionary<Guid, DomainInfoRoleKeys_Role> retVal = null;
            // The store returns two maps from group Guid to role, and neither may be null because
            // both are dereferenced below.
            Tuple<Dictionary<Guid, DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRoleKeys_Role>> inputData = await Store.Store.GetInstance().GetDomainExternalGroupsAsync(domainId, transactionName, auditMessageCtx);
            // The first map is modified in place and returned, so the caller gets that same
            // dictionary object with the second map's entries merged in.
            retVal = inputData.Item1;
            foreach (var item in inputData.Item2) {
                if (retVal.ContainsKey(item.Key)) {
                    // "Higher" follows the role type's own < ordering. If Item1 holds G at a role
                    // that compares lower than Item2's role for G, Item2's role replaces it. Equal
                    // roles leave Item1's entry as it was.
                    if (retVal[item.Key] < item.Value)
                        retVal[item.Key] = item.Value;
                }
                else {
                    // Groups found only in the second map are copied over unchanged.
                    retVal.Add(item.Key, item.Value);
                }
            }
            return retVal;
        }
        #endregion
        #region public virtual async Task<GetGroupInfoResponse> GetGroupInfoAsync(GetGroupInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        /// <summary>
        /// Provede nacteni informaci o skupine.
        /// </summary>
        /// <param name="req">
        /// Pozadavek na nacteni skupin.
        /// </param>
        /// <param name="authUser">Autentifikace uzivatel</param>
        /// <param name="authUserChangeAfter1stLogin">Priznak naznacujici, zda je nutna zmena hesla po prvnim prihlaseni uzivatele</param>
        /// <param name="auditMessageCtx">audit message context</param>
        /// <returns>Odpoved s informaci o vsech pozadovanych skupinah</returns>
        [OperationBehavior]
        public virtual async Task<GetGroupInfoResponse> GetGroupInfoAsync(GetGroupInfoRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) {
            //Smer a permission context pro skupinu
            PermissionDataKeys.PermissionContext permissionCtxGroup =
                PermissionDataKeys.PermissionContext.GroupInfo_PermissionContext_Default;
            // The domain context is checked separately from the group context, because reading
            // groups may also involve reading the domain.
            PermissionDataKeys.PermissionContext permissionCtxDomain =
                PermissionDataKeys.PermissionContext.DomainInfo_PermissionContext_Default;
            var t = authUser.DeterminePermissionType(permissionCtxGroup, null, req.Domain);
            var domainPermType = authUser.DeterminePermissionType(permissionCtxDomain, null, req.Domain);
            // The group permission type goes into the audit context, and the domain permission
            // type is kept only as text in the audit message.
            auditMessageCtx.PermType = t;
            auditMessageCtx.Message = string.Format("DomainPermType:{0}", domainPermType.ToString());
            // The up-front checks run only for the Domain permission type. For any other type, the
            // request goes straight to the store and the permission filtering happens in the
            // response setter.
            if (t == PermissionDataKeys.PermissionTypes.Domain) {
                // With no domain in the request, a fresh random Guid serves as the owner domain,
                // so the probe object belongs to no existing domain.
                Guid domainGuid = req.Domain ?? Guid.NewGuid();
                // The probe group has a random Guid and the request's domain as owner. Permission
                // is tested on its Guid key, standing in for any group of that domain.
                GroupInfo checkGroup = new GroupInfo() { Guid = Guid.NewGuid() };
                checkGroup.OwnerContext_Domain = domainGuid;
                if (!PermissionManager.IsPermitted<GroupInfo, GroupInfo.GroupInfoKeys>(authUser, checkGroup, GroupInfo.GroupInfoKeys.Guid, t, permissionCtxGroup))
                    throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for reading groups in domain");
                // The domain-read check applies only when the domain context also resolves to the
                // Domain type. A caller with group rights but another domain permission type skips
                // it.
                if (domainPermType == PermissionDataKeys.PermissionTypes.Domain) {
                    DomainInfoDetail checkDomain = new DomainInfoDetail();
                    checkDomain.OwnerContext_Domain = domainGuid;
                    checkDomain.Guid = domainGuid;
                    if (!PermissionManager.IsPermitted<DomainInfoDetail, DomainInfoDetail.DomainInfoDetailKeys>(authUser, checkDomain, DomainInfoDetail.DomainInfoDetailKeys.Guid, domainPermType, permissionCtxDomain))
                        throw new DomainException(DomainExceptionType.PermissionDenied, "User hasn't right for reading domains");
                }
            }
            // Each nullable Including flag is passed as true only when it is exactly true, so null
            // means false. The cast gives the null argument a string type.
            List<GroupInfo> data = await Store.Store.GetInstance().GetGroupInfoAsync(
                req.Domain,
                req.Guid,
                req.Filter.ConvertToDictionary(),
                req.OrderBy.ConvertToDictionary(),
                req.PageFrom,
                req.PageTo,
                req.IncludingPermission == true ? true : false,
                req.IncludingDomainInfo == true ? true : false,
                req.IncludingParentTree == true ? true : false,
                req.IncludingChildTree == true ? true : false,
                (string)null,
                auditMessageCtx
            );

            // Result type 2 replaces each returned group's parent tree with one flat list of all
            // its ancestors.
            if (req.IncludingParentTreeResultType == 2) {
                foreach(GroupInfo item in data) {
                    // Each returned group gets its own list, so duplicates are tracked per group
                    // and not across the whole result.
                    List<GroupInfo> finalFlatList = new List<GroupInfo>();
                    // The delegate is declared as null first so that the lambda can call itself
                    // recursively.
                    Action<GroupInfo> fillFlatList = null;
                    fillFlatList =  (GroupInfo gi) => {
                        if (gi.ParentGroups != null && gi.ParentGroups.Count > 0) {
                            foreach(GroupInfo parentGroup in gi.ParentGroups) {
                                // A parent already in the list is skipped by Guid, which removes
                                // repeats and also ends the walk on cycles. Example: A has parents
                                // B and C, and B has parent C. Visiting B adds B, then C. When C
                                // comes up as A's direct parent, it is already present, giving [B,
                                // C].
                                if (finalFlatList.FirstOrDefault(g => g.Guid == parentGroup.Guid) == null) {
                                    finalFlatList.Add(parentGroup);
                                    // The walk is depth-first, so each parent comes before its own
                                    // ancestors in the list.
                                    fillFlatList(parentGroup);
                                }
                            }
                        }
                    };
                    fillFlatList(item);
                    // Only the top-level group gets the flat list. The parent objects inside it
                    // keep whatever ParentGroups the store gave them.
                    item.ParentGroups = finalFlatList;
                }
            }
            GetGroupInfoResponse response = new GetGroupInfoResponse();
            bool miss = false;
            // The setter receives the group permission type and context, and reports through miss
            // whether it left anything out.
            response.SetGroupInfo_CheckPermission(data.ToArray(), authUser, t, ref miss, permissionCtxGroup);
            // Result 9 tells the caller that the response is incomplete, while the groups that
            // passed the check are still returned.
            if (miss == true)
                response.GlobalResult = new GlobalResult() { Result = 9 };
            //Vraceni odpovedi
            return response;
        }
        #endregion
        #region public virtual async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        /// <summary>
        /// Poskytne informaci o uzivatelich a skupinach patricich do urcite skupiny.
        /// </summary>
        /// <param name="req">
        /// Pozadavek na nacteni skupin.
        /// </param>
        /// <param name="authUser">Autentifikace uzivatel</param>
        /// <param name="authUserChangeAfter1stLogin">Priznak naznacujici, zda je nutna zmena hesla po prvnim prihlaseni uzivatele</param>
        /// <param name="auditMessageCtx">audit message context</param>
        /// <returns>Odpoved s informaci o Uzivatelich a skupinach patrcich do urcite skupiny</returns>
        [OperationBehavior]
        public virtual async Task<GetGroupUsersAndGroupsResponse> GetGroupUsersAndGroupsAsync(GetGroupUsersAndGroupsRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx) {
            //Smer a permission context pro user
            PermissionDataKeys.PermissionContext permissionCtx =
                PermissionDataKeys.PermissionContext.UserInfo_PermissionContext_Default;
            // Users and groups are both screened under the user permission context; no group
            // context is determined here.
            var t =
                authUser.DeterminePermissionType(permissionCtx, null, req.Domain);
            // Unlike the group query, this path performs no up-front permission check and relies
            // entirely on the response setter.
            auditMessageCtx.PermType = t;
            // The store returns a pair: the group's member users first and its member groups
            // second.
            var data = await Store.Store.GetInstance().GetGroupUsersAndGroupsAsync(
                req.Domain,
                req.Guid,
                req.Filter.ConvertToDictionary(),
                req.OrderBy.ConvertToDictionary(),
                req.PageFrom,
                req.PageTo,
                req.IncludingUsersPermission == true ? true : false,
                req.IncludingGroupsPermission == true ? true : false,
                req.IncludingDomainInfo == true ? true : false,
                null,
                auditMessageCtx
            );
            GetGroupUsersAndGroupsResponse response = new GetGroupUsersAndGroupsResponse();
            bool miss = false;
            // Users and groups are screened together, and a single miss flag covers both lists.
            response.SetUserInfoAndGroupInfo_CheckPermission(data.Item1.ToArray(), data.Item2.ToArray(), authUser, t, ref miss, permissionCtx);
            if (miss == true)
                response.GlobalResult = new GlobalResult() { Result = 9 };

            //Vraceni odpovedi
            return await Task.FromResult<GetGroupUsersAndGroupsResponse>(response);
        }
        #endregion
    }
}

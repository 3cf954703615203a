using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
    // Moved out of Domain2ApiImpl.Helpers.cs and left out of the build: the typed user reads written against another
    // data model (request GuidList/FilterNavigationProperties, PermissionInfo.Resource, DomainInfoBase, a store GetUserInfoAsync
    // and GetPermissionInfoAsync no part declares); Domain2ApiImpl.UserReads.Api.cs hands the same requests to the handlers
    // built on 261's model (DoGetUserBaseInfo, GetUserFullInfo, GetUserPermissionListForDomain)
    public partial class Domain2ApiImpl
    {
        #region GetUserBaseInfo

        public async Task<GetUserBaseInfoResponse> GetUserBaseInfoAsync(GetUserBaseInfoRequest getUserBaseInfo, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            // This endpoint uses the user-access context. The full-info and permission endpoints
            // use stricter contexts.
            var permissionCtxUser = PermissionDataKeys.PermissionContext.GetUserBaseInfo;
            return await EngineExtensions.BaseResponseCreator<GetUserBaseInfoRequest, GetUserBaseInfoResponse>(getUserBaseInfo, Logger, permissionCtxUser, debugDiagnostic,
                    async (getUserBaseInfoInt, callingUserExtData, serverMadeRequest, auditMessageCtx) =>
                    {
                        // This request is accepted only from a client. A server-made request is
                        // rejected as an incorrect message.
                        if (serverMadeRequest == true) throw new DomainException(Shared.Exception.DomainExceptionType.INPUT_ERROR, nameof(Domain2ApiImpl) + ": GetUserBaseInfoAsync()");

                        GetUserBaseInfoResponse ret = new GetUserBaseInfoResponse();
                        var retUserInfoBase = await Domain2.Store.Store.GetInstance().GetUserInfoAsync(getUserBaseInfoInt.GuidList, null, getUserBaseInfoInt.FilterNavigationProperties, getUserBaseInfoInt.OrderByProperties, getUserBaseInfoInt.Skip, getUserBaseInfoInt.Take, false, false, false, false, getUserBaseInfoInt.Token.ToString(), auditMessageCtx);

                        ret.UserInfoBase = retUserInfoBase.ToArray();

                        return ret;
                    }, true, true, false, false);
        }

        #endregion


        #region GetUserFullInfoAsync

        public async Task<GetUserFullInfoResponse> GetUserFullInfoAsync(GetUserFullInfoRequest getUserFullInfo, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            var permissionCtxUser = PermissionDataKeys.PermissionContext.GetUserFullInfo;


            // In test mode, the permission check and the store are bypassed entirely, and fixed
            // sample data is returned.
            if (m_IsTestWithoutLogicAndDB == false)
                return await EngineExtensions.BaseResponseCreator<GetUserFullInfoRequest, GetUserFullInfoResponse>(getUserFullInfo, Logger, permissionCtxUser, debugDiagnostic,
                     async (getUserFullInfoInt, callingUserExtData, serverMadeRequest, auditMessageCtx) =>
                     {
                         if (serverMadeRequest == true) throw new DomainException(Shared.Exception.DomainExceptionType.INPUT_ERROR, nameof(Domain2ApiImpl) + ": GetUserFullInfoAsync()");

                         GetUserFullInfoResponse ret = new GetUserFullInfoResponse();
                         var retUserInfoFull = await Domain2.Store.Store.GetInstance().GetUserInfoFullAsync(getUserFullInfoInt.GuidList, getUserFullInfoInt.FilterNavigationProperties, getUserFullInfoInt.OrderByProperties, getUserFullInfoInt.Skip, getUserFullInfoInt.Take, false, false, getUserFullInfo.Token.ToString(), auditMessageCtx);

                         ret.UserInfoFull = retUserInfoFull.ToArray();

                         return ret;
                     }, true, true, false, false, getUserFullInfo.MarkToLog);
            else
            {
                // The optional delay simulates latency. It blocks the thread rather than awaiting.
                if (m_TestWithoutLogicAndDB_ThreadSleep > 0) System.Threading.Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);

                GetUserFullInfoResponse ret = new GetUserFullInfoResponse();

                ret.GlobalResult = new GlobalResult() { Result = (uint)DomainExceptionType.OK };
                ret.SetUserInfoFull(new UserInfoFull[]
                {
                    new UserInfoFull
                    {
                        // The same Guid is reused for the user and for both groups, so the sample
                        // data holds duplicate Guids. Callers that key results by Guid should not
                        // rely on it.
                        UserInfoBase = new UserInfoBase{ Guid = m_TestGuid, UserInfoBaseData = new UserInfoBaseData
                        {
                            Guid = m_TestGuid, Login = "TestLogin", Name = "TsetName_" + getUserFullInfo.Token.ToString(), State = UserInfoBaseData.UserInfoBaseDataKeys_State.Enabled } },
                        GroupInfo = new List<GroupInfo>() { new GroupInfo() { Guid = m_TestGuid, GroupDetail = new GroupDetail { Guid = m_TestGuid, Name = "TestName", State = GroupDetail.GroupDetailKeys_State.Enabled } },
                                    new GroupInfo() { Guid = m_TestGuid, GroupDetail = new GroupDetail { Guid = m_TestGuid, Name = "TestName", State = GroupDetail.GroupDetailKeys_State.Enabled } } }
                    }
                });

                return ret;
            }
        }
        #endregion

        #region GetUserPermissionListForDomainAync
        public async Task<GetUserPermissionListForDomainResponse> GetUserPermissionListForDomainAync(GetUserPermissionListForDomainRequest getUserPermissionListForDomainRequest, Shared.DebugDiagnostic.DebugDiagnostic debugDiagnostic)
        {
            var permissionCtxUser = PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain;

            return await EngineExtensions.BaseResponseCreator<GetUserPermissionListForDomainRequest, GetUserPermissionListForDomainResponse>(getUserPermissionListForDomainRequest, Logger, permissionCtxUser, debugDiagnostic,
                     async (getUserPermissionListForDomainReqInt, callingUserExtData, serverMadeRequest, auditMessageCtx) =>
                     {
                         if (serverMadeRequest == true) throw new DomainException(Shared.Exception.DomainExceptionType.INPUT_ERROR, nameof(Domain2ApiImpl) + ": GetUserPermissionListAync()");

                         GetUserPermissionListForDomainResponse ret = new GetUserPermissionListForDomainResponse();
                         // Single() throws unless exactly one user matches the Guid. The effective
                         // permissions are then restricted to the requested domain and permission
                         // context.
                         var retPermissionList = ((await Domain2.Store.Store.GetInstance().GetUserInfoAsync(null, null, new Dictionary<string, string>() { { nameof(UserInfoBase.UserInfoBaseData) + "." + nameof(UserInfoBaseData.Guid), getUserPermissionListForDomainReqInt.UserGuid.ToString() } }, null, null, null, false, false, true, false, getUserPermissionListForDomainReqInt.Token.ToString(), auditMessageCtx)).Single().PermissionInfo_Effective).Where(x => (x.Domain == getUserPermissionListForDomainReqInt.DomainGuid
                                 && x.Permission.PermissionCtx == getUserPermissionListForDomainReqInt.PermissionContext));

                         // permissionCtxUser is set above to Domain_AUTH_UsersPermissionsAccess,
                         // so this branch runs only if the two context values are equal.
                         if (permissionCtxUser == PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain)
                         {
                             //Для всех ролей приложений домена кроме самого приложения завернуть в почти все спец. разрешения приложения. Если роль приложения один из ресурсов не забыть указать globalResource
                             var retPermissionListModifyToFrontEnd = new List<PermissionInfo>();

                             DomainInfoBase domainWhereContexPermissionLocated = null;
                             foreach (var perm in retPermissionList)
                             {
                                 // Permissions of the caller's own native domain are skipped.
                                 // CurrentOwnerNativelyDomainGuid.Value throws if the caller has
                                 // no native domain.
                                 if (perm.Domain == callingUserExtData.CurrentOwnerNativelyDomainGuid.Value) continue;

                                 // The domain holding the permission is looked up once, from the
                                 // first permission that resolves to a resource, and is then
                                 // reused for every later permission.
                                 if (domainWhereContexPermissionLocated == null)
                                 {
                                     var PermissionLinksList = (await Domain2.Store.Store.GetInstance().GetPermissionInfoAsync(null, null, new Dictionary<string, string>() { { nameof(PermissionInfo.Guid), perm.Guid.Value.ToString() } }, null, null, null, DefegatePermissionsToSubObject: false, IncludeNativelyResource: true, IncludeAppliedPermissionLinks: false, IncludeDescendant: false, Token: getUserPermissionListForDomainReqInt.Token.ToString(), AuditMessageCtx: auditMessageCtx)).SingleOrDefault();

                                     // A permission with no resolvable resource is skipped and
                                     // does not set the domain. The cast assumes that the resource
                                     // is a DomainInfoBase.
                                     if (PermissionLinksList == null || PermissionLinksList.Resource == null) continue;
                                     else domainWhereContexPermissionLocated = (DomainInfoBase)PermissionLinksList.Resource;
                                 }

                                 // Matches permissions on the application-name global resource
                                 // that belong to the resolved domain.
                                 var filterEntry = new Dictionary<string, string>() { { $"{nameof(PermissionInfo.Resource)}.{nameof(Resource.GlobalResourceInfo)}.{nameof(GlobalResourceInfo.SystemFlag)}", global::RALROVO.NetCore.DataModel.DataModelHelpers.MakeEscapedStringForFilter(Shared.DataModel.SystemResources.GlobalResource.SpecResourceApplicationNameKey) },
                                 { $"{nameof(PermissionInfo.Resource)}.{nameof(Resource.DomainInfoBase)}.{nameof(DomainInfoBase.Guid)}", global::RALROVO.NetCore.DataModel.DataModelHelpers.MakeEscapedStringForFilter(domainWhereContexPermissionLocated.Guid.ToString()) } };

                                 var PermissionLinkListWithRoleApplGlobalResource = await Domain2.Store.Store.GetInstance().GetPermissionInfoAsync(null, null, filterEntry, null, null, null, DefegatePermissionsToSubObject: false, IncludeNativelyResource: false, IncludeAppliedPermissionLinks: false, IncludeDescendant: false, Token: getUserPermissionListForDomainReqInt.Token.ToString(), AuditMessageCtx: auditMessageCtx);

                                 // When such permissions exist, every default application
                                 // permission of the domain-of-domains type is added as granted
                                 // for this domain. A domain that matches several times therefore
                                 // gets these permissions added once per matching permission.
                                 if (PermissionLinkListWithRoleApplGlobalResource.Count > 0)
                                 {
                                     foreach (var dflPermissionInfo in Domain2.Store.Store.GetInstance().PermissionDefaultInfoList.Where(x => x.DomainType == DomainInfoBase.DomainTypes.DomainOfDomains && x.PermissionCtx == PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain))
                                     {
                                         retPermissionListModifyToFrontEnd.Add(new PermissionInfo()
                                         {
                                             Domain = perm.Domain,
                                             Permission = dflPermissionInfo,
                                             PermissionLinksList = null,
                                             GrantPermissionResult = PermissionInfo.PermissionLinksListLink.PermissionLinksListLinkKeys_GrantPermissionResult.Granted,
                                             Guid = null
                                         });
                                     }
                                 }
                             }

                             // The original permissions of the requested domain are added after
                             // the synthetic ones. retPermissionList is enumerated again here, so
                             // the query runs once more.
                             retPermissionListModifyToFrontEnd.AddRange(retPermissionList.Where(x => x.Domain == getUserPermissionListForDomainReqInt.DomainGuid));
                             ret.PermissionInfo = retPermissionListModifyToFrontEnd.ToArray();
                         }
                         else
                         {
                             ret.PermissionInfo = retPermissionList.ToArray();
                         }

                         return ret;
                     }, true, true, false, false, getUserPermissionListForDomainRequest.MarkToLog);
        }
        #endregion
    }
}

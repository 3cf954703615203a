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
    public partial class Domain2ApiImpl : IDisposable
    {


        /// <summary>
        /// Resolves exactly one group by its fully qualified name. No match and more than one match
        /// both throw GroupsNotFound, so callers never get an ambiguous result.
        /// </summary>
        private async Task<GroupInfo> GetGroupByFullyQualifiedName(string fullyQualifiedName, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            Dictionary<string, string> filterNavigationProperties = new Dictionary<string, string>();
            // The name is escaped before it goes into the filter value, so characters inside the
            // name are not read as filter syntax.
            filterNavigationProperties.Add(nameof(GroupInfo.GroupDetail) + "." + nameof(GroupDetail.FullyQualifiedName), DataModelHelpers.MakeEscapedStringForFilter(fullyQualifiedName));

            var groupList = await Domain2.Store.Store.GetInstance().GetGroupInfoAsync(null, null, filterNavigationProperties, null, null, null, false, true, false, false, transactionName, auditMessageCtx);
            if (groupList == null || groupList.Count == 0) throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Group not found: " + fullyQualifiedName);
            else if (groupList.Count > 1) throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "Too many groups found: " + fullyQualifiedName);
            else return groupList[0];
        }

        private async Task UpdateUserLastUpdateAsync(Guid authUserGuid, Guid userGuid)
        {
            await Domain2.Store.Store.GetInstance().UpdateUserLastUpdateAsync(authUserGuid, userGuid, DateTime.UtcNow, null, null, true);
        }
        private async Task UpdateGroupLastUpdateAsync(Guid authUserGuid, Guid groupGuid)
        {
            await Domain2.Store.Store.GetInstance().UpdateGroupLastUpdateAsync(authUserGuid, groupGuid, DateTime.UtcNow, null, null, true);
        }

        /// <summary>
        /// Removes internal access keys from a permission list before it is shown to the user. The
        /// administrative-access key is always kept, even if it also matches one of the excluded
        /// keys.
        /// </summary>
        private IEnumerable<PermissionInfo> FilterPermissionListToFrontend(IEnumerable<PermissionInfo> inputList)
        {
            return inputList.Where(x => x.Permission.Key == PermissionDataKeys.PermissionKeys.SpecialRes_HasAdministrativeAccess ||
                (x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_UserAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_GroupAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_EmployeesAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_AUTH_ExclRes &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_DOMA_ExclRes &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_PERM_ApplicationAccess &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_PERM_ExclRes &&
                x.Permission.Key != PermissionDataKeys.PermissionKeys.Domain_STATSSRV_ExclRes));
        }

        /// <summary>
        /// Builds a reduced copy of a user that looks as if it belonged to the caller's native
        /// domain. Only base data and the effective permissions of that domain are carried over. If
        /// nativeDomainOfCallingUser is null, only permissions whose Domain is null are kept, and
        /// the owning domain stays the source's.
        /// </summary>
        private UserInfoBase CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(UserInfoBase sourceUserInfo, DomainInfoRole.DomainInfoRoleKeys_Role? domainInfoRoleInNativeDomain, Guid? nativeDomainOfCallingUser)
        {
            UserInfoBase ret = new UserInfoBase()
            {
                Guid = sourceUserInfo.Guid,
                DomainInfoRole = sourceUserInfo.DomainInfoRole == null ? null : new DomainInfoRole()
                {
                    DomainInfo = sourceUserInfo.DomainInfoRole.DomainInfo == null ? new DomainInfoDetail() { Guid = sourceUserInfo.OwnerContext_Domain } : new DomainInfoDetail() { DomainName = sourceUserInfo.DomainInfoRole.DomainInfo.DomainName, Guid = sourceUserInfo.DomainInfoRole.DomainInfo.Guid },
                    Role = domainInfoRoleInNativeDomain,
                    Guid = nativeDomainOfCallingUser
                },
                PermissionInfo_Effective = sourceUserInfo.PermissionInfo_Effective == null ? null : sourceUserInfo.PermissionInfo_Effective.Where(x => x.Domain == nativeDomainOfCallingUser).ToList(),
                UserInfoBaseData = sourceUserInfo.UserInfoBaseData == null ? null : new UserInfoBaseData() { FullyQualifiedName = sourceUserInfo.UserInfoBaseData.FullyQualifiedName, Guid = sourceUserInfo.Guid, Login = sourceUserInfo.UserInfoBaseData.Login },
                OwnerContext_User = sourceUserInfo.OwnerContext_Domain,
                OwnerContext_Domain = nativeDomainOfCallingUser == null ? sourceUserInfo.OwnerContext_Domain : nativeDomainOfCallingUser.Value
            };
            return ret;
        }
        /// <summary>
        /// This is the group version of the reduced user copy above, and it follows the same rules
        /// for null domains and permission filtering.
        /// </summary>
        private GroupInfo CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(GroupInfo sourceGroupInfo, DomainInfoRole.DomainInfoRoleKeys_Role? domainInfoRoleInNativeDomain, Guid? nativeDomainOfCallingUser)
        {
            GroupInfo ret = new GroupInfo()
            {
                Guid = sourceGroupInfo.Guid,
                DomainInfoRole = sourceGroupInfo.DomainInfoRole == null ? null : new DomainInfoRole()
                {
                    DomainInfo = sourceGroupInfo.DomainInfoRole.DomainInfo == null ? new DomainInfoDetail() { Guid = sourceGroupInfo.OwnerContext_Domain } : new DomainInfoDetail() { DomainName = sourceGroupInfo.DomainInfoRole.DomainInfo.DomainName, Guid = sourceGroupInfo.DomainInfoRole.DomainInfo.Guid },
                    Role = domainInfoRoleInNativeDomain,
                    Guid = nativeDomainOfCallingUser
                },
                PermissionInfo_Effective = sourceGroupInfo.PermissionInfo_Effective == null ? null : sourceGroupInfo.PermissionInfo_Effective.Where(x => x.Domain == nativeDomainOfCallingUser).ToList(),
                GroupDetail = sourceGroupInfo.GroupDetail == null ? null : new GroupDetail() { FullyQualifiedName = sourceGroupInfo.GroupDetail.FullyQualifiedName, Guid = sourceGroupInfo.Guid, Name = sourceGroupInfo.GroupDetail.Name },
                OwnerContext_User = sourceGroupInfo.OwnerContext_Domain,
                OwnerContext_Domain = nativeDomainOfCallingUser == null ? sourceGroupInfo.OwnerContext_Domain : nativeDomainOfCallingUser.Value
            };
            return ret;
        }

        /// <summary>
        /// Copies only the role and the domain identity. The owning domain and owning user are
        /// replaced by the caller's values whenever those are not null.
        /// </summary>
        private DomainInfoRole CreateNewDomainInfoRoleWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(DomainInfoRole sourceDoaminInfoRole, Guid? nativeDomainOfCallingUser, Guid? guidOfCallingUser)
        {
            DomainInfoRole ret = new DomainInfoRole()
            {
                Role = sourceDoaminInfoRole.Role,
                DomainInfo = sourceDoaminInfoRole.DomainInfo == null ? new DomainInfoDetail() { Guid = sourceDoaminInfoRole.OwnerContext_Domain } : new DomainInfoDetail() { DomainName = sourceDoaminInfoRole.DomainInfo.DomainName, Guid = sourceDoaminInfoRole.DomainInfo.Guid },
                OwnerContext_Domain = nativeDomainOfCallingUser == null ? sourceDoaminInfoRole.OwnerContext_Domain : nativeDomainOfCallingUser.Value,
                OwnerContext_User = guidOfCallingUser == null ? sourceDoaminInfoRole.OwnerContext_User : guidOfCallingUser.Value,
                Guid = nativeDomainOfCallingUser
            };
            return ret;
        }

        private async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetDomainExternalUsersAsync_InternalMerged(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Users whose main role slot points at the domain. The second query below finds users
            // that list the domain in their role list. A user can appear in both.
            var glbDomainExternalUsers = await Domain2.Store.Store.GetInstance().GetUserInfoAsync(null, null,
                new Dictionary<string, string>() { { nameof(UserInfoBase.DomainInfoRole) + "." + nameof(DomainInfoRole.DomainInfo) + "." + nameof(DomainInfoDetail.Guid), domainId.ToString() } }, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
            var locDomainExternalUsers = await Domain2.Store.Store.GetInstance().GetUserInfoAsync(null, null,
                new Dictionary<string, string>() { { nameof(UserInfoBase.DomainInfoRoleList) + "." + nameof(DomainInfoRole.DomainInfo) + "." + nameof(DomainInfoDetail.Guid), domainId.ToString() } }, null, null, null, false, false, false, false, transactionName, auditMessageCtx);

            // Per user, the role lists from both queries are combined and the highest role value
            // wins, so a user holding a role both in the main slot and in the role list gets the
            // larger of the two. This relies on the role enum being ordered so that a greater
            // value means a stronger role. Guid.Value and Role.Value throw if the store returns a
            // record without them.
            var retUsersWithRole = locDomainExternalUsers.SelectMany(x => x.DomainInfoRoleList.Select(y => new { UserGuid = x.Guid.Value, RoleInExternalDomain = y.Role.Value }))
                .Union(glbDomainExternalUsers.Select(x => new { UserGuid = x.Guid.Value, RoleInExternalDomain = x.DomainInfoRole.Role.Value }), x => x.UserGuid)
                .GroupBy(x => x.UserGuid)
                .Select(x => new { UserGuid = x.Key, RoleInExternalDomain = x.Max(y => y.RoleInExternalDomain) });

            var retExternalUsersRolesInDomainDictionary = retUsersWithRole.ToDictionary(x => x.UserGuid, x => x.RoleInExternalDomain);

            return retExternalUsersRolesInDomainDictionary;
        }

        private async Task<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> GetDomainExternalGroupsAsync_InternalMerged(Guid domainId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var glbDomainExternalGroups = await Domain2.Store.Store.GetInstance().GetGroupInfoAsync(null, null,
                new Dictionary<string, string>() { { nameof(GroupInfo.DomainInfoRole) + "." + nameof(DomainInfoRole.DomainInfo) + "." + nameof(DomainInfoDetail.Guid), domainId.ToString() } }, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
            var locDomainExternalGRoups = await Domain2.Store.Store.GetInstance().GetGroupInfoAsync(null, null,
                new Dictionary<string, string>() { { nameof(GroupInfo.DomainInfoRoleList) + "." + nameof(DomainInfoRole.DomainInfo) + "." + nameof(DomainInfoDetail.Guid), domainId.ToString() } }, null, null, null, false, false, false, false, transactionName, auditMessageCtx);

            // Per group, the highest role value from the main role slot and the role list wins, so
            // the enum order of the role keys decides which role is kept. Guid.Value and
            // Role.Value throw on records that lack them.
            var retGroupsWithRole = locDomainExternalGRoups.SelectMany(x => x.DomainInfoRoleList.Select(y => new { GroupGuid = x.Guid.Value, RoleInExternalDomain = y.Role.Value }))
                .Union(glbDomainExternalGroups.Select(x => new { GroupGuid = x.Guid.Value, RoleInExternalDomain = x.DomainInfoRole.Role.Value }), x => x.GroupGuid)
                .GroupBy(x => x.GroupGuid)
                .Select(x => new { GroupGuid = x.Key, RoleInExternalDomain = x.Max(y => y.RoleInExternalDomain) });

            var retExternalGroupsRolesInDomainDictionary = retGroupsWithRole.ToDictionary(x => x.GroupGuid, x => x.RoleInExternalDomain);

            return retExternalGroupsRolesInDomainDictionary;
        }

        /// <summary>
        /// For a key present in both dictionaries, only one entry survives: the one with the higher
        /// role. On a tie the entry in Item1 is kept and the Item2 entry is removed. Both
        /// dictionaries are changed in place.
        /// </summary>
        private void FixDictionatiesWithExternalDomainObjects(Tuple<Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>, Dictionary<Guid, DomainInfoRole.DomainInfoRoleKeys_Role>> inputData)
        {
            // Removals from Item1 are collected first and applied after the loop, because removing
            // from Item1 while enumerating it would invalidate the enumerator. Item2 can be
            // changed inside the loop because only Item1 is being enumerated.
            List<Guid> keysToForeveRemove = new List<Guid>();

            foreach (var item in inputData.Item1.Where(x => inputData.Item2.ContainsKey(x.Key)))
            {
                if (inputData.Item2[item.Key] > item.Value) keysToForeveRemove.Add(item.Key);
                else inputData.Item2.Remove(item.Key);
            }

            foreach (var item in keysToForeveRemove)
            {
                inputData.Item1.Remove(item);
            }
        }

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

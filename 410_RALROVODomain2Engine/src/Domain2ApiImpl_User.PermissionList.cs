using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Http;

using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;

using RALROVO.Domain2.Store;

using RALROVO.Domain2.Engine.Extensions;

using Newtonsoft.Json;


namespace RALROVO.Domain2.Engine
{
    // Moved out of Domain2ApiImpl_User.cs and left out of the build: a GetUserPermissionListForDomain written against
    // another request model (Filter, Guid, Including..., PermissionInfo.UserRoleGuid, a store AccessTransaction) that nothing calls once
    // the typed entry point hands the request to Domain2ApiImpl.UserPermissionListForDomain.cs's handler, written on 261's request (User, Domain)
    public partial class Domain2ApiImpl
    {
        public async System.Threading.Tasks.Task<GetUserPermissionListForDomainResponse> GetUserPermissionListForDomain(GetUserPermissionListForDomainRequest req, Shared.DataModel.UserInfoBase authUser, System.Boolean authUserChangeAfter1stLogin, Shared.Audit.AuditMessageCtx auditMessageCtx)
        {
            Dictionary<String, String> filterDictionary = req.Filter.ConvertToDictionary();

            Shared.Permissions.PermissionDataKeys.PermissionTypes permissionTypeUser;

            // PERMISSION
            {
                permissionTypeUser = Shared.Permissions.Extension.PermissionExtension.DeterminePermissionType(
                    authUser,
                    Shared.Permissions.PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain,
                    req.Guid,
                    req.Domain
                );

                if (authUserChangeAfter1stLogin == true)
                {
                    if (
                        Shared.Permissions.PermissionHelpers.IsPermissionType_SELF(permissionTypeUser) == true
                        && !(
                            req.IncludingGroupGuidsOnly == true ||
                            req.IncludingGroupInfo == true ||
                            (req.IncludingPermissionInfo == true
                                                    )
                           ))
                    {
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.CHANGE_AFTER_1ST_LOGIN, $"User must change his authentication");
                    }
                }
            }

            // This overload takes no paging, so every user that matches the filter is loaded
            // before the permission filter.
            List<Shared.DataModel.UserInfoBase> userInfoBaseResultList = await Store.Store.GetInstance().GetUserInfoBaseAsync(req.Domain /*domain*/
                                                    , req.Guid /*user's guid*/
                                                    , filterDictionary /*user data filter*/
                                                    , req.IncludingGroupInfo /*groups' info which user belongs to*/
                                                    , auditMessageCtx
                                                    );

            // keep only the users the caller may read
            userInfoBaseResultList = userInfoBaseResultList
                .Where(user => Shared.Permissions.PermissionManager.IsPermitted(authUser, user, Shared.DataModel.UserInfoBase.UserInfoBaseKeys.Guid, permissionTypeUser, Shared.Permissions.PermissionDataKeys.PermissionContext.GetUserPermissionListForDomain) == true)
                .ToList();
            
            // Include user's granted user_roles
            {


                TimePerformanceVer2.GetInstance.Start(this.debugDiagnostic.DebugDiagnosticId, "Engine.GetUserPermissionListForDomain.PermissionSetForUser", null, false);


                // A set, so a role that several users share is fetched only once.
                HashSet<Guid> userRoleGuids = new HashSet<Guid>();

                foreach (var user in userInfoBaseResultList)
                {
                    // Every diff entry is expected to carry a role guid. Value throws on null.
                    userRoleGuids.UnionWith(user.PermissionInfo_Diff.Select(x => x.UserRoleGuid.Value));
                }

                {
                    // req.Domain.Value throws when no domain was given, so this method needs a
                    // domain.
                    var effectivePermissionRoleResult = await Store.Store.GetInstance().AccessTransaction.TryGetDomainInfoRoleRolesAsync(req.Domain.Value, userRoleGuids.ToList(), auditMessageCtx).ConfigureAwait(false);
                    // The normalized enforcement wins over the raw one when it is present. A null
                    // store result leaves the map empty, so no entry is overwritten.
                    var effectivePermissionRoles = effectivePermissionRoleResult != null ? effectivePermissionRoleResult.Values.ToDictionary(x=>x.Guid.Value, x=>x.Role_Enforce_Normalized.HasValue ? x.Role_Enforce_Normalized.Value : x.Role_Enforce.Value) : new Dictionary<Guid, Shared.Permissions.PermissionDataKeys.PermissionRoleDefinedTypes>();
                    foreach (var user in userInfoBaseResultList)
                    {                      
                        for (int pl=0; pl< user.PermissionInfo_Diff.Count; pl++)
                        {
                            var targetPermissionInfo = user.PermissionInfo_Diff[pl];
                            // Entries whose role is not in the domain's role set keep their stored
                            // enforcement.
                            if (effectivePermissionRoles.ContainsKey(targetPermissionInfo.UserRoleGuid.Value))
                            {
                                targetPermissionInfo.Role_Enforce = effectivePermissionRoles[targetPermissionInfo.UserRoleGuid.Value];
                            }
                            // The entry is written back by index, which is needed if the element
                            // type is a struct, because the change would otherwise be made on a
                            // copy.
                            user.PermissionInfo_Diff[pl] = targetPermissionInfo;
                        }
                    }
                }



                TimePerformanceVer2.GetInstance.Stop(this.debugDiagnostic.DebugDiagnosticId, "Engine.GetUserPermissionListForDomain.PermissionSetForUser", null, false);
            }

            List<Shared.DataModel.GroupInfo> groupsInfo;
            // Include user's group info (warning: no pagination)
            {
                // Group guids are merged across users, so each group is fetched once. All of them
                // are fetched in one unpaged call.
                HashSet<Guid> groupGuids = new HashSet<Guid>();

                foreach (var user in userInfoBaseResultList)
                {
                    groupGuids.UnionWith(user.MemberGroupInfoGuids);
                }
                var getGroupInfoRet = await Store.Store.GetInstance().GetGroupInfoAsync(req.Domain
                                                        , groupGuids
                                                        , auditMessageCtx
                                                        ).ConfigureAwait(false);
                groupsInfo = getGroupInfoRet;
            }

            GetUserPermissionListForDomainResponse resp = new GetUserPermissionListForDomainResponse()
            {
                UserInfoBase = userInfoBaseResultList.ToArray(),
                GroupsInfo = groupsInfo
            };

            return resp;
        }
    }
}

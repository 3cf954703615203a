/*
 * Implements four DS API calls: reading and writing a role's default permissions, listing all
 * known permissions, and listing device records. Each handler works the same way. It resolves the
 * permission context from configuration, determines the caller's permission type and records it on
 * the audit context, then reads or writes through the shared Store singleton. On reads, the
 * response itself filters the items against the caller's rights and reports through an out flag.
 * If that flag is set, the response carries a GlobalResult with Result 9.
 */
using RALROVO.Core.Extensions;
using RALROVO.Domain2.Auth.Injectors;
using RALROVO.Domain2.Engine.Api_ClientRequestProcessor;
using RALROVO.Domain2.Engine.Configuration;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.StorePlugin;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    /// <summary>
    /// DS API Service implementation
    /// </summary>
    public partial class Domain2API_Impl : I_DS_API
    {
        /// <summary>
        /// Throws WrongParameter before any permission or store work when the role cannot be parsed
        /// into the role enum.
        /// </summary>
        async Task<GetRoleDefaultSettingResponse> I_DS_API.GetRoleDefaultSetting(GetRoleDefaultSettingRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // Examine role input parameter
            DomainInfoRole.DomainInfoRoleKeys_Role roleEnum;
            {
                var role = req.Role;
                // The role is converted to its string and parsed again, so only values whose name
                // matches a member of DomainInfoRoleKeys_Role get through.
                if (!DataModelHelpers.TryParseEnum(role.ToString(), out roleEnum))
                {
                    throw new DomainException(DomainExceptionType.WrongParameter, "Role");
                }
            }

            var permissionCtx = Configuration.ConfigurationManager.GetPermissionCtx();
            // Passing a null Guid makes the permission type depend only on the caller and the
            // optional domain, not on a specific object.
            var permType = authUser.DeterminePermissionType(permissionCtx, (Guid?)null, req.Domain);

            // (Note: Determine PermType is required for auditing)
            auditMessageCtx.PermType = permType;
            // The domain check runs only for Read; any other permission type skips it and goes
            // straight to the fetch.
            if (permType == PermissionDataKeys.PermissionTypes.Read)
            {
                // When no domain is given, a newly generated GUID is used as both the object Guid
                // and its owning domain for the IsPermitted check.
                var domainUUID = req.Domain ?? Guid.NewGuid();
                if (!PermissionManager.IsPermitted(authUser, new DomainInfoDetail() { Guid = domainUUID, OwnerContext_Domain = domainUUID },
                    DomainInfoDetail.DomainInfoDetailKeys.Guid,
                    permType, permissionCtx))
                    throw new DomainException(DomainExceptionType.NoSufficientRights, "User hasn't right for reading default permissions of other domains");
            }

            // Execute fetch Default Permissions from the current domain
            var permissionInfos = await Store.Store.GetInstance().GetRoleDefaultPermissionsAsync(req.Domain, roleEnum, auditMessageCtx: auditMessageCtx);

            // Use PermissionsInfo
            var res = new GetRoleDefaultSettingResponse();
            bool missing_or_wrong_requiredPermission = false;
            // The response keeps the permissions this caller may see and raises the out flag when
            // a required permission is missing or wrong.
            res.SetPermissionInfo_CheckPermission(permissionInfos.ToArray(), authUser, permType,
                /* Yes/No result log */out missing_or_wrong_requiredPermission, permissionCtx);

            if (missing_or_wrong_requiredPermission)
            {
                res.GlobalResult = new GlobalResult()
                {
                    Result = 9
                };
            }

            return res;
        }

        /// <summary>
        /// Both the role and the domain are validated before permissions are filtered and the store
        /// is updated.
        /// </summary>
        async Task<SetRoleDefaultSettingResponse> I_DS_API.SetRoleDefaultSetting(SetRoleDefaultSettingRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // Check input parameter: PermissionInfo_Raw
            req.GetPermissionInfoRaw().CheckInputValue(
                "permissionInfo",
                x => x == null || x.Length == 0);

            // Examine role input parameter
            DomainInfoRole.DomainInfoRoleKeys_Role roleEnum;
            {
                var role = req.Role;
                if (!DataModelHelpers.TryParseEnum(role.ToString(), out roleEnum))
                {
                    throw new DomainException(DomainExceptionType.WrongParameter, "Role");
                }

                // Additional rule for system admin
                if (roleEnum == DomainInfoRole.DomainInfoRoleKeys_Role.SystemAdmin &&
                    req.Domain.HasValue)
                {
                    throw new DomainException(DomainExceptionType.WrongParameter, "System admin has only global rights");
                }
            }

            var permissionCtx = Configuration.ConfigurationManager.GetPermissionCtx();
            // PermType must be set on the audit context before the store update, because the
            // update receives the same audit context.
            PermissionDataKeys.PermissionTypes permType = authUser.DeterminePermissionType(permissionCtx, (Guid?)null, req.Domain);

            // (Note: Determine PermType is required for auditing)
            auditMessageCtx.PermType = permType;

            // Remove forbidden permission settings based on user's permission level 
            var verifiedPermissions = req.GetPermissionInfo_CheckPermission(
                    authUser: authUser, 
                    permType: permType, 
                    permissionCtx: permissionCtx, 
                    domainFromParameter: req.Domain)
                    .ToList();

            // After filtering out unpermitted permissions can be updated in database.
            await Store.Store.GetInstance().UpdateRoleDefaultPermissionsAsync(req.Domain, roleEnum, verifiedPermissions, string.Empty, auditMessageCtx: auditMessageCtx);

            // The response is empty; success is signalled only by the absence of an exception.
            return new SetRoleDefaultSettingResponse();
        }

        /// <summary>
        /// Takes nothing from the request or the store and works from the in-memory permission
        /// database.
        /// </summary>
        async Task<GetPermissionListResponse> I_DS_API.GetPermissionList(GetPermissionListRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // The permission type is fixed at Read rather than derived from the caller.
            var permType = PermissionDataKeys.PermissionTypes.Read;

            // Each database entry is reduced to a PermissionInfo carrying only its Guid before the
            // frontend filter is applied.
            var filteredPermissionsInfo = FilterPermissionListToFrontend(PermissionDataBase.GetPermissionDatabase().Select(x => new PermissionInfo()
            {
                Guid = x.Guid
            }));

            // (Note: Determine PermType is required for auditing)
            auditMessageCtx.PermType = permType;

            var res = new GetPermissionListResponse();
            {
                var permissionCtx = Configuration.ConfigurationManager.GetPermissionCtx();
                bool missing_or_wrong_requiredPermission = false;
                res.SetPermissionInfo_CheckPermission(filteredPermissionsInfo.ToArray(), authUser, permType,
                /* Yes/No result log */
                out missing_or_wrong_requiredPermission, permissionCtx);

                if (missing_or_wrong_requiredPermission)
                {
                    res.GlobalResult = new GlobalResult()
                    {
                        Result = 9
                    };
                }
            }

            // The method contains no other await, so the ready response is wrapped in a completed
            // task.
            return await Task.FromResult(res);
        }

        /// <summary>
        /// The same flow as GetRoleDefaultSetting, but with no domain-level IsPermitted check;
        /// filtering happens only in the response.
        /// </summary>
        async Task<GetUserDevicesResponse> I_DS_API.GetUserDevices(GetUserDevicesRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {

            var permissionCtx = Configuration.ConfigurationManager.GetPermissionCtx();
            // Unlike the role handlers, the requested device Guid is passed along with the domain,
            // so the permission type can depend on the specific device.
            var permType = authUser.DeterminePermissionType(permissionCtx, req.Guid, req.Domain);

            // (Note: Determine PermType is required for auditing)
            auditMessageCtx.PermType = permType;

            // The Guid and domain are passed to the store as they arrive, and the result set is
            // whatever the store returns for them.
            var dataItems = await Store.Store.GetInstance().GetDeviceInfoAsync(
                deviceUUID: req.Guid,
                domainUUID: req.Domain,
                auditMessageCtx: auditMessageCtx);

            var res = new GetUserDevicesResponse();
            {
                bool missing_or_wrong_requiredPermission = false;
                // The device records are filtered against the caller's rights, and the flag
                // reports a missing or wrong required permission.
                res.SetDeviceInfo_CheckPermission(dataItems.ToArray(), authUser, permType,
                    /* Yes/No result log */out missing_or_wrong_requiredPermission, permissionCtx);

                if (missing_or_wrong_requiredPermission)
                {
                    res.GlobalResult = new GlobalResult()
                    {
                        Result = 9
                    };
                }
            }

            return res;

        }

    }
}

/*
 * Returns a user's registered devices for the GetUserDevices operation. It works out the caller's
 * permission type for the requested guid and domain, records it on the audit context, and then
 * reads the devices from the store. Device identifiers are blanked unless the request asks for
 * them. The devices are then set on the response with a permission check.
 */
#nullable enable

using RALROVO.Domain2.Engine.Extensions;
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.DataModel;

namespace RALROVO.Domain2.Engine
{
    using Store;
    using Auth;
    using Engine.Extensions;
    using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
    using RALROVO.Domain2.Shared.Permissions.Extension;
    using RALROVO.Domain2.Shared.Permissions;

    using RALROVO.Domain2.Shared;
    using static RALROVO.Domain2.Shared.Permissions.PermissionHelpers;
    
    public partial class Domain2ApiImpl: IDisposable
    {
        #region === GetTokenInfo ===
        #endregion

        #region === GetUserDevices ===
        public async Task<GetUserDevicesResponse> GetUserDevices(GetUserDevicesRequest req, UserInfoBase authUser, bool authUserChangeAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {
            // The operation this handler implements (Domain2Names-joins.md)
            var permissionCtx = PermissionContext.GetUserDevices;
            // Determine proper permission type for the authenticated user
            PermissionTypes authenticatedUserPermType =
                authUser.DeterminePermissionType(
                    permissionCtx, req.Guid, req.Domain);
            // This is set before the store call, so the store read gets a context that already
            // carries this permission type.
            auditMessageCtx.PermType = authenticatedUserPermType;

            // Devices are read through the shared store instance for the requested guid, domain
            // and application, and the audit context is passed along.
            var deviceInfoList = await RALROVO.Domain2.Store.Store.GetInstance().GetDeviceInfoAsync(req.Guid, req.Domain, req.Application, null, auditMessageCtx);
            
            // Identifiers are kept only when the flag is exactly true; any other value blanks them
            // on every returned item.
            if (req.IncludingDeviceIdentifier_WWIQXS2W != true)
            {
                // Hide DeviceIdentifier from response
                deviceInfoList?.ForEach(x => x.DeviceIdentifier = null);
            }

            // Prepare response message and return
            var res = new GetUserDevicesResponse();
            var isReqHasPermissionDenied = false;
            // The permission check reports through the out flag whether the request hit any
            // denial.
            res.SetDeviceInfo_CheckPermission(deviceInfoList.ToArray(), authUser, authenticatedUserPermType, out isReqHasPermissionDenied, permissionCtx);
            // A denial does not throw. The response is still returned, and only its global result
            // changes.
            if (isReqHasPermissionDenied)
            {
                res.GlobalResult = new GlobalResult()
                {
                    Result = (uint)DomainExceptionType.USR_PART_DATA_RIGHT // The partial-data result 261 gives a filtered read
                };
            }
            return res;
        }
        #endregion
    }
}

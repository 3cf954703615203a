/*
 * Provides "Upper" entry points that set the audit permission type and a permission context, then
 * pass the work to shared helpers or to the store. Domain registration runs
 * RegisterDomain_phase1_Int with a callback into RegisterDomain. Group listing goes through
 * DbCallHelper.GetListWithoutCheckToken and adds total space used to the result. System limits
 * read the configured limits and the current usage from the store singleton, then copy both into
 * the response through permission-checking setters. Dispose releases mDbHelper.
 */
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine

{
    public partial class Domain2ApiImpl: IDisposable
    {



        #region REGISTER_DOMAIN_UPPER
        public async Task<RegisterDomain_phase1_Response> RegisterDomain_phase1_Upper(RegisterDomain_phase1_Request req
                    , RALROVO.Domain2.Shared.DataModel.UserInfoBase authUser, bool authUserChangeAfter1stLogin
                    , AuditMessageCtx auditMessageCtx)
        {
            // Set before delegating, so the phase-1 helper and RegisterDomain read the native
            // permission type from the shared audit context.
            auditMessageCtx.PermType = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.NativePermission;

            // Unlike the other entry points here, registration uses WITHOUT_DOMAIN.
            var permissionCtx = PermissionDataKeys.PermissionContext.WITHOUT_DOMAIN;

            


            // The callback combines the original req with the user object the helper supplies.
            // RegisterDomain therefore sees the caller's request, but the helper's user.
            return await RegisterDomain_phase1_Int(req, authUser, authUserChangeAfter1stLogin, auditMessageCtx, permissionCtx
                , async (requestWithFakeDomain, authUserWithFakeDomain) =>

                    await this.RegisterDomain(req, authUserWithFakeDomain, auditMessageCtx)
                               
                    );
        }
        #endregion


        #region GET_LIST_GROUPS
        public async Task<GetGroupInfoResponse> GetGroupInfoAsync_Upper(GetGroupInfoRequest req, RALROVO.Domain2.Shared.DataModel.UserInfoBase headerAuthUser, bool? userSentChangePassAfter1stLogin, AuditMessageCtx auditMessageCtx)
        {


            // The store callback ignores the permission context it is given and always queries
            // with a null group id. The context goes to the helper through the permissionCtx
            // argument instead.
            var res = await DbCallHelper.GetListWithoutCheckToken
                        <GetGroupInfoResponse, GroupInfo, GroupInfo.GroupKeys>(req
                            , headerAuthUser, userSentChangePassAfter1stLogin
                            , auditMessageCtx
                            , async (permissionCtx) =>
                                await this.Store.GetGroupInfoAsync((Guid?)null, auditMessageCtx)
                            , permissionCtx: PermissionDataKeys.PermissionContext.WITH_DOMAIN
                            , buildExtraDataXmlAction: (res_, authUserBase, forWho, auditMessageCtx_) =>
                            {
                                // PermType.Value throws InvalidOperationException if PermType is
                                // still null here. Unlike the other two methods, this one does not
                                // set PermType itself.
                                res_.SetTotalSpaceUsed(authUserBase, forWho, auditMessageCtx_.PermType.Value);
                            });

            return res;
        }
        #endregion


        #region GET_SYSTEM_LIMIT_UPPER
        public async Task<GetSystemLimitsResponse> GetSystemLimitationsAsync_Upper(GetSystemLimitsRequest req
                        , RALROVO.Domain2.Shared.DataModel.UserInfoBase authUser, bool authUserChangeAfter1stLogin
                        , AuditMessageCtx auditMessageCtx)
        {
            // This must come before the setters below, because they read PermType.Value and would
            // throw on null.
            auditMessageCtx.PermType = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys.PermissionTypes.NativePermission;

            var res = new GetSystemLimitsResponse();

            string systemFilter = null;
            var permissionCtx = PermissionDataKeys.PermissionContext.WITH_DOMAIN;

            bool permissionOut = false;

            // Limits and usage come from two separate store queries with the same filter. Each
            // setter checks permission on its own half of the response.
            var systemLimitation = await RALROVO.Domain2.Store.Store.GetInstance().GetSystemLimitationsAsync(systemFilter, auditMessageCtx);
            res.SetSystemLimitation_Limit_CheckPermission(systemLimitation.ToArray(), authUser, auditMessageCtx.PermType.Value, out permissionOut, permissionCtx);

            var systemLimitation_Used = await RALROVO.Domain2.Store.Store.GetInstance().GetSystemLimitations_UsedAsync(null, systemFilter, auditMessageCtx);
            res.SetSystemLimitation_Used_CheckPermission(systemLimitation_Used.ToArray(), authUser, auditMessageCtx.PermType.Value, out permissionOut, permissionCtx);

            return res;

        }
        #endregion

        #region MISC
        public void Dispose()
        {
            // Releases the mDbHelper field. No other cleanup is done here.
            mDbHelper.Dispose();
        }
        #endregion
    }




}

/*
 * Exposes the address write, the domain, contact and address deletes, and five JSON stream read
 * routes of the engine API. The write and delete methods pass a lambda to
 * EngineExtensions.BaseResponseCreator, which supplies the authenticated user and an audit
 * context. Each lambda derives a permission type, stores it on the audit context, checks the
 * caller against the stored record or the target domain, and then calls the store. Each stream
 * route creates a DebugDiagnostic, nests an "Engine.Api" timer inside an "Engine.Stream" timer
 * under the same diagnostic id, and hands the decoded request to the typed overload of the same
 * name through EngineExtensions.JsonResponseCreator.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.RemoteData;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Domain2.Store.Rules;
using RALROVO.Domain2.Store;
using System.IO;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        #region 新增或修改自定义地址参数(address)

        /// <summary>
        /// Creates (OperType 0) or updates (OperType 1) one custom address in a domain. Input
        /// checks, permission resolution and the domain lookup all run before any store write, so a
        /// rejected request changes nothing.
        /// </summary>
        public async Task<SetAddressInfoResponse> SetAddressInfoAsync(SetAddressInfoRequest setAddressInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionContext.SetAddressInfo;
            return await EngineExtensions.BaseResponseCreator(setAddressInfoRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // Each predicate here is written to be true for the bad case: an operType other
                // than 0 or 1, an update with no Guid, or an empty domain Guid.
                EngineExtensions.CheckInputValue(req.OperType, "operType", x => (x != 0 && x != 1));
                // This check keeps req.Guid.Value in case 1 of the switch below from being read on
                // a null Guid.
                EngineExtensions.CheckInputValue(req.OperType, "guid", x => (x == 1 && req.Guid == null));
                EngineExtensions.CheckInputValue(req.GetAddressInfoRaw(), "addressInfo");
                EngineExtensions.CheckInputValue(req.Domain, "domain", x => x == default(Guid));

                // operType is passed in, so a create and an update in the same domain can resolve
                // to different permission types.
                var permissionType = PermissionExtension
                    .DeterminePermissionType(authUser, permissionCtx, ctxDomainGuid: req.Domain, operType: req.OperType);
                // The permission type is put on the audit context before any lookup, so a later
                // failure is still audited with it.
                auditMessageCtx.PermType = permissionType;

                // This is the domain the permission check in GetAddressInfo_CheckPermission is
                // made against.
                Guid domainGuidTemp = Guid.Empty;
                // An update checks the domain that owns the stored address, not the domain the
                // request names. A missing original throws NO_DATA_FOUND before any permission
                // check.
                if (req.OperType == 1)
                {
                    domainGuidTemp = (await StoreRules.GetAddressInfoOriginal(new AddressInfo()
                    {
                        Guid = req.Guid,
                        OwnerContext_Domain = req.Domain,
                    }, null, auditMessageCtx))?.OwnerContext_Domain
                    ?? throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "AddressInfo original not found");
                }
                else
                {
                    // A create has no stored record yet, so the requested domain is the owner.
                    domainGuidTemp = req.Domain;
                }

                var addressInfoTemp = req
                    .GetAddressInfo_CheckPermission(authUser, permissionType, permissionCtx, domainGuidTemp);

                // Runs on the address as built from the request, before case 1 copies in the
                // request Guid.
                EngineExtensions.CheckInputsToNullAnToStringEmpty(addressInfoTemp, AddressInfo.AddressInfoKeys.Guid);

                // Only 0 and 1 have branches. Any other operType is caught by the first input
                // check, so no value falls through silently.
                switch (req.OperType)
                {
                    case 0:
                        // The single address goes in as a one-element list, because
                        // UpdateAddressAsync takes a batch along with the operType.
                        await UpdateAddressAsync(new List<AddressInfo> { addressInfoTemp }
                        , req.Domain, authUser, permissionType, permissionCtx, req.OperType, string.Empty, auditMessageCtx);
                        break;
                    case 1:
                        // Copies the Guid from the request so the update targets the stored record
                        // that was looked up above.
                        addressInfoTemp.Guid = req.Guid.Value;
                        await UpdateAddressAsync(new List<AddressInfo> { addressInfoTemp }
                                    , req.Domain, authUser, permissionType, permissionCtx, req.OperType, string.Empty, auditMessageCtx);
                        break;
                }

                // The response is empty. Failure is reported only by a thrown DomainException.
                return new SetAddressInfoResponse() { };
            }); // UseTransaction has no counterpart; the store writes run in their own transaction
        }

        #endregion


        #region 删除 domain

        /// <summary>
        /// Deletes a whole domain. The request Guid is the domain itself, so it also serves as the
        /// permission context domain.
        /// </summary>
        public async Task<DeleteDomainResponse> DeleteDomainAsync(DeleteDomainRequest deleteDomainRequest, DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionContext.DeleteDomain;
            return await EngineExtensions.BaseResponseCreator(deleteDomainRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var permissionType = PermissionExtension
                    .DeterminePermissionType(authUser, permissionCtx, ctxDomainGuid: req.Guid);
                auditMessageCtx.PermType = permissionType;

                // Takes the first entry of the detail list for that domain Guid. Every filter
                // other than the Guid is passed as null.
                var domainInfoDetail = (await Store.Store.GetInstance()
                    .GetDomainInfoDetailAsync(req.Guid, null, null, null, null, null, auditMessageCtx))
                    [0];

                // The permission check is made against the stored domain record, keyed by its
                // Guid, rather than against the request alone.
                if (!PermissionManager.IsPermitted(
                    authUser
                    , domainInfoDetail
                    , DomainInfoDetail.DomainInfoDetailKeys.Guid
                    , permissionType
                    , permissionCtx
                ))
                {
                    throw new DomainException(Shared.Exception.DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for deleting domain");
                }

                // Runs only after the permission check passes. The empty string matches what the
                // other delete calls in this file pass.
                await Store.Store.GetInstance().DeleteDomainAsync(req.Guid, string.Empty, auditMessageCtx);

                return new DeleteDomainResponse() { };

            }); // UseTransaction has no counterpart; the store writes run in their own transaction
        }

        #endregion

        #region 删除 contact info

        /// <summary>
        /// Deletes one contact within a domain. The permission type comes from the request domain,
        /// and the right is then checked on the stored contact.
        /// </summary>
        public async Task<DeleteContactInfoResponse> DeleteContactInfoAsync(DeleteContactInfoRequest deleteContactInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionContext.DeleteContactInfo;
            return await EngineExtensions.BaseResponseCreator(deleteContactInfoRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var permissionType = PermissionExtension
                    .DeterminePermissionType(authUser, permissionCtx, ctxDomainGuid: req.Domain);
                auditMessageCtx.PermType = permissionType;

                // The lookup is scoped by both Guid and Domain, so a contact in another domain is
                // not found here. A missing contact throws NO_DATA_FOUND before the rights check,
                // so an unknown Guid gives not-found rather than unauthorized.
                var contactInfoOriginal = await StoreRules.GetContactInfoOriginal(new ContactInfo()
                {
                    Guid = req.Guid,
                    OwnerContext_Domain = req.Domain,
                }, null, auditMessageCtx)
                    ?? throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "ContactInfo original not found");

                // The rights check runs on the loaded original, keyed by ContactInfoKeys.Guid, not
                // on the raw request values.
                if (!PermissionManager.IsPermitted(
                    authUser
                    , contactInfoOriginal
                    , ContactInfo.ContactInfoKeys.Guid
                    , permissionType
                    , permissionCtx
                ))
                {
                    throw new DomainException(Shared.Exception.DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for deleting contact");
                }

                // The delete is given the same Guid and Domain pair that the lookup used.
                await Store.Store.GetInstance().DeleteContactInfoAsync(req.Guid, req.Domain, string.Empty, auditMessageCtx);

                return new DeleteContactInfoResponse() { };

            }); // UseTransaction has no counterpart; the store writes run in their own transaction
        }

        #endregion

        #region 删除 address

        /// <summary>
        /// Deletes one address within a domain. It uses the same three-step order as
        /// DeleteContactInfoAsync: load the original, check rights, then delete.
        /// </summary>
        public async Task<DeleteAddressInfoResponse> DeleteAddressInfoAsync(DeleteAddressInfoRequest deleteAddressInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionContext.DeleteAddressInfo;
            return await EngineExtensions.BaseResponseCreator(deleteAddressInfoRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var permissionType = PermissionExtension
                    .DeterminePermissionType(authUser, permissionCtx, ctxDomainGuid: req.Domain);
                auditMessageCtx.PermType = permissionType;

                // Scoped by Guid and Domain. A missing original throws NO_DATA_FOUND before any
                // rights check.
                var addressInfoOriginal = await StoreRules.GetAddressInfoOriginal(new AddressInfo()
                {
                    Guid = req.Guid,
                    OwnerContext_Domain = req.Domain,
                }, null, auditMessageCtx)
                    ?? throw new DomainException(Shared.Exception.DomainExceptionType.NO_DATA_FOUND, "AddressInfo original not found");

                // Permission is judged on the stored address, keyed by AddressInfoKeys.Guid.
                if (!PermissionManager.IsPermitted(
                    authUser
                    , addressInfoOriginal
                    , AddressInfo.AddressInfoKeys.Guid
                    , permissionType
                    , permissionCtx
                ))
                {
                    throw new DomainException(Shared.Exception.DomainExceptionType.USR_UNAUTHORIZED_RIGHTS
                        , "User hasn't right for deleting Address");
                }

                // Runs only after both the lookup and the rights check have succeeded.
                await Store.Store.GetInstance().DeleteAddressInfoAsync(req.Guid, req.Domain, string.Empty, auditMessageCtx);

                return new DeleteAddressInfoResponse() { };

            }); // UseTransaction has no counterpart; the store writes run in their own transaction
        }

        #endregion


        #region GetDomainInfo

        /// <summary>
        /// Stream entry point for the "/admin/json/get/domain" route. It decodes the body, calls
        /// the typed GetDomainInfoAsync and returns the response stream, timing each stage.
        /// </summary>
        public async Task<Stream> GetDomainInfoAsync(
            Stream streamRequest
            , HttpContext httpContext)
        {
            // Starts empty and is set by the callback given to JsonResponseCreator. If that
            // callback never runs, the final log shows an empty request.
            string rawJsonRequest = string.Empty;

            var debugDiagnostic = this.CreateDebugDiagnostic("GetDomainInfo", httpContext);

            // The outer timer covers decoding, the API call and encoding. Its matching Stop is in
            // the finally block, so it also runs when an exception is thrown.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try
            {
                return await EngineExtensions.JsonResponseCreator<GetDomainInfoRequest, GetDomainInfoResponse>(
                    streamRequest,
                    debugDiagnostic,
                    this,
                    httpContext,
                    "/admin/json/get/domain",
                    async req =>
                    {
                        // The inner timer covers only the typed API call, so the gap between
                        // "Engine.Stream" and "Engine.Api" is the time spent on JSON handling.
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Calls the typed overload that takes the decoded request and the
                            // shared DebugDiagnostic.
                            return await GetDomainInfoAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // The inner Stop must come first, because StopWholeParent closes the whole timing
                // tree for this diagnostic id.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The message is passed as a lambda, so the summary string is only built if
                // StopWholeParent invokes it. At that point it holds the captured request text.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; });
            }
        }

        #endregion GetDomainInfo


        #region GetDomainDefaultSetting


        /// <summary>
        /// Stream entry point for "/admin/json/get/domainDefaultSetting". Its timing and capture
        /// steps match GetDomainInfoAsync, with only the diagnostic name, route and types changed.
        /// </summary>
        public async Task<Stream> GetDomainDefaultSettingAsync(
            Stream streamRequest
            , HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;

            // The name given here labels the diagnostic, so it should stay in step with the route
            // this method serves.
            var debugDiagnostic = this.CreateDebugDiagnostic("GetDomainDefaultSetting", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try
            {
                // The two type arguments set how the body is decoded and how the result is
                // encoded. They must match the typed overload called inside.
                return await EngineExtensions.JsonResponseCreator<GetDomainDefaultSettingRequest, GetDomainDefaultSettingResponse>(
                    streamRequest,
                    debugDiagnostic,
                    this,
                    httpContext,
                    "/admin/json/get/domainDefaultSetting",
                    async req =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Wrapped by the "Engine.Api" timer that starts just above.
                            return await GetDomainDefaultSettingAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // Stopped in finally, so every Start has a matching Stop even on failure.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; });
            }
        }


        #endregion GetDomainDefaultSetting

        #region GetDomainDefaultSettingBasedOnLinkCode


        /// <summary>
        /// Stream entry point for "/admin/json/get/domainDefaultSettingBasedOnLinkCode". It uses
        /// the same wrapping as the routes above, around the link-code variant of the
        /// default-setting call.
        /// </summary>
        public async Task<Stream> GetDomainDefaultSettingBasedOnLinkCodeAsync(
            Stream streamRequest
            , HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;

            // The diagnostic name, the route string and the typed call below all refer to the
            // link-code variant. Change them together.
            var debugDiagnostic = this.CreateDebugDiagnostic("GetDomainDefaultSettingBasedOnLinkCode", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try
            {
                return await EngineExtensions.JsonResponseCreator<GetDomainDefaultSettingBasedOnLinkCodeRequest
                    , GetDomainDefaultSettingBasedOnLinkCodeResponse>(
                    streamRequest,
                    debugDiagnostic,
                    this,
                    httpContext,
                    "/admin/json/get/domainDefaultSettingBasedOnLinkCode",
                    async req =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Delegates to the typed link-code overload, timed as "Engine.Api".
                            return await GetDomainDefaultSettingBasedOnLinkCodeAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // The outer timer is closed before the parent summary is written.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; });
            }
        }


        #endregion GetDomainDefaultSettingBasedOnLinkCode






        #region GetDomainExternalUsers

        /// <summary>
        /// Stream entry point for "/admin/json/get/domainExternalUsers". It wraps the typed
        /// external-user call with the same timers and request capture.
        /// </summary>
        public async Task<Stream> GetDomainExternalUsersAsync(
            Stream streamRequest
            , HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;

            // The diagnostic name "GetDomainExternalUsers" keeps this route's timings apart from
            // those of the Ver2 route below.
            var debugDiagnostic = this.CreateDebugDiagnostic("GetDomainExternalUsers", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try
            {
                return await EngineExtensions.JsonResponseCreator<GetDomainExternalUsersRequest, GetDomainExternalUsersResponse>(
                    streamRequest,
                    debugDiagnostic,
                    this,
                    httpContext,
                    "/admin/json/get/domainExternalUsers",
                    async req =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Calls the typed GetDomainExternalUsersAsync overload with the
                            // decoded request.
                            return await GetDomainExternalUsersAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // Runs on success and on failure alike, so the "Engine.Stream" timer is never left
                // open.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; });
            }
        }

        #endregion GetDomainExternalUsers

        #region GetDomainExternalUsersVer2


        /// <summary>
        /// Stream entry point for "/admin/json/get/domainExternalUsersVer2". It is a separate route
        /// with its own request and response types, wrapped the same way as the others.
        /// </summary>
        public async Task<Stream> GetDomainExternalUsersVer2Async(
            Stream streamRequest
            , HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;

            // This name must differ from the non-Ver2 route so the two sets of timings are logged
            // separately.
            var debugDiagnostic = this.CreateDebugDiagnostic("GetDomainExternalUsersVer2", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try
            {
                return await EngineExtensions.JsonResponseCreator<GetDomainExternalUsersVer2Request, GetDomainExternalUsersVer2Response>(
                    streamRequest,
                    debugDiagnostic,
                    this,
                    httpContext,
                    "/admin/json/get/domainExternalUsersVer2",
                    async req =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Delegates to the typed Ver2 overload. The JSON body is decoded as
                            // GetDomainExternalUsersVer2Request.
                            return await GetDomainExternalUsersVer2Async(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    (jsonReq) => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // Stops the outer timer, then closes the parent timing tree with the captured
                // request text.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; });
            }
        }

        #endregion GetDomainExternalUsersVer2
    }
}

/*
 * Implements the three domain reads inside their lambdas. Each runs under BaseResponseCreator with
 * its permission context and two trailing true arguments, and queries the Store singleton. Each
 * copies the returned entries into a new response with AddRange, so the response's list is filled
 * in place rather than replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Config;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RALROVO.Domain2.Engine
{
    // Moved out of Domain2ApiImpl.ConstructionAndDevices.cs and left out of the build: the typed domain reads written against another model
    // (GetDomainInfoRequest.Domain/OnlyEnable, a store GetDomainInfoAsync/GetDomainDefaultSettingAsync, DomainDefaultSettings lists);
    // Domain2ApiImpl.DomainReads.Api.cs hands the same requests to the handlers on 261's model (.DomainInfoReads.cs, .DomainDefaultSettingReads.cs)
    public partial class Domain2ApiImpl
    {
        public async Task<GetDomainInfoResponse> GetDomainInfoAsync(GetDomainInfoRequest getDomainInfoRequest, DebugDiagnostic debugDiagnostic)
        {
            // x | x equals x, so this is simply the GetDomainInfo context.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.GetDomainInfo | PermissionDataKeys.PermissionContext.GetDomainInfo;

            // The lambda never reads authUserChangeAfter1stLogin in this read. The caller and the
            // permission context go on to the store call together with req.Domain and
            // req.OnlyEnable.
            return await EngineExtensions.BaseResponseCreator(getDomainInfoRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // A fresh response per call; if the store returns no domains, it goes out with
                    // an empty list.
                    GetDomainInfoResponse getDomainInfo_response = new GetDomainInfoResponse();

                    // Terms of usage are requested whenever TermsOfUsageGuid is present, whatever
                    // its value.
                    getDomainInfo_response.DomainInfos.AddRange(await Store.Store.GetInstance().GetDomainInfoAsync(authUser, permissionCtx, req.Domain,
                        req.OnlyEnable, req.TermsOfUsageGuid != null, false, auditMessageCtx));

                    return getDomainInfo_response;
                }, true, true);
        }

        public async Task<GetDomainDefaultSettingResponse> GetDomainDefaultSettingAsync(GetDomainDefaultSettingRequest getDomainDefaultSettingRequest, DebugDiagnostic debugDiagnostic)
        {
            // Unlike GetDomainInfo, the store call below gets only the request's domain and false,
            // not the caller, the permission context or the audit context.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.GetDomainDefaultSetting;

            return await EngineExtensions.BaseResponseCreator(getDomainDefaultSettingRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // A new response per call, with results appended to its DomainDefaultSettings
                    // list.
                    GetDomainDefaultSettingResponse result = new GetDomainDefaultSettingResponse();

                    // A null settings list yields an empty response instead of an error.
                    var domainDefaultSetting = (await Store.Store.GetInstance().GetDomainDefaultSettingAsync(req.Domain, false)).DomainDefaultSettings;
                    if (domainDefaultSetting != null)
                    {
                        result.DomainDefaultSettings.AddRange(domainDefaultSetting);
                    }

                    return result;
                }, true, true);
        }

        public async Task<GetDomainDefaultSettingBasedOnLinkCodeResponse> GetDomainDefaultSettingBasedOnLinkCodeAsync(GetDomainDefaultSettingBasedOnLinkCodeRequest GetDomainDefaultSettingBasedOnLinkCodeRequest, DebugDiagnostic debugDiagnostic)
        {
            // x | x equals x, so this is just the link-code context.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.GetDomainDefaultSettingBasedOnLinkCode | PermissionDataKeys.PermissionContext.GetDomainDefaultSettingBasedOnLinkCode;

            // The lambda never reads req. Only the wrapper uses the request, so its content does
            // not change which settings come back.
            return await EngineExtensions.BaseResponseCreator(GetDomainDefaultSettingBasedOnLinkCodeRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // A fresh response per call, filled from the store only when the store returns
                    // a settings list.
                    GetDomainDefaultSettingBasedOnLinkCodeResponse result = new GetDomainDefaultSettingBasedOnLinkCodeResponse();

                    // Guid.Empty is passed instead of a domain from the request, so this call
                    // always reads the settings stored under the empty domain key.
                    var domainDefaultSetting = (await Store.Store.GetInstance().GetDomainDefaultSettingAsync(Guid.Empty, false)).DomainDefaultSettings;
                    if (domainDefaultSetting != null)
                    {
                        result.DomainDefaultSettings.AddRange(domainDefaultSetting);
                    }

                    return result;
                }, true, true);
        }
    }
}

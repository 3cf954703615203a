/*
 * Answers liveness and change-polling requests. PingAsync reports the server time and the result
 * of the store's own ping. GetIsChangeAsync runs under the IsChange permission context and asks
 * ChangeController whether anything changed since req.From. The scope the request names decides
 * the check: all domains, one domain, or a user or group inside a domain. The stream PingAsync
 * picks a JSON overload by HTTP method and adds no timers of its own.
 */
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Engine.Extensions;
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        public async Task<PingResponse> PingAsync(PingRequest request, DebugDiagnostic debugDiagnostic)
        {
            // The `true &&` does not alter the value, so IsOk is exactly the store ping's result.
            bool isOk = true && await Store.Store.GetInstance().PingAsync();
            return new PingResponse(){ ServerTime = DateTime.UtcNow, IsOk = isOk } ;
        }
        public async Task<GetIsChangeResponse> GetIsChangeAsync(GetIsChangeRequest request, DebugDiagnostic debugDiagnostic)
        {
            return await EngineExtensions.BaseResponseCreator(request, this.Logger, Shared.Permissions.PermissionDataKeys.PermissionContext.IsChange,
 debugDiagnostic,
                async (req,authUser,authUserChangeAfter1stLogin,auditMessageCtx) =>
                 {
                    var response = new GetIsChangeResponse();

                     // The predicate matches a request that names a user or group but no domain,
                     // which is the case the message describes. A request with a domain, or with
                     // none of the three ids, does not match.
                     EngineExtensions.CheckInputValue(req, "Domain needed"
                            , (x) => {return !x.DomainId.HasValue && (x.UserId.HasValue || x.GroupId.HasValue);}
                            );

                    // Only FullChange == true selects the Full register; null and false both mean
                    // Light.
                    var changeRegisterType = req.FullChange == true ? Store.Changes.ChangeController.ChangeRegisterType.Full : Store.Changes.ChangeController.ChangeRegisterType.Light;

                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Response");
                    // Without a domain, any user or group id is ignored and the check spans all
                    // domains. For example, {From:t} with no ids reaches IsAnyDomainChange(t,
                    // type).
                    if (!req.DomainId.HasValue)
                    {
                        response.IsChange = Store.Changes.ChangeController.Instance.IsAnyDomainChange(req.From, changeRegisterType);
                    }
                    else
                    {
                        // The domain-level check runs only when neither a user nor a group is
                        // given. If either is present, the domain itself is not compared.
                        if (!req.UserId.HasValue && !req.GroupId.HasValue)
                        {
                            //compare domain
                            response.IsChange = await Store.Changes.ChangeController.Instance.IsDomainChange(req.From, req.DomainId.Value, changeRegisterType);
                        }

                        // User and group results are ORed into IsChange. With both ids set, an
                        // unchanged user and a changed group still give true.
                        if (req.UserId.HasValue)
                        {
                            response.IsChange |= await Store.Changes.ChangeController.Instance.IsUserChange(req.From, req.DomainId.Value, req.UserId.Value, changeRegisterType);
                        }

                        if (req.GroupId.HasValue)
                        {
                            response.IsChange |= await Store.Changes.ChangeController.Instance.IsGroupChange(req.From, req.DomainId.Value, req.GroupId.Value, changeRegisterType);
                        }
                    }

                    // This is stamped after all change checks have finished.
                    response.ServerTime = DateTime.UtcNow;
                    Shared.DebugDiagnostic.TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Response");


                    return response;
                }, true, true, false, false, null);            
        }
        public async Task<Stream> PingAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("Ping", httpContext);
            // The ToUpper call makes the method comparison case-insensitive. For GET, the factory
            // ignores the stream it is given and returns a new PingRequest.
            if (httpContext.Request.Method.ToUpper() == "GET")
            {
                return await EngineExtensions.JsonResponseCreator<PingRequest, PingResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/ping",
                        (streamRequest2) => { return new PingRequest(); }, async (req) => { return await this.PingAsync(req, debugDiagnostic); });
            }
            else
            {
                // Any other method uses the overload that decodes the request body, with the same
                // route and typed handler.
                return await EngineExtensions.JsonResponseCreator<PingRequest, PingResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/ping",
                        async (req) => { return await this.PingAsync(req, debugDiagnostic); }, (jsonReq) => { rawJsonRequest = jsonReq; });
            }
        }
    }
}

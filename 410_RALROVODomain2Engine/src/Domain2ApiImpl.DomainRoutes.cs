/*
 * Each public method here is a stream-level entry point for one admin JSON route. It creates a
 * debug diagnostic record, then hands the request stream to the JsonResponseCreator extension
 * along with this instance, the route path and two callbacks. The first callback passes the typed
 * request and the diagnostic to a same-named overload and returns that overload's result. The
 * second callback stores the raw JSON text in a local. The timed methods nest an "Engine.Api"
 * timer inside an "Engine.Stream" timer, both keyed by the diagnostic id, and finish with
 * StopWholeParent. The register, contact and address methods do no timing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.RemoteData;
using Microsoft.AspNetCore.Http;

namespace RALROVO.Domain2.Engine {
    public partial class Domain2ApiImpl : IDisposable{

        /// <summary>
        /// Adapter for the domainExternalGroups read route. The inner call resolves to the overload
        /// whose parameters are GetDomainExternalGroupsRequest and the diagnostic, not to this
        /// method, because the argument types differ. The method therefore does not recurse.
        /// </summary>
        public async Task<Stream> GetDomainExternalGroupsAsync(Stream streamRequest, HttpContext httpContext) {

            // Starts empty rather than null, so the summary string in the finally block still
            // formats if the capture callback never runs, for example when reading the stream
            // fails first.
            var rawJsonRequest = string.Empty;
            // The DebugDiagnosticId of this object keys every Start and Stop in this method. A
            // Stop only matches its Start when both use the same id and the same label.
            var debugDiagnostic = CreateDebugDiagnostic("GetDomainExternalGroups", httpContext);
            // The timer is started before the try, so the finally block only stops a timer that
            // was actually started.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                // The route path and the two callbacks are what distinguish this method from the
                // others here. The first callback produces the result and the second receives the
                // raw JSON text.
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/get/domainExternalGroups",
                    async (GetDomainExternalGroupsRequest req) =>
                    {
                        // This inner timer covers only the typed call. The difference between the
                        // "Engine.Stream" and "Engine.Api" times is therefore time spent around
                        // that call in JsonResponseCreator and in this method.
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // The same debugDiagnostic flows into the typed overload, so any
                            // diagnostics it records share the id used by both timers here.
                            return await GetDomainExternalGroupsAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            // Stopping in a finally block closes the "Engine.Api" timer even when
                            // the typed overload throws. Its Start and Stop then stay paired for
                            // this id.
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    // The lambda writes to the enclosing local, so the value becomes visible to
                    // the finally block below once JsonResponseCreator invokes this callback.
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                // The outer timer is stopped before StopWholeParent is called, so it is already
                // closed when the whole parent is stopped.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The message is passed as a lambda that reads rawJsonRequest when it is invoked,
                // not at this line. It therefore sees whatever the capture callback stored, or the
                // empty string if that callback never ran.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Same timed pattern for the domainUsedPermissionList read route. Only the diagnostic
        /// name, route path, request type and typed overload differ.
        /// </summary>
        public async Task<Stream> GetDomainUsedPermissionListAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("GetDomainUsedPermissionList", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                // The generic request type is inferred from the lambda's parameter type, so
                // changing that parameter type changes which typed overload runs.
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/get/domainUsedPermissionList",
                    async (GetDomainUsedPermissionListRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Resolves to the overload taking GetDomainUsedPermissionListRequest
                            // and the diagnostic, so this method does not recurse.
                            return await GetDomainUsedPermissionListAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Timed adapter for the domainPermissionUsersAndGroups read route, built the same way as
        /// the methods above.
        /// </summary>
        public async Task<Stream> GetDomainPermissionUsersAndGroupsAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            // The diagnostic name is passed exactly as written here. Anything that matches on it
            // has to use this exact string, not the method or route name.
            var debugDiagnostic = CreateDebugDiagnostic("GetDomainPermissionUsersAndGroup", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/get/domainPermissionUsersAndGroups",
                    async (GetDomainPermissionUsersAndGroupsRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            return await GetDomainPermissionUsersAndGroupsAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Timed adapter for the defaultDomainName read route. Its result comes entirely from the
        /// typed overload taking GetDefaultDomainNameRequest.
        /// </summary>
        public async Task<Stream> GetDefaultDomainNameAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("GetDefaultDomainName", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                // Reads live under "/admin/json/get/", while the setters and deletes further down
                // use "/admin/json/set/" and "/admin/json/delete/".
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/get/defaultDomainName",
                    async (GetDefaultDomainNameRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            return await GetDefaultDomainNameAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Timed adapter for the systemLimits read route. SetSystemLimitsAsync further down is its
        /// write counterpart and uses the same timing pattern.
        /// </summary>
        public async Task<Stream> GetSystemLimitsAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("GetSystemLimits", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/get/systemLimits",
                    async (GetSystemLimitsRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            return await GetSystemLimitsAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Timed adapter for the domainDefaultSetting write route. It is structured the same way as
        /// the read routes, and only the request type and path differ.
        /// </summary>
        public async Task<Stream> SetDomainDefaultSettingAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("SetDomainDefaultSetting", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/set/domainDefaultSetting",
                    async (SetDomainDefaultSettingRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // The change itself is made by the typed overload. This method only
                            // adds timing around the call and captures the raw request text.
                            return await SetDomainDefaultSettingAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Timed adapter for the domain write route.
        /// </summary>
        public async Task<Stream> SetDomainAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("SetDomain", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/set/domain",
                    async (SetDomainRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Resolves to the overload taking SetDomainRequest and the diagnostic.
                            // Without a distinct request type here, the call would bind back to
                            // this stream-level method.
                            return await SetDomainAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Untimed adapter for the first registration route. It starts no "Engine.Stream" or
        /// "Engine.Api" timer and never calls StopWholeParent, so this request adds nothing to the
        /// timing summary for its diagnostic id.
        /// </summary>
        public async Task<Stream> RegisterDomain_phase1_Async(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            // The diagnostic is still created, so the typed overload and JsonResponseCreator
            // receive one exactly as the timed routes do.
            var debugDiagnostic = CreateDebugDiagnostic("RegisterDomain_phase1", httpContext);

                // With no try/finally here, an exception from JsonResponseCreator propagates
                // straight out, and there is no cleanup step to run.
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/set/registerDomain_phase1",
                    async (RegisterDomain_phase1_Request req) =>
                    {
                        return await RegisterDomain_phase1_Async(req, debugDiagnostic);
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
        }

        /// <summary>
        /// Untimed adapter for the second registration route. Its path and request type pair it
        /// with the phase 1 method above.
        /// </summary>
        public async Task<Stream> RegisterDomain_phase2_Async(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("RegisterDomain_phase2", httpContext);

                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/set/registerDomain_phase2",
                    async (RegisterDomain_phase2_Request req) =>
                    {
                        // Forwards to the overload taking RegisterDomain_phase2_Request. Its
                        // result becomes this route's result unchanged.
                        return await RegisterDomain_phase2_Async(req, debugDiagnostic);
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
        }

        /// <summary>
        /// Untimed adapter for the contact write route, with the same shape as the registration
        /// methods.
        /// </summary>
        public async Task<Stream> SetContactInfoAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("SetContactInfo", httpContext);

                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/set/contact",
                    async (SetContactInfoRequest req) =>
                    {
                        return await SetContactInfoAsync(req, debugDiagnostic);
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
        }

        /// <summary>
        /// Untimed adapter for the address write route. Its delete counterpart,
        /// DeleteAddressInfoAsync, at the end of the class is likewise untimed.
        /// </summary>
        public async Task<Stream> SetAddressInfoAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("SetAddressInfo", httpContext);

                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/set/address",
                    async (SetAddressInfoRequest req) =>
                    {
                        return await SetAddressInfoAsync(req, debugDiagnostic);
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
        }

        /// <summary>
        /// Timed adapter for the systemLimits write route. It records both timers and the
        /// whole-parent summary like the read routes.
        /// </summary>
        public async Task<Stream> SetSystemLimitsAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("SetSystemLimits", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/set/systemLimits",
                    async (SetSystemLimitsRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // Resolves to the overload taking SetSystemLimitsRequest, so it does
                            // not call this method again.
                            return await SetSystemLimitsAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Timed adapter for the domain delete route. Unlike the contact and address deletes below,
        /// it records both timers and a whole-parent summary.
        /// </summary>
        public async Task<Stream> DeleteDomainAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("DeleteDomain", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");

            try {
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/delete/domain",
                    async (DeleteDomainRequest req) =>
                    {
                        TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        try
                        {
                            // The deletion is carried out by the overload taking
                            // DeleteDomainRequest, and this method returns whatever stream
                            // JsonResponseCreator builds from that result.
                            return await DeleteDomainAsync(req, debugDiagnostic);
                        }
                        finally
                        {
                            TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                        }
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
            }
            finally {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}");
            }
        }

        /// <summary>
        /// Untimed adapter for the contact delete route, with no timers and no StopWholeParent
        /// call.
        /// </summary>
        public async Task<Stream> DeleteContactInfoAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("DeleteContactInfo", httpContext);

                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/delete/contact",
                    async (DeleteContactInfoRequest req) =>
                    {
                        return await DeleteContactInfoAsync(req, debugDiagnostic);
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
        }

        /// <summary>
        /// Untimed adapter for the address delete route. It is the last route in this part of the
        /// class and follows the contact delete pattern exactly.
        /// </summary>
        public async Task<Stream> DeleteAddressInfoAsync(Stream streamRequest, HttpContext httpContext) {

            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("DeleteAddressInfo", httpContext);

                // The route path, request type and typed overload are the only values that
                // distinguish this method from DeleteContactInfoAsync.
                return await streamRequest.JsonResponseCreator(debugDiagnostic, this, httpContext, "/admin/json/delete/address",
                    async (DeleteAddressInfoRequest req) =>
                    {
                        return await DeleteAddressInfoAsync(req, debugDiagnostic);
                    },
                    jsonReq =>
                {
                    rawJsonRequest = jsonReq;
                });
        }
    }
}

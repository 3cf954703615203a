/*
 * Eight admin endpoints each take a raw request stream and return a response stream, and all of
 * them follow the same pattern. Each one builds a diagnostic record named for its operation and
 * starts an outer timer under that record's id. It then passes the stream, a route string and two
 * callbacks to EngineExtensions.JsonResponseCreator. The first callback times and runs the
 * matching typed overload. The second copies the raw JSON text into a local so the final timing
 * report can include it. All timers are stopped in finally blocks, so measurements close even when
 * parsing or the typed call throws.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Engine.Extensions;
namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        #region Next Impl
        /// <summary>
        /// Adds a permission to a user. The generic arguments to JsonResponseCreator pick the
        /// request and response types, and the typed overload does the actual work. The route
        /// string goes along with the request.
        /// </summary>
        public async Task<Stream> AddUserPermissionAsync(Stream streamRequest, HttpContext httpContext)
        {
            // The lambdas below capture this local. The callback overwrites it with the request
            // text, and the report in the finally block reads it. If that callback never runs, the
            // report shows the initial empty value.
            var rawJsonRequest = string.Empty;
            // The diagnostic's id keys every timer call in this method, so the Start and Stop
            // calls for this request pair up with each other and not with other requests that run
            // at the same time.
            var debugDiagnostic = CreateDebugDiagnostic("AddUserPermission", httpContext);
            // This call sits before the try block on purpose. If Start throws, the finally block
            // does not run, so it never stops a timer that was never started.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return
                    await
                        EngineExtensions.JsonResponseCreator<AddUserPermissionRequest, AddUserPermissionResponse>(streamRequest,
                            debugDiagnostic, this, httpContext, "/admin/json/set/addUserPermission", async req =>
                            {
                                // The nested "Engine.Api" timer covers only the typed call. The
                                // gap between it and the outer "Engine.Stream" timer is the cost
                                // of handling the stream around that call.
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                                try
                                {
                                    // This resolves to the overload that takes the typed request,
                                    // because req is an AddUserPermissionRequest and not a Stream.
                                    // It is not a recursive call back into this method.
                                    return await AddUserPermissionAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    // Stopping in finally closes the nested timer on both success
                                    // and exception, so a failed call still records how long it
                                    // ran.
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // The outer timer is stopped first, and StopWholeParent runs after it for the same
                // id. This order keeps the stream span closed before the whole record is
                // finalized.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The string is built inside a lambda, so it is only produced if the timer asks
                // for it. Because it reads rawJsonRequest when it runs, it sees the text the
                // callback stored, not the empty value from when the lambda was created.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        /// <summary>
        /// Removes a permission from a user through the same stream, timer and callback pipeline.
        /// Only the request and response types, the operation name and the route differ.
        /// </summary>
        public async Task<Stream> RemoveUserPermissionAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            // The operation name given here labels this request's diagnostic record, so timing
            // reports can be told apart from the add-permission path.
            var debugDiagnostic = CreateDebugDiagnostic("RemoveUserPermission", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return
                    await
                        EngineExtensions.JsonResponseCreator<RemoveUserPermissionRequest, RemoveUserPermissionResponse>(
                            streamRequest, debugDiagnostic, this, httpContext,
                            "/admin/json/set/removeUserPermission", async req =>
                            {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                                try
                                {
                                    // The typed RemoveUserPermissionRequest picks the overload
                                    // that does the removal. This method itself only converts
                                    // between stream and typed objects and times the work.
                                    return await RemoveUserPermissionAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId,
                                        "Engine.Api");
                                }
                            }, jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        #region new method with permission change
        /// <summary>
        /// Changes permissions for users with the same wrapper shape. The plural request and
        /// response types mean the body carries whatever the typed overload expects for a
        /// multi-user change.
        /// </summary>
        public async Task<Stream> ChangeUsersPermissionAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("ChangeUsersPermission", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // The route string passed here is "/admin/json/set/changeUsersPermission". It is
                // handed to JsonResponseCreator together with the stream and context, exactly as
                // in the other endpoints.
                return
                    await
                        EngineExtensions.JsonResponseCreator<ChangeUsersPermissionRequest, ChangeUsersPermissionResponse
                            >(streamRequest, debugDiagnostic, this, httpContext,
                                "/admin/json/set/changeUsersPermission", async req =>
                                {
                                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId,
                                        "Engine.Api");
                                    try
                                    {
                                        // The nested timer brackets only this call, so time spent
                                        // parsing the body is counted only under "Engine.Stream".
                                        return await ChangeUsersPermissionAsync(req, debugDiagnostic);
                                    }
                                    finally
                                    {
                                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId,
                                            "Engine.Api");
                                    }
                                }, jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        /// <summary>
        /// Adds a user to a domain. Parsing, timing and raw-request capture match the permission
        /// endpoints; the typed AddUserToDomainRequest picks the handler.
        /// </summary>
        public async Task<Stream> AddUserToDomainAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("AddUserToDomain", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return
                    await
                        EngineExtensions.JsonResponseCreator<AddUserToDomainRequest, AddUserToDomainResponse>(
                            streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/addUserToDomain",
                            async req =>
                            {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId,
                                    "Engine.Api");
                                try
                                {
                                    // Any exception from the typed overload passes through the
                                    // nested finally and then the outer finally, so both timers
                                    // are stopped before it reaches the caller.
                                    return await AddUserToDomainAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId,
                                        "Engine.Api");
                                }
                            }, jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        /// <summary>
        /// Changes a user's role in a domain. The diagnostic name "ChangeUserDomainRole" and the
        /// matching route keep this request's timing separate from the other set operations.
        /// </summary>
        public async Task<Stream> ChangeUserDomainRoleAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("ChangeUserDomainRole", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return
                    await
                        EngineExtensions
                            .JsonResponseCreator<ChangeUserDomainRoleRequest, ChangeUserDomainRoleResponse>(
                                streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/changeUserDomainRole",
                                async req =>
                                {
                                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId,
                                        "Engine.Api");
                                    try
                                    {
                                        // The typed ChangeUserDomainRoleRequest resolves to the
                                        // overload that applies the role change. Its response is
                                        // what JsonResponseCreator turns back into the returned
                                        // stream.
                                        return await ChangeUserDomainRoleAsync(req, debugDiagnostic);
                                    }
                                    finally
                                    {
                                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId,
                                            "Engine.Api");
                                    }
                                }, jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }
        #endregion new method with permission change

        /// <summary>
        /// Deletes a user. Unlike most endpoints here, it passes a route under "/admin/json/delete"
        /// rather than "/admin/json/set", but the wrapper steps are identical.
        /// </summary>
        public async Task<Stream> DeleteUserAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("DeleteUser", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return
                    await
                        EngineExtensions.JsonResponseCreator<DeleteUserRequest, DeleteUserResponse>(streamRequest,
                            debugDiagnostic, this, httpContext, "/admin/json/delete/user", async req =>
                            {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                                try
                                {
                                    // The typed DeleteUserRequest selects the deleting overload,
                                    // and the nested finally stops "Engine.Api" whether or not
                                    // that call succeeds.
                                    return await DeleteUserAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        /// <summary>
        /// Deletes metadata and also passes a route under "/admin/json/delete". Its diagnostic name
        /// "DeleteMetadata" labels the timing record for this request.
        /// </summary>
        public async Task<Stream> DeleteMetadataAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("DeleteMetadata", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return
                    await
                        EngineExtensions.JsonResponseCreator<DeleteMetadataRequest, DeleteMetadataResponse>(streamRequest,
                            debugDiagnostic, this, httpContext, "/admin/json/delete/metadata", async req =>
                            {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                                try
                                {
                                    // Only this typed call is measured under "Engine.Api". Reading
                                    // the stream and writing the response fall under the outer
                                    // timer alone.
                                    return await DeleteMetadataAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }

        #region for sysadmin
        /// <summary>
        /// Removes a user from a domain, reversing the add-to-domain path with its own request
        /// type, response type and route.
        /// </summary>
        public async Task<Stream> RemoveUserFromDomainAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = CreateDebugDiagnostic("RemoveUserFromDomain", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return
                    await
                        EngineExtensions
                            .JsonResponseCreator<RemoveUserFromDomainRequest, RemoveUserFromDomainResponse>(streamRequest,
                                debugDiagnostic, this, httpContext, "/admin/json/set/removeUserFromDomain", async req =>
                                {
                                    TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId,
                                        "Engine.Api");
                                    try
                                    {
                                        // The typed RemoveUserFromDomainRequest picks the overload
                                        // that performs the removal. This wrapper adds only
                                        // parsing, timing and capture of the raw request.
                                        return await RemoveUserFromDomainAsync(req, debugDiagnostic);
                                    }
                                    finally
                                    {
                                        TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId,
                                            "Engine.Api");
                                    }
                                }, jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The report lambda closes over both rawJsonRequest and debugDiagnostic. The final
                // record therefore carries the request text alongside the diagnostic's own string
                // form for this call.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId,
                    () => { return $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}"; }, true);
            }
        }
        #endregion for sysadmin
        #endregion Next Impl
    }
}

/*
 * Exposes group administration operations as stream-in, stream-out endpoints. Each public method
 * creates a DebugDiagnostic, starts an "Engine.Stream" timing segment keyed by its id, and hands
 * the request stream to EngineExtensions.JsonResponseCreator together with a request/response type
 * pair and a route string. The helper gets a lambda that times an "Engine.Api" segment around the
 * typed overload of the same name, and a callback that stores the raw JSON text into a local. In
 * every finally block, Stop closes "Engine.Stream" and then StopWholeParent is called with a
 * message that includes that captured text.
 */
using System;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.RemoteData;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using System.IO;
using RALROVO.Domain2.Engine.Extensions;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Reads the group-info request from the stream and returns the helper's response stream,
        /// timing both the whole call and the inner typed call under one diagnostic id.
        /// </summary>
        public async Task<Stream> GetGroupInfoAsync(Stream streamRequest, HttpContext httpContext)
        {
            // Starts empty and is only filled if the helper invokes the raw-JSON callback, so the
            // final log message shows an empty request when that never happens.
            string rawJsonRequest = string.Empty;
            // The operation name given here labels the diagnostic, and its DebugDiagnosticId keys
            // every Start, Stop and StopWholeParent call below, so all segments of this request
            // group together.
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("GetGroupInfo", httpContext);
            // Started before the try so the finally only stops a segment that was actually
            // started; if Start itself threw, no Stop would run for it.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // The await sits inside the try so the finally runs after the helper's task
                // completes; returning the task without awaiting would stop the timers before the
                // work finished.
                return await EngineExtensions.JsonResponseCreator<GetGroupInfoRequest, GetGroupInfoResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/group",
                   async (req) =>
                   {
                       // Nested inside "Engine.Stream", so the gap between the two segments is the
                       // time the helper spends outside the typed handler.
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // The argument is the typed request, not a Stream, so this resolves to
                           // the other overload rather than recursing into this method.
                           return await GetGroupInfoAsync(req, debugDiagnostic);
                       }
                       finally
                       {
                           // Runs even when the typed handler throws, so the "Engine.Api" segment
                           // is always closed before control returns to the helper.
                           TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       }
                   },
                   (jsonReq) => { rawJsonRequest = jsonReq; });

            }
            finally
            {
                // Closed before StopWholeParent so the child segment is finished when the parent
                // is finalized.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The message lambda reads rawJsonRequest when it is invoked, not when it is
                // created, because the closure captures the variable; it therefore sees whatever
                // the callback stored. No catch exists here, so exceptions still reach the caller
                // after this runs.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Same sequence as GetGroupInfoAsync, with the users-and-groups request and response types
        /// and its own route.
        /// </summary>
        public async Task<Stream> GetGroupUsersAndGroupsAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            // A distinct operation name keeps this endpoint's timings apart from the others when
            // the diagnostics are read.
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("GetGroupUsersAndGroups", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // The last argument is the raw-JSON callback; assigning to the captured local is
                // the only way the text reaches the finally block, since the helper returns only
                // the response stream.
                return await EngineExtensions.JsonResponseCreator<GetGroupUsersAndGroupsRequest, GetGroupUsersAndGroupsResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/get/groupUsersAndGroups",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // The same debugDiagnostic instance is passed on, so diagnostics
                           // recorded by the typed handler share this request's id.
                           return await GetGroupUsersAndGroupsAsync(req, debugDiagnostic);
                       }
                       finally
                       {
                           // Stop must pair with the Start above using the same id and segment
                           // name, or the segment stays open.
                           TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       }
                   },
                   (jsonReq) => { rawJsonRequest = jsonReq; });

            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The trailing true is passed unchanged to StopWholeParent; every endpoint in this
                // class passes the same value.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Write operation for a single group; the route passed to the helper is under "set" while
        /// the two read operations use "get".
        /// </summary>
        public async Task<Stream> SetGroupAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("SetGroup", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // The type arguments choose SetGroupRequest and SetGroupResponse as the request
                // and response types the helper works with.
                return await EngineExtensions.JsonResponseCreator<SetGroupRequest, SetGroupResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/group",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // Any exception from the typed handler propagates through the helper
                           // and out of this method after both finally blocks run.
                           return await SetGroupAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // string.Format is only evaluated if StopWholeParent invokes the lambda, so
                // building the message costs nothing otherwise.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Write counterpart of GetGroupUsersAndGroupsAsync, following the same timing and callback
        /// order.
        /// </summary>
        public async Task<Stream> SetGroupUsersAndGroupsAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("SetGroupUsersAndGroups", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<SetGroupUsersAndGroupsRequest, SetGroupUsersAndGroupsResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/groupUsersAndGroups",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // Awaited inside the inner try so "Engine.Api" covers the whole
                           // asynchronous handler, not just the synchronous part before its first
                           // await.
                           return await SetGroupUsersAndGroupsAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // Logged after the response is produced, so the message describes a finished
                // request, failed or not.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }

        /// <summary>
        /// Links one group under another through the helper and the typed handler.
        /// </summary>
        public async Task<Stream> AssignGroupToGroupAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("AssignGroupToGroup", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // Each endpoint passes this instance to the helper, which lets the helper use the
                // current Domain2ApiImpl alongside the typed lambda.
                return await EngineExtensions.JsonResponseCreator<AssignGroupToGroupRequest, AssignGroupToGroupResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/assignGroupToGroup",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // debugDiagnostic is captured by the lambda from the enclosing method,
                           // so the inner timing uses the same id without the helper passing it.
                           return await AssignGroupToGroupAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The diagnostic object itself is formatted into the message after the raw
                // request, so both appear in the single log line.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Reverse of AssignGroupToGroupAsync with its own request and response types and route.
        /// </summary>
        public async Task<Stream> RemoveGroupFromGroupAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("RemoveGroupFromGroup", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // The route string is the only value besides the types that sets this call apart
                // from the other endpoints in this class.
                return await EngineExtensions.JsonResponseCreator<RemoveGroupFromGroupRequest, RemoveGroupFromGroupResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/removeGroupFromGroup",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           return await RemoveGroupFromGroupAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // If the helper fails before the callback runs, this still logs, with "request:"
                // followed by nothing.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }

        /// <summary>
        /// Grants a permission to a group; the route is under "set" like the other write
        /// operations.
        /// </summary>
        public async Task<Stream> AddGroupPermissionAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("AddGroupPermission", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<AddGroupPermissionRequest, AddGroupPermissionResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/addGroupPermission",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // The typed handler's result is returned to the helper, which turns it
                           // into the Stream this method returns.
                           return await AddGroupPermissionAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // Runs on success and failure alike, so every call to this endpoint produces
                // exactly one whole-parent record.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Permission removal, with the same two-level timing as AddGroupPermissionAsync.
        /// </summary>
        public async Task<Stream> RemoveGroupPermissionAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("RemoveGroupPermission", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<RemoveGroupPermissionRequest, RemoveGroupPermissionResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/removeGroupPermission",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // Handler errors are not caught in this lambda; only the timer is
                           // cleaned up before they propagate.
                           return await RemoveGroupPermissionAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Changes permissions for groups using ChangeGroupsPermissionRequest and
        /// ChangeGroupsPermissionResponse, with the same wrapping.
        /// </summary>
        public async Task<Stream> ChangeGroupsPermissionAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("ChangeGroupsPermission", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // Generic arguments and route must match each other, since the helper receives
                // both for the same call.
                return await EngineExtensions.JsonResponseCreator<ChangeGroupsPermissionRequest, ChangeGroupsPermissionResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/changeGroupsPermission",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           return await ChangeGroupsPermissionAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }

        /// <summary>
        /// Moves a group to another domain using the same stream, timing and callback sequence.
        /// </summary>
        public async Task<Stream> MoveGroupToAnotherDomainAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("MoveGroupToAnotherDomain", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<MoveGroupToAnotherDomainRequest, MoveGroupToAnotherDomainResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/moveGroupToAnotherDomain",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // Selects the typed overload of MoveGroupToAnotherDomainAsync by its
                           // request type, so it does not call this method again.
                           return await MoveGroupToAnotherDomainAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Adds a group to a domain; structure is identical to the other endpoints apart from
        /// types, names and route.
        /// </summary>
        public async Task<Stream> AddGroupToDomainAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("AddGroupToDomain", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<AddGroupToDomainRequest, AddGroupToDomainResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/addGroupToDomain",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // The typed overload receives the request produced by the helper and
                           // the diagnostic created at the top of this method.
                           return await AddGroupToDomainAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
        /// <summary>
        /// Changes a group's domain role, following the same order: diagnostic, outer Start,
        /// helper, inner timing, then Stop and StopWholeParent.
        /// </summary>
        public async Task<Stream> ChangeGroupDomainRoleAsync(Stream streamRequest, HttpContext httpContext)
        {
            string rawJsonRequest = string.Empty;
            DebugDiagnostic debugDiagnostic = CreateDebugDiagnostic("ChangeGroupDomainRole", httpContext);
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<ChangeGroupDomainRoleRequest, ChangeGroupDomainRoleResponse>(streamRequest, debugDiagnostic, this, httpContext, "/admin/json/set/changeGroupDomainRole",
                   async (req) =>
                   {
                       TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                       try
                       {
                           // Any change to this call's signature must keep the debugDiagnostic
                           // argument, or the inner work loses the shared id.
                           return await ChangeGroupDomainRoleAsync(req, debugDiagnostic);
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
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // This final logging step mirrors every endpoint above, so a shared change to it
                // must be applied to all twelve methods.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); }, true);
            }
        }
    }
}

/*
 * Removes users from extra domains they hold a role in, and exposes several user operations as
 * JSON stream endpoints. The typed removal method runs inside
 * EngineExtensions.BaseResponseCreator. It checks the input and opens one named store transaction.
 * For each user it resolves the user, finds their role in the target domain and checks the
 * caller's permission, then removes the role. It commits after the last entry and rolls back on
 * any exception. Each stream method creates a debug diagnostic, times the whole call as
 * "Engine.Stream", and hands the stream and a route to EngineExtensions.JsonResponseCreator. Its
 * handler times the typed overload of the same name as "Engine.Api" and keeps the raw JSON for the
 * final timing report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.IO;

//RALROVO
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Engine.Extensions;

//NetCore2
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    /// Api impl
    /// </summary>
    public partial class Domain2ApiImpl : IDisposable
    {
        #region RemoveUserFromDomain
        /// <summary>
        /// BaseResponseCreator gets the request, logger, permission context and diagnostic, and
        /// calls the lambda with the authenticated user and an audit message context; the lambda's
        /// return value becomes the response.
        /// </summary>
        public async Task<RemoveUserFromDomainResponse> RemoveUserFromDomainAsync(RemoveUserFromDomainRequest RemoveUserFromDomainRequest, DebugDiagnostic debugDiagnostic)
        {
            // One constant feeds BaseResponseCreator, DeterminePermissionType and IsPermitted, so
            // all three judge the same operation.
            const PermissionContext permissionCtx = PermissionContext.RemoveUserFromDomain;
            RemoveUserFromDomainResponse resp = await EngineExtensions.BaseResponseCreator(RemoveUserFromDomainRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // Rejects a null or empty list, and any entry that is null or has neither a
                    // User value nor a non-empty fully qualified name. An entry with both passes,
                    // and the User id then wins.
                    req.Users.CheckInputValue("User/UserFullyQualifiedName", x => x == null || x.Length == 0 || x.Any(y => y == null || (!y.User.HasValue && string.IsNullOrEmpty(y.UserFullyQualifiedName))));
                    // An all-zero Guid is refused as the target domain. Both checks run before the
                    // transaction exists, so they fail without any rollback.
                    req.Domain.CheckInputValue("Domain", x => x == Guid.Empty);

                    // A fresh Guid makes the name unique per call, so concurrent removals never
                    // share a transaction. Every store call below passes this name to join it.
                    var transactionName = "RemoveUserFromDomain_" + Guid.NewGuid().ToString();
                    // Started outside the try, so if StartTransaction itself throws,
                    // RollbackTransaction is never called.
                    Store.Store.GetInstance().StartTransaction(transactionName, false);
                    try
                    {
                        // Only the domain id and the transaction name are given; the call returns
                        // a list for that domain.
                        List<DomainInfoDetail> parentDomainL = await Store.Store.GetInstance().GetDomainInfoDetailAsync(
                            req.Domain,
                            null,
                            null,
                            null,
                            null,
                            transactionName,
                            auditMessageCtx
                        );
                        // Takes the first entry. An empty list makes the index throw, and the
                        // catch rolls back and rethrows.
                        DomainInfoDetail parentDomain = parentDomainL[0];
                        // The permission type is worked out once from the domain's owner context.
                        // It is reused for every user below and stored on the audit context.
                        var permissionType = authUser.DeterminePermissionType(permissionCtx, null, parentDomain.OwnerContext_Domain);

                        auditMessageCtx.PermType = permissionType;

                        // Entries are handled in request order. If entry three fails, removals
                        // already done for entries one and two are undone by the rollback, since
                        // they ran in the same transaction.
                        foreach (UsersDomainRoleForRequests userDomainRole in req.Users)
                        {
                            UserInfoBase user = null;
                            if (userDomainRole.User != null)
                            {
                                List<UserInfoBase> userL = await Store.Store.GetInstance().GetUserInfoBaseAsync(
                                    null,
                                    userDomainRole.User,
                                    null,
                                    null,
                                    null,
                                    null,
                                    false,
                                    false,
                                    false,
                                    false,
                                    transactionName,
                                    auditMessageCtx
                                );
                                // The first match is used. An empty result throws on the index and
                                // leads to rollback.
                                user = userL[0];
                            }
                            else
                            {
                                // Validation guarantees a non-empty name when User is null, so
                                // this branch always runs a name lookup. A null result is caught
                                // just below.
                                if (userDomainRole.User == null && !string.IsNullOrEmpty(userDomainRole.UserFullyQualifiedName))
                                {
                                    user = await GetUserByFullyQualifiedName(userDomainRole.UserFullyQualifiedName, transactionName, auditMessageCtx);
                                }
                            }

                            // Reached when a name lookup finds nothing. The message echoes the id
                            // if one was given, otherwise the name.
                            if (user == null)
                            {
                                throw new DomainException(DomainExceptionType.INPUT_ERROR, "User not found in request: " + (userDomainRole.User != null ? userDomainRole.User.ToString() : userDomainRole.UserFullyQualifiedName));
                            }
                            
                            // A user's own owner domain cannot be removed; only additional domain
                            // roles can.
                            if (user.OwnerContext_Domain == req.Domain)
                            {
                                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can not remove role from users native domain");
                            }
                            // The user's primary role is used when it already belongs to the
                            // target domain; otherwise the external domain list is searched.
                            // Example: the user's primary role is in domain A and the request
                            // targets B. The external list is scanned for an entry owned by B, and
                            // with none the call fails with INPUT_ERROR.
                            DomainInfoRole d = user.DomainInfoRole;
                            if(d.OwnerContext_Domain != req.Domain)
                            {
                                d = (await Store.Store.GetInstance().GetUserExternalDomainsAsync(user, false, transactionName, auditMessageCtx)).FirstOrDefault(x => x.OwnerContext_Domain == req.Domain);
                                if (d == null)
                                {
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "User hasn't role in this domain");
                                }
                            }
                            
                            //overime zda muze zmenit na danou UserDomainRole
                            bool ok = PermissionManager.IsPermitted(authUser, 
                                new UserInfoBase()
                                {
                                    OwnerContext_Domain = parentDomain.OwnerContext_Domain,
                                    DomainInfoRole = d
                                },
                                UserInfoBase.UserInfoBaseKeys.Guid,
                                permissionType,
                                permissionCtx);
                            // The check runs against a temporary UserInfoBase built from the
                            // parent domain's owner context and the role found above, keyed on
                            // Guid. The caller's right is therefore judged on the role in the
                            // target domain, not on the user's stored record.
                            if (ok == false)
                            {
                                throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for changing role of user in this domain");
                            }
                            // Runs only after every check for this user has passed. It joins the
                            // transaction, so nothing is final until the commit below.
                            await Store.Store.GetInstance().RemoveUserFromDomainAsync(
                                user,
                                req.Domain,
                                transactionName, auditMessageCtx
                            );
                            // Records the caller and the changed user for last-update tracking.
                            // The Guid casts throw if either id is null, and the catch then rolls
                            // back the whole batch.
                            await this.UpdateUserLastUpdateAsync((Guid)authUser.Guid, (Guid)user.Guid);

                            user = null;
                        }

                        // Reached only when every entry was resolved, checked and removed without
                        // an exception.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // Covers every failure inside the try, including DomainExceptions thrown
                        // in the loop. The bare throw keeps the original stack for
                        // BaseResponseCreator.
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    // The response carries no data; a normal return means every listed user was
                    // removed.
                    return new RemoveUserFromDomainResponse();
                }
            );

            return resp;
        }
        #endregion

        #region GetUserBaseInfoAsync
        /// <summary>
        /// Stream endpoint for user base info on route "/admin/json/get/user". It reads the JSON
        /// request, runs the typed GetUserBaseInfoAsync overload and returns the serialized
        /// response as a stream.
        /// </summary>
        public async Task<Stream> GetUserBaseInfoAsync(Stream streamRequest, HttpContext httpContext)
        {
            // Starts empty so the timing report in the finally block has a value even if
            // JsonResponseCreator fails before the capture callback runs.
            var rawJsonRequest = string.Empty;
            // The operation name labels the diagnostic; its id keys every timer start and stop
            // below.
            var debugDiagnostic = this.CreateDebugDiagnostic("GetUserBaseInfo", httpContext);

            // Started before the try so the finally block always has a running timer to stop,
            // whatever happens inside.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                // Type arguments fix the request type to deserialize and the response type to
                // serialize. The first lambda does the work, and the second receives the raw JSON
                // text.
                return await EngineExtensions.JsonResponseCreator<GetUserBaseInfoRequest, GetUserBaseInfoResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/get/user",
                        async (req) =>
                        {
                            // Nested inside "Engine.Stream", so the two timers separate time spent
                            // in the typed call from JSON and stream handling.
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                // Overload resolution on the request type picks the typed method,
                                // not this stream method, so there is no recursion.
                                return await this.GetUserBaseInfoAsync(req, debugDiagnostic);
                            }
                            finally
                            {
                                // In a finally block so the inner timer stops even when the typed
                                // call throws.
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Kept only for the timing report built when the parent timer is
                            // stopped.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                // Stopped before StopWholeParent so the outer segment is closed when the parent is
                // finished.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // The report text is passed as a delegate, so it is built only when
                // StopWholeParent invokes it. By then the raw request has been captured, if
                // parsing got that far.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion

        #region GetUserFullInfoAsync
        /// <summary>
        /// Same pattern as GetUserBaseInfoAsync for full user info, on route
        /// "/admin/json/get/userFull", calling the typed GetUserFullInfoAsync overload.
        /// </summary>
        public async Task<Stream> GetUserFullInfoAsync(Stream streamRequest, HttpContext httpContext)
        {
            // Empty until the capture callback runs, so a failed parse still yields a report.
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("GetUserFullInfo", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<GetUserFullInfoRequest, GetUserFullInfoResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/get/userFull",
                        async (req) =>
                        {
                            // Times only the typed call within the outer stream timer.
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                return await this.GetUserFullInfoAsync(req, debugDiagnostic);
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Raw JSON saved for the final timing report.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // Lazily formatted report with the request text and diagnostic.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion

        #region GetUserPermissionListForDomainAync
        /// <summary>
        /// Stream endpoint on route "/admin/json/get/userPermissionListForDomain". The name
        /// GetUserPermissionListForDomainAync is kept as declared, and the typed overload it calls
        /// has the same spelling.
        /// </summary>
        public async Task<Stream> GetUserPermissionListForDomainAync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            // The diagnostic name differs from the method name; only the diagnostic name appears
            // in the timing data.
            var debugDiagnostic = this.CreateDebugDiagnostic("GetUserPermissionListForDomain", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<GetUserPermissionListForDomainRequest, GetUserPermissionListForDomainResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/get/userPermissionListForDomain",
                        async (req) =>
                        {
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                // Resolves to the typed overload by the request type, not back to
                                // this stream method.
                                return await this.GetUserPermissionListForDomainAync(req, debugDiagnostic);
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Captured for the report in the finally block.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion

        #region SetUserAsync
        /// <summary>
        /// Stream endpoint for writing a user on route "/admin/json/set/user", following the same
        /// timing and JSON flow as the methods above.
        /// </summary>
        public async Task<Stream> SetUserAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("SetUser", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<SetUserRequest, SetUserResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/set/user",
                        async (req) =>
                        {
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                // The typed SetUserAsync overload does the actual update; this
                                // wrapper only converts stream to request and back.
                                return await this.SetUserAsync(req, debugDiagnostic);
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Keeps the raw request for the timing report.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // Closes the whole timing tree for this diagnostic with a lazily built message.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion

        #region SetMetadataAsync
        /// <summary>
        /// Stream endpoint for metadata updates on route "/admin/json/set/metadata", calling the
        /// typed SetMetadataAsync overload.
        /// </summary>
        public async Task<Stream> SetMetadataAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("SetMetadata", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<SetMetadataRequest, SetMetadataResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/set/metadata",
                        async (req) =>
                        {
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                // Exceptions from the typed call pass through the inner finally
                                // and then on to JsonResponseCreator.
                                return await this.SetMetadataAsync(req, debugDiagnostic);
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Captured for the report.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion
        
        #region MoveUserToAnotherDomainAsync
        /// <summary>
        /// Stream endpoint on route "/admin/json/set/moveUserToAnotherDomain", wrapping the typed
        /// MoveUserToAnotherDomainAsync overload with the same two timers.
        /// </summary>
        public async Task<Stream> MoveUserToAnotherDomainAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("MoveUserToAnotherDomain", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<MoveUserToAnotherDomainRequest, MoveUserToAnotherDomainResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/set/moveUserToAnotherDomain",
                        async (req) =>
                        {
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                // Runs the typed overload chosen by
                                // MoveUserToAnotherDomainRequest.
                                return await this.MoveUserToAnotherDomainAsync(req, debugDiagnostic);
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Raw JSON saved for the final report.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion

        #region AssignUserToGroupAsync
        /// <summary>
        /// Stream endpoint on route "/admin/json/set/assignUserToGroup", wrapping the typed
        /// AssignUserToGroupAsync overload.
        /// </summary>
        public async Task<Stream> AssignUserToGroupAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("AssignUserToGroup", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<AssignUserToGroupRequest, AssignUserToGroupResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/set/assignUserToGroup",
                        async (req) =>
                        {
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                // Dispatches to the typed overload; its timing is the "Engine.Api"
                                // segment.
                                return await this.AssignUserToGroupAsync(req, debugDiagnostic);
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Captured for the report.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion
        
        #region RemoveUserFromGroupAsync
        /// <summary>
        /// Stream endpoint on route "/admin/json/set/removeUserFromGroup", wrapping the typed
        /// RemoveUserFromGroupAsync overload in the same timer and capture flow.
        /// </summary>
        public async Task<Stream> RemoveUserFromGroupAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;
            var debugDiagnostic = this.CreateDebugDiagnostic("RemoveUserFromGroup", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<RemoveUserFromGroupRequest, RemoveUserFromGroupResponse>(
                        streamRequest,
                        debugDiagnostic,
                        this,
                        httpContext,
                        "/admin/json/set/removeUserFromGroup",
                        async (req) =>
                        {
                            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            try
                            {
                                // Dispatches on RemoveUserFromGroupRequest to the typed overload.
                                return await this.RemoveUserFromGroupAsync(req, debugDiagnostic);
                            }
                            finally
                            {
                                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Api");
                            }
                        },
                        jsonReq =>
                        {
                            // Raw request kept for the final timing report.
                            rawJsonRequest = jsonReq;
                        }
                );
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, "Engine.Stream");
                // Finishes the parent timer for this diagnostic whether the call succeeded or
                // threw.
                TimePerformanceVer2.GetInstance.StopWholeParent(debugDiagnostic.DebugDiagnosticId, () => { return string.Format("request:{0}, debugDiagnostic:{1}", rawJsonRequest, debugDiagnostic); });
            }
        }
        #endregion
    }
}

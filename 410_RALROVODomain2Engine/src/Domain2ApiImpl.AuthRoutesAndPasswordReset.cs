/*
 * Serves the authentication and two-phase password-reset routes of the engine's API. Each stream
 * entry point creates a debug diagnostic and hands the request stream, a route path and a callback
 * into the matching typed overload to EngineExtensions.JsonResponseCreator. The typed reset
 * handlers run their body inside EngineExtensions.BaseResponseCreator, which supplies the
 * authenticated caller and an audit context that is passed on to every Store and AuthProvider
 * call. Phase one finds exactly one target user, checks the caller's UPDATE right and asks
 * AuthProvider to generate the reset message inside a Store transaction. Phase two turns the reset
 * code back into a reset link and, when new login data is sent, has AuthProvider update the auth
 * info. The authenticate, impersonate, logout and token-info routes also time the stream and API
 * stages with TimePerformanceVer2, keyed by the diagnostic id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared.Audit;
using System.Linq;

namespace RALROVO.Domain2.Engine
{
    /// <summary>
    ///     Action called: ResetPassword_phase1
    ///     <code>
    /// Json:
    /// {
    ///     "FullyQualifiedName": optional, "(Ds2Config{4C7C148E-F7EA-40FB-A8F7-6C0448BEDA95}/admin" - check if contain {xx}
    ///     "Login": optional,
    ///     "Mail": optional,
    ///     "Domain": valid only for domain admin, Guid - check if not Guid.Empty,
    ///     "User": valid only for client admin, Guid - check if not Guid.Empty,
    ///     "UrlBase": url address for template reset id, is used in reset mail
    ///     "MessageSubject": for sending message
    ///     "MessageBody": for sending message, should contain '{ResetCode}'
    ///     "MessageType": [txt / html] for sending text or html	
    ///     "Locale": ...
    /// } 
    /// </code>
    ///     Send code to mail or optional body to client application
    /// <code>
    /// return
    /// {
    ///     "ApiVersion":"0.0.2.6",
    ///     "LinkValidTo": "2017-05-15T15:16:45.1012508Z",
    ///     "RespMessage": null
    ///     "DebugDiagnostic": null
    /// }
    /// </code>
    /// 
    ///     Action called: ResetPassword_phase2
    ///     <code>
    /// Json:
    /// {
    ///     "Code": reset code,	
    ///     "BaseAuthInfo": ... (optional)
    ///     "DomainAuthInfo__Users__AdminAuthInfo": ... (optional)
    ///     "Locale": ...
    /// }
    /// </code>
    ///     Send authentication to user with reset code
    /// <code>
    /// return
    /// {
    ///     "ApiVersion":"0.0.2.6",
    ///     "RespMessage": null
    ///     "DebugDiagnostic": null
    /// }
    /// </code>
    /// </summary>
    /// <param name="phase1Request"></param>
    /// <param name="debugDiagnostic"></param>
    /// <returns></returns>
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Typed phase-one handler. It validates the request, resolves exactly one user, either by
        /// the Domain/User pair or by one of name, mail or login, and checks permission. It then
        /// asks AuthProvider to produce the reset message. The response carries only the expiry
        /// time that AuthProvider returns.
        /// </summary>
        public async Task<ResetPassword_phase1_Response> ResetPassword_phase1_Async(ResetPassword_phase1_Request phase1Request, DebugDiagnostic debugDiagnostic)
        {
            // The context is captured once and used twice: by BaseResponseCreator and by the
            // IsPermitted check further down, so both see the same reset context.
            var permissionCtx = PermissionDataKeys.PermissionContext.ResetPassword_phase1;

            // The lambda receives the parsed request, the authenticated caller (authUser), a flag
            // not read in this body, and the audit message context threaded through the Store and
            // AuthProvider calls below.
            return await EngineExtensions.BaseResponseCreator<ResetPassword_phase1_Request, ResetPassword_phase1_Response>
            (phase1Request, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                PermissionTypes permissionType = PermissionTypes.UPDATE;

                // The permission type is recorded on the audit context before any Store or
                // AuthProvider call receives auditMessageCtx.
                auditMessageCtx.PermType = permissionType;

                //*** check if other params have expected value ********************************
                Uri urlBase = null;

                // UrlBase is required only when no custom MessageBody is given. The predicate
                // returns true for a bad value, so an empty string or a relative path such as
                // reset/page is rejected. A valid absolute URI is written to urlBase through the
                // out parameter. With a MessageBody present, urlBase stays null and is passed to
                // the generator as null.
                if (string.IsNullOrEmpty(req.MessageBody))
                {
                    EngineExtensions.CheckInputValue(req.UrlBase, "urlBase", x => string.IsNullOrEmpty(x) || !Uri.TryCreate(x, UriKind.Absolute, out urlBase));
                }

                // Both Domain and User must be non-null and non-empty for the direct lookup. If
                // only one is set, for example Domain given and User null, the request falls back
                // to the name/mail/login search.
                bool guidsPresent = phase1Request.Domain != null && phase1Request.Domain != Guid.Empty && phase1Request.User != null && phase1Request.User != Guid.Empty;

                if (!guidsPresent)
                {
                    // Without both ids, at least one of FullyQualifiedName, Mail or Login must be
                    // non-empty. The predicate fails only when all three are empty.
                    EngineExtensions.CheckInputValue(req, "fullyQualifiedName/mail/login", x => string.IsNullOrEmpty(x.FullyQualifiedName) && string.IsNullOrEmpty(x.Mail) && string.IsNullOrEmpty(x.Login));
                }

                //*** checkin if app info is valid
                await EngineExtensions.CheckGetAppInfoAsync(req, null, auditMessageCtx);

                if (!string.IsNullOrEmpty(req.MessageBody))
                {
                    // A custom body must contain the literal placeholder {ResetCode}, including
                    // the braces. A body that mentions ResetCode without braces is rejected.
                    EngineExtensions.CheckInputValue(req.MessageBody, "MessageBody does not contain {ResetCode}", x => !x.Contains("{ResetCode}"));
                    // The comparison is ordinal and case-sensitive, so "TXT", "HTML", null or an
                    // empty type are all rejected once a body is present.
                    EngineExtensions.CheckInputValue(req.MessageType, "MessageType possible values: txt, html", x => x != "txt" && x != "html");
                }

                // The Guid suffix gives every call its own transaction name. The same name is
                // passed to each Store and AuthProvider call below so they all run under this
                // transaction.
                string transactionName = "API_ResetPassword_phase1_" + Guid.NewGuid().ToString();

                try
                {
                    // The transaction starts inside the try, so any later failure reaches the
                    // catch and is rolled back. This includes lookup errors, permission denial and
                    // generation failure.
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    // Holds the single user whose password will be reset; both branches below
                    // assign it.
                    UserInfoBase userToBeResettedBase;

                    if (!guidsPresent)
                    {
                        // Only one filter key is ever added, chosen by priority:
                        // FullyQualifiedName over Mail over Login. A request that gives both a
                        // name and a mail searches by name alone, and the mail is ignored.
                        Dictionary<string, string> filter = new Dictionary<string, string>();

                        if (!string.IsNullOrEmpty(req.FullyQualifiedName))
                        {
                            //*** DataModelHelpers.MakeEscapedStringForFilter: validation of input string - to not have weird chars and strings => do not allow`scripts in url
                            filter.Add("UserInfoBaseData.FullyQualifiedName", DataModelHelpers.MakeEscapedStringForFilter(req.FullyQualifiedName));
                        }
                        else if (!string.IsNullOrEmpty(req.Mail))
                        {
                            //*** DataModelHelpers.MakeEscapedStringForFilter: validation of input string - to not have weird chars and strings => do not allow`scripts in url
                            filter.Add("UserInfoDetail.Mail", DataModelHelpers.MakeEscapedStringForFilter(req.Mail));
                        }
                        else
                        {
                            //*** DataModelHelpers.MakeEscapedStringForFilter: validation of input string - to not have weird chars and strings => do not allow`scripts in url
                            filter.Add("UserInfoBaseData.Login", DataModelHelpers.MakeEscapedStringForFilter(req.Login));
                        }

                        var userRelevantData = await Store.Store.GetInstance().GetUserInfoBaseAsync(null, null, filter, null, null, null, true, true, true, false, transactionName, auditMessageCtx);

                        // The lookup must be unambiguous. Null or zero matches gives "User not
                        // found". Two accounts sharing one mail give "Too many users found: 2".
                        // Both are INPUT_ERROR.
                        if (userRelevantData == null || userRelevantData.Count == 0)
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "User not found");
                        }
                        else if (userRelevantData.Count > 1)
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "Too many users found: " + userRelevantData.Count.ToString());
                        }

                        userToBeResettedBase = userRelevantData[0];
                    }
                    else
                    {
                        // With both ids present, the user is fetched directly by Domain and User
                        // within the same transaction, and the first entry of the result is taken.
                        userToBeResettedBase = (await Store.Store.GetInstance().GetUserInfoBaseAsync(phase1Request.Domain, phase1Request.User, null, null, null, null, true, true, true, false, transactionName, auditMessageCtx))[0];
                    }

                    // This AuthInfo serves only as a permission probe: an empty Guid plus the
                    // owner domain and owner user that IsPermitted judges the caller against. When
                    // the caller's FullyQualifiedName equals the hard-coded account name, the
                    // caller's own OwnerContext_Domain replaces the target's. The owner user
                    // always comes from the target.
                    var authInfo = new AuthInfo
                    {
                        Guid = Guid.Empty,
                        OwnerContext_Domain = authUser.UserInfoBaseData.FullyQualifiedName == "Ds2Config{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}\\ServiceAccount" ? authUser.OwnerContext_Domain : userToBeResettedBase.OwnerContext_Domain,
                        OwnerContext_User = userToBeResettedBase.OwnerContext_User
                    };

                    // The caller needs UPDATE on the probe's Guid key in the phase-one context.
                    // Otherwise USR_UNAUTHORIZED_RIGHTS is thrown inside the try, so the
                    // transaction is rolled back.
                    if (!PermissionManager.IsPermitted<AuthInfo, AuthInfo.AuthInfoKeys>(authUser, authInfo, AuthInfo.AuthInfoKeys.Guid, permissionType, permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for reset user password vai mail for user: " + userToBeResettedBase.OwnerContext_User.ToString());
                    }

                    ResetPassword_phase1_Response resp = null;

                    // The result is a pair: Item1 reports whether the message was generated, and
                    // Item2 is the expiry time returned to the client as LinkValidTo. The subject,
                    // body and type are passed through unchanged from the request.
                    var maybeAuthInfoReset = await AuthProvider.GetInstance().ResetPassword_Phase1GenerateMessage_Async(userToBeResettedBase, urlBase, req.MessageSubject, req.MessageBody, req.MessageType, transactionName, auditMessageCtx);

                    if (maybeAuthInfoReset.Item1)
                    {
                        resp = new ResetPassword_phase1_Response()
                        {
                            LinkValidTo = maybeAuthInfoReset.Item2
                        };
                    }
                    else
                    {
                        // A false result becomes UNKNOWN_ERROR, so the catch rolls the transaction
                        // back instead of committing it.
                        throw new DomainException(DomainExceptionType.UNKNOWN_ERROR, "Internal error: ResetPassword_Phase1GenerateMessage_Async return false!");
                    }

                    // Commit is the last step before returning, so every earlier throw leaves the
                    // transaction to the catch block.
                    Store.Store.GetInstance().CommitTransaction(transactionName);

                    return resp;
                }
                catch
                {
                    // Rolls back, then the bare throw rethrows the original exception with its
                    // stack trace intact to BaseResponseCreator.
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                    throw;
                }
            });
        }

        /// <summary>
        /// Typed phase-two handler. It resolves the reset code to a reset link and works out the
        /// owner domain used for the permission check. Only when the request carries new auth data
        /// does it validate that data and hand it to AuthProvider together with the code. Unlike
        /// phase one, it starts no Store transaction.
        /// </summary>
        public async Task<ResetPassword_phase2_Response> ResetPassword_phase2_Async(ResetPassword_phase2_Request phase2Request, DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionDataKeys.PermissionContext.ResetPassword_phase2;

            return await EngineExtensions.BaseResponseCreator<ResetPassword_phase2_Request, ResetPassword_phase2_Response>
                (phase2Request, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                PermissionTypes permissionType = PermissionTypes.UPDATE;

                // As in phase one, the reset is recorded on the audit context as an UPDATE before
                // any further call.
                auditMessageCtx.PermType = permissionType;

                //*** check input data *********************************************************
                EngineExtensions.CheckInputValue(req.Code, "code", EngineExtensions.CheckInputsNotNullOrEmtyPredicate);

                //*** checkin if app info is valid
                await EngineExtensions.CheckGetAppInfoAsync(req, null, auditMessageCtx);

                // An unknown code yields null and is reported as INPUT_ERROR "Bad code!". The
                // link's User identifies whose domain is looked up next.
                var resetLink = await AuthProvider.GetInstance().ResetPassword_Phase2GetLink_Async(req.Code);

                if (resetLink == null)
                {
                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Bad code!");
                }

                // Despite its name, userId holds an owner domain. For the hard-coded account name
                // it is the caller's own OwnerContext_Domain. Otherwise it is the
                // OwnerContext_Domain of the first user returned for the link's User. It is then
                // passed as the context argument of the permission-checking builder.
                var userId = authUser.UserInfoBaseData.FullyQualifiedName == "Ds2Config{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}\\ServiceAccount" ? authUser.OwnerContext_Domain : (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, resetLink.User, null, null, null, null, true, true, true, false, String.Empty, auditMessageCtx))[0].OwnerContext_Domain;

                //*** check possible auth info if is correct and changes are allowed ***********
                // The new login data (UserNewAuthInfo) decides; the request's own AuthInfo (the
                // caller's sign-in, absent with a token) made a reset by token a silent no-op
                if (req.GetUserNewAuthInfoRaw() != null)
                {
                    // Receives the caller, UPDATE, the phase-two context and the owner domain
                    // computed above. It returns the AuthInfo that is filled and written below.
                    var authInfoNew = req.GetUserNewAuthInfo_CheckPermission(authUser, permissionType, permissionCtx, userId, null);

                    // Copies the raw key/value login data into the new AuthInfo before the checks
                    // below, so those checks see the filled values.
                    EngineExtensions.FillAuthDataFromKVData(authInfoNew, req.GetUserNewAuthInfoRaw());

                    // After filling, AuthData must not be null, and Type must be neither null nor
                    // an empty string. Otherwise nothing is passed on to AuthProvider.
                    EngineExtensions.CheckInputsToNull(authInfoNew, AuthInfo.AuthInfoKeys.AuthData);

                    EngineExtensions.CheckInputsToNullAnToStringEmpty(authInfoNew, AuthInfo.AuthInfoKeys.Type);

                    // The reset code is passed again together with the checked AuthInfo and the
                    // audit context. This is the only call in phase two that receives the new
                    // login data.
                    await AuthProvider.GetInstance().ResetPassword_Phase2UpdateAuth_Async(req.Code, authInfoNew, auditMessageCtx);
                }

                // The same empty response is returned after an update and when no new auth data
                // was sent, so the response body does not distinguish the two cases.
                return new ResetPassword_phase2_Response();
            });
        }


        /// <summary>
        ///     <code>
        /// Json:
        /// {
        ///     "Login": ...
        ///     "Password": ...
        ///     "Locale": ...
        ///} 
        /// 
        /// AuthMethod: Test
        /// {
        ///     "Login": ...
        ///     "Password": ...
        ///     "Locale": ...
        ///}
        ///
        /// </code>
        /// </summary>
        /// <param name="streamRequest"></param>
        /// <param name="httpContext"></param>
        /// <returns></returns>
        public async Task<Stream> AuthenticateAsync(Stream streamRequest, HttpContext httpContext)
        {
            // Starts empty and is set by the last callback when JsonResponseCreator hands over the
            // request JSON. If that never happens, the finally block logs an empty request.
            var rawJsonRequest = string.Empty;

            // The diagnostic id created here keys every timer start and stop in this method.
            var debugDiagnostic = this.CreateDebugDiagnostic("Authenticate", httpContext);

            // Engine.Stream spans the whole JSON pipeline, while Engine.Api spans only the typed
            // call. The difference between the two is the time JsonResponseCreator spends around
            // that call.
            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");
            try
            {
                // The route path identifies this endpoint to JsonResponseCreator. The lambda calls
                // the typed AuthenticateAsync overload, not this stream overload.
                return await EngineExtensions.JsonResponseCreator<AuthRequest, AuthResponse>(
                            streamRequest,
                            debugDiagnostic,
                            this,
                            httpContext,
                            "/admin/json/get/authenticate",
                            async (AuthRequest req) => {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                try
                                {
                                    return await this.AuthenticateAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    // Stopped in a finally block, so the API timer closes even
                                    // when the typed call throws.
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // Engine.Stream is stopped first, and then StopWholeParent closes the timing for
                // this diagnostic id. The message is passed as a lambda, so the request text is
                // formatted only when StopWholeParent invokes it.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");

                TimePerformanceVer2.GetInstance.StopWholeParent(
                    debugDiagnostic.DebugDiagnosticId,
                    () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}",
                    true);
            }
        }

        /// <summary>
        ///     <code>
        /// Json:
        /// {
        ///     "ImpersonationMethod": (n/a)
        ///     "Locale": ...
        ///} 
        ///
        /// </code>
        /// </summary>
        /// <param name="streamRequest"></param>
        /// <param name="httpContext"></param>
        /// <returns></returns>
        public async Task<Stream> AuthenticateImpersonAsync(Stream streamRequest, HttpContext httpContext)
        {
            // Same pipeline and timers as AuthenticateAsync, routed to authenticateImperson and
            // the typed AuthenticateImpersonAsync overload.
            var rawJsonRequest = string.Empty;

            var debugDiagnostic = this.CreateDebugDiagnostic("AuthenticateImperson", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<AuthImpersonRequest, AuthImpersonResponse>(
                            streamRequest,
                            debugDiagnostic,
                            this,
                            httpContext,
                            "/admin/json/get/authenticateImperson",
                            async (AuthImpersonRequest req) => {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                try
                                {
                                    return await this.AuthenticateImpersonAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    // Closes the API timer even when the typed impersonation call
                                    // throws.
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                // Stop order matches AuthenticateAsync: Engine.Stream first, then the whole parent
                // with the captured request text.
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");

                TimePerformanceVer2.GetInstance.StopWholeParent(
                    debugDiagnostic.DebugDiagnosticId,
                    () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}",
                    true);
            }
        }

        /// <summary>
        /// Same pipeline and timers as AuthenticateAsync, routed to logout and the typed
        /// LogoutAsync overload.
        /// </summary>
        public async Task<Stream> LogoutAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;

            var debugDiagnostic = this.CreateDebugDiagnostic("Logout", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<LogoutRequest, LogoutResponse>(
                            streamRequest,
                            debugDiagnostic,
                            this,
                            httpContext,
                            "/admin/json/get/logout",
                            async (LogoutRequest req) => {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                try
                                {
                                    return await this.LogoutAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");

                TimePerformanceVer2.GetInstance.StopWholeParent(
                    debugDiagnostic.DebugDiagnosticId,
                    () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}",
                    true);
            }
        }

        /// <summary>
        /// Same pipeline and timers as AuthenticateAsync, routed to tokenInfo and the typed
        /// GetTokenInfoAsync overload.
        /// </summary>
        public async Task<Stream> GetTokenInfoAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;

            var debugDiagnostic = this.CreateDebugDiagnostic("GetTokenInfo", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<GetTokenInfoRequest, GetTokenInfoResponse>(
                            streamRequest,
                            debugDiagnostic,
                            this,
                            httpContext,
                            "/admin/json/get/tokenInfo",
                            async (GetTokenInfoRequest req) => {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                try
                                {
                                    return await this.GetTokenInfoAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");

                TimePerformanceVer2.GetInstance.StopWholeParent(
                    debugDiagnostic.DebugDiagnosticId,
                    () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}",
                    true);
            }
        }

        /// <summary>
        /// Same pipeline and timers as AuthenticateAsync, routed to batchTokenInfo and the typed
        /// GetBatchTokenInfoAsync overload.
        /// </summary>
        public async Task<Stream> GetBatchTokenInfoAsync(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;

            var debugDiagnostic = this.CreateDebugDiagnostic("GetBatchTokenInfo", httpContext);

            TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");
            try
            {
                return await EngineExtensions.JsonResponseCreator<GetBatchTokenInfoRequest, GetBatchTokenInfoResponse>(
                            streamRequest,
                            debugDiagnostic,
                            this,
                            httpContext,
                            "/admin/json/get/batchTokenInfo",
                            async (GetBatchTokenInfoRequest req) => {
                                TimePerformanceVer2.GetInstance.Start(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                try
                                {
                                    return await this.GetBatchTokenInfoAsync(req, debugDiagnostic);
                                }
                                finally
                                {
                                    TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Api");
                                }
                            },
                            jsonReq => { rawJsonRequest = jsonReq; });
            }
            finally
            {
                TimePerformanceVer2.GetInstance.Stop(debugDiagnostic.DebugDiagnosticId, $"Engine.Stream");

                TimePerformanceVer2.GetInstance.StopWholeParent(
                    debugDiagnostic.DebugDiagnosticId,
                    () => $"request:{rawJsonRequest}, debugDiagnostic:{debugDiagnostic}",
                    true);
            }
        }

        /// <summary>
        /// Unlike the authenticate routes, the reset routes add no Engine.Stream or Engine.Api
        /// timers and no StopWholeParent call. The request still passes through
        /// JsonResponseCreator.
        /// </summary>
        public async Task<Stream> ResetPassword_phase1_Async(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;

            var debugDiagnostic = this.CreateDebugDiagnostic("ResetPassword_phase1", httpContext);
            // Uses a route under /admin/json/set. The lambda forwards to the typed phase-one
            // handler with the same diagnostic.
            return await EngineExtensions.JsonResponseCreator<ResetPassword_phase1_Request, ResetPassword_phase1_Response>
                            (streamRequest,
                            debugDiagnostic,
                            this,
                            httpContext,
                            "/admin/json/set/resetPassword_phase1",
                            async (ResetPassword_phase1_Request req) => await this.ResetPassword_phase1_Async(req, debugDiagnostic),
                            jsonReq => { rawJsonRequest = jsonReq; });
        }

        public async Task<Stream> ResetPassword_phase2_Async(Stream streamRequest, HttpContext httpContext)
        {
            var rawJsonRequest = string.Empty;

            var debugDiagnostic = this.CreateDebugDiagnostic("ResetPassword_phase2", httpContext);
            // Uses a route under /admin/json/set. The lambda forwards to the typed phase-two
            // handler with the same diagnostic.
            return await EngineExtensions.JsonResponseCreator<ResetPassword_phase2_Request, ResetPassword_phase2_Response>
                            (streamRequest,
                            debugDiagnostic,
                            this,
                            httpContext,
                            "/admin/json/set/resetPassword_phase2",
                            async (ResetPassword_phase2_Request req) => await this.ResetPassword_phase2_Async(req, debugDiagnostic),
                            jsonReq => { rawJsonRequest = jsonReq; });
        }

        /// <summary>
        /// Get-only. Both reset handlers pass it to BaseResponseCreator.
        /// </summary>
        public ILogger Logger { get; }

    }
}

/*
 * Implements three API operations: looking up the user behind a foreign token, and the two phases
 * of a password reset. Each one does its work in a lambda passed to BaseResponseCreator, which
 * supplies the authenticated caller, a flag and an audit context, and returns the lambda's
 * response. Token lookup reads the store without a transaction. A test switch skips the store
 * entirely and returns a fixed fake user. Phase one validates input, finds exactly one user inside
 * a named store transaction, checks write permission, has AuthProvider generate the reset message
 * and commits; any exception rolls the transaction back. Phase two resolves the reset code and,
 * when new auth data is sent, hands it to AuthProvider together with the code.
 */
using RALROVO.Core.Core;
using RALROVO.Core.Exception;
using RALROVO.Core.Log;
using RALROVO.Core.Permission;
using RALROVO.Core.Settings;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Exception;
using RALROVO.Domain2.Store.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth.Exceptions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Core.Serialization;
using StatServerShared = RALROVO.StatServer.Shared.StatData;
using RALROVO.Domain2.Shared;
using RALROVO.Core.Reflection;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        
        public async Task<GetTokenInfoResponse> GetTokenInfoAsync(GetTokenInfoRequest getTokenInfoRequest)
        {
            // !!! Do not call other inner async API method in any sub-methode. Hang-up can be seen !!!
            PermissionContext ctx = PermissionContext.GetTokenInfo;
            // Chooses between the real lookup and the test path. Both paths set GlobalResult to 0.
            if (!m_IsTestWithoutLogicAndDB)
            {
                return await getTokenInfoRequest.BaseResponseCreator<GetTokenInfoRequest, GetTokenInfoResponse>(ctx, (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //Store transaction not used -> Read only operation!
                    TokenInfo tokenInfo;
                    GetTokenInfoResponse resp = new GetTokenInfoResponse();

                    // An unknown token leaves tokenInfo null, so the response carries no user info
                    // but still reports Result 0.
                    tokenInfo = Store.Store.GetInstance().GetTokenInfo(req.ForeignToken, auditMessageCtx);
                    if (tokenInfo != null)
                    {
                        resp.SetUserBaseInfo(Store.Store.GetInstance().GetUserInfoBase(tokenInfo.User, string.Empty, auditMessageCtx));
                    }

                    resp.GlobalResult = new GlobalResult() { Result = 0 };
                    // The lambda does no awaiting, so the finished response is wrapped with
                    // Task.FromResult.
                    return Task.FromResult(resp);
                });
            }
            else
            {
                // A delay is applied only when the configured value is positive. It blocks the
                // calling thread.
                if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                {
                    // Test hodnota
                    Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                }

                GetTokenInfoResponse resp = new GetTokenInfoResponse();
                resp.GlobalResult = new GlobalResult() { Result = 0 };
                // The fake user uses m_TestGuid for both Guids and echoes the requested foreign
                // token as its Name.
                resp.SetUserBaseInfo(new UserInfoBase()
                {
                    Guid = m_TestGuid,
                    UserInfoBaseData = new UserInfoBaseData() { Guid = m_TestGuid, Login = "TestLogin", Name = getTokenInfoRequest.ForeignToken, State = UserInfoBaseData.UserInfoBaseDataKeys_State.Activated }
                });

                return resp;
            }
        }

        public async Task<ResetPassword_phase1_Response> ResetPassword_phase1_Async(ResetPassword_phase1_Request phase1Request)
        {
            PermissionContext ctx = PermissionContext.ResetPassword_phase1;
            return await phase1Request.BaseResponseCreator<ResetPassword_phase1_Request, ResetPassword_phase1_Response>(ctx,
                        async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // Write is recorded in the audit context and is also the permission type checked
                // against the target user below.
                var commandType = PermissionTypes.Write;
                auditMessageCtx.PermType = commandType;



                #region ==== Check inputs
                Uri urlBase = null;
                // A base URL is required only when no custom message body is given. It must parse
                // as an absolute URI into urlBase, which is later passed to message generation.
                // Each predicate describes the rejected case.
                if (string.IsNullOrEmpty(req.MessageBody))
                { 
                    req.UrlBase.CheckInputValue(nameof(urlBase), x => string.IsNullOrEmpty(x) || !Uri.TryCreate(x, UriKind.Absolute, out urlBase));
                }
                // Both Domain and User must be set and non-empty to look the user up by Guid.
                // Otherwise at least one of FullyQualifiedName, Mail or Login must be non-empty.
                bool guidsPresent = phase1Request.Domain != null && phase1Request.Domain != Guid.Empty && phase1Request.User != null && phase1Request.User != Guid.Empty;
                if(!guidsPresent)
                {
                    req.CheckInputValue("fullyQualifiedName/mail/login", x => (string.IsNullOrEmpty(x.FullyQualifiedName)) && string.IsNullOrEmpty(x.Mail) && (string.IsNullOrEmpty(x.Login)));
                }
                await req.CheckGetAppInfoAsync(null, auditMessageCtx);

                // A custom body must contain the {ResetCode} placeholder. Its type must be exactly
                // "txt" or "html"; the comparison is case-sensitive, so "HTML" is rejected.
                if (!string.IsNullOrEmpty(req.MessageBody))
                {
                    req.MessageBody.CheckInputValue("MessageBody does not contain {ResetCode}", x => !x.Contains("{ResetCode}"));
                    req.MessageType.CheckInputValue("MessageType possible values: txt, html", x => x!="txt" && x!= "html");
                }

                #endregion

                // A fresh Guid gives each call its own transaction name, so concurrent calls do
                // not share a transaction.
                var transactionName = "API_ResetPassword_phase1_" + Guid.NewGuid();
                try
                {
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    #region     ==== Check user
                    UserInfoBase userToCall;
                    AuthInfo checkedAuthInfo;

                    if (!guidsPresent)
                    {
                        // Only one lookup key is used, by priority: FullyQualifiedName, then Mail,
                        // then Login. For example, with Mail and Login both set, only Mail is
                        // searched.
                        var dt = new Dictionary<string, string>();
                        if (!string.IsNullOrEmpty(req.FullyQualifiedName))
                        {
                            dt.Add("UserInfoBaseData.FullyQualifiedName", req.FullyQualifiedName);
                        }
                        else
                        if (!string.IsNullOrEmpty(req.Mail))
                        {
                            dt.Add("UserInfoDetail.Mail", req.Mail);
                        }
                        else
                        {
                            dt.Add("UserInfoBaseData.Login", req.Login);
                        }
                        var ubl = await Store.Store.GetInstance().GetUserInfoBaseAsync(inDomain: null, inUser: null, inKVMains: dt, transactionName: transactionName, auditMessageCtx: auditMessageCtx);
                        if (ubl == null || ubl.Count == 0)
                        {
                            throw new DomainException(DomainExceptionType.EntityNotFound, $"User not found");
                        }

                        // An ambiguous match is rejected rather than resetting an arbitrary one of
                        // several users.
                        if (ubl.Count > 1)
                        {
                            throw new DomainException(DomainExceptionType.EntityNotFound, $"Too many users found: {ubl.Count}");
                        }
                        userToCall = ubl[0];
                    }
                    else
                    {
                        // Direct lookup by domain and user Guid takes the first returned entry.
                        userToCall = (await Store.Store.GetInstance().GetUserInfoBaseAsync(inDomain: req.Domain.Value, inUser: req.User.Value, inKVMains:null, transactionName: transactionName, auditMessageCtx: auditMessageCtx))[0];
                    }
                    #endregion

                    // This AuthInfo exists only as the target of the permission check, so its Guid
                    // is empty. For the fixed service-account name, the owner domain is the
                    // caller's own; otherwise it is the target user's.
                    checkedAuthInfo = new AuthInfo()
                    {
                        Guid = Guid.Empty,
                        OwnerContext_Domain = authUser.UserInfoBaseData.FullyQualifiedName == "Ds2Config{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}\\ServiceAccount" ? authUser.OwnerContext_Domain : userToCall.OwnerContext_Domain,
                        OwnerContext_User = userToCall.OwnerContext_User
                    };

                    if (!PermissionManager.IsPermitted(actionUser: authUser, objInstance: checkedAuthInfo, objField: AuthInfo.AuthInfoKeys.Undefined, permType: commandType, permCtx: ctx))
                    {
                        throw new DomainException(DomainExceptionType.UserHasNotEnoughRights, $"User hasn't right for reset user password vai mail for user: {userToCall.OwnerContext_User.ToString()}");
                    }

                    ResetPassword_phase1_Response response=null;

                    // Item1 reports success; Item2 is the time until which the reset link is
                    // valid.
                    var lnkValidDt =
                                await AuthProvider.GetInstance().ResetPassword_Phase1GenerateMessage_Async(userToCall, urlBase, req.MessageSubject, req.MessageBody, req.MessageType, transactionName, auditMessageCtx);
                    if (lnkValidDt.Item1)
                    {
                        response = new ResetPassword_phase1_Response() { LinkValidTo = lnkValidDt.Item2 };
                    }
                    else
                    {
                        throw new DomainException(DomainExceptionType.InternalError, $"Internal error: ResetPassword_Phase1GenerateMessage_Async return false!");
                    }

                    // The commit happens only after the message was generated successfully.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                    return response;
                }
                catch
                {
                    // Every exception inside the try, including lookup and permission failures,
                    // rolls back the named transaction. The bare throw rethrows the original
                    // exception.
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                    throw;
                }
            });
            
        }

        public async Task<ResetPassword_phase2_Response> ResetPassword_phase2_Async(ResetPassword_phase2_Request phase2Request)
        {
            PermissionContext ctx = PermissionContext.ResetPassword_phase2;
            return await phase2Request.BaseResponseCreator<ResetPassword_phase2_Request, ResetPassword_phase2_Response>(ctx,
                        async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                var commandType = PermissionTypes.Write;
                auditMessageCtx.PermType = commandType;

                #region ==== Check inputs
                // The reset code must be present and non-empty.
                req.Code.CheckInputValue("code", EngineExtensions.CheckInputsNotNullOrEmtyPredicate);
                await req.CheckGetAppInfoAsync(null, auditMessageCtx);

                #endregion

                // The code is resolved without a store transaction. An unknown code yields
                // EntityNotFound.
                var resetLink = await AuthProvider.GetInstance().ResetPassword_Phase2GetLink_Async(req.Code);
                if (resetLink == null)
                {
                    throw new DomainException(DomainExceptionType.EntityNotFound, $"Bad code!");
                }

                // Same domain rule as phase one. For other callers, the domain comes from the user
                // named in the reset link, read with an empty transaction name.
                Guid domain = (authUser.UserInfoBaseData.FullyQualifiedName == "Ds2Config{EA7D0604-04DC-4F6D-B329-B3EFB7FE5F14}\\ServiceAccount") ? authUser.OwnerContext_Domain :
                                (await Store.Store.GetInstance().GetUserInfoBaseAsync(inDomain: null, inUser: resetLink.User, inKVMains: null, transactionName: string.Empty, auditMessageCtx: auditMessageCtx))[0].OwnerContext_Domain;

                // Without new auth data, the call only verifies that the code exists and returns
                // an empty response.
                if (req.GetAuthInfoRaw() != null)
                { 
                    // Builds the new auth data after checking the caller's Write permission in the
                    // resolved domain, then fills it from the request's raw key/value data.
                    var newAuthInfoStore = req.GetUserNewAuthInfo_CheckPermission(authUser, commandType, ctx, domain, null);
                    newAuthInfoStore.FillAuthDataFromKVData(req.GetUserNewAuthInfoRaw());

                    // Check disallowed/denied items
                    newAuthInfoStore.CheckInputsToNull(AuthInfo.AuthInfoKeys.State);
                    newAuthInfoStore.CheckInputsToNullAnToStringEmpty(AuthInfo.AuthInfoKeys.Login);
                    
                   // Poslat update requeste
                   await AuthProvider.GetInstance().ResetPassword_Phase2UpdateAuth_Async(req.Code, newAuthInfoStore, auditMessageCtx);
                }
                
                // Success is signalled by the empty response itself; failures surface as
                // exceptions thrown inside the lambda.
                ResetPassword_phase2_Response response = new ResetPassword_phase2_Response();
                return response;
            });
            
        }
    }
}

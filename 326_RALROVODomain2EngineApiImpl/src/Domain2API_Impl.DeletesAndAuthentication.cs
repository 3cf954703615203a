/*
 * Handles the API calls that add or edit address records, delete domains, contacts and addresses,
 * and log users in, in as another user, or out. Each call hands its request and a permission
 * context to EngineExtensions.BaseResponseCreator, whose lambda receives the authenticated user
 * and an audit context and builds the response. Each lambda first picks a permission type and
 * writes it into auditMessageCtx.PermType, then loads or checks data and calls the store or
 * AuthProvider singleton. Any refusal or failure is raised as a DomainException. The three
 * authentication calls instead return fixed responses when m_IsTestWithoutLogicAndDB is set,
 * without touching AuthProvider.
 */
using RALROVO.Core.DataValidator;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Async;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Engine.Rules;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Api.Data;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Cache.Authorization;
using RALROVO.Domain2.Shared.Cache.Authorization.Data;
using RALROVO.Domain2.Shared.CacheClient.AspNetCaching.data;
using RALROVO.Domain2.Shared.Cache.Authorization.Data;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Helpers;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using RALROVO.StatServer.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        #region IF IMPLEMENTATION

        public async Task<SetAddressInfoResponse> SetAddressInfoAsync(SetAddressInfoRequest setAddressInfoRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.SET_ADDRESS_INFO;
            // OperType selects the action: 0 adds a new address and 1 edits an existing one
            // identified by req.Guid. Any other value is rejected by the input checks below.
            return await EngineExtensions.BaseResponseCreator<SetAddressInfoRequest, SetAddressInfoResponse>(setAddressInfoRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //INPUTS CHECK
                    EngineExtensions.CheckInputValue(req.OperType, "operType", (x) => { return x != 0 && x != 1; });
                    // Edits need a target record, so OperType 1 with no Guid is rejected here.
                    // This is what lets req.Guid.Value be read further down without a check.
                    EngineExtensions.CheckInputValue(req.OperType, "guid", (x) => { return x == 1 && !req.Guid.HasValue; });
                    EngineExtensions.CheckInputValue(req.GetAddressInfoRaw(), "addressInfo");
                    EngineExtensions.CheckInputValue(req.Domain, "domain", (x) => { return x == Guid.Empty; });
                    //INPUTS CHECK                        

                    //get permissionType
                    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, domainForCheck: req.Domain,
                     operType: req.OperType);
                    // The permission type is stored on the audit context before any data is
                    // loaded, so a failure later in the call is still audited with it.
                    auditMessageCtx.PermType = permissionType;

                    //in case EDIT - overwrite domain with domain from original
                    Guid domainNetToStore = Guid.Empty;
                    if (req.OperType == 1)
                    {
                        // For an edit, the stored record is looked up by Guid and the requested
                        // domain. Its own OwnerContext_Domain then becomes the domain that
                        // permission is checked and data is stored against. A missing original
                        // ends the call with ORIGINAL_DOMAIN_NOT_FOUND.
                        AddressInfo original = await StoreRules.GetAddressInfoOriginal(new AddressInfo() { Guid = req.Guid, OwnerContext_Domain = req.Domain }, null, auditMessageCtx);
                        if (null == original) { throw new DomainException(DomainExceptionType.ORIGINAL_DOMAIN_NOT_FOUND, "AddressInfo original not found"); }
                        domainNetToStore = original.OwnerContext_Domain;
                    }
                    else
                    {
                        // For an add, the caller's domain is the target, so domainNetToStore and
                        // req.Domain hold the same value from here on.
                        domainNetToStore = req.Domain;
                    }

                    // Builds the AddressInfo to save from the request. Permission is checked
                    // against the domain chosen above, not necessarily req.Domain.
                    var addressInfoNet = req.GetAddressInfo_CheckPermission(authUser, permissionType, permissionCtx, domainNetToStore);

                    //CHECK INPUTS
                    EngineExtensions.CheckInputsToNullAnToStringEmpty(addressInfoNet, AddressInfo.AddressInfoKeys.AddressText);

                    //ActionType: 0 Add, 1 Edit
                    switch (req.OperType) 
                    {
                        case 0:
                            // Both branches send a one-element list. For OperType 0 the req.Domain
                            // passed here equals domainNetToStore.
                            await this.UpdateAddressAsync(new List<AddressInfo>() { addressInfoNet }, req.Domain, authUser, permissionType, permissionCtx,
                             req.OperType, string.Empty, auditMessageCtx);
                            break;
                        case 1:
                            // The request Guid is copied onto the built record so the update
                            // targets the existing entry and does not create a new one.
                            addressInfoNet.Guid = req.Guid.Value;
                            await this.UpdateAddressAsync(new List<AddressInfo>() { addressInfoNet }, domainNetToStore, authUser, permissionType, permissionCtx,
                                 req.OperType, string.Empty, auditMessageCtx);
                            break;
                        // Unreachable in practice, since the OperType check at the top has already
                        // rejected anything other than 0 or 1.
                        default:
                            //already checked
                            break;
                    }
                    // Success carries no payload. Errors reach the caller only as exceptions
                    // thrown inside this lambda.
                    return new SetAddressInfoResponse();
                });
        }

        public async Task<DeleteDomainResponse> DeleteDomainAsync(DeleteDomainRequest deleteDomainRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.DELETE_DOMAIN;
            return await EngineExtensions.BaseResponseCreator<DeleteDomainRequest, DeleteDomainResponse>(deleteDomainRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //get permissionType
                    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, domainForCheck: req.Guid);
                    // For domain deletion, the domain being deleted (req.Guid) is also the domain
                    // used to work out the permission type.
                    auditMessageCtx.PermType = permissionType;

                    //DELETE PERMISSION CHECK
                    DomainInfoDetail domainInfoDetail = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Guid, null, null, null, null, null, auditMessageCtx))[0];
                    if (!PermissionManager.IsPermitted(authUser, domainInfoDetail, default(DomainInfoDetail.DomainInfoDetailKeys), permissionType, permissionCtx: permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.NO_DATA_RIGHT, "User hasn't right for deleting domain");
                    }

                    // The delete runs only after the permission check has passed. Reordering these
                    // steps would let an unauthorised user remove a domain.
                    await Store.Store.GetInstance().DeleteDomainAsync(req.Guid, string.Empty, auditMessageCtx);

                    return new DeleteDomainResponse();
                });
        }

        public async Task<DeleteContactInfoResponse> DeleteContactInfoAsync(DeleteContactInfoRequest deleteContactInfoRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.DELETE_CONTACT_INFO;
            return await EngineExtensions.BaseResponseCreator<DeleteContactInfoRequest, DeleteContactInfoResponse>(deleteContactInfoRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //get permissionType
                    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, domainForCheck: req.Domain);
                    // Contact deletion follows the same order as address deletion: set the
                    // permission type, load the original, check permission, then delete.
                    auditMessageCtx.PermType = permissionType;

                    //DELETE PERMISSION CHECK
                    ContactInfo original = await StoreRules.GetContactInfoOriginal(new ContactInfo() { Guid = req.Guid, OwnerContext_Domain = req.Domain }, null, auditMessageCtx);
                    if (null == original) { throw new DomainException(DomainExceptionType.ORIGINAL_DOMAIN_NOT_FOUND, "ContactInfo original not found"); }
                    if (!PermissionManager.IsPermitted(authUser, original, default(ContactInfo.ContactInfoKeys), permissionType, permissionCtx: permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.NO_DATA_RIGHT, "User hasn't right for deleting contact");
                    }

                    // The delete receives both Guid and domain, the same pair that was used to
                    // find and check the original.
                    await Store.Store.GetInstance().DeleteContactInfoAsync(req.Guid, req.Domain, string.Empty, auditMessageCtx);

                    return new DeleteContactInfoResponse();
                });
        }

        public async Task<DeleteAddressInfoResponse> DeleteAddressInfoAsync(DeleteAddressInfoRequest deleteAddressInfoRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.DELETE_ADDRESS_INFO;
            return await EngineExtensions.BaseResponseCreator<DeleteAddressInfoRequest, DeleteAddressInfoResponse>(deleteAddressInfoRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //get permissionType
                    PermissionDataKeys.PermissionTypes permissionType = authUser.DeterminePermissionType(permissionCtx, domainForCheck: req.Domain);
                    auditMessageCtx.PermType = permissionType;

                    //DELETE PERMISSION CHECK
                    AddressInfo original = await StoreRules.GetAddressInfoOriginal(new AddressInfo() { Guid = req.Guid,  OwnerContext_Domain = req.Domain }, null, auditMessageCtx);
                    if (null == original) { throw new DomainException(DomainExceptionType.ORIGINAL_DOMAIN_NOT_FOUND, "AddressInfo original not found"); }
                    if (!PermissionManager.IsPermitted(authUser, original, default(AddressInfo.AddressInfoKeys), permissionType, permissionCtx: permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.NO_DATA_RIGHT, "User hasn't right for deleting Address");
                    }

                    // Called only once the loaded original has passed IsPermitted for the
                    // DELETE_ADDRESS_INFO context.
                    await Store.Store.GetInstance().DeleteAddressInfoAsync(req.Guid, req.Domain, string.Empty, auditMessageCtx);

                    return new DeleteAddressInfoResponse();
                });
        }

        public async Task<AuthResponse> AuthenticateAsync(AuthRequest authRequest)
        {
            // A random suffix makes each call's timer names distinct, so overlapping logins start
            // and stop their own TimePerformance entries.
            string tid = "__" + CallIdentifier.GetRandomString();
            // The outer timer spans the whole call, test branch included. The finally block stops
            // it even when authentication throws.
            TimePerformance.GetInstance.Start("AuthenticateAsync0" + tid);
            try
            {
                PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AUTHENTICATE;
                // When test mode is off, real authentication runs through BaseResponseCreator.
                // Otherwise the else branch returns a canned response.
                if (false == m_IsTestWithoutLogicAndDB)
                {
                    return await EngineExtensions.BaseResponseCreator<AuthRequest, AuthResponse>(authRequest, permissionCtx,
                    async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                    {
                        TimePerformance.GetInstance.Start("AuthenticateAsync1" + tid);
                        //Has to behind GetAndCheckAuthUser due to Token has been set from RequestMessageBase, currently checked regularly by the caller
                        PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.Own;
                        auditMessageCtx.PermType = permissionType;

                        // The base check is run here inside the lambda. Its second item is the
                        // AuthInfo that is passed to AuthProvider and also used for the audit text
                        // on failure.
                        var checkBase = await EngineExtensions.CheckBaseInputsGetAuthUserAsync(req, permissionCtx, null, auditMessageCtx, false, false);
                        AuthInfo authInfo = checkBase.Item2;
                        try
                        {
                            InternalAuthResult internalAuthResult = await AuthProvider.GetInstance().AuthenticateAsync(authInfo, auditMessageCtx);
                            // The user from the auth result is put on the audit context before
                            // success is checked, so failed attempts are audited with that user as
                            // well.
                            auditMessageCtx.AuthUser = internalAuthResult.User;
                            //finalize result
                            AuthResponse authResponse = new AuthResponse();
                            if (internalAuthResult.IsSuccess)
                            {
                                authResponse.Token = internalAuthResult.Token.Token;
                                authResponse.User = internalAuthResult.User.Guid.Value;
                                authResponse.Domain = internalAuthResult.User.OwnerContext_Domain;
                                // A user who must change data after first login still gets a
                                // token, user and domain. GlobalResult then carries the
                                // CHANGE_AFTER_1ST_AUTH_REQUEST code in place of a plain success.
                                if (internalAuthResult.IsChangeAfter1stLogin)
                                {
                                    authResponse.GlobalResult = new GlobalResult() { Result = (uint)DomainExceptionType.CHANGE_AFTER_1ST_AUTH_REQUEST };
                                }
                            }
                            else
                            {
                                // An unsuccessful result becomes AUTHENTICATION_FAILED. The catch
                                // below records it in the audit and rethrows it.
                                throw new DomainException(DomainExceptionType.AUTHENTICATION_FAILED);
                            }
                            return authResponse;
                        }
                        catch
                        {
                            // On any failure, including the one thrown above, the audit message is
                            // replaced with the login data minus the password, and the original
                            // exception is then rethrown unchanged.
                            auditMessageCtx.Message = AuthProvider.GetInstance().GetAuthDataAsStringWithoutPassword(authInfo, auditMessageCtx).Result;
                            throw;
                        }
                        finally
                        {
                            // Stops only the inner timer, which measures the lambda body without
                            // the setup work in BaseResponseCreator.
                            TimePerformance.GetInstance.Stop("AuthenticateAsync1" + tid);
                        }
                    }, false, false, false, false, null);
                }
                else
                {
                    //for testing without logic and DB
                    if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                    {
                        //for testing without logic and DB
                        Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                        //for testing without logic and DB
                    }
                    //for testing without logic and DB
                    AuthResponse authResponse = new AuthResponse()
                    {
                        GlobalResult = new GlobalResult() { Result = 0 },
                        Domain = m_TestGuid,
                        Token = authRequest.Token,
                        User = m_TestGuid
                    };
                    // The test-mode response echoes the caller's token and uses m_TestGuid as both
                    // user and domain, after an optional sleep that simulates latency.
                    return authResponse;
                    //for testing without logic and DB
                }
            }
            finally
            {
                // Runs on every exit path of both branches, so each Start above has a matching
                // Stop.
                TimePerformance.GetInstance.Stop("AuthenticateAsync0" + tid);
            }
        }

        public async Task<AuthImpersonResponse> AuthenticateImpersonAsync(AuthImpersonRequest authRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AUTHENTICATE_IMPERSONATE;
            if (false == m_IsTestWithoutLogicAndDB)
            {
                return await EngineExtensions.BaseResponseCreator<AuthImpersonRequest, AuthImpersonResponse>(authRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //inputs checks
                    EngineExtensions.CheckInputValue(req.UserToImpersonate, "UserToImpersonate", EngineExtensions.CheckInputsNotNullOrEmtyPredicate<string>);

                    //Has to behind GetAndCheckAuthUser due to Token has been set from RequestMessageBase, currently checked regularly by the caller
                    PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.Own;
                    // Impersonation is audited with the permission type Own, just like a normal
                    // login.
                    auditMessageCtx.PermType = permissionType;

                    var checkBase = await EngineExtensions.CheckBaseInputsGetAuthUserAsync(req, permissionCtx, null, auditMessageCtx, false, false);
                    AuthInfo authInfo = checkBase.Item2;
                    try
                    {
                        // Authenticates the caller and resolves the user to impersonate in one
                        // call. Both users come back on the result for the permission check that
                        // follows.
                        InternalAuthImpersonResult internalAuthResult = await AuthProvider.GetInstance().AuthenticateImpersonAsync(authInfo, req.UserToImpersonate, auditMessageCtx);
                        auditMessageCtx.AuthUser = internalAuthResult.User;
                        // The impersonation target is written to the audit message before the
                        // permission check, so a refused attempt still records whom the caller
                        // tried to become.
                        auditMessageCtx.Message = string.Format("ImpersonateUser={0}", internalAuthResult.ImpersonateUser.UserInfoBaseData.FullyQualifiedName);
                        //check authorized permission
                        if (!PermissionManager.IsPermitedToImpersonate(internalAuthResult.User, internalAuthResult.ImpersonateUser, permissionType, permissionCtx))
                        {
                            // A refusal is traced with both users' key-value data, the permission
                            // type and the context, before NO_DATA_RIGHT is thrown.
                            Domain2TraceSource.Engine.TraceEvent(TraceEventType.Error, Thread.CurrentThread.ManagedThreadId, string.Format("ImpersonateUser NO_DATA_RIGHT: {0}User={1};{0}ImpersonateUser={2};{0}permissionType={3};{0}permissionCtx={4}", Environment.NewLine,
                                JsonConvert.SerializeObject(internalAuthResult.User.GetKVData()), JsonConvert.SerializeObject(internalAuthResult.ImpersonateUser.GetKVData()), permissionType, permissionCtx));

                            throw new DomainException(DomainExceptionType.NO_DATA_RIGHT, "User hasn't right for impersonate user");
                        }
                        //finalize result
                        AuthImpersonResponse authResponse = new AuthImpersonResponse();
                        // The permission check runs before IsSuccess is read, so a caller without
                        // impersonation rights gets NO_DATA_RIGHT even if AUTHENTICATION_FAILED
                        // would also apply.
                        if (internalAuthResult.IsSuccess)
                        {
                            authResponse.Token = internalAuthResult.Token.Token;
                            // User and domain in the response are those of the impersonated user,
                            // not the caller.
                            authResponse.User = internalAuthResult.ImpersonateUser.Guid.Value;
                            authResponse.Domain = internalAuthResult.ImpersonateUser.OwnerContext_Domain;
                            if (internalAuthResult.IsChangeAfter1stLogin)
                            {
                                authResponse.GlobalResult = new GlobalResult() { Result = (uint)DomainExceptionType.CHANGE_AFTER_1ST_AUTH_REQUEST };
                            }
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.AUTHENTICATION_FAILED);
                        }
                        return authResponse;
                    }
                    catch
                    {
                        // Unlike AuthenticateAsync, this keeps any message already set, such as
                        // the ImpersonateUser text, and appends the login data after "; ". For
                        // example, "ImpersonateUser=x" becomes "ImpersonateUser=x; <auth data>".
                        auditMessageCtx.Message = (string.IsNullOrEmpty(auditMessageCtx.Message) ? "" : auditMessageCtx.Message + "; ") + AuthProvider.GetInstance().GetAuthDataAsStringWithoutPassword(authInfo, auditMessageCtx).Result;
                        throw;
                    }
                }, false, false, true, false, null);
            }
            else
            {
                //for testing without logic and DB
                if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                {
                    //for testing without logic and DB
                    Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                    //for testing without logic and DB
                }
                //for testing without logic and DB
                AuthImpersonResponse authResponse = new AuthImpersonResponse()
                {
                    GlobalResult = new GlobalResult() { Result = 0 },
                    Domain = m_TestGuid,
                    Token = authRequest.Token,
                    User = m_TestGuid
                };
                // Same canned response as the login test branch: the echoed token and m_TestGuid
                // for user and domain.
                return authResponse;
                //for testing without logic and DB
            }
        }

        public async Task<LogoutResponse> LogoutAsync(LogoutRequest logoutRequest)
        {
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.LOGOUT;
            if (false == m_IsTestWithoutLogicAndDB)
            {
                return await EngineExtensions.BaseResponseCreator<LogoutRequest, LogoutResponse>(logoutRequest, permissionCtx,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    // Logout is audited with the permission type OwnDomain, not Own.
                    PermissionDataKeys.PermissionTypes permissionType = PermissionDataKeys.PermissionTypes.OwnDomain;
                    LogoutResponse resp = new LogoutResponse();

                    auditMessageCtx.PermType = permissionType;

                    // With a null or empty token nothing is handed to AuthProvider, and an empty
                    // LogoutResponse is still returned as success.
                    if (false == String.IsNullOrEmpty(req.Token))
                    {
                        await AuthProvider.GetInstance().LogoutAsync(req.Token, auditMessageCtx);
                    }
                    return resp;
                });
            }
            else
            {
                //for testing without logic and DB
                if (m_TestWithoutLogicAndDB_ThreadSleep > 0)
                {
                    //for testing without logic and DB
                    Thread.Sleep(m_TestWithoutLogicAndDB_ThreadSleep);
                    //for testing without logic and DB
                }
                //for testing without logic and DB
                LogoutResponse resp = new LogoutResponse()
                {
                    GlobalResult = new GlobalResult() { Result = 0 },
                };
                // The test-mode logout returns only a zero GlobalResult, with no token handling at
                // all.
                return resp;
                //for testing without logic and DB
            }
        }
        #endregion
    }
}

/*
 * Implements four API operations: finishing the second phase of domain registration from a
 * registration-link code, setting a domain's default limitations and auth-type policies, setting
 * system limitations, and creating or updating a contact. Each public method hands its request to
 * EngineExtensions.BaseResponseCreator with a lambda that receives the request, the authenticated
 * user and an audit context, records the permission type in that audit context, and validates
 * input before touching the Store singleton. Data reaches the store only through the request's
 * *_CheckPermission getters, which check the caller's rights as they extract values. Registration
 * and domain defaults wrap their writes in a named transaction that commits at the end and rolls
 * back and rethrows on any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using Microsoft.Extensions.Logging;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Activates a domain and its admin from a registration link. It loads the link by code,
        /// the link's domain and the matching admin, and checks permission and that the domain is
        /// in REGISTRATION state. It then sets the domain OPENED and the admin OK, creates or
        /// requires the admin's auth record, and deletes the link, all in one transaction.
        /// </summary>
        public async Task<RegisterDomain_phase2_Response> RegisterDomain_phase2_Async(RegisterDomain_phase2_Request phase2Request,
            DebugDiagnostic debugDiagnostic)
        {
            // The same context value goes to BaseResponseCreator and to every permission check
            // inside the lambda, so both judge the call under one context.
            var permissionCtx = PermissionContext.RegisterDomain_phase2;

            // Whatever the lambda returns, or throws, comes back through BaseResponseCreator; the
            // method itself only returns that result.
            var ret = await EngineExtensions.BaseResponseCreator(phase2Request, Logger, permissionCtx,
                debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    var permissionType = PermissionTypes.CREATE;
                    auditMessageCtx.PermType = permissionType;

                    // The code is the only key to the registration link, so it is validated before
                    // any store lookup.
                    EngineExtensions.CheckInputValue(req.Code, "code", EngineExtensions.CheckInputsNotNullOrEmtyPredicate);

                    //Get App Info 
                    await EngineExtensions.CheckGetAppInfoAsync(req, null, auditMessageCtx);

                    //Load current registration link
                    var registrationLink = await Store.Store.GetInstance().GetRegistrationLinkAsync(req.Code, null, auditMessageCtx);
                    // An unknown code fails here, before a transaction is started, so there is
                    // nothing to roll back yet.
                    if (registrationLink == null)
                    {
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Bad code!");
                    }

                    // The random GUID suffix gives each call its own transaction name, so
                    // concurrent registrations do not share one.
                    var transactionName = "API_RegisterDomain_phase2_" + Guid.NewGuid();
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    // Every store call below passes transactionName, so the domain state, admin
                    // state, new auth record and link deletion commit together or are all rolled
                    // back in the catch.
                    try
                    {
                        //Load domain list (one) 
                        var domainList = await Store.Store.GetInstance().GetDomainInfoDetailAsync(registrationLink.Domain, null, null, null,
                            null, transactionName, auditMessageCtx);

                        // Takes the first entry of the loaded list; if the list is empty the
                        // indexer throws inside the try, and the transaction is rolled back.
                        var currentDomain = domainList[0];

                        //Load  adminUser list (one) 
                        var adminUsers = await Store.Store.GetInstance().GetDomainAdminInfoAsync(registrationLink.Domain, transactionName,
                            auditMessageCtx);

                        // Picks the admin whose Guid equals the user stored on the registration
                        // link.
                        var currentAdmin = adminUsers.FirstOrDefault(x => x.Guid == registrationLink.User);

                        //Domain admin owner will be zerro Guid
                        currentDomain.OwnerContext_Domain = Guid.Empty;

                        //Check permission
                        //Domain admin is unknown for securityMngrInternal so by setting his ownerDomain to empty we say that
                        //he is not child of  the domain which he is applied
                        if (!PermissionManager.IsPermitted(authUser, currentDomain,
                            DomainInfoDetail.DomainInfoDetailKeys.Guid, permissionType, permissionCtx))
                        {
                            // The message carries the link's domain Guid, which identifies the
                            // domain being registered.
                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for registering domain: " +
                                                                                         registrationLink.Domain);
                        }

                        //Check state - only waiting for phase 2 allowed
                        if (currentDomain.State !=
                            DomainInfoDetail.DomainInfoDetailKeys_State.REGISTRATION)
                        {
                            // Only a domain still in REGISTRATION passes; an already opened domain
                            // is rejected with an unauthorized-rights error rather than an input
                            // error.
                            throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS,
                                "Domai is in bad state: " + currentDomain.State);
                        }

                        //Activate domain
                        currentDomain.State = DomainInfoDetail.DomainInfoDetailKeys_State.OPENED;
                        // Only State and DeleteAfter are listed as keys for the following update;
                        // the emptied OwnerContext_Domain is set just for the permission check and
                        // is not among them.
                        currentDomain.DeleteAfter = null;

                        //Update Domain
                        await Store.Store.GetInstance().UpdateDomainInfoDetailAsync(currentDomain,
                            new List<DomainInfoDetail.DomainInfoDetailKeys>()
                            {
                                DomainInfoDetail.DomainInfoDetailKeys.State,
                                DomainInfoDetail.DomainInfoDetailKeys.DeleteAfter,
                            }, transactionName, auditMessageCtx);

                        //Activate user
                        currentAdmin.UserInfoBaseData.State =
                            UserInfoBaseData.UserInfoBaseDataKeys_State.OK;
                        //Update user
                        await Store.Store.GetInstance().UpdateUserInfoBaseAsync(currentAdmin, null, null,
                            new List<UserInfoBaseData.UserInfoBaseDataKeys>()
                            {
                                UserInfoBaseData.UserInfoBaseDataKeys.State,
                            }, transactionName, auditMessageCtx);

                        //Check exists
                        var existsAuths = await Store.Store.GetInstance().GetUserAuthInfoAsync(currentAdmin, null, null, transactionName,
                            auditMessageCtx);

                        // Two paths: if the request brings raw auth data, a new auth record is
                        // created and none may exist yet; otherwise one must already exist.
                        if (req.GetDomainAdminNewAuthInfoRaw() != null)
                        {
                            //We have not auth rec 
                            //Check 
                            if (existsAuths != null && existsAuths.Count > 0)
                            {
                                // Prevents a second authentication record for the admin; the throw
                                // rolls back the domain and user updates already made.
                                throw new DomainException(DomainExceptionType.INPUT_ERROR,
                                    "Domain admin authentication is already declared.");
                            }

                            //Create AuthRecord
                            var authType = req.GetDomainAdminNewAuthInfo_CheckPermission(authUser, permissionType, permissionCtx);

                            //Fill Auth value from req, Maps all raw representation of value from input request to AuthDataType in the Auth
                            EngineExtensions.FillAuthDataFromKVData(authType,
                                (List<KeyValuePair<string, object>>) req.GetDomainAdminNewAuthInfoRaw());

                            //Check domainAdmin - No facilities.
                            EngineExtensions.CheckInputsToNull(authType, AuthInfo.AuthInfoKeys.AuthData);

                            //We are no owner by default  
                            EngineExtensions.CheckInputsToNullAnToStringEmpty(authType,
                                AuthInfo.AuthInfoKeys.Type);

                            // Passing the same transaction name means a later failure, such as the
                            // link deletion, also undoes this new auth record.
                            await AuthProvider.GetInstance().CreateNewAuthAsync(authType, currentAdmin, transactionName, auditMessageCtx);
                        }
                        else
                        {
                            //No auth raw data from input

                            //No => Check exists or fail
                            if (existsAuths == null || existsAuths.Count == 0)
                            {
                                // Without supplied auth data and without a stored one, the admin
                                // would be activated with no way to authenticate, so the whole
                                // registration is rolled back.
                                throw new DomainException(DomainExceptionType.INPUT_ERROR,
                                    "Domain admin authentication is not declared yet.");
                            }
                        }

                        // The link is deleted inside the transaction, so the code is consumed only
                        // if everything commits; a repeated call with the same code then fails at
                        // the null-link check.
                        await Store.Store.GetInstance().DeleteRegistrationLinkAsync(req.Code, transactionName, auditMessageCtx);

                        // Commit is the last step; reaching it means every check and write above
                        // succeeded.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch (Exception)
                    {
                        // Any exception, including the DomainExceptions thrown above, rolls back
                        // all writes made under this transaction name.
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        // Rethrowing keeps the original exception, so BaseResponseCreator sees the
                        // real failure.
                        throw;
                    }

                    // Success carries no data; an empty response signals completion.
                    return new RegisterDomain_phase2_Response();
                });

            return ret;
        }

        /// <summary>
        /// Writes a domain's default limitations and auth-type policies in one transaction. The
        /// request must carry at least one of the two, and each is permission-checked against the
        /// request's domain.
        /// </summary>
        public async Task<SetDomainDefaultSettingResponse> SetDomainDefaultSettingAsync(
            SetDomainDefaultSettingRequest setDomainDefaultSettingRequest, DebugDiagnostic debugDiagnostic)
        {
            // This context feeds both DeterminePermissionType and the two *_CheckPermission
            // getters below.
            var permissionCtx = PermissionContext.SetDomainDefaultSetting;
            // The lambda's result is returned unchanged, as in the other operations.
            var ret = await EngineExtensions.BaseResponseCreator(setDomainDefaultSettingRequest, Logger,
                permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //1\ one of two params (DomainLimitation, authTypePolicy) should have data
                    EngineExtensions.CheckInputValue(req, "AuthTypePolicyInfo or DomainLimitation", (x) =>
                        x.GetDomainLimitationRaw() == null && x.GetAuthTypePolicyInfoRaw() == null);

                    //1\ Now populate global operation type
                    var permissionType =
                        PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, req.Domain, null);

                    // Unlike registration, the permission type is derived per call from the user,
                    // context and request domain before being recorded for audit.
                    auditMessageCtx.PermType = permissionType;

                    // ?.ToList() leaves ddList null when the getter returns null, for example when
                    // the request carries only policy data.
                    var ddList =
                        req.GetDomainLimitation_CheckPermission(authUser, permissionType, permissionCtx, req.Domain)?.ToList();

                    // Same pattern as the limitations: a null result here means no policy write.
                    var policies =
                        req.GetAuthTypePolicyInfo_CheckPermission(authUser, permissionType, permissionCtx,
                            req.Domain)?.ToList();

                    // A GUID-suffixed name keeps this call's transaction separate from concurrent
                    // ones.
                    var transactionName = "SetDomainDefaultSettingAsync_" + Guid.NewGuid();
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    try
                    {
                        // A null or empty list skips the store call; if both lists are empty the
                        // transaction commits with no writes.
                        if (ddList != null && ddList.Count > 0)
                        {
                            await Store.Store.GetInstance().UpdateDomainLimitationsAsync(ddList, req.Domain, transactionName, auditMessageCtx, false /* an existing domain: the audit reads the rows before */);
                        }

                        if (policies != null && policies.Count > 0)
                        {
                            // The false flag matches the limitations call, so both writes are
                            // treated alike for an existing domain.
                            await Store.Store.GetInstance()
                                .UpdateDomainAuthTypePolicyAsync(policies, req.Domain, transactionName, auditMessageCtx, false);
                        }

                        // Both writes commit together, so limitations and policies are never left
                        // half applied.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch (Exception)
                    {
                        // Either update failing rolls back the other as well.
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    // An empty response signals success.
                    return new SetDomainDefaultSettingResponse();
                });

            return ret;
        }

        /// <summary>
        /// Updates system-wide limitations. The permission type is fixed at UPDATE, and there is a
        /// single store write with no transaction started here.
        /// </summary>
        public async Task<SetSystemLimitsResponse> SetSystemLimitsAsync(SetSystemLimitsRequest setSystemLimitsRequest,
            DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionContext.SetSystemLimits | PermissionContext.SetSystemLimits;
            var ret = await EngineExtensions.BaseResponseCreator(setSystemLimitsRequest, Logger,
                permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //1\ SystemLimitation should have data
                    EngineExtensions.CheckInputValue(req, "SystemLimitation", (x) =>
                        x.GetSystemLimitationRaw() == null);

                    // Fixed UPDATE, whereas domain defaults derive their permission type from the
                    // user and domain.
                    var permissionType = PermissionTypes.UPDATE;
                    auditMessageCtx.PermType = permissionType;

                    // The getter checks the caller's right to each value as it extracts the list;
                    // a null result leaves nothing to write.
                    var ddList =
                        req.GetSystemLimitation_CheckPermission(authUser, permissionType, permissionCtx)?.ToList();

                    // An empty or null list means no store call, and the call still returns
                    // success.
                    if (ddList != null && ddList.Count > 0)
                    {
                        // No transaction name is passed, so this write stands on its own.
                        await Store.Store.GetInstance().UpdateSystemLimitationsAsync(ddList, null, auditMessageCtx);
                    }

                    // An empty response signals success.
                    return new SetSystemLimitsResponse();
                });

            return ret;
        }


        /// <summary>
        /// Creates or updates one contact in a domain. For Update, permission is checked against
        /// the owner domain of the stored contact; for CreateUpdate, against the request's domain.
        /// The write itself goes through UpdateContactAsync.
        /// </summary>
        public async Task<SetContactInfoResponse> SetContactInfoAsync(SetContactInfoRequest setContactInfoRequest,
            DebugDiagnostic debugDiagnostic)
        {
            var permissionCtx = PermissionContext.SetContactInfo | PermissionContext.SetContactInfo;
            var ret = await EngineExtensions.BaseResponseCreator(setContactInfoRequest, Logger, permissionCtx, debugDiagnostic,
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    //O\ check input  
                    EngineExtensions.CheckInputValue(req.OperType, "operType",
                        (x) => x!= (uint)DB.OperType.CreateUpdate && x!= (uint)DB.OperType.Update);

                    // An Update must name the contact by Guid; CreateUpdate may omit it.
                    EngineExtensions.CheckInputValue(req.OperType, "guid", (x) => x == (uint)DB.OperType.Update && !req.Guid.HasValue);

                    EngineExtensions.CheckInputValue((List<KeyValuePair<string, object>>) req.GetContactInfoRaw(), "contactInfo",
                        null);

                    // Guid.Empty is refused, so a real domain is always named.
                    EngineExtensions.CheckInputValue(req.Domain, "domain", (x) => x == Guid.Empty);

                    //O\ get permissiontype
                    var permissionType =
                        PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, req.Domain, req.OperType);
                    // Recorded before any lookup, so the audit context carries the permission type
                    // even if the lookup fails.
                    auditMessageCtx.PermType = permissionType;

                    //Check exist
                    //Determine domain
                    var permissionDomain = Guid.Empty;
                    // For Update, the stored contact's own owner domain decides permission, so a
                    // caller cannot pass a different req.Domain to gain rights over someone else's
                    // contact.
                    if (req.OperType == (uint)DB.OperType.Update)
                    {
                        //For update automaticaly detect domain not use value in req.Domain in calculation
                        var existingContact = new ContactInfo()
                        {
                            Guid = req.Guid,
                            OwnerContext_Domain = req.Domain
                        };

                        // The probe object carries only Guid and the request domain; a null result
                        // means no such contact.
                        var existcontactInfo = await StoreRules.GetContactInfoOriginal(existingContact, null, auditMessageCtx);

                        if (existcontactInfo == null)
                        {
                            throw new DomainException(DomainExceptionType.INPUT_ERROR,
                                "ContactInfo original not found");
                        }

                        // Example: a request naming domain A for a contact owned by domain B is
                        // permission-checked against B.
                        permissionDomain = existcontactInfo.OwnerContext_Domain;
                    }
                    else // (uint) DB.OperType.CreateUpdate
                    {
                        // On CreateUpdate there is no stored record yet, so the request's domain
                        // is used.
                        permissionDomain = req.Domain;
                    }

                    // Extracts the contact from raw request data and checks the caller's rights
                    // against the domain chosen above.
                    var contactInfo = req.GetContactInfo_CheckPermission(authUser, permissionType, permissionCtx,
                        permissionDomain);

                    //Update ocur
                    if (req.OperType == (uint)DB.OperType.CreateUpdate)
                    {
                        //Check
                        EngineExtensions.CheckInputsToNull(contactInfo, ContactInfo.ContactInfoKeys.Name);

                        EngineExtensions.CheckInputsToNullAnToStringEmpty(contactInfo,
                            ContactInfo.ContactInfoKeys.Guid);

                        //For inserting contact the contactData values are checked too
                        foreach (var contactData in contactInfo.ContactDetail)
                        {
                            // Each ContactDetail entry's Value and Guid are checked only on the
                            // CreateUpdate path; the Update path skips these checks.
                            EngineExtensions.CheckInputsToNullAnToStringEmpty(contactData 
                                , ContactInfoData.ContactInfoDataKeys.Value
                                , ContactInfoData.ContactInfoDataKeys.Guid);
                        }

                        // Both branches pass req.Domain, not permissionDomain, along with the
                        // operation type and String.Empty.
                        await UpdateContactAsync(new List<ContactInfo>() { contactInfo }, req.Domain,
                            authUser, permissionType, permissionCtx, req.OperType,
                            String.Empty, auditMessageCtx);
                    }
                    else if (req.OperType == (uint)DB.OperType.Update)
                    {
                        //Update concrete overriden values with updateGuid value
                        contactInfo.Guid = req.Guid.Value;

                        // req.Guid.Value is safe here because the earlier input check rejected an
                        // Update without a Guid, so the update targets the contact that was looked
                        // up.
                        await UpdateContactAsync(new List<ContactInfo>() { contactInfo }, req.Domain,
                            authUser, permissionType, permissionCtx, req.OperType,
                            String.Empty, auditMessageCtx);
                    }

                    // An empty response signals success for either operation type.
                    return new SetContactInfoResponse();
                });

            return ret;
        }
    }
}

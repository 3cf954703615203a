/*
 * Implements four API operations: finishing the second phase of a domain registration, setting a
 * domain's default limitations and authentication-type policies, setting system-wide limits, and
 * updating or deleting a contact info record. Each public method picks a permission context and
 * passes the request to EngineExtensions.BaseResponseCreator together with a lambda. That lambda
 * receives the request, the authenticated user and an audit context. It checks the input, records
 * the permission type on the audit context, runs the permission-checking getters on the request,
 * and writes through the Store singleton. Two of the methods group their writes in a named
 * transaction that is committed at the end or rolled back and rethrown on any exception.
 */
namespace RALROVO.Domain2.Engine.ApiImpl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using RALROVO.Core.Enumeration;
    using RALROVO.Domain2.Auth;
    using RALROVO.Domain2.Engine.ApiMgr;
    using RALROVO.Domain2.Engine.Extensions;
    using RALROVO.Domain2.Shared.Api;
    using RALROVO.Domain2.Shared.DataModel;
    using RALROVO.Domain2.Shared.Exception;
    using RALROVO.Domain2.Shared.Permissions;
    using RALROVO.Domain2.Shared.Permissions.Extension;
    using RALROVO.Domain2.Shared.RemoteData;
    using RALROVO.Domain2.Shared.Tools;
    using RALROVO.Domain2.Store;
    using RALROVO.Domain2.Store.Rules;

    using static RALROVO.Domain2.Shared.DataModel.AuthInfo;
    using static RALROVO.Domain2.Shared.DataModel.DomainInfoDetail;
    using static RALROVO.Domain2.Shared.DataModel.UserInfoBase;
    using static RALROVO.Domain2.Shared.DataModel.UserInfoBaseData;
    using static RALROVO.Domain2.Shared.DataModel.UserInfoDetail;
    using static RALROVO.Domain2.Store.Store;

    /// <summary>Domain2API_REST_Server - Implimentation class.</summary>
    public partial class Domain2API_Impl : I_DS_API
    {
        /// <summary>
        /// Completes a pending domain registration from a registration code. It activates the
        /// domain and its configuration admin, makes sure the admin ends up with authentication
        /// data, and consumes the registration link so the same code cannot be used again.
        /// </summary>
        public async Task<RegisterDomain_phase2_Response> RegisterDomain_phase2_Async(
            RegisterDomain_phase2_Request phase2Request)
        {
            // Permission part
            var permissionCtx = PermissionDataKeys.PermissionContext.PermissionContext_29;

            // BaseResponseCreator invokes the lambda with the request, the authenticated user, a
            // flag for a change after first login (unused here) and the audit context. The
            // lambda's returned response becomes the method's result.
            return await EngineExtensions.BaseResponseCreator(
                       phase2Request,
                       permissionCtx,
                       async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                           {
                               // The permission type is fixed to Update and stored on the audit
                               // context before any checks run. Audit records therefore carry it
                               // even when a later step throws.
                               var permissionType = PermissionDataKeys.PermissionTypes.Update;
                               auditMessageCtx.PermType =  permissionType ;
                               
                               //---->>>>>> Input checking
                               EngineExtensions.CheckInputValue(req.Code, "code", EngineExtensions.CheckInputsNotNullOrEmtyPredicate);

                               // Get AppInfo
                               await EngineExtensions.CheckGetAppInfoAsync(req, null, auditMessageCtx);

                               #region Get Domain by registration data

                               // The lookup runs outside the transaction because the transaction
                               // has not been started yet. The link supplies both the target
                               // domain guid and the admin user guid.
                               var registrationLink =
                                   await Store.GetInstance().GetRegistrationLinkAsync(req.Code, null, auditMessageCtx);
                               // An unknown code is reported as BadInput. This also covers a code
                               // that was already used: a second call with the same code finds no
                               // link, because the first successful call deletes it.
                               if (registrationLink == null)
                                   throw new DomainException(
                                       DomainExceptionType.BadInput,
                                       "Bad code!");

                               #endregion

                               // Appending a fresh Guid gives every call its own transaction name,
                               // so concurrent registrations never share one. The same name is
                               // passed to each later store call so that they all take part in
                               // this transaction.
                               string transactionName = "API_RegisterDomain_phase2_" + Guid.NewGuid();
                               Store.GetInstance().StartTransaction(transactionName, false);
                               
                               // From here on, every read and write runs inside the transaction.
                               // The catch below undoes all of them if any step fails.
                               try{
                                   // get Domain, must exist
                                   var currentDomain =
                                       (await Store.GetInstance().GetDomainInfoDetailAsync(registrationLink.Domain, transactionName: transactionName, auditMessageCtx: auditMessageCtx))
                                       [0];
                                   // Picks, from the domain's admins, the one whose Guid matches
                                   // the user recorded in the registration link.
                                   var currentAdmin = (await Store.GetInstance().GetDomainAdminInfoAsync(registrationLink.Domain, transactionName: transactionName, auditMessageCtx: auditMessageCtx)).FirstOrDefault(x => x.Guid == registrationLink.User);
                                   
                                   // set needed values
                                   currentDomain.OwnerContext_Domain = Guid.Empty;

                                   // must have permission
                                   if (!PermissionManager.IsPermitted(
                                           authUser,
                                           currentDomain,
                                           DomainInfoDetailKeys.Nothing,
                                           PermissionDataKeys.PermissionTypes.Update,
                                           permissionCtx))
                                       throw new DomainException(
                                           DomainExceptionType.Permission,
                                           "User hasn't right for registering domain: " + registrationLink.Domain);

                                   // Only a domain still marked RegistrationInProgress may be
                                   // finished. A domain that is already Active is refused with a
                                   // Permission exception, which blocks a repeated phase 2.
                                   if (currentDomain.State != DomainInfoDetailKeys_State.RegistrationInProgress)
                                       throw new DomainException(
                                           DomainExceptionType.Permission,
                                           "Domai is in bad state: " + currentDomain.State);

                                   // remove Registration in progress
                                   currentDomain.State = DomainInfoDetailKeys_State.Active;
                                   // Clearing DeleteAfter, together with the Active state, takes
                                   // the domain out of the pending-registration condition.
                                   currentDomain.DeleteAfter = null;

                                   // The key list names State and DeleteAfter as the fields to
                                   // write. OwnerContext_Domain, which was changed above for the
                                   // permission check, is not in that list.
                                   await Store.GetInstance().UpdateDomainInfoDetailAsync(
                                       currentDomain,
                                       new List<DomainInfoDetailKeys>
                                           {
                                               DomainInfoDetailKeys.State,
                                               DomainInfoDetailKeys.DeleteAfter
                                           },
                                       transactionName: transactionName,
                                       auditMessageCtx: auditMessageCtx);

                                   // activate config admin
                                   currentAdmin.UserInfoBaseData.State = UserInfoBaseDataKeys_State.Active;

                                   // Only the State key of the admin's base data is listed for
                                   // update. The two null arguments are passed through to the
                                   // store unchanged.
                                   await Store.GetInstance().UpdateUserInfoBaseAsync(
                                       currentAdmin,
                                       null,
                                       null,
                                       new List<UserInfoBaseDataKeys> { UserInfoBaseDataKeys.State },
                                       transactionName: transactionName,
                                       auditMessageCtx: auditMessageCtx);

                                   // get admin auth data (to check if exist)
                                   var auth = await Store.GetInstance().GetUserAuthInfoAsync(
                                                  currentAdmin,
                                                  null,
                                                  null,
                                                  transactionName: transactionName,
                                                  auditMessageCtx: auditMessageCtx);

                                   // There are two paths. If the request carries new admin
                                   // authentication, none may exist yet, and the new one is
                                   // created. If it carries none, authentication must already be
                                   // stored. Either way, the registration does not complete with
                                   // an admin that has no stored authentication.
                                   if (req.GetDomainAdminNewAuthInfoRaw() != null)
                                   {
                                       // A non-empty stored list means authentication was declared
                                       // earlier, so supplying another one is rejected as
                                       // BadInput.
                                       if (auth != null && auth.Count > 0)
                                           throw new DomainException(
                                               DomainExceptionType.BadInput,
                                               "Domain admin authentication is already declared.");

                                       // check update auth
                                       var newAuth = req.GetDomainAdminNewAuthInfo_CheckPermission(
                                           authUser,
                                           permissionType,
                                           permissionCtx);

                                       // Update tableKVData to specified auth type descendant (biz logic)
                                       newAuth.FillAuthDataFromKVData(req.GetDomainAdminNewAuthInfoRaw());

                                       // Some input checking
                                       newAuth.CheckInputsToNull(AuthInfoKeys.AuthTypeInfo);
                                       // AuthToken is checked with the variant that also deals
                                       // with empty strings, while AuthTypeInfo only gets the
                                       // plain null check.
                                       newAuth.CheckInputsToNullAnToStringEmpty(AuthInfoKeys.AuthToken);

                                       // The new authentication is created for the admin inside
                                       // the same transaction, so a later failure, such as the
                                       // link deletion, also rolls it back.
                                       await AuthProvider.GetInstance().CreateNewAuthAsync(
                                           newAuth,
                                           currentAdmin,
                                           transactionName,
                                           auditMessageCtx);
                                   }
                                   else
                                   {
                                       // Without stored authentication and without new data in the
                                       // request, the admin could not sign in, so the call is
                                       // refused.
                                       if (auth == null || auth.Count == 0)
                                           throw new DomainException(
                                               DomainExceptionType.BadInput,
                                               "Domain admin authentication is not declared yet.");
                                   }

                                   // Delete - logic
                                   await Store.GetInstance().DeleteRegistrationLinkAsync(req.Code, transactionName, auditMessageCtx);

                                   // The commit comes only after the registration link is deleted.
                                   // Domain activation, admin activation, auth creation and link
                                   // removal are therefore persisted together.
                                   Store.GetInstance().CommitTransaction(transactionName);
                               }catch{
                                   // Rolls back every write made under this transaction name. The
                                   // bare throw then rethrows the original exception with its
                                   // stack trace, so BaseResponseCreator sees the real error.
                                   Store.GetInstance().RollbackTransaction(transactionName);
                                   throw;
                               }

                               // --<<<<
                               // Response
                               return new RegisterDomain_phase2_Response();
                           });
        }
        
        /// <summary>
        /// Updates a domain's default limitations and/or authentication-type policies in one
        /// transaction. Either part may be left out, but not both.
        /// </summary>
        public async Task<SetDomainDefaultSettingResponse> SetDomainDefaultSettingAsync(
                SetDomainDefaultSettingRequest setDomainDefaultSettingRequest)
        {
            // Permission part
            var permissionCtx = PermissionDataKeys.PermissionContext.PermissionContext_9;

            // The input check rejects the request only when both raw parts are null. For example,
            // a request with just AuthTypePolicyInfo passes, and only the policy update runs
            // below.
            return await EngineExtensions.BaseResponseCreator(
                       setDomainDefaultSettingRequest,
                       permissionCtx,
                       async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                           {
                               //---->>>>>> Input checking

                               EngineExtensions.CheckInputValue(
                                   req,
                                   "AuthTypePolicyInfo or DomainLimitation",
                                   x => x.GetDomainLimitationRaw() == null
                                        && x.GetAuthTypePolicyInfoRaw() == null);

                               // Determine PermissionType
                               var permissionType = PermissionExtension.DeterminePermissionType(
                                   authUser,
                                   permissionCtx,
                                   null,
                                   req.Domain);

                               // Unlike phase 2, the permission type here comes from
                               // DeterminePermissionType, using the user, the context and
                               // req.Domain. It is recorded on the audit context before the
                               // permission-checking getters run.
                               auditMessageCtx.PermType = permissionType;
                               #region  -- check input and set permission

                               // The getter checks the caller's right to each limitation in
                               // req.Domain and returns them. Permission failures therefore
                               // surface before any transaction is opened.
                               var auths = req.GetDomainLimitation_CheckPermission(
                                   authUser,
                                   permissionType,
                                   permissionCtx,
                                   req.Domain);

                               // ToList materialises the sequence once. A null result stays null,
                               // so the update further down is skipped rather than given an empty
                               // call.
                               List<DomainLimitation> limits = auths == null ? null : auths.ToList();

                               var policyInfos = req.GetAuthTypePolicyInfo_CheckPermission(
                                   authUser,
                                   permissionType,
                                   permissionCtx,
                                   req.Domain);

                               List<AuthTypePolicyInfo> policies = policyInfos == null ? null : policyInfos.ToList();

                               #endregion


                               // A unique transaction name per call, built the same way as in
                               // phase 2.
                               string transactionName = "SetDomainDefaultSettingAsync_" + Guid.NewGuid();
                               Store.GetInstance().StartTransaction(transactionName, false);
                               try
                               {
                                   // Limitations are written only when at least one is present. An
                                   // empty list results in no store call.
                                   if (limits != null
                                       && limits.Count > 0)
                                   {
                                       await Store.GetInstance().UpdateDomainLimitationsAsync(
                                           limits,
                                           req.Domain,
                                           transactionName,
                                           auditMessageCtx);
                                   }

                                   // Policies follow the same rule. If both lists are empty, the
                                   // transaction is committed with no writes.
                                   if (policies != null
                                       && policies.Count > 0)
                                   {
                                       await Store.GetInstance().UpdateDomainAuthTypePolicyAsync(
                                           policies,
                                           req.Domain,
                                           transactionName,
                                           auditMessageCtx);
                                   }

                                   // Limitations and policies are committed together, so a failure
                                   // in the policy update also discards the limitation update.
                                   Store.GetInstance().CommitTransaction(transactionName);
                               }
                               catch
                               {
                                   // Rolls back whatever was written and rethrows the original
                                   // exception.
                                   Store.GetInstance().RollbackTransaction(transactionName);
                                   throw;
                               }


                               // --<<<<

                               // Response
                               return new SetDomainDefaultSettingResponse();
                           });
        }

        /// <summary>
        /// Replaces system-wide limitations. There is no domain argument, and no transaction is
        /// opened around the write.
        /// </summary>
        public async Task<SetSystemLimitsResponse> SetSystemLimitsAsync(SetSystemLimitsRequest setSystemLimitsRequest)
        {
            // Permission part
            var permissionCtx = PermissionDataKeys.PermissionContext.PermissionContext_68;

            return await EngineExtensions.BaseResponseCreator(
                       setSystemLimitsRequest,
                       permissionCtx,
                       async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                           {
                               //---->>>>>> Input checking
                               EngineExtensions.CheckInputValue(
                                   req,
                                   "SystemLimitation",
                                   x => x.GetSystemLimitationRaw() == null);

                               // The permission type is set directly to User instead of being
                               // determined. The .Value read in the next call depends on this
                               // assignment having just been made.
                               auditMessageCtx.PermType = PermissionDataKeys.PermissionTypes.User;
                               #region check input

                               // The caller's permission is checked for each system limitation
                               // before anything is written.
                               var auths = req.GetSystemLimitation_CheckPermission(
                                   authUser,
                                   auditMessageCtx.PermType.Value,
                                   permissionCtx);

                               // As elsewhere, null is kept as null so the write below is skipped.
                               // An empty list is skipped too.
                               List<SystemLimitation> limits = auths == null ? null : auths.ToList();

                               #endregion

                               // doing the work
                               if (limits != null && limits.Count > 0)
                               {
                                   // A null transaction name is passed, so this update is not
                                   // grouped with any other write.
                                   await Store.GetInstance().UpdateSystemLimitationsAsync(limits, transactionName: null, auditMessageCtx: auditMessageCtx);
                               }

                               // Response
                               return new SetSystemLimitsResponse();
                           });
        }

        /// <summary>
        /// Updates or deletes a single contact info record. It resolves the owning domain and then
        /// hands the record to UpdateContactAsync with the operation type.
        /// </summary>
        public async Task<SetContactInfoResponse> SetContactInfoAsync(SetContactInfoRequest setContactInfoRequest)
        {
            // Permission part
            var permissionCtx = PermissionDataKeys.PermissionContext.PermissionContext_22;

            return await EngineExtensions.BaseResponseCreator(
                       setContactInfoRequest,
                       permissionCtx,
                       async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                           {
                               //---->>>>>> Input checking
                               EngineExtensions.CheckInputValue(req.OperType, "operType", x => x != (uint)OperType.Update && x != (uint)OperType.Delete);

                               // This predicate can only be true for Delete, so a missing Guid is
                               // rejected only when deleting. Update requests may omit it.
                               EngineExtensions.CheckInputValue(req.OperType, "guid", x => (x == (uint)OperType.Delete && !req.Guid.HasValue));

                               // The raw contact info is passed with a null predicate. Its
                               // handling therefore rests entirely on CheckInputValue.
                               EngineExtensions.CheckInputValue(
                                   req.GetContactInfoRaw(),
                                   "contactInfo",
                                   null);

                               // An empty domain guid is rejected for both Update and Delete.
                               EngineExtensions.CheckInputValue(req.Domain, "domain", x => x == Guid.Empty);

                               // Determine PermissionType
                               var permissionType = PermissionExtension.DeterminePermissionType(
                                   authUser,
                                   permissionCtx,
                                   null,
                                   req.Domain,
                                   req.OperType);

                               // The operation type is passed into DeterminePermissionType, so
                               // update and delete requests can resolve to different permission
                               // types. The result is stored on the audit context.
                               auditMessageCtx.PermType = permissionType;

                               #region get domain, if in delete state then continue

                               // special case: operType delete, 
                               // so I need get domain from original data (we are not sending domain guid from client now)
                               Guid domain = Guid.Empty;
                               // For Delete, the domain used in the permission check comes from
                               // the stored record. For Update, it comes from the request.
                               if (req.OperType == (uint)OperType.Delete)
                               {
                                   // A minimal ContactInfo carrying only the Guid and the
                                   // request's domain is built to look up the stored original.
                                   var contInfoRequest = new ContactInfo { Guid = req.Guid };
                                   contInfoRequest.OwnerContext_Domain = req.Domain;

                                   var contactInfoOriginal =
                                       await StoreRules.GetContactInfoOriginal(contInfoRequest, null, auditMessageCtx);

                                   // Deleting a record that cannot be found is reported as
                                   // BadInput rather than being treated as a no-op.
                                   if (contactInfoOriginal == null)
                                   {
                                       throw new DomainException(
                                           DomainExceptionType.BadInput,
                                           "ContactInfo original not found");
                                   }

                                   // The stored record's own domain replaces the one from the
                                   // request for the permission check below.
                                   domain = contactInfoOriginal.OwnerContext_Domain;
                               }
                               else
                               {
                                   // For Update, the client-supplied domain is used as is.
                                   domain = req.Domain;
                               }

                               #endregion

                               // check input and set permission to contactinfo
                               var contactInfo = req.GetContactInfo_CheckPermission(
                                   authUser,
                                   permissionType,
                                   permissionCtx,
                                   domain);

                               // Only Update and Delete reach this point, because the first input
                               // check rejects every other OperType. For that reason the switch
                               // has no default branch.
                               switch (req.OperType)
                               {
                                   // update
                                   case (uint)OperType.Update:
                                       {
                                           // input checking: is all item to null?
                                           contactInfo.CheckInputsToNull(ContactInfo.ContactInfoKeys.MimeType);

                                           // input checking: is all item to null and switch to empty if needed
                                           contactInfo.CheckInputsToNullAnToStringEmpty(
                                               ContactInfo.ContactInfoKeys.Guid);

                                           // Each contact detail entry has its value and MIME type
                                           // checked the same way as the parent record's Guid.
                                           foreach (var contactInfoData in contactInfo.ContactDetail)
                                           {
                                               contactInfoData.CheckInputsToNullAnToStringEmpty(
                                                   ContactInfoData.ContactInfoDataKeys.ContactInfoDataValue,
                                                   ContactInfoData.ContactInfoDataKeys.MimeType);
                                           }

                                           // The record is wrapped in a one-item list. The
                                           // request's domain, the permission data, the operation
                                           // type and an empty string are passed along unchanged.
                                           await UpdateContactAsync(
                                               new List<ContactInfo> { contactInfo },
                                               req.Domain,
                                               authUser,
                                               permissionType,
                                               permissionCtx,
                                               req.OperType,
                                               String.Empty,
                                               auditMessageCtx);
                                           break;
                                       }
                                   // delete
                                   case (uint)OperType.Delete:
                                       {
                                           // The Guid from the request is written onto the
                                           // permission-checked object. The delete then targets
                                           // that record; Value is safe because the input check
                                           // above required a Guid for Delete.
                                           contactInfo.Guid = req.Guid.Value;

                                           // Delete goes through the same UpdateContactAsync call
                                           // as Update. Only req.OperType tells the two apart.
                                           await UpdateContactAsync(
                                               new List<ContactInfo> { contactInfo },
                                               req.Domain,
                                               authUser,
                                               permissionType,
                                               permissionCtx,
                                               req.OperType,
                                               String.Empty,
                                               auditMessageCtx);
                                           // Both branches end after their single awaited call,
                                           // and the handler then returns an empty response.
                                           break;
                                       }
                               }

                               // --<<<<
                               // Response
                               return new SetContactInfoResponse();
                           });
        }
    }
}

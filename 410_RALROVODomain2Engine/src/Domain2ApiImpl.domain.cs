/*
 * Handles a request to create or update a domain. The caller's input and permissions are checked
 * first, and then all store writes run inside one named transaction. A CreateUpdate request
 * inserts a new domain together with exactly one DOMAIN_ADMIN user, that user's authentication
 * entries, and optional contacts and addresses. An Update request changes the detail, contacts,
 * addresses, auth type policy and limitations of the domain named by the request Guid. The
 * transaction is committed only after the chosen branch finishes. Any exception rolls back every
 * write made so far and is then rethrown.
 */
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel.Extensions;
using RALROVO.Domain2.Shared.Exception;
using static RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.RemoteData;
using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Auth;
using static RALROVO.Domain2.Engine.Extensions.EngineExtensions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Engine.Extensions;
using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Shared.DebugDiagnostic;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Sets or updates Domain info
        /// </summary>
        /// <param name="setDomainRequest"></param>
        /// <returns></returns>
        public async Task<SetDomainResponse> SetDomainAsync(SetDomainRequest setDomainRequest, DebugDiagnostic debugDiagnostic)        {
            // The same permission context is passed to BaseResponseCreator, used to work out the
            // permission type, used for the domain info permission check, and forwarded to the
            // contact and address updates.
            var permissionCtx = PermissionContext.SetDomain;
            return await EngineExtensions.BaseResponseCreator(setDomainRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) => { 
                // Each predicate is written as the case to reject. The first rejects any operType
                // other than CreateUpdate or Update. The second rejects an Update that has no
                // Guid, so req.Guid.Value in the Update branch is reached only with a Guid
                // present.
                EngineExtensions.CheckInputValue(req.OperType, "operType", (x) => (x != (int)DB.OperType.CreateUpdate && x != (int)DB.OperType.Update));
                EngineExtensions.CheckInputValue(req.OperType, "guid", (x) => (x == (int)DB.OperType.Update && req.Guid == null));
                EngineExtensions.CheckInputValue(req.GetDomainInfoRaw(), "domainInfo");

                await req.CheckGetAppInfoAsync(null, auditMessageCtx);


                // No owner Guid is passed here, only the request Guid and operation type. The
                // result is saved in the audit context so that the audit entries written by the
                // later store calls carry it.
                var permissionType = authUser.DeterminePermissionType(permissionCtx, default(Guid?), req.Guid, req.OperType);
                auditMessageCtx.PermType  = permissionType;

                // The typed domain info is produced from the raw request and checked against the
                // caller's permission type in the same call.
                var domainInfo = req.GetDomainInfo_CheckPermission(authUser, permissionType, permissionCtx, req.Guid);
                
                // A fresh Guid in the name keeps the transactions of concurrent SetDomain calls
                // apart in the shared store instance. The same name must be passed to every store
                // and auth call below and to commit or rollback.
                var transactionName = "SetDomain_" + Guid.NewGuid().ToString();


                var store = RALROVO.Domain2.Store.Store.GetInstance();
                store.StartTransaction(transactionName);

                try
                {


#region processing request 
                    // Any operType other than the two handled cases falls to the default branch,
                    // which writes nothing, so only an empty transaction is committed.
                    switch (req.OperType)
                    {
                        case (int)DB.OperType.CreateUpdate:
                            {
                                //parse nested Admin non KVP data
                                if (domainInfo.AdminInfo?.FirstOrDefault()?.AuthInfo != null)
                                {
                                    //its insert mopde, there is no domain exists
                                    if (domainInfo.AdminInfo?.FirstOrDefault()?.AuthInfo.Count > 0)
                                    {
                                        // Authentication data is taken again from the raw
                                        // key-value request, from the first admin's entry. A typed
                                        // AuthInfo with no matching raw admin entry is rejected.
                                        var adminAuthInfo = req.GetDomainInfoRaw().GetFirstValueAsArrayOfKVP(DomainInfoFull.DomainInfoFullKeys.AdminInfo.ToString());
                                        if (adminAuthInfo?.Length > 0)
                                        {                                            
                                            // The admin's whole raw entry: its AuthInfo list holds the AuthData values
                                            // (its UserInfoBase part, handed before, holds none)
                                            EngineExtensions.FillAuthDataFromKVData(domainInfo.AdminInfo[0].AuthInfo, adminAuthInfo[0]); //that's only one admin in AdminInfo
                                        }
                                        else
                                        {
                                            // This is reached when the typed AuthInfo has entries
                                            // but no raw admin entry can be read to fill them.
                                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "System couldn't parse adminsInfo");
                                        }
                                    }
                                }

                                //CreateUpdate new Domain

                                if(domainInfo.DomainInfoDetail == null)
                                {
                                    // A create needs the domain detail. This check runs before any
                                    // insert, so nothing has been written yet when it throws.
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "DomainInfoDetail");
                                }
                                // The domain name must be neither null nor an empty string.
                                domainInfo.DomainInfoDetail.CheckInputsToNullAnToStringEmpty(DomainInfoDetail.DomainInfoDetailKeys.Name);

                                // One timestamp is taken and used for both the domain's ValidFrom
                                // and the admin's UserInfoDetail.ValidFrom, so the two records
                                // start at the same instant.
                                var utcNow = DateTime.UtcNow;
                                domainInfo.DomainInfoDetail.ValidFrom = utcNow;
                                domainInfo.DomainInfoDetail.State = DomainInfoDetail.DomainInfoDetailKeys_State.OPENED;
                                // The domain row is inserted first because its new Guid is needed
                                // later. The Guid is written back into the owner context and the
                                // detail. The detail is then attached to the admin's role, and the
                                // new Guid is passed to the contact and address updates.
                                var newDomainGuid = await store.InsertDomainAsync(domainInfo.DomainInfoDetail, transactionName, auditMessageCtx);
                                domainInfo.OwnerContext_Domain = newDomainGuid;
                                domainInfo.DomainInfoDetail.Guid = newDomainGuid;

                                //The following are required, they are not optional - Domain admin info
                                if (domainInfo.AdminInfo != null && domainInfo.AdminInfo.Count > 0)
                                {
                                    // Exactly one admin is accepted. With zero admins the request
                                    // fails with "Can't create domain without domain admin"; with
                                    // two, it fails with "Can't create more than one domain
                                    // admin". Both failures happen after the domain insert, so the
                                    // rollback removes that row.
                                    if (domainInfo.AdminInfo.Count == 1)
                                    {
                                        domainInfo.AdminInfo[0].CheckInputsToNull(UserInfoFull.UserInfoFullKeys.UserInfoBase, UserInfoFull.UserInfoFullKeys.AuthInfo);
                                        // Admin permissions cannot be set while creating a domain.
                                        // A non-empty PermissionInfo_Diff sends the request to the
                                        // "Can't set admins permissions here" error.
                                        if (domainInfo.AdminInfo[0].UserInfoBase.PermissionInfo_Diff == null || domainInfo.AdminInfo[0].UserInfoBase.PermissionInfo_Diff.Count == 0)
                                        {
                                            // DomainInfoRole and UserInfoBaseData must be present
                                            // before their fields are read below. A missing one
                                            // would otherwise fail with a null reference instead
                                            // of an input error.
                                            domainInfo.AdminInfo[0].UserInfoBase.CheckInputsToNull(
                                                UserInfoBase.UserInfoBaseKeys.DomainInfoRole,
                                                UserInfoBase.UserInfoBaseKeys.UserInfoBaseData);

                                            domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.CheckInputsToNullAnToStringEmpty(
                                                UserInfoBaseData.UserInfoBaseDataKeys.Login);
                                            domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.CheckInputsToNullAnToStringEmpty(
                                                DomainInfoRole.DomainInfoRoleKeys.Role);

                                            // This links the admin's role to the detail that now
                                            // holds the new domain Guid, so the user insert is
                                            // tied to the domain just created.
                                            domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.DomainInfo = domainInfo.DomainInfoDetail;

                                            /*user roles check*/

                                            if (domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN)
                                            {
                                                throw new DomainException(DomainExceptionType.INPUT_ERROR, "UserRole has to be DOMAIN_ADMIN");
                                            }


                                            /*user temporary check*/

                                            if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary == true)
                                            {
                                                throw new DomainException(DomainExceptionType.INPUT_ERROR, "User cann't be temporary");
                                            }
                                            if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary == null)
                                            {
                                                domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary = false; //default is no
                                            }
                                            if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.State == null)
                                            {
                                                domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.OK; //default is yes
                                            }

                                            // An empty UserInfoDetail is created when none is
                                            // sent, so the ValidFrom assignment below always has
                                            // an object to set.
                                            if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail == null)
                                            {
                                                domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail = new UserInfoDetail();
                                            }

                                            domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail.ValidFrom = utcNow;
                                            // The user is inserted before any authentication entry
                                            // because each CreateNewAuthAsync call receives this
                                            // UserInfoBase.
                                            await store.InsertUserAsync(domainInfo.AdminInfo[0].UserInfoBase, transactionName, auditMessageCtx);

                                            //adding authentication

                                            if (domainInfo.AdminInfo[0].AuthInfo != null && domainInfo.AdminInfo[0].AuthInfo.Count > 0)
                                            {
                                                foreach (var authInfo in domainInfo.AdminInfo[0].AuthInfo)
                                                {
                                                    await AuthProvider.GetInstance().CreateNewAuthAsync(authInfo, domainInfo.AdminInfo[0].UserInfoBase, transactionName, auditMessageCtx);
                                                }
                                            }
                                            else
                                            {
                                                // By this point the domain and the user have already
                                                // been inserted. Throwing here makes the catch block
                                                // roll back both, so a domain never remains without
                                                // an authenticated admin.
                                                throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't create domain admin without authentication");
                                            }

                                            //domain contacts
                                            if (domainInfo.ContactInfo != null)
                                            {
                                                // The operation type is passed as uint, and the new
                                                // domain Guid is used as the owner of the contacts.
                                                await UpdateContactAsync(domainInfo.ContactInfo, newDomainGuid, authUser, permissionType, permissionCtx, (uint)req.OperType, transactionName, auditMessageCtx);
                                            }
                                            if (domainInfo.AddressInfo != null)
                                            {
                                                await UpdateAddressAsync(domainInfo.AddressInfo, newDomainGuid, authUser, permissionType, permissionCtx, (uint)req.OperType, transactionName, auditMessageCtx);
                                            }
                                        }
                                        else
                                        {
                                            throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't set admins permissions here");
                                        }
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't create more than one domain admin");
                                    }
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't create domain without domain admin");
                                }



                                // These checks run only after all inserts. A create that carries a
                                // password policy or a limitation is still rolled back completely.
                                if (domainInfo.AuthTypePolicyInfo != null && domainInfo.AuthTypePolicyInfo.Count > 0)
                                {
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't update password policy here");
                                }
                                if (domainInfo.DomainLimitation_Limit != null)
                                {
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Can't update domain limitation here");
                                }


                            }
                            break;
                        case (int)DB.OperType.Update:
                            {
                                if (domainInfo.DomainInfoDetail != null)
                                {
                                    // The request Guid replaces any Guid in the body, so the
                                    // detail update always targets the domain named by the
                                    // request.
                                    domainInfo.DomainInfoDetail.Guid = req.Guid;
                                    // Only the keys returned by GetKeysToUpdateByNullValueNoGuid
                                    // are written. The Guid is excluded from these keys because it
                                    // serves as the target.
                                    await store.UpdateDomainInfoDetailAsync(domainInfo.DomainInfoDetail, domainInfo.DomainInfoDetail.GetKeysToUpdateByNullValueNoGuid<DomainInfoDetail, DomainInfoDetail.DomainInfoDetailKeys>(), transactionName, auditMessageCtx);
                                }
                                // Admin changes are refused here. Any detail update already made
                                // in this call is undone by the rollback.
                                if (domainInfo.AdminInfo != null && domainInfo.AdminInfo.Count > 0)
                                {
                                    //to update admin user, we have to show username in uri 
                                    throw new DomainException(DomainExceptionType.INPUT_ERROR, "Please use SetUser method for manipulating with users");
                                }
                                if (domainInfo.ContactInfo != null)
                                {
                                    // Contacts and addresses are updated under the existing domain
                                    // Guid taken from the request rather than a new one.
                                    await UpdateContactAsync(domainInfo.ContactInfo, req.Guid.Value, authUser, permissionType, permissionCtx, (uint)req.OperType, transactionName, auditMessageCtx);
                                }
                                if (domainInfo.AddressInfo != null)
                                {
                                    await UpdateAddressAsync(domainInfo.AddressInfo, req.Guid.Value, authUser, permissionType, permissionCtx, (uint)req.OperType, transactionName, auditMessageCtx);
                                }
                                // An empty policy list is treated as nothing to update, the same
                                // as a null list.
                                if (domainInfo.AuthTypePolicyInfo != null && domainInfo.AuthTypePolicyInfo.Count > 0)
                                {
                                    await store.UpdateDomainAuthTypePolicyAsync(domainInfo.AuthTypePolicyInfo, req.Guid.Value, transactionName, auditMessageCtx, false);
                                }
                                if (domainInfo.DomainLimitation_Limit != null)
                                {
                                    await store.UpdateDomainLimitationsAsync(domainInfo.DomainLimitation_Limit, req.Guid.Value, transactionName, auditMessageCtx, false);
                                }
                            }
                            break;
                        default:
                            break;
                    }
#endregion
                    
                    // The commit is reached only if every step in the chosen branch completed
                    // without an exception.
                    store.CommitTransaction(transactionName);
                }
#region Exception handling
                catch
                {
                    // The rollback runs for any exception, including input errors thrown after
                    // writes. The bare throw then rethrows the original exception.
                    store.RollbackTransaction(transactionName);
                    throw;
                }
#endregion
                // The response carries no data; in particular, the Guid of a newly created domain
                // is not returned in it.
                return new SetDomainResponse();
            });

        }
    }
}

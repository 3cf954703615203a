/*
 * Creates or updates a domain, with its single domain administrator, through two entry points that
 * share the same validation and insert sequence. SetDomainAsync handles CREATE and UPDATE
 * requests, and RegisterDomain_phase1_Async handles registration, which always creates. Each call
 * checks the raw input and app info, works out a permission type, and reads the typed
 * DomainInfoFull. It then opens a named store transaction and performs its inserts and updates
 * inside it. Every store, auth, contact and address call receives the same transaction name and
 * audit context, so a failure at any step rolls back all earlier writes.
 */
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.RemoteData;
using System.ServiceModel;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Engine.Exceptions;
using RALROVO.Domain2.Store.Exceptions;
using RALROVO.Domain2.Shared.DataModel.Extensions;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        /// <summary>
        /// Returns an empty SetDomainResponse on success; all real work happens inside the lambda
        /// given to BaseResponseCreator. That lambda receives the request, the authenticated user
        /// and the audit context, and its return value becomes the method's result.
        /// </summary>
        public async Task<SetDomainResponse> SetDomainAsync(SetDomainRequest setDomainRequest)
        {
            PermissionContext permissionCtx = PermissionContext.DOMAIN_SET_DOMAIN;
            return await setDomainRequest.BaseResponseCreator(permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                //Check req
                req.OperType.CheckInputValue("operType", x => x != OperTypes.CREATE && x != OperTypes.UPDATE);
                // UPDATE needs the target domain's Guid, because every UPDATE branch below
                // dereferences req.Guid.Value. CREATE with no Guid passes this check.
                req.OperType.CheckInputValue("guid", x => x == OperTypes.UPDATE && !req.Guid.HasValue);

                req.GetDomainInfoRaw().CheckInputValue("domainInfo");
                // Both input checks run before the permission type is computed and before any
                // transaction exists, so a rejection here leaves nothing to roll back.
                await req.CheckGetAppInfoAsync(null, auditMessageCtx);

                // The permission type depends on both the target Guid and the operation, so the
                // same user may get different types for CREATE and for UPDATE of a given domain.
                PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, req.Guid, req.OperType);
                // Storing the type on the audit context lets every later call that receives
                // auditMessageCtx record it.
                auditMessageCtx.PermType = permissionType;

                DomainInfoFull domainInfo = req.GetDomainInfo_CheckPermission(authUser, permissionType, permissionCtx, req.Guid);

                // A fresh Guid suffix gives each call its own transaction name, so concurrent
                // SetDomain calls never share or commit each other's transaction.
                String transactionName = "SetDomain_" + Guid.NewGuid().ToString();

                Store.Store.GetInstance().StartTransaction(transactionName, false);

                // Everything after StartTransaction sits inside this try, so any exception,
                // including the BAD_INPUT checks thrown after inserts, reaches the rollback below.
                try
                {
                    // OperType was limited to CREATE or UPDATE above, so one of these two cases
                    // always runs.
                    switch (req.OperType)
                    {
                        case OperTypes.CREATE:
                            {
                                // Only the first admin is examined here. When it already carries a
                                // non-empty AuthInfo list, that list is refilled from the raw
                                // key-value request data rather than kept as parsed.
                                List<UserInfoFull> admins = domainInfo.AdminInfo;
                                List<AuthInfo> existingGSEIDByClient = admins?.FirstOrDefault()?.AuthInfo;
                                if (existingGSEIDByClient != null && domainInfo.AdminInfo?.FirstOrDefault()?.AuthInfo.Count > 0)
                                {
                                    var adminsInfo = req.GetDomainInfoRaw().GetFirstValueAsArrayOfKVP(DomainInfoFull.DomainInfoFullKeys.AdminInfo.ToString());
                                    // A missing or empty admin array in the raw data is treated as
                                    // unparseable input, even though the typed object had admins.
                                    if (adminsInfo != null && adminsInfo.Length > 0)
                                    {
                                        // Only element 0 of the raw admin array is used, matching
                                        // the single-admin rule enforced further down.
                                        domainInfo.AdminInfo[0].AuthInfo.FillAuthDataFromKVData(
                                            adminsInfo[0].GetFirstValueAsKVP(UserInfoFull.UserInfoFullKeys.AUTH_INFO.ToString()));
                                    } else
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "System couldn't parse adminsInfo");
                                    }
                                }
                                // CREATE requires DomainInfoDetail; without it the request fails
                                // at the final else with the message "DomainInfoDetail".
                                if (domainInfo.DomainInfoDetail != null)
                                {
                                    //Check if params are empty
                                    domainInfo.DomainInfoDetail.CheckInputsToNullAnToStringEmpty(DomainInfoDetail.DomainInfoDetailKeys.GUID);

                                    // One timestamp is shared by the domain's ValidFrom and the
                                    // admin's UserInfoDetail.ValidFrom, so both records carry the
                                    // identical instant.
                                    DateTime now = DateTime.UtcNow;
                                    domainInfo.DomainInfoDetail.ValidFrom = now;
                                    // On CREATE the state is forced to CREATED whatever the client
                                    // sent. Registration below keeps ACTIVE instead.
                                    domainInfo.DomainInfoDetail.State = DomainInfoDetail.DomainInfoDetailKeys_State.CREATED;

                                    // The domain row must be inserted first, because its generated
                                    // Guid is needed by the admin, contact and address writes that
                                    // follow.
                                    Guid newDomainGuid = await Store.Store.GetInstance().InsertDomainAsync(domainInfo.DomainInfoDetail, transactionName, auditMessageCtx);

                                    // The new Guid is written back into the same DomainInfoDetail
                                    // object that the admin's role is linked to below, so the user
                                    // insert sees the domain's new identity.
                                    domainInfo.OwnerContext_Domain = newDomainGuid;
                                    domainInfo.DomainInfoDetail.Guid = newDomainGuid;


                                    // Exactly one admin is required. Zero admins throw "Can't
                                    // create domain without domain admin", and two or more throw
                                    // "Can't create more than one domain admin".
                                    if (domainInfo.AdminInfo != null && domainInfo.AdminInfo.Count > 0)
                                    {
                                        if (domainInfo.AdminInfo.Count == 1)
                                        {
                                            // The admin must provide both its base user info and
                                            // its auth info before any of its fields are read.
                                            domainInfo.AdminInfo[0].CheckInputsToNull(UserInfoFull.UserInfoFullKeys.USER_INFO_BASE, UserInfoFull.UserInfoFullKeys.AUTH_INFO);

                                            // An admin that arrives with a non-empty
                                            // PermissionInfo_Diff is rejected. Creation accepts
                                            // the admin only with no permission differences.
                                            if (domainInfo.AdminInfo[0].UserInfoBase.PermissionInfo_Diff == null ||
                                               domainInfo.AdminInfo[0].UserInfoBase.PermissionInfo_Diff.Count == 0)
                                            {
                                                // These three checks guard the dereferences that
                                                // follow: permissions and base data must exist, the
                                                // password must be non-empty and the role must be
                                                // set.
                                                domainInfo.AdminInfo[0].UserInfoBase.CheckInputsToNull(UserInfoBase.UserInfoBaseKeys.PERMISSIONS, UserInfoBase.UserInfoBaseKeys.USER_INFO_BASE_DATA);
                                                domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.CheckInputsToNullAnToStringEmpty<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>(UserInfoBaseData.UserInfoBaseDataKeys.PASSWORD);
                                                domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.CheckInputsToNullAnToStringEmpty(DomainInfoRole.DomainInfoRoleKeys.ROLE);
                                                // Binding the role to the freshly inserted
                                                // DomainInfoDetail ties the admin to the new domain.
                                                domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.DomainInfo = domainInfo.DomainInfoDetail;
                                                if (domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN)
                                                {
                                                    throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "UserRole has to be DOMAIN_ADMIN");
                                                }

                                                // IsTemporary is a nullable flag: true is rejected,
                                                // null is defaulted to false below, and an explicit
                                                // false is kept.
                                                if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary == true)
                                                {
                                                    throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "User cann't be temporary");
                                                }

                                                if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary == null)
                                                {
                                                    domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary = false;
                                                }

                                                // A client-supplied user state is kept; only a
                                                // missing one becomes CREATED.
                                                if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.State == null)
                                                {
                                                    domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.CREATED;
                                                }

                                                // A detail object is created when absent so that
                                                // ValidFrom can always be stamped.
                                                if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail == null)
                                                {
                                                    domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail = new UserInfoDetail();
                                                }

                                                domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail.ValidFrom = now;

                                                // The user is inserted before its auth records,
                                                // because CreateNewAuthAsync is given this
                                                // UserInfoBase.
                                                await Store.Store.GetInstance().InsertUserAsync(domainInfo.AdminInfo[0].UserInfoBase, transactionName, auditMessageCtx);

                                                // If no AuthInfo is present, the user row already
                                                // exists, but the throw below sends control to the
                                                // catch, which rolls it back with the domain.
                                                if (domainInfo.AdminInfo[0].AuthInfo != null && domainInfo.AdminInfo[0].AuthInfo.Count > 0)
                                                {
                                                    //Authentication of admin is the must
                                                    foreach (AuthInfo authInfo in domainInfo.AdminInfo[0].AuthInfo)
                                                    {
                                                        // One auth record is created per AuthInfo entry, in
                                                        // list order, all inside the same transaction.
                                                        await AuthProvider.GetInstance().CreateNewAuthAsync(authInfo, domainInfo.AdminInfo[0].UserInfoBase, transactionName, auditMessageCtx);
                                                    }
                                                }
                                                else
                                                {
                                                    throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't create domain admin without authentication");
                                                }

                                                if (domainInfo.ContactInfo != null)
                                                {
                                                    // Contact and address are optional and are written
                                                    // against the new domain Guid. They receive the
                                                    // request's OperType, which is CREATE on this path.
                                                    await this.UpdateContactAsync(domainInfo.ContactInfo, newDomainGuid, authUser, permissionType, permissionCtx, req.OperType.Value, transactionName, auditMessageCtx);
                                                }

                                                if (domainInfo.AddressInfo != null)
                                                {
                                                    await this.UpdateAddressAsync(domainInfo.AddressInfo, newDomainGuid, authUser, permissionType, permissionCtx, req.OperType.Value, transactionName, auditMessageCtx);
                                                }
                                            }
                                            else
                                            {
                                                throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't set admins permissions here");
                                            }
                                        }
                                        else
                                        {
                                            throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't create more than one domain admin");
                                        }
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't create domain without domain admin");
                                    }

                                    // These two checks run only after all inserts have succeeded.
                                    // For example, a valid domain with one admin plus one
                                    // AuthTypePolicyInfo entry is inserted and then rolled back by
                                    // this throw.
                                    if (domainInfo.AuthTypePolicyInfo != null && domainInfo.AuthTypePolicyInfo.Count > 0)
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't update password policy here");
                                    }

                                    if (domainInfo.DomainLimitation_Limit != null)
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't update domain limitation here");
                                    }
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "DomainInfoDetail");
                                }
                                break;
                            }
                        case OperTypes.UPDATE:
                            {
                                if (domainInfo.DomainInfoDetail != null)
                                {
                                    // The Guid from the request overrides any Guid in the body, so
                                    // the detail update always targets the domain named by
                                    // req.Guid.
                                    domainInfo.DomainInfoDetail.Guid = req.Guid;
                                    // The detail object itself supplies the list of keys to
                                    // update, so only the fields chosen by
                                    // GetKeysToUpdateByNullValueNoGuid are written.
                                    await Store.Store.GetInstance().UpdateDomainInfoDetailAsync(domainInfo.DomainInfoDetail, domainInfo.DomainInfoDetail.GetKeysToUpdateByNullValueNoGuid(), transactionName, auditMessageCtx);
                                }

                                // Admins are refused on UPDATE. Because the detail update above
                                // has already run, this throw relies on the rollback to undo it.
                                if (domainInfo.AdminInfo != null && domainInfo.AdminInfo.Count > 0)
                                {
                                    throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Please use SetUser method for manipulating with users");
                                }

                                if (domainInfo.ContactInfo != null)
                                {
                                    // req.Guid.Value cannot throw here, since the "guid" check
                                    // rejects UPDATE without a Guid.
                                    await UpdateContactAsync(domainInfo.ContactInfo, req.Guid.Value, authUser, permissionType, permissionCtx, req.OperType.Value, transactionName, auditMessageCtx);
                                }

                                if (domainInfo.AddressInfo != null)
                                {
                                    await UpdateAddressAsync(domainInfo.AddressInfo, req.Guid.Value, authUser, permissionType, permissionCtx, req.OperType.Value, transactionName, auditMessageCtx);
                                }
                                // Auth type policies and limitations may only be changed on
                                // UPDATE; the CREATE path rejects both.
                                if (domainInfo.AuthTypePolicyInfo != null && domainInfo.AuthTypePolicyInfo.Count > 0)
                                {
                                    await Store.Store.GetInstance().UpdateDomainAuthTypePolicyAsync(domainInfo.AuthTypePolicyInfo, req.Guid.Value, transactionName, auditMessageCtx);
                                }

                                if (domainInfo.DomainLimitation_Limit != null)
                                {
                                    await Store.Store.GetInstance().UpdateDomainLimitationsAsync(domainInfo.DomainLimitation_Limit, req.Guid.Value, transactionName, auditMessageCtx);
                                }

                                break;
                            }
                    }
                    // The commit is reached only if the selected case finished without throwing.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                }
                catch
                {
                    // The rollback runs for any exception, and the bare throw rethrows the
                    // original exception with its stack unchanged.
                    Store.Store.GetInstance().RollbackTransaction(transactionName);
                    throw;
                }

                // The response carries no data; success is signalled by returning without an
                // exception.
                return new SetDomainResponse();
            });
        }

        /// <summary>
        /// Registers a new domain with one admin. It mirrors the CREATE branch of SetDomainAsync
        /// but takes no OperType or Guid, keeps a requested ACTIVE state, and turns database
        /// permission failures into a registration-specific error.
        /// </summary>
        public async Task<RegisterDomain_phase1_Response> RegisterDomain_phase1_Async(RegisterDomain_phase1_Request setDomainRequest)
        {
            PermissionContext permissionCtx = PermissionContext.DOMAIN_REGISTER_DOMAIN;
            return await setDomainRequest.BaseResponseCreator(permissionCtx, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
            {
                // The name stays null until the transaction has actually started, so the catch
                // rolls back only a transaction that exists. A failure in the input or permission
                // checks therefore skips the rollback.
                String startedTransaction = null;
                try
                {
                    req.GetDomainInfoRaw().CheckInputValue("domainInfo");
                    await req.CheckGetAppInfoAsync(null, auditMessageCtx);

                    // Unlike SetDomainAsync, the permission type is computed without a Guid or
                    // operation type.
                    PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx);
                    auditMessageCtx.PermType = permissionType;

                    DomainInfoFull domainInfo = req.GetDomainInfo_CheckPermission(authUser, permissionType, permissionCtx);

                    String transactionName = "RegisterDomain_phase1_Async_" + Guid.NewGuid().ToString();

                    // The second argument here is true, whereas SetDomainAsync passes false.
                    Store.Store.GetInstance().StartTransaction(transactionName, true);
                    // The name is recorded only after StartTransaction returns, so a failure
                    // inside StartTransaction itself leads to no rollback.
                    startedTransaction = transactionName;

                    if (domainInfo.DomainInfoDetail != null)
                    {
                        //Check if params are empty
                        domainInfo.DomainInfoDetail.CheckInputsToNullAnToStringEmpty(DomainInfoDetail.DomainInfoDetailKeys.GUID);

                        DateTime now = DateTime.UtcNow;
                        domainInfo.DomainInfoDetail.ValidFrom = now;
                        // Only ACTIVE survives from the request; any other value, including null,
                        // becomes CREATED. For example, a request state of ACTIVE stays ACTIVE,
                        // and a null state becomes CREATED.
                        domainInfo.DomainInfoDetail.State =
                            (domainInfo.DomainInfoDetail.State == DomainInfoDetail.DomainInfoDetailKeys_State.ACTIVE
                                ? DomainInfoDetail.DomainInfoDetailKeys_State.ACTIVE : DomainInfoDetail.DomainInfoDetailKeys_State.CREATED);

                        // As in CREATE, the domain is inserted first so that its generated Guid
                        // can be used by the admin, contact and address writes.
                        Guid newDomainGuid = await Store.Store.GetInstance().InsertDomainAsync(domainInfo.DomainInfoDetail, transactionName, auditMessageCtx);

                        domainInfo.OwnerContext_Domain = newDomainGuid;
                        domainInfo.DomainInfoDetail.Guid = newDomainGuid;

                        // The same single-admin rule applies: zero admins or more than one are
                        // rejected before any user is inserted.
                        if (domainInfo.AdminInfo != null && domainInfo.AdminInfo.Count > 0)
                        {
                            if (domainInfo.AdminInfo.Count == 1)
                            {
                                domainInfo.AdminInfo[0].CheckInputsToNull(UserInfoFull.UserInfoFullKeys.USER_INFO_BASE, UserInfoFull.UserInfoFullKeys.AUTH_INFO);

                                if (domainInfo.AdminInfo[0].UserInfoBase.PermissionInfo_Diff == null ||
                                   domainInfo.AdminInfo[0].UserInfoBase.PermissionInfo_Diff.Count == 0)
                                {
                                    domainInfo.AdminInfo[0].UserInfoBase.CheckInputsToNull(UserInfoBase.UserInfoBaseKeys.PERMISSIONS, UserInfoBase.UserInfoBaseKeys.USER_INFO_BASE_DATA);
                                    domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.CheckInputsToNullAnToStringEmpty<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>(UserInfoBaseData.UserInfoBaseDataKeys.PASSWORD);
                                    domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.CheckInputsToNullAnToStringEmpty(DomainInfoRole.DomainInfoRoleKeys.ROLE);
                                    // Linking the role to the detail object that now carries the
                                    // new Guid makes the admin belong to the domain being
                                    // registered.
                                    domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.DomainInfo = domainInfo.DomainInfoDetail;
                                    if (domainInfo.AdminInfo[0].UserInfoBase.DomainInfoRole.Role != DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_ADMIN)
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "UserRole has to be DOMAIN_ADMIN");
                                    }

                                    if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary == true)
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "User cann't be temporary");
                                    }

                                    if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary == null)
                                    {
                                        domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.IsTemporary = false;
                                    }

                                    if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.State == null)
                                    {
                                        domainInfo.AdminInfo[0].UserInfoBase.UserInfoBaseData.State = UserInfoBaseData.UserInfoBaseDataKeys_State.CREATED;
                                    }

                                    if (domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail == null)
                                    {
                                        domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail = new UserInfoDetail();
                                    }

                                    domainInfo.AdminInfo[0].UserInfoBase.UserInfoDetail.ValidFrom = now;

                                    // The user insert precedes the auth record creation, which is
                                    // given this same UserInfoBase.
                                    await Store.Store.GetInstance().InsertUserAsync(domainInfo.AdminInfo[0].UserInfoBase, transactionName, auditMessageCtx);

                                    // At least one AuthInfo entry is required; otherwise the throw
                                    // rolls back the domain and user inserted above.
                                    if (domainInfo.AdminInfo[0].AuthInfo != null && domainInfo.AdminInfo[0].AuthInfo.Count > 0)
                                    {
                                        //Authentication of admin is the must
                                        foreach (AuthInfo authInfo in domainInfo.AdminInfo[0].AuthInfo)
                                        {
                                            await AuthProvider.GetInstance().CreateNewAuthAsync(authInfo, domainInfo.AdminInfo[0].UserInfoBase, transactionName, auditMessageCtx);
                                        }
                                    }
                                    else
                                    {
                                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't create domain admin without authentication");
                                    }

                                    if (domainInfo.ContactInfo != null)
                                    {
                                        // OperTypes.CREATE is passed explicitly, because this
                                        // request type has no OperType of its own.
                                        await this.UpdateContactAsync(domainInfo.ContactInfo, newDomainGuid, authUser, permissionType, permissionCtx, OperTypes.CREATE, transactionName, auditMessageCtx);
                                    }

                                    if (domainInfo.AddressInfo != null)
                                    {
                                        await this.UpdateAddressAsync(domainInfo.AddressInfo, newDomainGuid, authUser, permissionType, permissionCtx, OperTypes.CREATE, transactionName, auditMessageCtx);
                                    }
                                }
                                else
                                {
                                    throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't set admins permissions here");
                                }
                            }
                            else
                            {
                                throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't create more than one domain admin");
                            }
                        }
                        else
                        {
                            throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't create domain without domain admin");
                        }

                        // As with CREATE, password policy and limitations are refused only after
                        // all inserts have run, so a rejection here depends on the rollback.
                        if (domainInfo.AuthTypePolicyInfo != null && domainInfo.AuthTypePolicyInfo.Count > 0)
                        {
                            throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't update password policy here");
                        }

                        if (domainInfo.DomainLimitation_Limit != null)
                        {
                            throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "Can't update domain limitation here");
                        }
                    }
                    else
                    {
                        throw new DomainException(DomainExceptionType.BAD_INPUT_ERROR, "DomainInfoDetail");
                    }


                    // The catch below rolls back the transaction if any step between
                    // StartTransaction and this commit fails.
                    Store.Store.GetInstance().CommitTransaction(transactionName);
                } catch (Exception ex)
                {
                    // Every exception thrown after StartTransaction rolls back all inserts made
                    // under this name.
                    if (startedTransaction != null)
                    {
                        Store.Store.GetInstance().RollbackTransaction(startedTransaction);
                    }
                    // Database exceptions go to StoreExceptionHelper together with a mapper, and
                    // any other exception is rethrown unchanged.
                    if (ex is PostgreSQLException)
                    {
                        StoreExceptionHelper.ThrowSopecificPermissionException<DomainException>(ex, null,
                            (x) => {
                                // When the permission type in question includes
                                // ALLOW_REGISTER_DOMAIN, the error becomes
                                // DOMAIN_REGISTRATION_NOT_ALLOWED; for any other permission type
                                // the mapper returns null.
                                if (x.HasFlag(PermissionTypes.ALLOW_REGISTER_DOMAIN))
                                {
                                    return new DomainException(DomainExceptionType.DOMAIN_REGISTRATION_NOT_ALLOWED, "AuthProvider Domain doesn't allow domain registration");
                                }

                                return null;
                            });
                    } else
                    {
                        // The bare throw keeps the original exception and stack trace for
                        // non-database failures.
                        throw;
                    }
                }

                // The empty response is returned after the commit; all the created data stays in
                // the store.
                return new RegisterDomain_phase1_Response();
            });
        }
    }
}

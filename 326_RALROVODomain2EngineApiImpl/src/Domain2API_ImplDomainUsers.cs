/*
 * Removes one or more users from a domain they belong to by an external role, all inside one named
 * store transaction that is committed only after every user is processed. The request is validated
 * first. The target domain is then loaded, and its owner domain fixes the permission type. For
 * each user, the record is found by guid or by fully qualified name, and the role the user holds
 * in the target domain is located. Access is checked before the removal is stored and the user's
 * last update is recorded. Any exception rolls back every removal made so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Store;

using System.ServiceModel;
using System.ServiceModel.Web;

using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Engine.ApiImpl
{
    public partial class Domain2API_Impl : I_DS_API
    {
        public async System.Threading.Tasks.Task<RemoveUserFromDomainResponse> RemoveUserFromDomainAsync(RemoveUserFromDomainRequest RemoveUserFromDomainRequest)
        {
            // These flags go both to the base wrapper and, below, to the per-user IsPermitted
            // check on the role being removed.
            PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.Domain | PermissionDataKeys.PermissionContext.ExternalUsers | PermissionDataKeys.PermissionContext.Delete;
            return await EngineExtensions.BaseResponseCreator(RemoveUserFromDomainRequest, permissionCtx, 
                async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
                {
                    #region Check input values
                    // Rejects a null or empty list and any entry that is null or has neither a
                    // User guid nor a fully qualified name, so each entry gives the lookup below
                    // at least one key.
                    EngineExtensions.CheckInputValue(req.Users, "User/UserFullyQualifiedName", 
                        x => { return x == null || x.Length == 0 || x.Any(y => y == null || (y.User == null && String.IsNullOrEmpty(y.UserFullyQualifiedName))); });
                    EngineExtensions.CheckInputValue(req.Domain, "Domain",
                        x => { return x == Guid.Empty; });
                    #endregion

                    // The GUID suffix makes the transaction name unique per call, and the same
                    // name is passed to every store read and write below so they all run in this
                    // transaction.
                    string transactionName = "RemoveUserFromDomain_" + Guid.NewGuid().ToString();
                    Store.Store.GetInstance().StartTransaction(transactionName);

                    try
                    {
                        // Get domain
                        List<DomainInfoDetail> param =
                            await Store.Store.GetInstance().GetDomainInfoDetailAsync(req.Domain, null, null, null, null, transactionName, auditMessageCtx);
                        // Only the first detail row is used; its owner domain decides the
                        // permission type and becomes the owner of the object checked for access
                        // below.
                        DomainInfoDetail parentDomain = param[0];

                        // Determine type
                        PermissionDataKeys.PermissionTypes permissionType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx, null, parentDomain.OwnerContext_Domain);
                        auditMessageCtx.PermType = permissionType;

                        foreach (var userDomainRole in req.Users)
                        {
                            #region Get user that will be removed from domain
                            UserInfoBase user = null;

                            // A User guid takes precedence; the fully qualified name is used only
                            // when the guid is absent.
                            if (userDomainRole.User != null)
                            {
                                var param1 = 
                                    await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userDomainRole.User, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
                                user = param1[0];
                            }
                            else if (userDomainRole.User == null && !String.IsNullOrEmpty(userDomainRole.UserFullyQualifiedName))
                            {
                                user = await this.GetUserByFullyQualifiedName(userDomainRole.UserFullyQualifiedName, transactionName, auditMessageCtx);
                            }
                            #endregion

                            if (user == null) throw new DomainException(Shared.Exception.DomainExceptionType.ObjectNotFound,
                                "User not found in request: " + (userDomainRole.User?.ToString() ?? userDomainRole.UserFullyQualifiedName));

                            // A user cannot be removed this way from their own native domain; this
                            // case is reported with the ObjectNotFound exception type.
                            if (user.OwnerContext_Domain == req.Domain) throw new DomainException(Shared.Exception.DomainExceptionType.ObjectNotFound,
                                $"Can not remove role from users native domain");

                            // The primary role is used when it already belongs to the target
                            // domain; otherwise the user's external domain roles are searched for
                            // one owned by req.Domain, and finding none means there is no role to
                            // remove.
                            DomainInfoRole DomainInfoRole = user.DomainInfoRole;
                            if (DomainInfoRole.OwnerContext_Domain != req.Domain)
                            {
                                DomainInfoRole = 
                                    (await Store.Store.GetInstance().GetUserExternalDomainsAsync(user.Guid.Value, transactionName, auditMessageCtx))
                                    .FirstOrDefault(x => x.OwnerContext_Domain == req.Domain);
                                if (DomainInfoRole == null)
                                {
                                    throw new DomainException(Shared.Exception.DomainExceptionType.ObjectNotFound, "User hasn't role in this domain");
                                }
                            }

                            // Check access
                            UserInfoBase userBase = new UserInfoBase() { OwnerContext_Domain = parentDomain.OwnerContext_Domain, DomainInfoRole = DomainInfoRole };
                            // Access is tested on a new UserInfoBase that carries only the parent
                            // domain's owner and the role found above, so the decision rests on
                            // that role and domain rather than on the user's other data.
                            if (!PermissionManager.IsPermitted(authUser, userBase, UserInfoBase.UserInfoBaseKeys.DomainInfoRole, permissionType, permissionCtx))
                                throw new DomainException(Shared.Exception.DomainExceptionType.AccessRightsException, "User hasn't right for changing role of user in this domain");


                            // Remove user from domain
                            await Store.Store.GetInstance().RemoveUserFromDomainAsync(user, req.Domain, transactionName, auditMessageCtx);

                            // Runs after each removal inside the loop, recording the calling user
                            // against the removed user's last update.
                            await this.UpdateUserLastUpdateAsync(authUser.Guid.Value, user.Guid.Value);

                            user = null;
                        }

                        // Reached only when every listed user passed all checks; for example, with
                        // two users where the second fails the access check, the first removal is
                        // rolled back as well.
                        Store.Store.GetInstance().CommitTransaction(transactionName);
                    }
                    catch
                    {
                        // Any failure, including the DomainExceptions raised above, undoes all
                        // removals made in this call and is rethrown unchanged.
                        Store.Store.GetInstance().RollbackTransaction(transactionName);
                        throw;
                    }

                    return new RemoveUserFromDomainResponse();
                },
                    true, false, false, false, null);
        }
    }
}

/*
 * Adds each listed user to one domain with the role named for that user, all inside a single store
 * transaction. Inputs are checked first; then the domain is loaded and the caller's permission
 * type is fixed once for every user. Each entry is found by Guid or by fully qualified name,
 * paired with a new role record, checked against the caller's rights, written, and has its
 * last-update stamp refreshed. The transaction commits only after every user succeeds; any
 * exception rolls it back and is rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        /// <summary>
        /// Add user to Domain.
        /// </summary>
        /// <param name="req">Request object identify <see cref="UserInfoBase"/>, <see cref="DomainInfoDetail"/> and <see cref="DomainInfoRole"/> to have added.</param>
        /// <param name="authUser">
        ///     Auth/Current user. If not null, then permission checking would be carried. <br/>
        ///     If auth user takes no rights, then throw no right exception. <br/> 
        /// </param>
        public async Task<AddUserToDomainResponse> AddUserToDomainAsync(AddUserToDomainRequest req,
            UserInfoBase authUser,
            AuditMessageCtx auditMessageCtx)
        {
            var ret = new AddUserToDomainResponse();

            #region check inputs

            // The predicate is true for a null or empty array, a null entry, or an entry with
            // neither a Guid nor a fully qualified name.
            EngineExtensions.CheckInputValue(req.Users, "User/UserFullyQualifiedName", x => x == null || x.Length == 0 || x.Any(y => y == null || (!y.User.HasValue && string.IsNullOrEmpty(y.UserFullyQualifiedName))));
            EngineExtensions.CheckInputValue(req.Domain, "Domain", x => x == Guid.Empty);
            var roleForCheckInput = default(DomainInfoRole.DomainInfoRoleKeys_Role);
            // Each Role must parse through its string form into DomainInfoRoleKeys_Role;
            // roleForCheckInput only receives the out value.
            EngineExtensions.CheckInputValue(req.Users, "Role", x => x == null || x.Length == 0 || x.Any(y => !DataModelHelpers.TryParseEnum(y.Role.ToString(), out roleForCheckInput)));

            #endregion

            var permissionCtx = PermissionDataKeys.PermissionContext.AddUserToDomain; // The operation this method implements
            // A fresh Guid gives every call its own transaction name, so store calls below join
            // only this call's transaction.
            var tranId = "AddUserToDomain_" + Guid.NewGuid().ToString();
            var store = Store.Store.GetInstance();
            store.StartTransaction(tranId, false);
            try
            {
                var domainInfo = (await store.GetDomainInfoDetailAsync(req.Domain,
                    transactionName: tranId,
                    auditMessageCtx: auditMessageCtx))[0];
                var permType = PermissionExtension.DeterminePermissionType(authUser, permissionCtx,
                    ctxDomainGuid: domainInfo.OwnerContext_Domain);

                // Set before the loop so every store call made for each user is audited under the
                // same permission type.
                auditMessageCtx.PermType = permType;

                foreach (var item in req.Users)
                {
                    // The string round trip matches the check on the Role input, so a value that
                    // passed there parses here.
                    var role = (DomainInfoRole.DomainInfoRoleKeys_Role)(Enum.Parse(typeof(DomainInfoRole.DomainInfoRoleKeys_Role), item.Role.ToString()));
                    UserInfoBase oneUser = null;
                    // A Guid takes precedence; the name lookup is used only when no Guid is given.
                    if (item.User != null)
                    {
                        oneUser = (await store.GetUserInfoBaseAsync(
                            null,
                            item.User,
                            null, null, null, null, true, true, true, true,
                            tranId,
                            auditMessageCtx
                            ))[0];
                    }
                    else if (item.User == null && !string.IsNullOrEmpty(item.UserFullyQualifiedName))
                    {
                        oneUser = await this.GetUserByFullyQualifiedName(item.UserFullyQualifiedName,
                        tranId,
                        auditMessageCtx);
                    }
                    // Catches a user who could not be found, such as a name lookup that returned
                    // null.
                    if (oneUser == null)
                    {
                        throw new DomainException(DomainExceptionType.INPUT_ERROR, $"User not found in request: {(item.User != null ? item.User.ToString() : (item.UserFullyQualifiedName))}");
                    }

                    // Both Guid and OwnerContext_Domain take the domain's owner context, keying
                    // the role record to this domain.
                    DomainInfoRole role2 = new DomainInfoRole()
                    {
                        OwnerContext_Domain = domainInfo.OwnerContext_Domain,
                        Guid = domainInfo.OwnerContext_Domain,
                        Role = role,
                        DomainInfo = domainInfo,
                    };

                    // The check sees a merged user: the target's data carrying the proposed role
                    // in this domain, so rights are judged against the result of the change.
                    if (!PermissionManager.IsPermitted(authUser,
                        new UserInfoBase()
                        {
                            OwnerContext_User = oneUser.OwnerContext_User,
                            OwnerContext_Domain = domainInfo.OwnerContext_Domain,
                            UserInfoBaseData = oneUser.UserInfoBaseData,
                            DomainInfoRole = role2
                        },
                        UserInfoBase.UserInfoBaseKeys.DomainInfoRole,
                        permType, permissionCtx))
                    {
                        // Throwing here also undoes users already added earlier in this loop, so
                        // the request is all-or-nothing.
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for changing role of user in this domain");
                    }
                    await store.AddUserToDomainAsync(userInfoBase: oneUser,
                        domainInfoRole: role2,
                        transactionName: tranId,
                        auditMessageCtx: auditMessageCtx);
                    // Needs authUser and its Guid to be set.
                    await this.UpdateUserLastUpdateAsync(authUser.Guid.Value, oneUser.Guid.Value);
                }

                store.CommitTransaction(tranId);
            }
            catch
            {
                // Rolls back, then rethrows the original exception unchanged.
                store.RollbackTransaction(tranId);
                throw;
            }

            // The response is returned as constructed; no fields are filled in.
            return ret;
        }
    }
}

/*
 * Changes the domain role of one or more users within a single domain as one store transaction.
 * Input is validated first. The domain is then loaded and the caller's permission type is worked
 * out once. Each listed user is then resolved, checked for permission and updated in turn. Any
 * failure rolls back every change made so far and rethrows, so the request applies fully or not at
 * all.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Engine.Extensions;
using System.Runtime.InteropServices;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Permissions.Extension;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Auth;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl : IDisposable
    {
        #region Service Methods

        public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRoleAsync(ChangeUserDomainRoleRequest req,
            AuditMessageCtx auditMessageCtx = null)
        {
            // Rejects a missing or empty user list, and any entry that is null or has neither a
            // user identifier nor a non-empty fully qualified name.
            req.Users.CheckInputValue(
                 "User/UserFullyQualifiedName", x => x == null || x.Length == 0 || x.Any(y => y == null || (y.User == null && string.IsNullOrEmpty(y.UserFullyQualifiedName))));
            req.Domain.CheckInputValue("Domain", x => x == Guid.Empty);
            DomainInfoRoleKeys_Role roleForCheckInput = default(DomainInfoRoleKeys_Role);
            // Every entry's Role must parse by name as a DomainInfoRoleKeys_Role value, so one bad
            // role fails the whole request before any store work starts.
            req.Users.CheckInputValue("Role", x => x == null || x.Length == 0 || x.Any(y => !DataModelHelpers.TryParseEnum<DomainInfoRoleKeys_Role>(y.Role.ToString(), out roleForCheckInput)));

            // A fresh Guid makes the operation id unique, tying this request's store calls to its
            // own transaction.
            string operationId = $"ChangeUserDomainRole_{Guid.NewGuid().ToString()}";
            Store.Store.GetInstance().StartTransaction(operationId);
            DomainInfoDetail domain;
            try
            {
                // Only the first element of the returned domain details is used.
                domain = (await Store.Store.GetInstance().GetDomainInfoDetailAsync(domainGuid: req.Domain,
                                                    operationId: operationId, auditMessageCtx: auditMessageCtx, ensureAuth: true))[0];

                // The permission type comes from the caller and the domain's owner context, and is
                // reused for every user's check below.
                var permType = PermissionExtension.DeterminePermissionType(authUser,
                    permissionCtx,
                    null,
                    domain.OwnerContext_Domain
                    );
                if (auditMessageCtx != null)
                    auditMessageCtx.PermType = permType;
                
                foreach (var usr in req.Users)
                {
                    DomainInfoRoleKeys_Role role = (DomainInfoRoleKeys_Role)Enum.Parse(typeof(DomainInfoRoleKeys_Role), usr.Role.ToString());
                    UserInfoBase user = null;
                    // A user identifier takes precedence, and the fully qualified name is used
                    // only when no identifier is given.
                    if (usr.User != null)
                    { user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, usr.User, operationId: operationId, auditMessageCtx: auditMessageCtx))[0]; }
                    else if(!string.IsNullOrEmpty(usr.UserFullyQualifiedName))
                    {
                        user = await GetUserByFullyQualifiedName(usr.UserFullyQualifiedName, operationId, auditMessageCtx);
                    }
                    // An unresolved user aborts the loop, and the catch below rolls back roles
                    // already changed for earlier entries.
                    if (user == null)
                    {
                        throw new DomainException(DomainExceptionType.NO_DATA_FOUND, "User not found in request: " + (usr.User != null ? usr.User.ToString() : usr.UserFullyQualifiedName));
                    }
                    // Both Guid and OwnerContext_Domain are set to the domain's owner context.
                    var request = new DomainInfoRole
                    {
                        OwnerContext_Domain = domain.OwnerContext_Domain,
                        Guid = domain.OwnerContext_Domain,
                        Role = role,
                        DomainInfo = domain
                    };
                    UserInfoBase authUser = this.authUser;

                    // The check runs against a probe UserInfoBase that carries only the domain and
                    // the requested role, and is limited to the DomainInfoRole key.
                    if (!PermissionManager.IsPermitted<UserInfoBase, UserInfoBase.UserInfoBaseKeys>(authUser,
                        new UserInfoBase
                        {
                            OwnerContext_Domain = domain.OwnerContext_Domain,
                            DomainInfoRole = request,
                        },
                        permUserKeys: UserInfoBase.UserInfoBaseKeys.DomainInfoRole,
                        permType: permType,
                        unitPermCtx: permissionCtx))
                    {
                        throw new DomainException(DomainExceptionType.USR_UNAUTHORIZED_RIGHTS, "User hasn't right for changing role of user in this domain");
                    }
                    await Store.Store.GetInstance().ChangeUserDomainRoleAsync(user, request,operationId,auditMessageCtx);
                    await UpdateUserLastUpdateAsync((Guid)authUser.Guid, (Guid)user.Guid);
                    user = null;
                }
                // The commit is reached only after every user has been updated without an
                // exception.
                Store.Store.GetInstance().CommitTransaction(operationId);
                domain = null;
            }
            catch
            {
                Store.Store.GetInstance().RollbackTransaction(operationId);
                throw;
            }
            // The response carries no data, so success is signalled by returning without an
            // exception.
            var rv = new ChangeUserDomainRoleResponse();
            return rv;
        }
        #endregion
    }

}

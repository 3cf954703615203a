using System;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Engine.Extensions;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DebugDiagnostic;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Shared.RemoteData;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Store.Rules;
using Microsoft.Extensions.Logging;
using PermissionDataKeys = RALROVO.Domain2.Shared.Permissions.PermissionDataKeys;

// ReSharper disable UnusedVariable

namespace RALROVO.Domain2.Engine
{
    // Moved out of Domain2ApiImpl.UserAdmin.cs and left out of the build: AddUserToDomain and ChangeUserDomainRole written
    // against another role model (PermissionDataKeys.DomainRoleKeys Viewer/Editor/Admin, a store AddOrRemoveUserDomainRoleAsync,
    // Changes, request members User/Role no part declares); Domain2ApiImpl.UserAdmin.cs hands both requests to the handlers written on
    // 261's request model
    public partial class Domain2ApiImpl
    {
    /// <summary>
    ///     Add user to domain.
    /// </summary>
    /// <param name="addUserToDomainRequest">The add user to domain request.</param>
    /// <returns></returns>
    /// <exception cref="DomainException">when called by User. Only for Admins</exception>
    public async Task<AddUserToDomainResponse> AddUserToDomainAsync(AddUserToDomainRequest addUserToDomainRequest,
        DebugDiagnostic debugDiagnostic)
    {
        PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.AddUserToDomain;

        return await EngineExtensions.BaseResponseCreator(addUserToDomainRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
        {
            // A user newly added to a domain always starts with the Viewer role. Other roles are
            // granted through ChangeUserDomainRoleAsync.
            await Store.Store.GetInstance().AddOrRemoveUserDomainRoleAsync(user: req.User, domain: req.Domain,
                domainRole: PermissionDataKeys.DomainRoleKeys.Viewer, add: true, auditMessageCtx: auditMessageCtx);
            // The last-update stamp is written only after the role change has gone through, so a
            // failed role change leaves it untouched.
            Changes changes = await Store.Store.GetInstance().UpdateUserDomainLastUpdateAsync(req.User, req.Domain);

            return new AddUserToDomainResponse();
        });
    }

    /// <summary>
    ///     Changes the user's domain role.
    /// </summary>
    /// <param name="ChangeUserDomainRoleRequest">The change user Domain Role Request Request.</param>
    /// <returns></returns>
    /// <exception cref="DomainException">The new Domain Role value is not valid. It should be from the  DomainRole key type.</exception>
    public async Task<ChangeUserDomainRoleResponse> ChangeUserDomainRoleAsync(ChangeUserDomainRoleRequest ChangeUserDomainRoleRequest,
        DebugDiagnostic debugDiagnostic)
    {
        PermissionDataKeys.PermissionContext permissionCtx = PermissionDataKeys.PermissionContext.ChangeUserDomainRole;

        return await EngineExtensions.BaseResponseCreator(ChangeUserDomainRoleRequest, Logger, permissionCtx, debugDiagnostic, async (req, authUser, authUserChangeAfter1stLogin, auditMessageCtx) =>
        {
            // All four roles are touched on every call. Only the requested role is added and the
            // other three are removed, so the user ends with at most one of them. A role outside
            // these four leaves the user with none of them.
            await Store.Store.GetInstance().AddOrRemoveUserDomainRoleAsync(user: req.User, domain: req.Domain,
                domainRole: PermissionDataKeys.DomainRoleKeys.AutorizedViewer, add: req.Role == PermissionDataKeys.DomainRoleKeys.AutorizedViewer, auditMessageCtx: auditMessageCtx, prepareOnly: false);
            await Store.Store.GetInstance().AddOrRemoveUserDomainRoleAsync(user: req.User, domain: req.Domain,
                domainRole: PermissionDataKeys.DomainRoleKeys.Viewer, add: req.Role == PermissionDataKeys.DomainRoleKeys.Viewer, auditMessageCtx: auditMessageCtx, prepareOnly: false);
            await Store.Store.GetInstance().AddOrRemoveUserDomainRoleAsync(user: req.User, domain: req.Domain,
                domainRole: PermissionDataKeys.DomainRoleKeys.Editor, add: req.Role == PermissionDataKeys.DomainRoleKeys.Editor, auditMessageCtx: auditMessageCtx, prepareOnly: false);
            await Store.Store.GetInstance().AddOrRemoveUserDomainRoleAsync(user: req.User, domain: req.Domain,
                domainRole: PermissionDataKeys.DomainRoleKeys.Admin, add: req.Role == PermissionDataKeys.DomainRoleKeys.Admin, auditMessageCtx: auditMessageCtx);
            // The last-update stamp is set only after all four role calls have completed.
            Changes changes = await Store.Store.GetInstance().UpdateUserDomainLastUpdateAsync(req.User, req.Domain);
            return new ChangeUserDomainRoleResponse();
        });
    }
    }
}

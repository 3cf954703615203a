/*
 * Exposes a set of administrative operations over HTTP, each bound to a fixed absolute route under
 * /admin/json. Every action forwards a method group of m_ServerImpl to the shared DoDs2MethodAsync
 * helper and returns the FileStreamResult it yields, unchanged. None of the actions declares
 * parameters, so model binding reads nothing from the request for them. Paths follow a prefix
 * scheme: get for reads, set for changes and delete for removals, plus auth, authImpers, logout
 * and ping.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;


namespace RALROVO.NetCore.Domain2.Host.Controllers
{
  /// <summary>
  /// Domain2 main controller
  /// </summary>
  public partial class Domain2Controller : Controller
  {
    /// <summary>
    /// Route templates that begin with a slash are absolute, so ASP.NET Core does not combine them
    /// with any controller-level route prefix. Editing a template here changes the public URL
    /// directly.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/auth")]
    public async Task<FileStreamResult> AuthenticatePostAsync()
    {
      // The method group is converted to a delegate, so AuthenticateAsync must match a delegate
      // type that DoDs2MethodAsync accepts. A server method with a different signature will not
      // compile here.
      return await DoDs2MethodAsync(m_ServerImpl.AuthenticateAsync);
    }

    /// <summary>
    /// The path differs from /admin/json/auth, but the request goes through the same helper. The
    /// only difference is which m_ServerImpl method is handed over.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/authImpers")]
    public async Task<FileStreamResult> AuthenticateImpersonPostAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.AuthenticateImpersonAsync);
    }

    [HttpPost]
    [Route("/admin/json/logout")]
    public async Task<FileStreamResult> LogoutPostAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.LogoutAsync);
    }

    /// <summary>
    /// Group mutations are POST-only, like every route in this class, including the delete routes.
    /// A client sending PUT or DELETE to these paths will not match any action.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/set/moveGroupToAnotherDomain")]
    public async Task<FileStreamResult> MoveGroupToAnotherDomainAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.MoveGroupToAnotherDomainAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/addGroupToDomain")]
    public async Task<FileStreamResult> AddGroupToDomainAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.AddGroupToDomainAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/changeGroupDomainRole")]
    public async Task<FileStreamResult> ChangeGroupDomainRoleAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.ChangeGroupDomainRoleAsync);
    }

    [HttpPost]
    [Route("/admin/json/delete/group")]
    public async Task<FileStreamResult> DeleteGroupAsync()
    {
      // Deletion uses POST on a delete/ path rather than the HTTP DELETE verb.
      return await DoDs2MethodAsync(m_ServerImpl.DeleteGroupAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/removeGroupFromDomain")]
    public async Task<FileStreamResult> RemoveGroupFromDomainAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.RemoveGroupFromDomainAsync);
    }

    /// <summary>
    /// The action name GGetPermissionListAsync does not shape the URL. Attribute routing takes the
    /// path only from the template above.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/get/permissionList")]
    public async Task<FileStreamResult> GGetPermissionListAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.GetPermissionListAsync);
    }

    [HttpPost]
    [Route("/admin/json/get/roleDefaultSetting")]
    public async Task<FileStreamResult> GetRoleDefaultSettingAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.GetRoleDefaultSettingAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/roleDefaultSetting")]
    public async Task<FileStreamResult> SetRoleDefaultSettingAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.SetRoleDefaultSettingAsync);
    }

    [HttpPost]
    [Route("/admin/json/get/roleLimitSetting")]
    public async Task<FileStreamResult> GetRoleLimitSettingAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.GetRoleLimitSettingAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/roleLimitSetting")]
    public async Task<FileStreamResult> SetRoleLimitSettingAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.SetRoleLimitSettingAsync);
    }

    /// <summary>
    /// This path is registered twice, once for POST here and once for GET below. Routing chooses
    /// the action by HTTP method, and both forward to PingAsync, so they behave alike.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/ping")]
    public async Task<FileStreamResult> PingPostAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.PingAsync);
    }

    [HttpGet]
    [Route("/admin/json/ping")]
    public async Task<FileStreamResult> PingGetAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.PingAsync);
    }

    /// <summary>
    /// The URL segment isChange maps to the server method GetIsChangeAsync. The route and the
    /// method names differ here, so search by route when tracing a request.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/get/isChange")]
    public async Task<FileStreamResult> IsChangeAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.GetIsChangeAsync);
    }

    [HttpPost]
    [Route("/admin/json/get/user")]
    public async Task<FileStreamResult> GetUserBaseInfoAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.GetUserBaseInfoAsync);
    }

    /// <summary>
    /// The user and userFull routes call two distinct server methods, GetUserBaseInfoAsync and
    /// GetUserFullInfoAsync.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/get/userFull")]
    public async Task<FileStreamResult> GetUserFullInfoAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.GetUserFullInfoAsync);
    }

    [HttpPost]
    [Route("/admin/json/get/userPermissionListForDomain")]
    public async Task<FileStreamResult> GetUserPermissionListForDomain()
    {
      // The server method is referenced by the exact name GetUserPermissionListForDomainAync.
      // Renaming it on m_ServerImpl requires updating this reference.
      return await DoDs2MethodAsync(m_ServerImpl.GetUserPermissionListForDomainAync);
    }

    [HttpPost]
    [Route("/admin/json/set/user")]
    public async Task<FileStreamResult> SetUserAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.SetUserAsync);
    }

    /// <summary>
    /// Setting metadata pairs with the delete/metadata route further down, and each calls its own
    /// server method.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/set/metadata")]
    public async Task<FileStreamResult> SetMetadataAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.SetMetadataAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/moveUserToAnotherDomain")]
    public async Task<FileStreamResult> MoveUserToAnotherDomainAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.MoveUserToAnotherDomainAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/assignUserToGroup")]
    public async Task<FileStreamResult> AssignUserToGroupAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.AssignUserToGroupAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/removeUserFromGroup")]
    public async Task<FileStreamResult> RemoveUserFromGroupAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.RemoveUserFromGroupAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/addUserPermission")]
    public async Task<FileStreamResult> AddUserPermissionAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.AddUserPermissionAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/removeUserPermission")]
    public async Task<FileStreamResult> RemoveUserPermissionAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.RemoveUserPermissionAsync);
    }

    /// <summary>
    /// This route's name is plural, changeUsersPermission. It is separate from the singular add and
    /// remove permission routes above it.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/set/changeUsersPermission")]
    public async Task<FileStreamResult> ChangeUsersPermissionAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.ChangeUsersPermissionAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/addUserToDomain")]
    public async Task<FileStreamResult> AddUserToDomainAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.AddUserToDomainAsync);
    }

    [HttpPost]
    [Route("/admin/json/set/changeUserDomainRole")]
    public async Task<FileStreamResult> ChangeUserDomainRoleAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.ChangeUserDomainRoleAsync);
    }

    [HttpPost]
    [Route("/admin/json/delete/user")]
    public async Task<FileStreamResult> DeleteUserAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.DeleteUserAsync);
    }

    /// <summary>
    /// Removal of metadata sits under the delete/ prefix, not set/.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/delete/metadata")]
    public async Task<FileStreamResult> DeleteMetadataAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.DeleteMetadataAsync);
    }

    /// <summary>
    /// Unlike delete/user, removing a user from a domain is routed under set/ and handled by
    /// RemoveUserFromDomainAsync.
    /// </summary>
    [HttpPost]
    [Route("/admin/json/set/removeUserFromDomain")]
    public async Task<FileStreamResult> RemoveUserFromDomainAsync()
    {
      return await DoDs2MethodAsync(m_ServerImpl.RemoveUserFromDomainAsync);
    }
  }
}

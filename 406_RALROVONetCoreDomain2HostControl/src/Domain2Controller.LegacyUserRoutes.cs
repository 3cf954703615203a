/*
 * Maps HTTP verbs and fixed route names for user, permission, group and metadata operations onto
 * asynchronous methods of the m_ServerImpl object. Every action is a one-line pass-through: it
 * hands the matching server method to the shared DoDs2MethodAsync helper as a delegate and awaits
 * the FileStreamResult that comes back. The actions declare no parameters, so MVC model binding
 * gives them nothing and the action bodies never read the request themselves.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    
    public partial class Domain2Controller : Controller
    {
        #region Ds2 method to controller methods map

        #region HEAD requests

        #endregion

        #region GET requests

        #region URI parameters (dsstyle) requests

        #endregion

        #region metadata parameters (ODATA style) requests

        /// <summary>
        /// Answers GET on the GetUserPermissionListForDomain route; a route attribute on an action
        /// combines with any route template placed on the controller class.
        /// </summary>
        [HttpGet]
        [Route("GetUserPermissionListForDomain")]
        public async Task<FileStreamResult> GetUserPermissionListForDomain()
        {
            // The server method is not called here; it is passed as a method group, so
            // DoDs2MethodAsync decides when it runs and with what arguments.
            return await DoDs2MethodAsync(this.m_ServerImpl.GetUserPermissionListForDomainAync);
        }

        #endregion

        #endregion

        #region PUT requests
        /// <summary>
        /// Every PUT action below has the same shape, so adding one only needs a new route name and
        /// another server method handed to DoDs2MethodAsync.
        /// </summary>
        [HttpPut]
        [Route("SetUser")]
        public async Task<FileStreamResult> SetUser()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.SetUserAsync);
        }

        [HttpPut]
        [Route("SetMetadata")]
        public async Task<FileStreamResult> SetMetadata()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.SetMetadataAsync);
        }

        [HttpPut]
        [Route("MoveUserToAnotherDomain")]
        public async Task<FileStreamResult> MoveUserToAnotherDomain()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.MoveUserToAnotherDomainAsync);
        }

        [HttpPut]
        [Route("AssignUserToGroup")]
        public async Task<FileStreamResult> AssignUserToGroup()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.AssignUserToGroupAsync);
        }

        [HttpPut]
        [Route("RemoveUserFromGroup")]
        public async Task<FileStreamResult> RemoveUserFromGroup()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.RemoveUserFromGroupAsync);
        }

        [HttpPut]
        [Route("AddUserPermission")]
        public async Task<FileStreamResult> AddUserPermission()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.AddUserPermissionAsync);
        }

        [HttpPut]
        [Route("RemoveUserPermission")]
        public async Task<FileStreamResult> RemoveUserPermission()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.RemoveUserPermissionAsync);
        }

        [HttpPut]
        [Route("ChangeUsersPermission")]
        public async Task<FileStreamResult> ChangeUsersPermission()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.ChangeUsersPermissionAsync);
        }

        #endregion

        #region POST requests

        /// <summary>
        /// POST covers adding a user to a domain and changing a user's domain role.
        /// </summary>
        [HttpPost]
        [Route("AddUserToDomain")]
        public async Task<FileStreamResult> AddUserToDomain()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.AddUserToDomainAsync);
        }

        [HttpPost]
        [Route("ChangeUserDomainRole")]
        public async Task<FileStreamResult> ChangeUserDomainRole()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.ChangeUserDomainRoleAsync);
        }
        #endregion

        #region DELETE requests
        /// <summary>
        /// Like every other action here, DELETE returns whatever stream result DoDs2MethodAsync
        /// builds, so the response content and status are decided there, not in the action.
        /// </summary>
        [HttpDelete]
        [Route("DeleteUser")]
        public async Task<FileStreamResult> DeleteUser()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.DeleteUserAsync);
        }

        [HttpDelete]
        [Route("DeleteMetadata")]
        public async Task<FileStreamResult> DeleteMetadata()
        {
            return await DoDs2MethodAsync(this.m_ServerImpl.DeleteMetadataAsync);
        }

        #endregion
        #endregion

    }
}

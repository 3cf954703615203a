/*
 * Exposes contact-info, address-info, group and group-permission operations as POST-only
 * controller actions. Each action is a single awaited call to DoDs2MethodAsync that hands it a
 * method group from m_ServerImpl and returns the FileStreamResult it produces. No action takes
 * parameters or reads the request itself. How the request is read and the response built therefore
 * rests on DoDs2MethodAsync and the m_ServerImpl field shared across the partial
 * Domain2Controller.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    public partial class Domain2Controller : Controller
    {
        #region ContactInfo

        [HttpPost]
        public async Task<FileStreamResult> DeleteContactInfo()
        {
            // Passing the method group rather than calling it lets DoDs2MethodAsync decide when,
            // and with what arguments, DeleteContactInfoAsync runs.
            return await DoDs2MethodAsync(m_ServerImpl.DeleteContactInfoAsync);
        }
        #endregion

        #region AddressInfo
        [HttpPost]
        public async Task<FileStreamResult> DeleteAddressInfo()
        {
            return await DoDs2MethodAsync(m_ServerImpl.DeleteAddressInfoAsync);
        }
        #endregion
        
        #region GroupInfo

        [HttpPost]
        public async Task<FileStreamResult> GetGroupInfo()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetGroupInfoAsync);
        }

        /// <summary>
        /// Each action here maps to the m_ServerImpl method of the same name plus the Async suffix,
        /// so renaming one side breaks the pairing.
        /// </summary>
        [HttpPost]
        public async Task<FileStreamResult> GetGroupUsersAndGroups()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetGroupUsersAndGroupsAsync);
        }

        [HttpPost]
        public async Task<FileStreamResult> SetGroup()
        {
            return await DoDs2MethodAsync(m_ServerImpl.SetGroupAsync);
        }

        [HttpPost]
        public async Task<FileStreamResult> SetGroupUsersAndGroups()
        {
            return await DoDs2MethodAsync(m_ServerImpl.SetGroupUsersAndGroupsAsync);
        }

        /// <summary>
        /// AssignGroupToGroup and RemoveGroupFromGroup are inverse operations but share no state in
        /// this controller.
        /// </summary>
        [HttpPost]
        public async Task<FileStreamResult> AssignGroupToGroup()
        {
            return await DoDs2MethodAsync(m_ServerImpl.AssignGroupToGroupAsync);
        }

        [HttpPost]
        public async Task<FileStreamResult> RemoveGroupFromGroup()
        {
            return await DoDs2MethodAsync(m_ServerImpl.RemoveGroupFromGroupAsync);
        }
        #endregion

        #region GroupPermission

        [HttpPost]
        public async Task<FileStreamResult> AddGroupPermission()
        {
            return await DoDs2MethodAsync(m_ServerImpl.AddGroupPermissionAsync);
        }

        [HttpPost]
        public async Task<FileStreamResult> RemoveGroupPermission()
        {
            return await DoDs2MethodAsync(m_ServerImpl.RemoveGroupPermissionAsync);
        }

        [HttpPost]
        public async Task<FileStreamResult> ChangeGroupsPermission()
        {
            return await DoDs2MethodAsync(m_ServerImpl.ChangeGroupsPermissionAsync);
        }
        #endregion

        /// <summary>
        /// These two domain actions sit outside the regions but follow the same delegated pattern.
        /// </summary>
        [HttpPost]
        public async Task<FileStreamResult> MoveGroupToAnotherDomain()
        {
            return await DoDs2MethodAsync(m_ServerImpl.MoveGroupToAnotherDomainAsync);
        }

        [HttpPost]
        public async Task<FileStreamResult> AddGroupToDomain()
        {
            return await DoDs2MethodAsync(m_ServerImpl.AddGroupToDomainAsync);
        }
    }
}

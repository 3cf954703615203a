/*
 * Exposes parameterless controller actions for group, role, permission, ping and user-info
 * operations, each tied to a matching asynchronous method on m_ServerImpl. Every action passes
 * that method group to the shared DoDs2MethodAsync helper and returns the helper's
 * FileStreamResult unchanged. Any handling beyond choosing the target method happens in that
 * helper, so a new action only needs a one-line delegation like these.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;


namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    public partial class Domain2Controller : Controller
    {
        /// <summary>
        /// The server method is passed as a method group, not called here, so DoDs2MethodAsync
        /// controls when and how it is invoked.
        /// </summary>
        public async Task<FileStreamResult> ChangeGroupDomainRole()
        {
            return await DoDs2MethodAsync(m_ServerImpl.ChangeGroupDomainRoleAsync);
        }
        public async Task<FileStreamResult> DeleteGroup()
        {
            return await DoDs2MethodAsync(m_ServerImpl.DeleteGroupAsync);
        }
        public async Task<FileStreamResult> RemoveGroupFromDomain()
        {
            return await DoDs2MethodAsync(m_ServerImpl.RemoveGroupFromDomainAsync);
        }
        public async Task<FileStreamResult> GetPermissionList()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetPermissionListAsync);
        }
        public async Task<FileStreamResult> GetRoleDefaultSetting()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetRoleDefaultSettingAsync);
        }
        /// <summary>
        /// Like the other Set actions, this uses its own server method rather than sharing one with
        /// its Get partner.
        /// </summary>
        public async Task<FileStreamResult> SetRoleDefaultSetting()
        {
            return await DoDs2MethodAsync(m_ServerImpl.SetRoleDefaultSettingAsync);
        }
        public async Task<FileStreamResult> GetRoleLimitSetting()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetRoleLimitSettingAsync);
        }
        public async Task<FileStreamResult> SetRoleLimitSetting()
        {
            return await DoDs2MethodAsync(m_ServerImpl.SetRoleLimitSettingAsync);
        }
        public async Task<FileStreamResult> Ping()
        {
            return await DoDs2MethodAsync(m_ServerImpl.PingAsync);
        }
        /// <summary>
        /// KeepAlive targets the same PingAsync as Ping, so both routes produce identical results.
        /// </summary>
        public async Task<FileStreamResult> KeepAlive()
        {
            return await DoDs2MethodAsync(m_ServerImpl.PingAsync);
        }
        public async Task<FileStreamResult> GetIsChange()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetIsChangeAsync);
        }
        public async Task<FileStreamResult> GetUserBaseInfo()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetUserBaseInfoAsync);
        }
        public async Task<FileStreamResult> GetUserFullInfo()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetUserFullInfoAsync);
        }
    }
}

using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;


namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    public partial class Domain2Controller : Controller
    {
        #region Server Implement
        /// <summary>
        /// 外部群組查詢
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetDomainExternalGroupsAsync()
        => await DoDs2MethodAsync(m_ServerImpl.GetDomainExternalGroupsAsync);


        /// <summary>
        /// 已指派使用該群組權限之使用者及群組清單
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetDomainUsedPermissionListAsync()
        => await DoDs2MethodAsync(m_ServerImpl.GetDomainUsedPermissionListAsync);


        /// <summary>
        /// 帳號管理權限使用者及群組查詢
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetDomainPermissionUsersAndGroupsAsync()
        => await DoDs2MethodAsync(m_ServerImpl.GetDomainPermissionUsersAndGroupsAsync);


        /// <summary>
        /// 取得系统預設網域名稱
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetDefaultDomainNameAsync()
        => await DoDs2MethodAsync(m_ServerImpl.GetDefaultDomainNameAsync);


        /// <summary>
        /// 系統限制取得
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetSystemLimitsAsync()
        => await DoDs2MethodAsync(m_ServerImpl.GetSystemLimitsAsync);


        /// <summary>
        /// 設定網域與預設網域名稱
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> SetDomainDefaultSettingAsync()
        => await DoDs2MethodAsync(m_ServerImpl.SetDomainDefaultSettingAsync);


        /// <summary>
        /// 變更設定
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> SetDomainAsync()
        => await DoDs2MethodAsync(m_ServerImpl.SetDomainAsync);


        /// <summary>
        /// 網域註冊(階段一)
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> RegisterDomain_phase1_Async()
        => await DoDs2MethodAsync(m_ServerImpl.RegisterDomain_phase1_Async);


        /// <summary>
        /// 網域註冊(階段二)
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> RegisterDomain_phase2_Async()
        => await DoDs2MethodAsync(m_ServerImpl.RegisterDomain_phase2_Async);


        /// <summary>
        /// 網域聯絡資訊設定
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> SetContactInfoAsync()
        => await DoDs2MethodAsync(m_ServerImpl.SetContactInfoAsync);


        /// <summary>
        /// 網域地址資訊設定
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> SetAddressInfoAsync()
        => await DoDs2MethodAsync(m_ServerImpl.SetAddressInfoAsync);


        /// <summary>
        /// 系統限制設定
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> SetSystemLimitsAsync()
        => await DoDs2MethodAsync(m_ServerImpl.SetSystemLimitsAsync);


        /// <summary>
        /// 刪除網域
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> DeleteDomainAsync()
        => await DoDs2MethodAsync(m_ServerImpl.DeleteDomainAsync);
        #endregion
    }
}

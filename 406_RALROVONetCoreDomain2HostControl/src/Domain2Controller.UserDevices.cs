/*
 * Adds the personal-device endpoints to Domain2Controller: one read, one write and one delete POST
 * route, each passing the request body and HttpContext to the engine through DoDs2MethodAsync.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using System;
using System.Threading.Tasks;



namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    public partial class Domain2Controller
    {
        /// <summary>
        /// 取得個人裝置資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/userDevices")]
        async public Task<FileStreamResult> GetUserDevicesAsync()
        {
            // Whose devices are returned is decided by the engine from the body or context, not
            // from a route parameter.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetUserDevicesAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 設定個人裝置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/device")]
        async public Task<FileStreamResult> SetDeviceAsync()
        {
            // The write route is singular /set/device, while the read route is plural userDevices.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetDeviceAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 刪除個人裝置
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/delete/device")]
        async public Task<FileStreamResult> DeleteDeviceAsync()
        {
            // No try/catch wraps the call, so engine exceptions go to the pipeline's handling.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.DeleteDeviceAsync(ds2Param, httpContext));
        }
    }
}

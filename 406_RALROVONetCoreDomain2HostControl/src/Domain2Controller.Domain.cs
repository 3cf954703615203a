/*
 * Exposes the domain and group administration endpoints of the partial Domain2Controller as POST
 * routes under /admin/json/, grouped into get, set and delete paths. No action binds any
 * parameters. Each one calls DoDs2MethodAsync with a lambda that hands the raw request body stream
 * and the HttpContext to the matching method on the shared Domain2ApiImpl field. That method's
 * output stream becomes the response. No action here parses, validates or logs anything, so any
 * checks a request gets beyond routing come from the engine or the pipeline, not from these
 * actions.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

using RALROVO.Domain2.Engine;


namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    public partial class Domain2Controller
    {
        #region 網域管理相關函數 ( Domain )
        /// <summary>
        ///  取得網域資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domain")]
        async public Task<FileStreamResult> GetDomainInfoAsync()
        {
            // Only POST reaches this action even though the path says get. Like every route here,
            // it is matched by its absolute route, and the engine receives the body stream and
            // HttpContext untouched.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainInfoAsync(ds2Param, httpContext));
        }
        /// <summary>
        ///  取得網域預設設定
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domainDefaultSetting")]
        async public Task<FileStreamResult> GetDomainDefaultSettingAsync()
        {
            // This action and the link-code variant below share a summary but call different
            // engine methods. Keep each route paired with its engine call when editing either one.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainDefaultSettingAsync(ds2Param, httpContext));
        }
        /// <summary>
        ///  取得網域預設設定
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domainDefaultSettingBasedOnLinkCode")]
        async public Task<FileStreamResult> GetDomainDefaultSettingBasedOnLinkCodeAsync()
        {
            // Differs from /get/domainDefaultSetting only in the engine method called. Because the
            // action binds no parameters, any link code must arrive inside the body or the
            // HttpContext.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainDefaultSettingBasedOnLinkCodeAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 取得網域外部用戶
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domainExternalUsers")]
        async public Task<FileStreamResult> GetDomainExternalUsersAsync()
        {
            // The controller adds no paging or filtering to the external-user query. Any limits
            // come from the request payload as the engine reads it.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainExternalUsersAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 取得網域外部用戶 Ver2
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domainExternalUsersVer2")]
        async public Task<FileStreamResult> GetDomainExternalUsersVer2Async()
        {
            // Ver2 is a separate route and engine method, not an overload. Both
            // /domainExternalUsers and /domainExternalUsersVer2 stay reachable, and changing one
            // leaves the other untouched.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainExternalUsersVer2Async(ds2Param, httpContext));
        }

        /// <summary>
        /// 取得網域外部群組
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domainExternalGroups")]
        async public Task<FileStreamResult> GetDomainExternalGroupsAsync()
        {
            // The lambda captures nothing from the controller besides m_ServerImpl. The call is
            // therefore the same for every request apart from its body and context.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainExternalGroupsAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 取得網域權限列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domainUsedPermissionList")]
        async public Task<FileStreamResult> GetDomainUsedPermissionListAsync()
        {
            // The route segment domainUsedPermissionList matches the engine method name minus the
            // Get prefix and Async suffix, the pattern most actions here follow.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainUsedPermissionListAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 取得網域權限之使用者及群組
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/domainPermissionUsersAndGroups")]
        async public Task<FileStreamResult> GetDomainPermissionUsersAndGroupsAsync()
        {
            // Which permission's users and groups are returned is left entirely to the engine's
            // reading of the body.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDomainPermissionUsersAndGroupsAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 取得預設網域名稱
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/defaultDomainName")]
        async public Task<FileStreamResult> GetDefaultDomainNameAsync()
        {
            // Like the other get routes this accepts POST only, so no action in this class matches
            // a plain GET to this path.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetDefaultDomainNameAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 取得系統限制值
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/systemLimits")]
        async public Task<FileStreamResult> GetSystemLimitsAsync()
        {
            // This is the read side of the system limits. /set/systemLimits below writes them
            // through a different engine method, using the same stream-in, stream-out path.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetSystemLimitsAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 設定網域預設設定
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/domainDefaultSetting")]
        async public Task<FileStreamResult> SetDomainDefaultSettingAsync()
        {
            // This is the write counterpart of /get/domainDefaultSetting. The action sets no
            // status code itself, so the outcome is reported inside the stream the engine returns.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetDomainDefaultSettingAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 設定網域
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/domain")]
        async public Task<FileStreamResult> SetDomainAsync()
        {
            // Any validation of the submitted domain fields happens in the engine, because the
            // action passes the body through unread.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetDomainAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 網域註冊 Phase1
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/registerDomain_phase1")]
        async public Task<FileStreamResult> RegisterDomain_phase1_Async()
        {
            // This is the first of two registration calls. The controller holds no fields for
            // state between phase1 and phase2, so whatever links them must travel in the requests
            // or be kept by the engine.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.RegisterDomain_phase1_Async(ds2Param, httpContext));
        }

        /// <summary>
        /// 網域註冊 Phase2
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/registerDomain_phase2")]
        async public Task<FileStreamResult> RegisterDomain_phase2_Async()
        {
            // Nothing here checks that phase1 ran before this call. That order is left to the
            // engine or the caller.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.RegisterDomain_phase2_Async(ds2Param, httpContext));
        }

        /// <summary>
        /// 異動網域聯絡資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/contact")]
        async public Task<FileStreamResult> SetContactInfoAsync()
        {
            // Paired with /delete/contact. The two routes call separate engine methods on the same
            // Domain2ApiImpl instance.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetContactInfoAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 異動網域地址資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/address")]
        async public Task<FileStreamResult> SetAddressInfoAsync()
        {
            // Mirrors the contact routes, with /delete/address as its removal counterpart.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetAddressInfoAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 異動系統限制值
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/systemLimits")]
        async public Task<FileStreamResult> SetSystemLimitsAsync()
        {
            // Writes the values read by /get/systemLimits. The two routes differ only in the set
            // or get segment and in the engine method called.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetSystemLimitsAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 刪除網域，要刪除網域通常會先停用，再刪除
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/delete/domain")]
        async public Task<FileStreamResult> DeleteDomainAsync()
        {
            // Nothing here enforces the disable-then-delete order described in the summary. The
            // request goes straight to the engine's delete method.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.DeleteDomainAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 刪除聯絡資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/delete/contact")]
        async public Task<FileStreamResult> DeleteContactInfoAsync()
        {
            // An exception thrown by the engine is not caught here and propagates to the ASP.NET
            // Core pipeline.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.DeleteContactInfoAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 刪除地址資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/delete/address")]
        async public Task<FileStreamResult> DeleteAddressInfoAsync()
        {
            // The returned stream becomes the response body and is written out by the
            // FileStreamResult after the action returns.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.DeleteAddressInfoAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 取得群組資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/group")]
        async public Task<FileStreamResult> GetGroupInfoAsync()
        {
            // The group routes start here, still inside the Domain region, and use the same
            // /admin/json/get prefix as the domain queries.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetGroupInfoAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 取得群組使用者及群組
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/groupUsersAndGroups")]
        async public Task<FileStreamResult> GetGroupUsersAndGroupsAsync()
        {
            // The matching write route is /set/groupUsersAndGroups.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetGroupUsersAndGroupsAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 設定群組
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/group")]
        async public Task<FileStreamResult> SetGroupAsync()
        {
            // How the body identifies the target group is up to the engine.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetGroupAsync(ds2Param, httpContext));
        }
        /// <summary>
        /// 設定群組使用者及群組
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/groupUsersAndGroups")]
        async public Task<FileStreamResult> SetGroupUsersAndGroupsAsync()
        {
            // The assign and remove routes below call separate, narrower engine methods for single
            // group-in-group changes.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.SetGroupUsersAndGroupsAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 指定群組成為另一個群組成員
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/assignGroupToGroup")]
        async public Task<FileStreamResult> AssignGroupToGroupAsync()
        {
            // The controller performs no cycle or duplicate check before forwarding. Such cases
            // rest on the engine.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.AssignGroupToGroupAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 將指定的群組移除成為某個群組的成員
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/removeGroupFromGroup")]
        async public Task<FileStreamResult> RemoveGroupFromGroupAsync()
        {
            // Reverse of /set/assignGroupToGroup. Both sit under the set path rather than delete.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.RemoveGroupFromGroupAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 群組加入權限
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/addGroupPermission")]
        async public Task<FileStreamResult> AddGroupPermissionAsync()
        {
            // This route and the remove and change routes below form three separate entry points
            // into the engine's group-permission handling.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.AddGroupPermissionAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 群組移除權限
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/removeGroupPermission")]
        async public Task<FileStreamResult> RemoveGroupPermissionAsync()
        {
            // Although it removes a permission, this route sits under set, not delete. Clients
            // grouping calls by path should not look for it under /delete.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.RemoveGroupPermissionAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 異動群組權限
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/changeGroupsPermission")]
        async public Task<FileStreamResult> ChangeGroupPermissionAsync()
        {
            // The action is named ChangeGroupPermissionAsync, but the route and engine method use
            // Groups. Keep the route string and the engine call together when renaming.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.ChangeGroupsPermissionAsync(ds2Param, httpContext));
        }
        #endregion
    }
}

/*
 * Declares Domain2Controller as an MVC Controller, adds its authentication, token and
 * password-reset POST routes, and holds the shared plumbing the other partial files use. The
 * constructor receives the Domain2ApiImpl engine and a logger from dependency injection. Every
 * action then calls DoDs2MethodAsync, which hands the raw request body and HttpContext to one
 * engine method and wraps the stream it returns as the response.
 */
using System;
using System.Threading.Tasks;
using System.IO;

using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;


using RALROVO.Domain2.Engine;

namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    public partial class Domain2Controller : Controller
    {
        /// <summary>
        /// 驗證使用者授權
        /// </summary>
        /// <returns></returns>

        [HttpPost]
        [Route("/admin/json/get/authenticate")]
        async public Task<FileStreamResult> AuthenticateAsync()
        {
            // The engine receives the raw body, so credentials are neither bound nor logged by
            // this action.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.AuthenticateAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 驗證使用者授權並做網域管理者身份驗證 ( Impersonation )
        /// </summary>
        /// <returns></returns>

        [HttpPost]
        [Route("/admin/json/get/authenticateImperson")]
        async public Task<FileStreamResult> AuthenticateImpersonAsync()
        {
            // Impersonation variant of /get/authenticate with its own engine method.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.AuthenticateImpersonAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 刪除 Token
        /// </summary>
        /// <returns></returns>

        [HttpPost]
        [Route("/admin/json/get/logout")]
        async public Task<FileStreamResult> LogoutAsync()
        {
            // Sits under the get path although the summary says it removes a token. The route
            // string, not the path word, decides what runs.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.LogoutAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 取得 Token 資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/tokenInfo")]
        async public Task<FileStreamResult> GetTokenInfoAsync()
        {
            // Single-token query. /get/batchTokenInfo below is the multi-token form.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetTokenInfoAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 批次取得 Token 資訊
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/get/batchTokenInfo")]
        async public Task<FileStreamResult> GetBatchTokenInfoAsync()
        {
            // How many tokens one call may carry is not limited by the controller.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.GetBatchTokenInfoAsync(ds2Param, httpContext));
        }

        /// <summary>
        /// 重設密碼 Phase1
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/resetPassword_phase1")]
        async public Task<FileStreamResult> ResetPassword_phase1_Async()
        {
            // As with domain registration, phase1 and phase2 are independent actions. Anything
            // linking them is carried by the requests or kept in the engine.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.ResetPassword_phase1_Async(ds2Param, httpContext));
        }

        /// <summary>
        /// 重設密碼 Phase2
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("/admin/json/set/resetPassword_phase2")]
        async public Task<FileStreamResult> ResetPassword_phase2_Async()
        {
            // Nothing here checks that phase1 came first.
            return await DoDs2MethodAsync((ds2Param, httpContext) =>
                m_ServerImpl.ResetPassword_phase2_Async(ds2Param, httpContext));
        }

        // ====================================================================

        private RALROVO.Domain2.Engine.Domain2ApiImpl m_ServerImpl;
        /// <summary>
        /// Typed with the engine's category, so entries written through it appear under
        /// Domain2ApiImpl's name rather than the controller's.
        /// </summary>
        private Microsoft.Extensions.Logging.ILogger m_Logger;

        /// <summary>
        /// Both arguments come from the DI container, so Domain2ApiImpl must be registered there
        /// for this controller to be built.
        /// </summary>
        public Domain2Controller(RALROVO.Domain2.Engine.Domain2ApiImpl serverImp, ILogger<RALROVO.Domain2.Engine.Domain2ApiImpl> logger)
        {
            this.m_ServerImpl = serverImp;
            this.m_Logger = logger;
        }

        /// <summary>
        /// ds2Method takes the body stream and the context and yields the stream that becomes the
        /// response.
        /// </summary>
        async private Task<FileStreamResult> DoDs2MethodAsync(Func<System.IO.Stream, HttpContext, Task<Stream>> ds2Method)
        {
            // The body is passed unread. Whichever engine method consumes it reads the request
            // stream itself.
            var ret = await ds2Method(this.Request.Body, this.HttpContext);

            // FileStreamResult writes the returned stream out as the response body with this fixed
            // content type. A null stream makes the constructor throw.
            return new FileStreamResult(ret, "application/x-www-form-urlencoded"); ;
        }
    }
}

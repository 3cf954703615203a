using RALROVO.Domain2.Engine;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;



namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    /// <summary>
    /// v8.0 code refactory- Domain2 Host WEB API defines... 
    /// </summary>
    public partial class Domain2Controller : Controller
    { 
        /// <summary>
        /// Get the token information 
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetTokenInfoAsync()
        {
            // Processing Request_Entity  ; 
            return await DoDs2MethodAsync(m_ServerImpl.GetTokenInfoAsync);
        }

        /// <summary>
        /// Batch token 
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetBatchTokenInfoAsync()
        {
            // Processing Request_Entity  ; 
            return await DoDs2MethodAsync(m_ServerImpl.GetBatchTokenInfoAsync);
        }
        
        /// <summary>
        /// v8.0 ResetPassword Action Phase1- Send Password to User Media.
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> ResetPassword_phase1_Async()
        {
            // Processing Request_Entity  ; 
            return await DoDs2MethodAsync(m_ServerImpl.ResetPassword_phase1_Async);
        }

        /// <summary>
        /// v8.0 ResetPassword Action Phase2- Authenticate the Password.
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> ResetPassword_phase2_Async()
        {
            // Processing Request_Entity  ; 
            return await DoDs2MethodAsync(m_ServerImpl.ResetPassword_phase2_Async);
        }

        /// <summary>
        /// Runs a Domain2 server method on the request body and streams its result back.
        /// </summary>
        /// <param name="ds2Method"></param>
        /// <returns></returns>
        private async Task<FileStreamResult> DoDs2MethodAsync(Func<Stream, HttpContext, Task<Stream>> ds2Method)
        {
            // The reader is only a holder for Request.Body; the server method reads its BaseStream
            // directly, so the UTF-8 setting does not decode the body. Disposing the reader at the
            // end of this block disposes the request body as well, which is why the server method
            // must be awaited inside the block.
            using (StreamReader reader = new StreamReader(Request.Body, Encoding.UTF8))
            {
                // The engine receives the HttpContext along with the raw body, so it can read
                // request details that are not in the body.
                Stream responseStream = await ds2Method(reader.BaseStream, HttpContext);
                // The returned stream is not disposed here; FileStreamResult owns it and writes it
                // to the response after this method returns. Every action in this controller
                // replies with the same content type, whatever the request.
                return new FileStreamResult(responseStream, Domain2ContentTypeMapper.GetDS2ResponseMessageFormat());
            }
        }

        /// <summary>
        /// v8.0 Get User Device List 
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetUserDevicesAsync()
        {
            // Processing Request_Entity  ; 
            return await DoDs2MethodAsync(m_ServerImpl.GetUserDevicesAsync);
        }

        /// <summary>
        /// v8.0 Set Device.
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> SetDeviceAsync()
        {
            // Processing Request_Entity;
            return await DoDs2MethodAsync(m_ServerImpl.SetDeviceAsync);
        }
        
        /// <summary>
        /// v8.0 Delete Device. 
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> DeleteDeviceAsync()
        {
            // Processing Request_Entity;
            return await DoDs2MethodAsync(m_ServerImpl.DeleteDeviceAsync); 

        }

        /// <summary>
        ///  Get Domain Information
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetDomainInfoAsync()
        {
            // Processing Request_Entity;
            return await DoDs2MethodAsync(m_ServerImpl.GetDomainInfoAsync);
        }
        
        /// <summary>
        /// Get domain default setting 
        /// </summary>
        /// <returns></returns>
        public async Task<FileStreamResult> GetDomainDefaultSettingAsync()
        {
            // Processing Request_Entity;
            return await DoDs2MethodAsync(m_ServerImpl.GetDomainDefaultSettingAsync);
        }

        /// <summary>
        /// Forwards the request body unchanged; the engine takes the link code from the body and
        /// reads the default setting that belongs to it.
        /// </summary>
        public async Task<FileStreamResult> GetDomainDefaultSettingBasedOnLinkCodeAsync()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetDomainDefaultSettingBasedOnLinkCodeAsync);                
        }

        /// <summary>
        /// Only the engine method differs between these two actions; both share the same body
        /// forwarding and the same content type.
        /// </summary>
        public async Task<FileStreamResult> GetDomainExternalUsersAsync()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetDomainExternalUsersAsync);                
        }

        /// <summary>
        /// Kept as a separate action so callers of the first form keep their reply format while
        /// newer callers use this one.
        /// </summary>
        public async Task<FileStreamResult> GetDomainExternalUsersVer2Async()
        {
            return await DoDs2MethodAsync(m_ServerImpl.GetDomainExternalUsersVer2Async);    
        }

    }
}

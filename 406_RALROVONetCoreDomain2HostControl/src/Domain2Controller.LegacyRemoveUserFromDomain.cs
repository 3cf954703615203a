using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace RALROVO.NetCore.Domain2.Host.Controllers
{
    public partial class Domain2Controller : Controller
    {
        /// <summary>
        /// Remove a user from a domain available in this channel.
        /// </summary>
        [HttpDelete("removeuserfromdomain", Name = "RemoveUserFromDomain")]
        public async Task<FileStreamResult> RemoveUserFromDomainAsync()
        { return await DoDs2MethodAsync(m_ServerImpl.RemoveUserFromDomainAsync); }
    }
}

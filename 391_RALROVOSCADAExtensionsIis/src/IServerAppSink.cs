/*
 * Contract for a component that processes an HTTP request asynchronously and builds server access
 * from credentials and a project Guid.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Xml.XPath;
using System.Web;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.ServerAccess;

namespace RALROVO.SCADA.Extensions.Iis
{
    public interface IServerAppSink
    {
        Task ProcessRequestWithProjectId(HttpContext context);
        /// <summary>
        /// The result bundles a client, a forwarder and a set of project Guids.
        /// </summary>
        Task<ScadaServerAccess> GetScadaServerAccess(ServerCredentials credentials, Guid projId);
    }
}

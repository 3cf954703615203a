using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Web;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.RemoteAccess.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.ServerAccess;
using System.Diagnostics.Contracts;

namespace RALROVO.SCADA.Extensions.Iis
{
    /// <summary>
    /// Needed by generic method that processes REST/HTTP requests and writes the response to the context. This method
    /// factors out obtaining the request from the context.
    /// </summary>
    public delegate Task ProcessRequestCallback<T>(HttpContext context, Stream requestStream, T request);
}

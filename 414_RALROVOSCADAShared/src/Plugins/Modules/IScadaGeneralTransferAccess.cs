/*
 * Handles module API traffic through an ASP.NET Core HttpContext: it turns request data into a
 * response stream, derives a client key and builds error responses. It is IDisposable, so its
 * owner must dispose it.
 */
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Persistence.Storage;
using Microsoft.AspNetCore.Http;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public interface IScadaGeneralTransferAccess : IDisposable
    {
        /// <summary>
        /// responseCreator takes two streams, a string and the HttpContext, and returns
        /// ServerCredentials, like the REST executor delegates.
        /// </summary>
        Task<Stream> ProcessScadaModuleApiData(string controllerName, Stream data, string format, HttpContext httpContext, bool isGetApiCall, bool allowCompression,
                                               Func<Stream, string, HttpContext, Stream, Task<ServerCredentials>> responseCreator);

        string GetClientKey(ServerCredentials credentials, HttpContext httpContext);

        Stream RespondWithError(HttpContext httpContext, Exception exc, bool xmlFormat);
    }
}

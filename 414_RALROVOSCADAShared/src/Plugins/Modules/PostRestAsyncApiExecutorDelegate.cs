/*
 * Async POST handler: it reads requestStream, writes responseStream and yields ServerCredentials,
 * unlike the GET form, which gets no request body.
 */
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using RALROVO.Core.Access.Client;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public delegate Task<ServerCredentials> PostRestAsyncApiExecutorDelegate(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment);
}

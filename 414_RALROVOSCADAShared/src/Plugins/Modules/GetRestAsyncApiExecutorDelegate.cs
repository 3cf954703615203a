/*
 * GET handler: it writes to responseStream asynchronously and returns ServerCredentials; it gets
 * no request body.
 */
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using RALROVO.Core.Access.Client;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public delegate Task<ServerCredentials> GetRestAsyncApiExecutorDelegate(Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment);
}

/*
 * Async POST handler that gets request and response streams, the web context and the environment,
 * and yields server credentials.
 */
using RALROVO.Core.Access.Client;
using System.IO;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
	public delegate Task<ServerCredentials> PostRestAsyncApiExecutorDelegate(Stream requestStream, Stream responseStream, WebOperationContext webOperationContext, IServerEnvironment serverEnvironment);
}

/*
 * Async GET handler that gets the response stream, web context and environment and yields server
 * credentials.
 */
using RALROVO.Core.Access.Client;
using System.IO;
using System.ServiceModel.Web;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
	public delegate Task<ServerCredentials> GetRestAsyncApiExecutorDelegate(Stream responseStream, WebOperationContext webOperationContext, IServerEnvironment serverEnvironment);
}

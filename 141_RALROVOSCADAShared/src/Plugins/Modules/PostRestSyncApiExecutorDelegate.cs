/*
 * Synchronous form of the POST handler, returning server credentials directly instead of a task.
 */
using RALROVO.Core.Access.Client;
using System.IO;
using System.ServiceModel.Web;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
	public delegate ServerCredentials PostRestSyncApiExecutorDelegate(Stream requestStream, Stream responseStream, WebOperationContext webOperationContext, IServerEnvironment serverEnvironment);
}

/*
 * Synchronous counterpart of the POST handler; it returns ServerCredentials directly instead of a
 * Task.
 */
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using RALROVO.Core.Access.Client;
using System.IO;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public delegate ServerCredentials PostRestSyncApiExecutorDelegate(Stream requestStream, Stream responseStream, OperationContext context, IServerEnvironment serverEnvironment);
}

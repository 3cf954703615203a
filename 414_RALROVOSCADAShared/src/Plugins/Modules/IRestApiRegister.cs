/*
 * Registers module REST handlers by path, given as an array of segments. POST handlers can be sync
 * or async and take a fixed compression flag; GET handlers decide about compression per request.
 */
using System.ServiceModel;
using System.Runtime.Serialization.Json;
using RALROVO.Core.Access.Client;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
    public interface IRestApiRegister
    {
        void RegisterPostRestSyncApi(string[] path, PostRestSyncApiExecutorDelegate executor, bool createCompressedResponseIfPossible);
        void RegisterPostRestAsyncApi(string[] path, PostRestAsyncApiExecutorDelegate executor, bool createCompressedResponseIfPossible);
        void RegisterGetRestAsyncApi(string[] path, GetRestAsyncApiExecutorDelegate executor, CompressionAllowedDelegate compressionAllowedIfPossible);
    }
}

/*
 * Registers REST handlers under a path given as string segments, for synchronous POST,
 * asynchronous POST and asynchronous GET.
 */
using RALROVO.Core.Access.Client;
using System.Collections.Concurrent;

namespace RALROVO.SCADA.Shared.Plugins.Modules
{
	public interface IRestApiRegister
	{
		void RegisterPostRestSyncApi(string[] path, PostRestSyncApiExecutorDelegate executor, bool createCompressedResponseIfPossible);
		void RegisterPostRestAsyncApi(string[] path, PostRestAsyncApiExecutorDelegate executor, bool createCompressedResponseIfPossible);
		/// <summary>
		/// POST registrations take a fixed compression flag, while a GET registration asks a
		/// delegate for each request.
		/// </summary>
		void RegisterGetRestAsyncApi(string[] path, GetRestAsyncApiExecutorDelegate executor, CompressionAllowedDelegate compressionAllowedIfPossible);
	}
}

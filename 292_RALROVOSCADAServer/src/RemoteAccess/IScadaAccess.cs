/*
 * Declares a service contract with two operations: getting the kernel id for server credentials,
 * which may fault with InvalidCredentialException, and getting the server version as an integer.
 */
using RALROVO.Core.Access.Client;
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Server.RemoteAccess
{
	/// <summary>
	/// The false flag makes any use of this interface a compiler warning, not an error.
	/// </summary>
	[Obsolete("Vyhodit dle https://podio.com/ixretixcz/scada20/apps/tasksbugs/items/1044", false)]
	[ServiceContract(Namespace = "http://dev.jalmedor.eu/scada/scada-access-service", SessionMode = SessionMode.Allowed)]
	public interface IScadaAccess
	{
		[OperationContract]
		[FaultContract(typeof(System.Security.Authentication.InvalidCredentialException))]
		Task<Guid> GetKernelId(ServerCredentials credentials);

		[OperationContract]
		int GetServerVersion();
	}
}

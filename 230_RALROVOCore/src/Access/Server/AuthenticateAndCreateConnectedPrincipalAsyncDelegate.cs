/*
 * Asynchronously authenticates server credentials and yields the resulting connected principal.
 */
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;

namespace RALROVO.Core.Access.Server
{
  public delegate Task<ConnectedPrincipal> AuthenticateAndCreateConnectedPrincipalAsyncDelegate(ServerCredentials credentials);
}

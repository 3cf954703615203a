/*
 * Synchronously authenticates server credentials and returns the resulting connected principal.
 */
using RALROVO.Core.Access.Client;

namespace RALROVO.Core.Access.Server
{
  public delegate ConnectedPrincipal AuthenticateAndCreateConnectedPrincipalDelegate(ServerCredentials credentials);
}

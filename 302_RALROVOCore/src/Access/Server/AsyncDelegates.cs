/*
 * Delegate signatures that turn server credentials into a ConnectedPrincipal, either directly or
 * through a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.Core.Access.Client;

namespace RALROVO.Core.Access.Server
{
    public delegate ConnectedPrincipal AuthenticateAndCreateConnectedPrincipalDelegate(ServerCredentials credentials);
    public delegate Task<ConnectedPrincipal> AuthenticateAndCreateConnectedPrincipalAsyncDelegate(ServerCredentials credentials);

    /// <summary>
    /// Takes the principals to update, keyed by ConnectedPrincipalKey; the returned Task signals
    /// completion.
    /// </summary>
    public delegate Task BatchUpdatePrincipalsInUseAsyncDelegate(Dictionary<ConnectedPrincipalKey, ConnectedPrincipal> principalsToUpdate);
}

/*
 * Asynchronously updates a batch of in-use connected principals, each keyed by its
 * ConnectedPrincipalKey.
 */
using RALROVO.Core.Access.Authentication;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Core.Access.Server
{
  public delegate Task BatchUpdatePrincipalsInUseAsyncDelegate(Dictionary<ConnectedPrincipalKey, ConnectedPrincipal> principalsToUpdate);
}

using System.ServiceModel;
using System.Security.Authentication;
using RALROVO.Core.Extensibility;
using RALROVO.Core.Access.Client;
using System.Threading.Tasks;

namespace RALROVO.Core.Access.Server
{
    /// <summary>
    /// Delegát, dle níž se získávají přístupová práva nově připojeného klienta. Implementace pomocí async-await.
    /// </summary>
    /// <param name="credentials">Autentifajakční data</param>
    /// <returns>Identifikace připojeného klienta</returns>
    public delegate Task<ConnectedPrincipal> AuthenticateAndCreateConnectedPrincipalAsyncDelegate(ServerCredentials credentials);

    /// <summary>
    /// Delegát, dle níž se získávají přístupová práva nově připojeného klienta. Synchronní metoda.
    /// </summary>
    /// <param name="credentials">Autentifajakční data</param>
    /// <returns>Identifikace připojeného klienta</returns>
    public delegate ConnectedPrincipal AuthenticateAndCreateConnectedPrincipalDelegate(ServerCredentials credentials);
}

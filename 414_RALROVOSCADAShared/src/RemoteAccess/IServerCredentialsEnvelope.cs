/*
 * Declares one get-only member that exposes ServerCredentials.
 */
using RALROVO.Core.Access.Client;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public interface IServerCredentialsEnvelope
    {
        ServerCredentials Credentials { get; }
    }
}

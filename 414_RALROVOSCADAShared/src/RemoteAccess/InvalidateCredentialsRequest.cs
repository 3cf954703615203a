using RALROVO.Core.Access.Client;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Uchovává data obsluhy zpráv typu invalidateCredentials
    /// </summary>
    [DataContract(Name = "invalidateCredentialsRequest")]
    public class InvalidateCredentialsRequest : RequestBase
    {
    }
}

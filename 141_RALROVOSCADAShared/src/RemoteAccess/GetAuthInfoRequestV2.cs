/*
 * Request whose only own member is a nullable AuthInfoType taken from DomainWrapperClient; the
 * type allows it to be left null.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DomainWrapper.Client;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents a getAuthInfo request.
    /// </summary>
    [DataContract(Name = "getAuthInfoRequestV2")]
    public class GetAuthInfoRequestV2 : RequestBase
    {
        [DataMember(Name = "authInfoType")]
        public DomainWrapperClient.AuthInfoType? AuthInfoType;
    }
}

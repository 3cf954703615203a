using RALROVO.Core.Persistence.Serialization;
using RALROVO.DomainWrapper.Client;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Represents getDomainAuthPolicy request.
    /// </summary>
    [DataContract(Name = "getDomainAuthPolicyRequestV2")]
    public class GetDomainAuthPolicyRequestV2 : RequestBase
    {
        /// <summary>
        /// If =null: all DataPoint or one or more Node
        /// In other case: It says us about node structure!
        /// </summary>
        [DataMember(Name = "authInfoType")]
        public DomainWrapperClient.AuthInfoType? AuthInfoType;
    }
}

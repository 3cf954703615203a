using RALROVO.Service.Shared.Rest.V3;
using System.Runtime.Serialization;

namespace RALROVO.Service.Shared.RemoteAccess
{
    /// <summary>
    /// Response when error occurs in a request
    /// </summary>
    [DataContract(Name = "responseError")]
    public struct ResponseError
    {
        /// <summary>
        /// <see href="Rest.V3.V3BaseResultCode"/>
        /// </summary>
        [DataMember(Name = "Code")]
        public string Code;
        /// <summary>
        /// Description of error
        /// </summary>
        [DataMember(Name = "Message")]
        public string Message;
    }
}

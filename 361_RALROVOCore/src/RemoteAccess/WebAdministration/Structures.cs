/*
 * Data contracts for web administration: a user and password pair, and an error reply serialized
 * under the name responseError with Code and Message members.
 */
using System.Runtime.Serialization;

namespace RALROVO.Core.RemoteAccess.WebAdministration
{
    [DataContract]
    public struct AdminCredentialsObsolete
    {
        [DataMember]
        public string User;
        [DataMember]
        public string Password;
    }

    [DataContract(Name = "responseError")]
    public struct ResponseErrorObsolete
    {
        [DataMember(Name = "Code")]
        public string Code;
        [DataMember(Name = "Message")]
        public string Message;
    }
}

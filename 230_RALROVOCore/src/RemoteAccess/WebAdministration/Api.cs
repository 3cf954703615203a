/*
 * Defines two data contracts: an error with Code and Message, and administrator credentials with
 * User and Password.
 */
using System.Runtime.Serialization;

namespace RALROVO.Core.RemoteAccess.WebAdministration
{
    [DataContract(Name = "responseError")]
    public struct ResponseError
    {
        [DataMember(Name = "Code")]
        public string Code;
        [DataMember(Name = "Message")]
        public string Message;
    }


    [DataContract]
    public struct AdminCredentials
    {
        [DataMember]
        public string User;
        [DataMember]
        public string Password;
    }
}

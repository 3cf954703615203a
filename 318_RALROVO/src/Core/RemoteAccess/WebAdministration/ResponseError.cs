/*
 * Serializable error reply named responseError, carrying a code string and a message.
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
}

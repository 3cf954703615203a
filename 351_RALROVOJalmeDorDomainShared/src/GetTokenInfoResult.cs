/*
 * Serializable result of a token lookup, giving the login and the user name tied to the token.
 */
using System.Runtime.Serialization;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [DataContract]
  public struct GetTokenInfoResult
  {
    [DataMember]
    public string Login;

    [DataMember]
    public string UserName;
  }
}

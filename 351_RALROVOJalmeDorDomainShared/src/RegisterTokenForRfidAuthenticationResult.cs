/*
 * Serializable result of an RFID token registration: the new token id and its login.
 */
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [DataContract]
  public struct RegisterTokenForRfidAuthenticationResult
  {
    [DataMember]
    public string TokenId;

    [DataMember]
    public string Login;
  }
}

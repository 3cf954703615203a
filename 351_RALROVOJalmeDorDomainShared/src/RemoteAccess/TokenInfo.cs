/*
 * Describes a token passed to ManageToken: its id, combinable flags, expiry time and a time span
 * used on token authentication.
 */
using System;
using System.Runtime.Serialization;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract]
  public struct TokenInfo
  {
    [DataMember]
    public string Id;

    [DataMember]
    public TokenFlags Flags;

    [DataMember]
    public DateTime Expiration;

    [DataMember]
    public TimeSpan RenewOnTokenAuth;
  }


  /// <summary>
  /// Bit values combine, so Persistent | Dynamic has the value 3, and 0 means no flag is set.
  /// </summary>
  [Flags]
  public enum TokenFlags
    : int
  {
    Persistent = 0x01,
    Dynamic = 0x02
  }
}

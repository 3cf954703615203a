/*
 * Serializable result of a password change, holding a single success flag.
 */
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [DataContract]
  public struct ChangePasswordResult
  {
    [DataMember]
    public bool Ok;
  }
}

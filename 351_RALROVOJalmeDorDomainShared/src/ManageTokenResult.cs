/*
 * Serializable success flag for token management, plus the operations ManageToken accepts.
 */
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared
{
  [DataContract]
  public struct ManageTokenResult
  {
    [DataMember]
    public bool Ok;
  }

  /// <summary>
  /// Values start at 1, so a default (zero) ManageTokenOperation is neither Register nor
  /// Unregister.
  /// </summary>
  public enum ManageTokenOperation
  {
    Register = 1,
    Unregister = 2
  }
}

/*
 * Lists user ids under the member name User, as the relations part of a set-group-relations
 * request.
 */
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="groupRelations")]
  public struct GroupRelations
  {
    [DataMember (Name="User")]
    public IdParams[] User;
  }
}

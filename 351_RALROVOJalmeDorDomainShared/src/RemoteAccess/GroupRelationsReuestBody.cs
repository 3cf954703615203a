/*
 * Names the group by Id and pairs it with the user ids in Relations for a set-group-relations
 * request.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="groupRelationsRequestBody")]
  public struct GroupRelationsReuestBody
  {
    [DataMember (Name="Id")]
    public Guid Id;

    [DataMember (Name="Relations")]
    public GroupRelations Relations;
  }
}

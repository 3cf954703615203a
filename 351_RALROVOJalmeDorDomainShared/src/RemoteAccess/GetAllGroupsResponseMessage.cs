/*
 * Web administration reply named getAllGroupsResponse that returns the groups as an array under
 * the member name Groups.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "getAllGroupsResponse")]
  public class GetAllGroupsResponseMessage
    : ResponseMessage
  {
    [DataMember (Name="Groups")]
    public GroupInfo[] Groups;
    public GetAllGroupsResponseMessage ()
    {
    }
  }
}

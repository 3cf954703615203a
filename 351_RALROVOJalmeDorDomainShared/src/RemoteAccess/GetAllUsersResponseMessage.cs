/*
 * Web administration reply named getAllUsersResponse that returns the users as an array under the
 * member name Users.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "getAllUsersResponse")]
  public class GetAllUsersResponseMessage
    : ResponseMessage
  {
    [DataMember (Name="Users")]
    public UserInfo[] Users;
    public GetAllUsersResponseMessage ()
    {
    }
  }
}

/*
 * Web administration request named addUserRequest that carries the user to add.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "addUserRequest")]
  public class AddUserRequestMessage
    : RequestMessage
  {
    [DataMember]
    public UserInfo User;

    public AddUserRequestMessage ()
    {
    }
  }
}

/*
 * Web administration request named deleteUserRequest that carries the user to delete.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "deleteUserRequest")]
  public class DeleteUserRequestMessage
    : RequestMessage
  {
    [DataMember]
    public UserInfo User;

    public DeleteUserRequestMessage ()
    {
    }
  }
}

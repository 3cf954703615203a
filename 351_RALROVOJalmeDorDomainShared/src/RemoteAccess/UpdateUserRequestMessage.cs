/*
 * Web administration request named updateUserRequest that carries the changed user.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "updateUserRequest")]
  public class UpdateUserRequestMessage
    : RequestMessage
  {
    [DataMember]
    public UserInfo User;

    public UpdateUserRequestMessage ()
    {
    }
  }
}

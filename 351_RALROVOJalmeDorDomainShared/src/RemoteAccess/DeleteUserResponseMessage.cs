/*
 * Web administration reply named deleteUserResponse, with no members beyond ResponseMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="deleteUserResponse")]
  public class DeleteUserResponseMessage
    : ResponseMessage
  {
    public DeleteUserResponseMessage ()
    {
    }
  }
}

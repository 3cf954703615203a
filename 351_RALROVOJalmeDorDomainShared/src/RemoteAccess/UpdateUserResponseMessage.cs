/*
 * Web administration reply named updateUserResponse, with no members beyond ResponseMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="updateUserResponse")]
  public class UpdateUserResponseMessage
    : ResponseMessage
  {
    public UpdateUserResponseMessage ()
    {
    }
  }
}

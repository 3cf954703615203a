/*
 * Web administration reply named addUserResponse, with no members beyond ResponseMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="addUserResponse")]
  public class AddUserResponseMessage
    : ResponseMessage
  {
    public AddUserResponseMessage ()
    {
    }
  }
}

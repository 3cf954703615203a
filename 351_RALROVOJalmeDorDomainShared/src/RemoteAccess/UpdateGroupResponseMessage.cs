/*
 * Web administration reply named updateGroupResponse, with no members beyond ResponseMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="updateGroupResponse")]
  public class UpdateGroupResponseMessage
    : ResponseMessage
  {
    public UpdateGroupResponseMessage ()
    {
    }
  }
}

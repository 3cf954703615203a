/*
 * Web administration reply named addGroupResponse, with no members beyond ResponseMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="addGroupResponse")]
  public class AddGroupResponseMessage
    : ResponseMessage
  {
    public AddGroupResponseMessage ()
    {
    }
  }
}

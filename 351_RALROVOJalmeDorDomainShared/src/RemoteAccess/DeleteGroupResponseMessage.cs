/*
 * Web administration reply named deleteGroupResponse, with no members beyond ResponseMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="deleteGroupResponse")]
  public class DeleteGroupResponseMessage
    : ResponseMessage
  {
    public DeleteGroupResponseMessage ()
    {
    }
  }
}

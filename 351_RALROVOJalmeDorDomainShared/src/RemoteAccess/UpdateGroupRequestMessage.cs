/*
 * Web administration request named updateGroupRequest that carries the changed group.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "updateGroupRequest")]
  public class UpdateGroupRequestMessage
    : RequestMessage
  {
    [DataMember]
    public GroupInfo Group;

    public UpdateGroupRequestMessage ()
    {
    }
  }
}

/*
 * Web administration request named deleteGroupRequest that carries the group to delete.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "deleteGroupRequest")]
  public class DeleteGroupRequestMessage
    : RequestMessage
  {
    [DataMember]
    public GroupInfo Group;

    public DeleteGroupRequestMessage ()
    {
    }
  }
}

/*
 * Web administration request named addGroupRequest that carries the group to add.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;
   

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "addGroupRequest")]
  public class AddGroupRequestMessage
    : RequestMessage
  {
    [DataMember]
    public GroupInfo Group;

    public AddGroupRequestMessage ()
    {
    }
  }
}

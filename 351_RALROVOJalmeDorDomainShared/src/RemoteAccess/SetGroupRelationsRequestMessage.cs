/*
 * Web administration request named setGroupRelationsRequest whose Group member carries a group Id
 * and the related user ids.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "setGroupRelationsRequest")]
  public class SetGroupRelationsRequestMessage
    : RequestMessage
  {
    [DataMember (Name = "Group")]
    public GroupRelationsReuestBody Group;

    public SetGroupRelationsRequestMessage ()
    {
    }
  }
}

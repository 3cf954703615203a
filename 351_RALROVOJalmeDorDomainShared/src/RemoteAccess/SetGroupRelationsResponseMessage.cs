/*
 * Web administration reply named setGroupRelationsResponse, with no members beyond
 * ResponseMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name="setGroupRelationsResponse")]
  public class SetGroupRelationsResponseMessage
    : ResponseMessage
  {
    public SetGroupRelationsResponseMessage ()
    {
    }
  }
}

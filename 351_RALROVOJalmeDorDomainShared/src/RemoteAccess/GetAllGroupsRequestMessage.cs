/*
 * Web administration request named getAllGroupsRequest, adding no fields to RequestMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "getAllGroupsRequest")]
  public class GetAllGroupsRequestMessage
    : RequestMessage
  {
    public GetAllGroupsRequestMessage ()
    {
    }
  }
}

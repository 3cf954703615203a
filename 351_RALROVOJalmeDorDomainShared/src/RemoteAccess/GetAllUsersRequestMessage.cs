/*
 * Web administration request named getAllUsersRequest, adding no fields to RequestMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "getAllUsersRequest")]
  public class GetAllUsersRequestMessage
    : RequestMessage
  {
    public GetAllUsersRequestMessage ()
    {
    }
  }
}

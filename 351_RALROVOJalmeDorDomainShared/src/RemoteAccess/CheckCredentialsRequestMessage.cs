/*
 * Web administration request named checkCredentialsRequest; anything it carries comes from
 * RequestMessage.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "checkCredentialsRequest")]
  public class CheckCredentialsRequestMessage
    : RequestMessage
  {
    public CheckCredentialsRequestMessage ()
    {
    }
  }
}

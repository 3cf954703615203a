/*
 * Web administration reply named checkCredentialsResponse, with no members beyond its
 * ResponseMessage base.
 */
using System.Runtime.Serialization;
using RALROVO.Core.RemoteAccess.WebAdministration;

namespace RALROVO.JalmeDor.Domain.Shared.RemoteAccess
{
  [DataContract (Name = "checkCredentialsResponse")]
  public class CheckCredentialsResponseMessage
    : ResponseMessage
  {
    public CheckCredentialsResponseMessage ()
    {
    }
  }
  }

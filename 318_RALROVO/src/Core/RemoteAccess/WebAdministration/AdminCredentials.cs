/*
 * Data contract holding a user name and password pair, both serialized as members.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;

using RALROVO.Core.Nt;

namespace RALROVO.Core.RemoteAccess.WebAdministration
{
  [DataContract]
  public struct AdminCredentials
  {
    [DataMember]
    public string User;

    [DataMember]
    public string Password;
  }
}

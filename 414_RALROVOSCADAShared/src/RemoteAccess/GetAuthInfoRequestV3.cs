/*
 * Empty request asking for authentication info; its validation adds no messages.
 */
using RALROVO.Core2;
using RALROVO.Core2.Rest.RemoteData;
using Newtonsoft.Json;
namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class GetAuthInfoRequestV3 : BaseRequestDataV3, ISimpleValidatable
  {
    public void SimpleValidate(string path, SimpleValidator validator)
    { 
      { 
      }
    }

    
  }
}

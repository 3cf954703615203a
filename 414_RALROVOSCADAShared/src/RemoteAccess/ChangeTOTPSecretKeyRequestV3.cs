/*
 * Request body for changing the TOTP secret key, carrying the current password and the new key;
 * its validation adds no messages.
 */
using RALROVO.Core2;
using RALROVO.Core2.Rest.RemoteData;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ChangeTOTPSecretKeyRequestV3 : BaseRequestDataV3, ISimpleValidatable
  {
    public string Password;
    public string NewTOTPSecretKey;

    public void SimpleValidate(string path, SimpleValidator validator)
    { 
      { 
      }
    }

    
  }
}

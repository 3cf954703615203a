/*
 * Response to a TOTP key change, adding no fields to its base.
 */
using RALROVO.Core2.Rest.RemoteData;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ChangeTOTPSecretKeyResponseV3 : BaseResponseDataV3
  {
  }
}

/*
 * Returns a token string and the time span it stays valid.
 */
using RALROVO.Core2.Rest.RemoteData;
using System;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
  public class ProlongateTokenValidityResponseV3 : BaseResponseDataV3
  {
    public string Token;
    public TimeSpan? TokenValidFor;
  }
}

/*
 * Licence info response that carries string key/value pairs; the constructor makes Values start as
 * an empty, non-null dictionary.
 */
using System.Collections.Generic;
using RALROVO.Core2.Rest;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class GetLicenceInfoResponseV3 : BaseResponseDataV3
    {
        public Dictionary<string, string> Values { get; set; }


        public GetLicenceInfoResponseV3()
        {
            this.Values = new Dictionary<string, string>();
        }
    }
}

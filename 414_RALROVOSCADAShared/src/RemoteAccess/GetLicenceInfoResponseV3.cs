/*
 * Carries a string-to-string dictionary in a V3 response; the constructor starts it empty so
 * entries can be added without a null check.
 */
using RALROVO.Core2.Rest.RemoteData;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    public class GetLicenceInfoResponseV3 : BaseResponseDataV3
    {
        public GetLicenceInfoResponseV3() : base() 
        {
            Values = new Dictionary<string, string>();
        }
        public Dictionary<string, string> Values { get; set; }
    }
}

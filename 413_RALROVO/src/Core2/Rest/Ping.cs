/*
 * Data-only request and response types for version 3 ping: a readiness-check flag goes in, and an
 * optional UTC time and readiness flag come out.
 */
using RALROVO.Core.Rest.Validation;
using RALROVO.Core2.Rest;
using System;

namespace RALROVO.Core2.Rest
{
    #region Ping Service version 3
    public class PingInputV3 : BaseRequestDataV3
    {
        public bool ReadyCheck { get; set; }
    }

    public class PingOutputV3 : BaseResponseDataV3
    {
        public DateTime? CurrentTimeUTC { get; set; }
        public bool? IsReady { get; set; }
    }
    #endregion
}

using RALROVO.Core2.Rest.RemoteData;
using System;

namespace RALROVO.Core2.Rest.Messages
{
    public class PingInputV3 : BaseRequestDataV3
    {
        /// <summary>
        /// Pokud je true, pak se kontroluje readiness checkem, nejen livenessem. Protoze nektere akce jsou delsi, chceme to kontrolu delat zbytecne casto, aby ready zbytecne neflapal.
        /// </summary>
        public bool ReadyCheck { get; set; }
    }

    public class PingOutputV3 : BaseResponseDataV3
    {
        public System.DateTime? CurrentTimeUTC { get; set; }
        public bool? IsReady { get; set; }

        public String Version { get; set; }
        public String Message { get; set; }
    }
}

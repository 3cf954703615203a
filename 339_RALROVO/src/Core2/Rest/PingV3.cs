using System;

namespace RALROVO.Core2.Rest
{
    /// <summary>
    /// Input for testing communication with server 
    /// </summary>
    public class PingInputV3: BaseRequestV3
    {
        /// <summary>
        /// Determines whether the server is ready to accept another requests 
        /// </summary>
        public bool ReadyCheck { get; set; }
    } 

    /// <summary>
    /// Output for testing communication with server 
    /// </summary>
    public class PingOutputV3 : BaseDataV3
    {
        /// <summary>
        /// Time of enough measured precision of all servers in environment. 
        /// In UTC time zone.
        /// </summary>
        public DateTime? CurrentTimeUTC { get; set; }


        /// <summary>
        /// If PingInput.ReadyCheck = true was present then result shows the server's ability to accept another requests.
        /// </summary>
        public bool? IsReady { get; set; }

        /// <summary>
        /// Ping results are never merged from parts; any call to merge throws.
        /// </summary>
        public override Tres SetExpandedResult<Tres>(Tres partResult)
        {
            throw new NotSupportedException();
        }
    }

}

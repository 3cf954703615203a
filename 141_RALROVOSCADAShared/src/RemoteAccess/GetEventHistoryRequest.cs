/*
 * Paged event history query over a From–To window, with one flag to include system events and
 * another to ask for an estimate of how many records remain.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getEventHistoryRequest" )]
    public class GetEventHistoryRequest : OffsetAndCountRequest
    {
        [DataMember( Name = "from" )]
        public DateTime From;

        [DataMember( Name = "to" )]
        public DateTime To;

        [DataMember( Name = "includeSystemEvents" )]
        public Boolean IncludeSystemEvents;

        [DataMember( Name = "estimateRemainingCount" )]
        public Boolean EstimateRemainingCount;
    }
}

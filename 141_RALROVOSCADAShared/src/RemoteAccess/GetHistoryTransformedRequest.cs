/*
 * History query for several data points from one provider, whose remaining settings travel in an
 * AggregationRequestParameters object rather than in fields of this class. Offset and Count page
 * the result, and ForceUrl and HistoryState are plain strings passed along without checks.
 */
using RALROVO.SCADA.Shared.History;
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getHistoryTransformedRequest" )]
    public class GetHistoryTransformedRequest : RequestWithProjectId
    {
        [DataMember( Name = "dpIds" )]
        public Guid[] DpIds;

        [DataMember( Name = "providerId" )]
        public Guid ProviderId;

        [DataMember( Name = "forceUrl" )]
        public string ForceUrl;

        [DataMember( Name = "historyState" )]
        public string HistoryState;

        [DataMember( Name = "parameters" )]
        public AggregationRequestParameters Parameters;

        /// <summary>
        /// Represents a offset (skip).
        /// </summary>
        [DataMember( Name = "offset" )]
        public int Offset;

        /// <summary>
        /// Represents a count (take).
        /// </summary>
        [DataMember( Name = "count" )]
        public int Count;
    }
}

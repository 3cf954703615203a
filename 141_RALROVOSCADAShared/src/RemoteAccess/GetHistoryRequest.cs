/*
 * History query for one data point from the provider in ProviderId over a From–To window, paged
 * with Offset and Count. ForceUrl and HistoryState travel as free strings that this class neither
 * checks nor interprets, and nothing here keeps From before To.
 */
using RALROVO.Core.Time;
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getHistoryRequest" )]
    public class GetHistoryRequest : RequestWithDataPointId
    {
        [DataMember( Name = "providerId" )]
        public Guid ProviderId;

        [DataMember( Name = "forceUrl" )]
        public string ForceUrl;

        [DataMember( Name = "historyState" )]
        public string HistoryState;

        [DataMember( Name = "from" )]
        public DateTime From;

        [DataMember( Name = "to" )]
        public DateTime To;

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

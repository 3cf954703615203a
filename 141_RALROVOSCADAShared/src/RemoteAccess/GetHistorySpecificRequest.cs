/*
 * History lookup for several data points from one provider around a single reference time rather
 * than over a range. DataSpec chooses how records relate to that time, and Offset and Count page
 * the result. ForceUrl and HistoryState are plain strings passed along.
 */
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getHistorySpecificRequest" )]
    public class GetHistorySpecificRequest : RequestWithProjectId
    {
        [DataMember( Name = "dpIds" )]
        public Guid[] DpIds;
        
        [DataMember( Name = "providerId" )]
        public Guid ProviderId;

        [DataMember( Name = "forceUrl" )]
        public string ForceUrl;

        [DataMember( Name = "historyState" )]
        public string HistoryState;

        [DataMember( Name = "refTime" )]
        public DateTime ReferenceTime; // referencni cas, z ktereho se bude cist?

        [DataMember( Name = "dataSpec" )]
        public Int32 DataSpec; // 0 before, 1 stepback, 2 exact, 3 after

        [DataMember( Name = "offset" )]
        public int Offset;

        [DataMember( Name = "count" )]
        public int Count;

        
    }
}

/*
 * Data contract for an alarm history query in a project, carrying a tree path, data point ids, a
 * From–To window and Offset/Count paging.
 */
using RALROVO.Core.Time;
using System;
using System.Runtime.Serialization;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [DataContract( Name = "getAlarmHistoryRequest" )]
    public class GetAlarmHistoryRequest : RequestWithProjectId
    {
        [DataMember( Name = "path" )]
        public String Path; // tree path

        [DataMember( Name = "dpIds" )]
        public Guid[] DpIds;

        [DataMember( Name = "from" )]
        public DateTime From;

        [DataMember( Name = "to" )]
        public DateTime To;

        /// <summary>
        /// Offset and Count page the result as skip and take, as in the other paged requests here.
        /// </summary>
        [DataMember(Name = "offset")]
        public int Offset;

        [DataMember(Name = "count")]
        public int Count;
    }
}

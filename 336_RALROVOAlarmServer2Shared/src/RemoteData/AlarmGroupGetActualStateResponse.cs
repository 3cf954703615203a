/*
 * Reply to an actual-state request: one item per group, each with its graphs. Every item carries a
 * version string, last update time, last error text and a public state enum rather than an
 * internal one. The constructors pre-create the lists, so an empty reply holds empty lists, not
 * null.
 */
using System;
using System.Collections.Generic;
using RALROVO.AlarmServer2.Shared.Data;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class AlarmGroupGetActualStateResponse
    {
        public List<AlarmGroupGetActualStateResponse_GroupItem> Groups { get; set; }
        public AlarmGroupGetActualStateResponse()
        {
            this.Groups = new List<AlarmGroupGetActualStateResponse_GroupItem>();
        }
    }

    public class AlarmGroupGetActualStateResponse_GroupItem
    {
        public Guid GroupId { get; set; }
        public string Version { get; set; }
        public DateTime LastUpdate { get; set; }
        public GroupExternalDataState State { get; set; }
        public string LastError { get; set; }

        public List<AlarmGroupGetActualStateResponse_GraphItem> Graphs { get; set; }

        public AlarmGroupGetActualStateResponse_GroupItem()
        {
            this.Graphs = new List<AlarmGroupGetActualStateResponse_GraphItem>();
        }
    }

    public class AlarmGroupGetActualStateResponse_GraphItem
    {
        public Guid GraphId { get; set; }
        public string Version { get; set; }
        public DateTime LastUpdate { get; set; }
        public string LastError { get; set; }
        /// <summary>
        /// Uses GraphExternalDataState, whose numbering differs from the group enum.
        /// </summary>
        public GraphExternalDataState State { get; set; }
    }
}

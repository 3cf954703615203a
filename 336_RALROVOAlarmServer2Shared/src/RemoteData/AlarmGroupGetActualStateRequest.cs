/*
 * Asks for the current run state of chosen groups and their graphs, tagged with a caller id. Both
 * constructors create empty lists, so new instances never hold null collections, though the public
 * setters can replace them.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.AlarmServer2.Shared.RemoteData
{
    public class AlarmGroupGetActualStateRequest
    {
        public string ClientId { get; set; }

        public List<AlarmGroupGetActualStateRequest_GroupItem> Groups { get; set; }

        public AlarmGroupGetActualStateRequest()
        {
            this.Groups = new List<AlarmGroupGetActualStateRequest_GroupItem>();
        }
    }

    public class AlarmGroupGetActualStateRequest_GroupItem
    {
        public Guid GroupId { get; set; }
        public List<Guid> GraphIds { get; set; }

        public AlarmGroupGetActualStateRequest_GroupItem()
        {
            this.GraphIds = new List<Guid>();
        }
    }
}

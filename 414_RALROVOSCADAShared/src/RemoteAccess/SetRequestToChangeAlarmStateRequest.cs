using System.Runtime.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    /// <summary>
    /// Asks to change the alarm state of one data point of a project: the operation to queue on
    /// its alarm (acknowledge, reset), with the caller's text.
    /// </summary>
    [DataContract(Name = "setRequestToChangeAlarmStateRequest")]
    public class SetRequestToChangeAlarmStateRequest : RequestWithDataPointId
    {
        [DataMember(Name = "queueState")]
        public AlarmOperation QueueState;

        [DataMember(Name = "text")]
        public string Text;
    }

    /// <summary>
    /// Alarms to write into the alarm history, as the notification module reads them.
    /// </summary>
    [DataContract(Name = "uploadAlarmsToHistoryRequest")]
    public class UploadAlarmsToHistoryRequest : RequestBase
    {
        [DataMember(Name = "alarms")]
        public System.Collections.Generic.List<RALROVO.SCADA.Shared.Alarms.CurrentAlarmItem> Alarms;
    }
}

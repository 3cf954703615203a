using System;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Shared.Notifications
{
    /// <summary>
    /// The alarm-state and alarm-upload operations the notification module asks of the kernel,
    /// over what the kernel's notification accessor serves.
    /// </summary>
    public static class NotificationAccessorExtensions
    {
        /// <summary>
        /// Runs the requested operation on the point's alarm as the kernel's alarm operations do,
        /// under the request's credentials and rights; true when the kernel reports it done. The
        /// kernel's alarm operations take no text, so the request's text is not carried.
        /// </summary>
        public static async Task<bool> SetAlarmStateAsync(this INotificationAccessor accessor, SetRequestToChangeAlarmStateRequest request)
        {
            var alarmOperations = new AlarmOperations(request.ProjectId);
            alarmOperations.Operations.Add(new AlarmOperationItem(request.DpId, request.QueueState));
            var results = await accessor.UploadAlarmOperations(request.Credentials, alarmOperations);
            return results != null && results.TryGetValue(request.DpId, out var result) && result.Item1;
        }

        /// <summary>
        /// Writing alarms into the history: the kernel keeps no alarm history of its own (its
        /// history providers only read), and the one that would take them, the notification
        /// module's alarm history, does not implement the upload (its upload and the drain of its
        /// upload queue throw); so this throws the same.
        /// </summary>
        public static Task<bool> UploadAlarms(this INotificationAccessor accessor, UploadAlarmsToHistoryRequest request)
        {
            throw new NotImplementedException("UploadAlarms is not implemented");
        }
    }
}

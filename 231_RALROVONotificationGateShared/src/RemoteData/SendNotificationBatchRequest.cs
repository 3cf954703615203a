/*
 * Wraps several single send requests into one batch call.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class SendNotificationBatchRequest
    {
        public SendNotificationRequest[] Notifications { get; set; }
    }
}

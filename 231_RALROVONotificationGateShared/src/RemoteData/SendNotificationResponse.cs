/*
 * Returns the relation string for a single send request.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class SendNotificationResponse
    {
        public string Relation { get; set; }
    }
}

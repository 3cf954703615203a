/*
 * Returns the relation strings for the notifications of a batch.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class SendNotificationBatchResponse
    {
        public string[] Relations { get; set; }
    }
}

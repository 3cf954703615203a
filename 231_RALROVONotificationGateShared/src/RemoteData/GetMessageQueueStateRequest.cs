/*
 * Asks for the state of a queue entry by its relation string.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    public class GetMessageQueueStateRequest
    {
        public string Relation { get; set; }
    }
}

/*
 * Defines queue record states. QueueHistoricalData hides QueueData.Status with an enum that adds
 * SuccessfullySent.
 */
namespace RALROVO.NotificationGate.Shared.Model
{
    using RemoteData;

    // uplne the same jako remote
    public class QueueHistoricalData : QueueData
    {
        public new QueueHistoricalRecordStatus Status { get; set; }
    }

    public enum QueueRecordStatus
    {
        Waiting,
        InProcess,
        Error,
        ErrorDefinitive
    }

    /// <summary>
    /// The first four members match QueueRecordStatus in name and order, so their numeric values
    /// are equal.
    /// </summary>
    public enum QueueHistoricalRecordStatus
    {
        Waiting,
        InProcess,
        Error,
        ErrorDefinitive,
        SuccessfullySent
    }
}

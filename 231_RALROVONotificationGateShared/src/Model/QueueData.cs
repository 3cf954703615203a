/*
 * Holds one send-queue entry: message type, relation, status, payload string, attempt count and
 * times, validity, last error, and the processing task index. Copy gives a shallow clone.
 */
namespace RALROVO.NotificationGate.Shared.Model
{
    using System;
    using RemoteData;

    public class QueueData
    {
        public uint Id { get; set; }
        public MessageRecordType MessageRecordType { get; set; }
        public string Relation { get; set; }
        public QueueRecordStatus Status { get; set; }
        public string Data { get; set; }
        public uint Attempts { get; set; }
        public DateTime FirstAttempt { get; set; }
        public DateTime LastAttempt { get; set; }
        public DateTime Validity { get; set; }
        public string LastErrorMessage { get; set; }
        public int InProcessTaskIndex { get; set; }

        public QueueData()
        {
            // Int32.MinValue is the starting value, before any task index is assigned.
            this.InProcessTaskIndex = Int32.MinValue;
        }

        public QueueData Copy()
        {
            return (QueueData) MemberwiseClone();
        }
    }
}

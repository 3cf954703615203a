/*
 * Builds a queue-state reply from either a live queue entry or a history record, so both come back
 * in one shape. The queue overload copies the fields and casts the status. The history overload
 * marks the record as sent and fills queue-only fields with empty or minimum values.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    using System;
    using Model;

    public class GetMessageQueueStateResponse : QueueHistoricalData
    {
        public static GetMessageQueueStateResponse Create(QueueData queueData)
        {
            var queueRecordState = new GetMessageQueueStateResponse();
            queueRecordState.Attempts = queueData.Attempts;
            queueRecordState.Data = queueData.Data;
            queueRecordState.FirstAttempt = queueData.FirstAttempt;
            queueRecordState.Id = queueData.Id;
            queueRecordState.LastAttempt = queueData.LastAttempt;
            queueRecordState.LastErrorMessage = queueData.LastErrorMessage;
            queueRecordState.Relation = queueData.Relation;
            // This is a numeric cast: QueueRecordStatus values 0 to 3 map to the same names, so
            // Error (2) stays Error. InProcessTaskIndex is not copied and keeps Int32.MinValue.
            queueRecordState.Status = (QueueHistoricalRecordStatus) queueData.Status;
            queueRecordState.MessageRecordType = queueData.MessageRecordType;
            queueRecordState.Validity = queueData.Validity;

            return queueRecordState;
        }

        public static GetMessageQueueStateResponse Create(HistoryData historyData)
        {
            var queueRecordState = new GetMessageQueueStateResponse();
            queueRecordState.Attempts = historyData.Attempts;
            // HistoryData has no payload, first-attempt time or validity, so Data is empty and
            // those dates are DateTime.MinValue.
            queueRecordState.Data = String.Empty;
            queueRecordState.FirstAttempt = DateTime.MinValue;
            queueRecordState.Id = historyData.Id;
            queueRecordState.LastAttempt = historyData.When;
            // The history message text is reported in the last-error field.
            queueRecordState.LastErrorMessage = historyData.Message;
            queueRecordState.Relation = historyData.Relation;
            queueRecordState.Status = QueueHistoricalRecordStatus.SuccessfullySent;
            queueRecordState.MessageRecordType = GetRecordType(historyData.HistoryType);
            queueRecordState.Validity = DateTime.MinValue;
            return queueRecordState;
        }
        
        /// <summary>
        /// Maps Mail, Push and SmsSent. Any other type, such as Test or SmsReceived, throws, so
        /// Create fails for those records.
        /// </summary>
        private static MessageRecordType GetRecordType(HistoryDataType historyDataType)
        {
            switch (historyDataType)
            {
                case HistoryDataType.Mail:
                    return MessageRecordType.Mail;
                case HistoryDataType.Push:
                    return MessageRecordType.Push;
                case HistoryDataType.SmsSent:
                    return MessageRecordType.Sms;
            }
            
            throw new Exception("Unsupported type for conversion recordType " + historyDataType);
        }
        
    }
}

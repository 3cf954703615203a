/*
 * Represents one stored history record of a message. It holds the type, the time, delivery details
 * such as sender, recipient, subject and SSL use, the attempt count, metadata pairs and a relation
 * string.
 */
namespace RALROVO.NotificationGate.Shared.Model
{
    using System;
    using System.Collections.Generic;

    public class HistoryData
    {
        public UInt32 Id { get; set; }
        public HistoryDataType HistoryType { get; set; }
        public DateTime When { get; set; }

        // ted to je jen email
        public string Target { get; set; }
        public string From { get; set; }
        public bool UseSsl { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string MessageType { get; set; }
        public UInt32 Attempts { get; set; }
        public KeyValuePair<string, string>[] Metadata { get; set; }
        /// <summary>
        /// GetMessageQueueStateResponse copies this into its own Relation, where queue and history
        /// records share the field.
        /// </summary>
        public string Relation { get; set; }
    }


    /// <summary>
    /// Values are explicit, so they stay fixed even if members are reordered.
    /// </summary>
    public enum HistoryDataType
    {
        Test = 0,
        Mail = 1,
        SmsSent = 2,
        SmsReceived = 3,
        Push = 4
    }
}

/*
 * Base for send requests, carrying a validity time and an array of metadata key-value pairs.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    using System;

    public abstract class SendNotificationRequestBase
    {
        public DateTime Validity { get; set; }

        public System.Collections.Generic.KeyValuePair<string, string>[] Metadata { get; set; }
    }
}

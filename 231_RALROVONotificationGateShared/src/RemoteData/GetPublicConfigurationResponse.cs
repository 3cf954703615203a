/*
 * Returns each module's public configuration, tagged with its record type, as named groups of
 * string key-value items.
 */
namespace RALROVO.NotificationGate.Shared.RemoteData
{
    using System.Collections.Generic;

    public class GetPublicConfigurationResponse
    {
        public GetPublicConfigurationResponseModule[] Modules { get; set; }
    }

    public class GetPublicConfigurationResponseModule
    {
        public MessageRecordType RecordType { get; set; }

        /// <summary>
        /// Computed from RecordType, so Sms gives "Sms". It has no setter.
        /// </summary>
        public string RecordTypeStr { get => RecordType.ToString(); }

        public KeyValuePair<string, GetPublicConfigurationResponseModulePublicConfiguration[]>[] PublicConfiguration{ get; set; }
    }

    public class GetPublicConfigurationResponseModulePublicConfiguration
    {
        public KeyValuePair<string, string> Item { get; set; }
    }
}

/*
 * Request bodies for the push endpoints: one push message with display fields, a free-form string
 * key-value Data map and delivery options, plus a batch wrapper that holds an array of messages.
 */
using System.Collections.Generic;

namespace RALROVO.NotificationGate.ServerAccess.ModuleRemoteData
{
    public class SendPushRequest: NotificationGate.Shared.RemoteData.SendNotificationRequestBase
    {
        public string To { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Badge { get; set; }
        public string Priority { get; set; }
        public string Sound { get; set; }
        public string ClickAction { get; set; }
        public string Subtitle { get; set; }
        public string Icon { get; set; }
        public string Tag { get; set; }
        public string Color { get; set; }
        public Dictionary<string,string> Data { get; set; }

        public string Condition { get; set; }
        public string CollapseKey { get; set; }
        /// <summary>
        /// Nullable, so an unset value can be told apart from false or zero.
        /// </summary>
        public bool? ContentAvailable { get; set; }
        public long? TimeToLive { get; set; }
        public string RestrictedPackageName { get; set; }
        public string AndroidChannelId { get; set; }
    }

    public class SendPushBatchRequest
    {
        /// <summary>
        /// With the default serializer settings the JSON property name is Pushs, as spelled here.
        /// </summary>
        public SendPushRequest[] Pushs { get; set; }
    }
}

/*
 * Carries the settings for a push notification action: recipient and title templates plus
 * per-message fields such as badge, sound, priority, custom Data and time to live, all serialized
 * through their DataContract members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALROVO.NotificationLibrary.Base.Action.Data {
    [DataContract]
    public class ActionPushData : ActionBaseData {
        [DataMember]
        public string ToTemplate { get; set; }

        [DataMember]
        public string TitleTemplate { get; set; }

        [DataMember]
        public string Badge { get; set; }

        [DataMember]
        public string Priority { get; set; }

        [DataMember]
        public string Sound { get; set; }

        [DataMember]
        public string ClickAction { get; set; }

        [DataMember]
        public string Subtitle { get; set; }

        [DataMember]
        public string Icon { get; set; }

        [DataMember]
        public string Tag { get; set; }

        [DataMember]
        public string Color { get; set; }

        [DataMember]
        public Dictionary<string,string> Data { get; set; } //Notification Data

        [DataMember]
        public string Condition { get; set; }

        [DataMember]
        public string CollapseKey { get; set; }

        [DataMember]
        public bool? ContentAvailable { get; set; }

        [DataMember]
        public long? TimeToLive { get; set; }

        [DataMember]
        public string RestrictedPackageName { get; set; }



        /// <summary>
        /// Returns a shallow copy through ActionBaseData.Copy, which gives only Metadata a new
        /// array; the Data dictionary is shared by reference between the copy and the original, so
        /// changing one changes the other.
        /// </summary>
        public ActionPushData Copy() {
            return base.Copy<ActionPushData>();
        }

    }
}

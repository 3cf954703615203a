using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RALROVO.NotificationLibrary.Base.Action.Data {
    [DataContract]
    public abstract class ActionBaseData {
        /// <summary>
        ///     Action metadata: key-value pairs copied verbatim to the resulting Notification.
        ///     _Metadata won't appear in the Notification.Data even if their Key is listed in the ActionBase.SendNotification.metadataKeysForData parameter.
        ///     This allows to access these key-value pairs programatically using INotificationFilter.
        /// </summary>		
        [DataMember]
        public KeyValuePair<string, string>[] Metadata { get; set; }

        /// <summary>
        ///     The time interval since a Notification is created until the ActionProxy is finally freed from its registry.
        ///     0 = The ActionProxy is freed right after processing of this Notification is complete.
        ///     If > 0, the ActionProxy gets freed only after this interval. By adjusting this parameter, you can fine tune the number of calls the library needs to receive AppState updates from a server app.
        ///     In particular, typically you should set Validity > 0 only if you need the library to send many Notifications to a third-party system on each AppState update from a server app (without a need to keep server AppState history).
        ///     This scenario is relevant for asynchronous messaging management systems (e.g., Apache Kafka) where the library acts as a producer of messages, and a message on AppState update is a rather small data entity compared to the actual message content.
        /// </summary>		
        [DataMember]
        public TimeSpan Validity { get; set; }

        /// <summary>
        ///    Notification body template contains a pattern to resolve: this pattern can be found in the IMessageResolver.ResolveMessage documentation
        /// </summary>	
        [DataMember]
        public string MessageTemplate { get; set; }

        /// <summary>
        ///    Whether the MessageTemplate denote a MessageTemplateReferenceId.
        ///    If true, MessageTemplate is ignored, while the referenced template is used as a message template to resolve.
        ///    The template must have been registered in the library using ActionBase.RegisterMessageTemplate(id,template) before a first call to ActionBase.SendNotification.
        ///    Usually the templates are better kept and managed by a DistributionGateway, so it's generally preferred to use a DistributionGateway for this option.
        /// </summary>	
        [DataMember]
        public bool IsMessageTemplateReference { get; set; }

        /// <summary>
        ///    When IsMessageTemplateReference=true, MessageTemplateReferenceId denotes a Message Template Id. 
        ///    The template must have been registered in the library using ActionBase.RegisterMessageTemplate(id,template) before a first call to ActionBase.SendNotification.
        ///    Usually the templates are better kept and managed by a DistributionGateway, so it's generally preferred to use a DistributionGateway for this option.
        /// </summary>	
        [DataMember]
        public Guid MessageTemplateReferenceId { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field shallowly; only Metadata is rebuilt, so the copy can
        /// get a new array without affecting the source. Other reference fields, such as a derived
        /// class's dictionary, stay shared with the original.
        /// </summary>
        protected virtual T Copy<T>() where T : ActionBaseData {
            T copy = (T)this.MemberwiseClone();
            // A null Metadata stays null in the copy rather than becoming an empty array.
            if (this.Metadata != null) {
                var keyValuePairs = new List<KeyValuePair<string, string>>();
                foreach (var kv in this.Metadata) {
                    // KeyValuePair is a struct with string parts, so copying each pair into a new
                    // array is enough to detach the copy's array.
                    keyValuePairs.Add(new KeyValuePair<string, string>(kv.Key, kv.Value));
                }
                copy.Metadata = keyValuePairs.ToArray();
            }
            return copy;
        }
    }



    /// <summary>
    /// Plain fields, no DataContract: these flags are not part of the serialized action data.
    /// </summary>
    public class UserInfoFullForResolvingRequestParams {
        public bool IncludingMetadataInfo;
        public bool IncludingDeviceInfo;
    }
}

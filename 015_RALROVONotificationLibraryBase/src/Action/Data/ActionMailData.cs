using System.Runtime.Serialization;

namespace RALROVO.NotificationLibrary.Base.Action.Data {
    [DataContract]
    public class ActionMailData : ActionBaseData {
        [DataMember]
        public string AddrToTemplate { get; set; }

        [DataMember]
        public string SubjectTemplate { get; set; }

        /// <summary>
        ///     MailContentType.PlainText (default): The entire Mail Body (including html, xml, etc) will be treated as plain text, and won't be parsed in any way.
        ///     MailContentType.Html: The specified Mail Body will be used as MailMessage.Body (with MailMessage.IsBodyHtml=true).
        /// </summary>
        [DataMember]
        public MailContentType MessageType { get; set; }

        [DataMember]
        public string SmtpConfigId { get; set; }

        /// <summary>
        /// Returns a shallow copy with its own Metadata array; see ActionBaseData.Copy.
        /// </summary>
        public ActionMailData Copy() {
            return base.Copy<ActionMailData>();
        }

    }
    /// <summary>
    /// PlainText is the zero value, so it is the default when MessageType is not set.
    /// </summary>
    public enum MailContentType {
        PlainText,
        Html
    }
}

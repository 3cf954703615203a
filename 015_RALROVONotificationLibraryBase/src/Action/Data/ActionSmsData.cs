/*
 * Holds an SMS action's phone number template and modem configuration id, and copies itself with a
 * fresh Metadata array.
 */
using System.Runtime.Serialization;

namespace RALROVO.NotificationLibrary.Base.Action.Data {
    [DataContract]
    public class ActionSmsData : ActionBaseData {
        [DataMember]
        public string PhoneNumberTemplate { get; set; }

        [DataMember]
        public string ModemConfigId { get; set; }

        public ActionSmsData Copy() {
            return base.Copy<ActionSmsData>();
        }

    }
}

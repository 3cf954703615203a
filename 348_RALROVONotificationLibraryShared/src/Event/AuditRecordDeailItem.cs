/*
 * Immutable key/value pair attached to an audit record; the constructor sets both strings once.
 */
namespace RALROVO.NotificationLibrary.Shared.Event {
    public class AuditRecordDeailItem  {
        public string Key { get; private set; }
        public string Value { get; private set; }

        public AuditRecordDeailItem(string key, string value) {
            this.Key = key;
            this.Value = value;
        }
    }
}

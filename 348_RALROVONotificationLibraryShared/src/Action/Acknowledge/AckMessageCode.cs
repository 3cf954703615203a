using System;
namespace RALROVO.NotificationLibrary.Shared.Action.Acknowledge {
    /// <summary>
    /// Model class for acknowledge code in notification messages.
    /// </summary>
    public class AckMessageCode {

        #region public properties
        public String Code { get; set; }
        public String CodeId { get; set; }
        public Guid GroupId { get; set; }
        public String ConditionEvalCtxDataKey { get; set; }
        public String ConditionEvalCtxDataItemId { get; set; }
        public DateTime Created { get; set; }
        public DateTime ValidTo { get; set; }

        /// <summary>
        /// A code without a data item id acknowledges the whole group rather than a single item.
        /// </summary>
        public Boolean IsCodeForWholeGroup => ConditionEvalCtxDataItemId == null;
        #endregion

        /// <summary>
        /// Make a copy of entity with copy of all members.
        /// </summary>
        /// <returns></returns>
        public AckMessageCode Copy() {
            // A shallow copy is enough, since every member is a string or a value type.
            return (AckMessageCode)this.MemberwiseClone();
        }

        public AckMessageCode() {

        }
    }
}

/*
 * Holds one acknowledgement code with its group, optional data item and lifetime; Copy uses
 * MemberwiseClone, and every property is a string, Guid or DateTime, so the copy shares no mutable
 * state.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Action.Acknowledge
{
    public class AckMessageCode
    {
        public string Code { get; set; }
        public string CodeId { get; set; }
        public Guid GroupId { get; set; }
        public string ConditionEvalCtxDataKey { get; set; }
        public string ConditionEvalCtxDataItemId { get; set; }
        public DateTime Created { get; set; }
        public DateTime ValidTo { get; set; }
        /// <summary>
        /// A code whose data item id is null covers the whole group rather than one item.
        /// </summary>
        public bool IsCodeForWholeGroup { get { return ConditionEvalCtxDataItemId == null; } }

        public AckMessageCode Copy()
        {
            return (AckMessageCode)MemberwiseClone();
        }
    }
}

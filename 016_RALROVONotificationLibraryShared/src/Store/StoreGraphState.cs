/*
 * Snapshot of a graph's runtime state for storage. It holds group and parent graph identity, and
 * per-Guid lists of condition data. It also holds per-Guid action repetition counts, passive-end
 * and start-time values, the graph repetition count and an inner serialized context.
 */
using RALROVO.NotificationLibrary.Shared.Data;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RALROVO.NotificationLibrary.Shared.Store
{
    public class StoreGraphState
    {
        public DateTime StoredTime { get; set; }

        public Guid GroupId { get; set; }
        public string GroupVersion { get; set; }
        public Guid ParentGraph { get; set; }
        public string ParentGraphVersion { get; set; }

        public Dictionary<Guid, List<StorageGraphState_ConditionData>> GraphActualItem { get; set; }

        public Dictionary<Guid, int> ActionsRepetitionCount { get; set; }

        public bool IsInPassiveEnd { get; set; }
        public DateTime ActiveStartTime { get; set; }

        public int GraphRepetitionCount { get; set; }

        public StoreGraphStateCtx StoreGraphStateInnerCtx { get; set; }

        /// <summary>
        /// Both dictionaries start empty, so Copy can always iterate them.
        /// </summary>
        public StoreGraphState()
        {
            GraphActualItem = new Dictionary<Guid, List<StorageGraphState_ConditionData>>();
            ActionsRepetitionCount = new Dictionary<Guid, int>();
        }

        /// <summary>
        /// Deep copy. MemberwiseClone covers the value-type and string members. Both dictionaries,
        /// every condition data entry and the inner context are then copied, so the clone shares no
        /// collection with this state. A null inner context stays null.
        /// </summary>
        public StoreGraphState Copy()
        {
            StoreGraphState copy = (StoreGraphState)MemberwiseClone();

            copy.ActionsRepetitionCount =
                new Dictionary<Guid, int>(ActionsRepetitionCount);

            copy.GraphActualItem = new Dictionary<Guid, List<StorageGraphState_ConditionData>>();
            foreach (KeyValuePair<Guid, List<StorageGraphState_ConditionData>> kvp in GraphActualItem)
            {
                copy.GraphActualItem.Add(kvp.Key, new List<StorageGraphState_ConditionData>(kvp.Value.Select(x => x.Copy())));
            }

            copy.StoreGraphStateInnerCtx = StoreGraphStateInnerCtx?.Copy();

            return copy;
        }
    }
}

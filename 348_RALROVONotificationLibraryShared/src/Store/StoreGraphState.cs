/*
 * Snapshot of a graph's runtime state for a store. It records the group and parent graph with
 * their versions, the serialized state of the currently evaluated conditions grouped per Guid,
 * action repetition counts, passive-ending data and an optional serialized graph context. Copy
 * produces a fully independent snapshot, so one copy can change without touching another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public class StoreGraphState {
        public DateTime StoredTime { get; set; }

        // reference na graph + group
        public Guid GroupId { get; set; }
        public string GroupVersion { get; set; }
        public Guid ParentGraph { get; set; }
        public string ParentGraphVersion { get; set; }
        // aktuálně evaluované conditiony
        public Dictionary<Guid, List<StorageGraphState_ConditionData>> GraphActualItem { get; set; }

        // uchování celkového počtu spuštění akcí
        public Dictionary<Guid, int> ActionsRepetitionCount { get; set; }


        // podpora pro active / passive ending
        public bool IsInPassiveEnd { get; set; }
        public DateTime ActiveStartTime { get; set; }
        public int GraphRepetitionCount { get; set; }

        // stav Graph Ctx, pokud nějaký je
        public StoreGraphStateCtx StoreGraphStateInnerCtx { get; set; }

        /// <summary>
        /// Both dictionaries start empty, so Copy and callers can enumerate them without null
        /// checks.
        /// </summary>
        public StoreGraphState() {
            GraphActualItem = new Dictionary<Guid, List<StorageGraphState_ConditionData>>();
            ActionsRepetitionCount = new Dictionary<Guid, int>();
        }

        public StoreGraphState Copy() {
            // MemberwiseClone already copies the dates, ids, flags and counters; only the
            // reference-type members below need fresh instances.
            StoreGraphState ret = (StoreGraphState)this.MemberwiseClone();
            ret.ActionsRepetitionCount = new Dictionary<Guid, int>(this.ActionsRepetitionCount);
            ret.GraphActualItem = new Dictionary<Guid, List<StorageGraphState_ConditionData>>();
            foreach (var kv in this.GraphActualItem) {
                // Each condition list and each entry in it is copied, not just the dictionary.
                ret.GraphActualItem.Add(kv.Key, new List<StorageGraphState_ConditionData>(kv.Value.Select(x => x.Copy())));
            }
            ret.StoreGraphStateInnerCtx = this.StoreGraphStateInnerCtx?.Copy();
            return ret;
        }
    }
    public class StorageGraphState_ConditionData {
        // Guid Condition - musí se jednat o aktivní/actual instance, reference  
        public Guid ConditionId { get; set; }

        // serializovaný stav Condition
        public string SerializedObject { get; set; }
        public StorageGraphState_ConditionData Copy() {
            // A shallow clone is enough because both fields are a Guid and an immutable string.
            StorageGraphState_ConditionData ret = (StorageGraphState_ConditionData)this.MemberwiseClone();
            return ret;
        }
    }
}

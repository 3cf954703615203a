/*
 * Stores one condition's state as its id plus a serialized string.
 */
using System;

namespace RALROVO.NotificationLibrary.Shared.Store
{
    public class StorageGraphState_ConditionData
    {
        public Guid ConditionId { get; set; }
        public string SerializedObject { get; set; }

        /// <summary>
        /// MemberwiseClone is a full copy, since Guid and string need no deeper copying.
        /// </summary>
        public StorageGraphState_ConditionData Copy() =>
            (StorageGraphState_ConditionData)MemberwiseClone();
    }
}

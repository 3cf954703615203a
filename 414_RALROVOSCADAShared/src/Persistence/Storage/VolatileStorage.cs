using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// In-memory, process-lifetime cache of objects grouped into slots by Guid. Slots are created
    /// on first add and never removed.
    /// </summary>
    public class VolatileStorage
    {
        private Dictionary<Guid, VolatileStorageSlot> m_VolatileStorageSlots;

        public VolatileStorage()
        {
            m_VolatileStorageSlots = new Dictionary<Guid, VolatileStorageSlot>();
        }
        /// <summary>	
        /// The method adds the object in volatile storage and sign them by id string.
        /// Returns False, if the item is already presented in the storage, else True.
        /// </summary>
        /// <param name="itemId">The unique identifier of the new item.</param>
        /// <param name="item">The new item, that will be added in storage.</param>
        public bool AddToVolatileStorage(Guid slotId, string itemId, Object item)
        {
            // The outer dictionary is the lock for slot creation and for item access, so the slot
            // dictionaries are only touched while it is held.
            lock (m_VolatileStorageSlots)
            {
                VolatileStorageSlot storageSlot;

                if (!m_VolatileStorageSlots.ContainsKey(slotId))
                {
                    storageSlot = new VolatileStorageSlot(slotId);
                    m_VolatileStorageSlots.Add(slotId, storageSlot);
                }
                else
                {
                    storageSlot = m_VolatileStorageSlots[slotId];
                }

                // Adding an existing itemId keeps the first object and returns false; the new item
                // is dropped.
                return storageSlot.Add(itemId, item);
            }
        }

        /// <summary>	
        /// The method returns referenced object or <c>null</c>, if the item is not in storage.
        /// </summary>
        /// <param name="slotId">The identifier of the storage slot.</param>
        /// <param name="itemId">The unique identifier of the item.</param>
        public Object GetFromVolatileStorage(Guid slotId, string itemId)
        {
            lock (m_VolatileStorageSlots)
            {
                VolatileStorageSlot storageSlot;

                // An unknown slot and an unknown item both give null, as does an item that was
                // stored as null.
                if (m_VolatileStorageSlots.TryGetValue(slotId, out storageSlot))
                    return storageSlot[itemId];
                else
                    return null;
            }
        }
    }
}

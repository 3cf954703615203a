using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
    /// <summary>
    /// Holds the items of one slot. It is not synchronized itself and relies on VolatileStorage's
    /// lock.
    /// </summary>
    public class VolatileStorageSlot
    {
        /// <summary>
        /// Stored but never read in the shown code.
        /// </summary>
        private Guid m_Id;
        private Dictionary<string, Object> m_StorageItems;

        public VolatileStorageSlot(Guid slotId)
        {
            this.m_Id = slotId;

            this.m_StorageItems = new Dictionary<string, Object>();
        }

        /// <summary>	
        /// The method adds the object in volatile storage and sign them by id string.
        /// Returns False, if the item is already presented in the storage, else True.
        /// </summary>
        /// <param name="itemId">The unique identifier of the new item.</param>
        /// <param name="item">The new item, that will be added in storage.</param>
        internal bool Add(string itemId, Object item)
        {
            // A null itemId makes ContainsKey throw ArgumentNullException.
            if (!m_StorageItems.ContainsKey(itemId))
            {
                m_StorageItems.Add(itemId, item);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>	
        /// Returns the referenced object or <c>null</c>, if the item is not in storage.
        /// </summary>
        /// <param name="id">The unique identifier of the item.</param>
        public Object this[String id]
        {
            get
            {
                Object storedItem;

                // Unlike the Dictionary indexer, a missing key returns null rather than throwing
                // KeyNotFoundException.
                if (m_StorageItems.TryGetValue(id, out storedItem))
                    return storedItem;
                else
                    return null;
            }
        }
    }
}

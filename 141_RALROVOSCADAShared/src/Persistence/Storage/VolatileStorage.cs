/*
 * Keeps objects in memory, grouped into slots keyed by Guid, with each item in a slot keyed by a
 * string. One lock on the slot dictionary guards every add and get, including access to the slot's
 * own items. A slot is created on its first add, and lookups return null when the slot or item is
 * missing.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
  public class VolatileStorage
  {
    private Dictionary<Guid, VolatileStorageSlot> m_VolatileStorageSlots;

    public VolatileStorage()
    {
      m_VolatileStorageSlots = new Dictionary<Guid, VolatileStorageSlot>();
    }

    public bool AddToVolatileStorage(Guid slotId, string itemId, object item)
    {
      lock (m_VolatileStorageSlots)
      {
        VolatileStorageSlot volatileStorageSlot;
        if (!m_VolatileStorageSlots.ContainsKey(slotId))
        {
          volatileStorageSlot = new VolatileStorageSlot(slotId);
          m_VolatileStorageSlots.Add(slotId, volatileStorageSlot);
        }
        else
          volatileStorageSlot = m_VolatileStorageSlots[slotId];
        // Duplicate item IDs return false and keep the item stored first.
        return volatileStorageSlot.Add(itemId, item);
      }
    }

    public object GetFromVolatileStorage(Guid slotId, string itemId)
    {
      lock (m_VolatileStorageSlots)
      {
        if (m_VolatileStorageSlots.TryGetValue(slotId, out VolatileStorageSlot item))
          return item[itemId];
        return null;
      }
    }
  }
}

/*
 * Holds the string-keyed items of one volatile storage slot. It has no locking of its own and
 * relies on VolatileStorage's lock. The first item added under an ID is kept, and a lookup of an
 * unknown ID gives null.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Shared.Persistence.Storage
{
  public class VolatileStorageSlot
  {
    private Guid m_Id;
    private Dictionary<string, object> m_StorageItems;

    public object this[string id]
    {
      get
      {
        object obj;
        if (m_StorageItems.TryGetValue(id, out obj))
          return obj;
        return null;
      }
    }

    public VolatileStorageSlot(Guid slotId)
    {
      m_Id = slotId;
      m_StorageItems = new Dictionary<string, object>();
    }

    /// <summary>
    /// Returns true only when the ID is new; a later add with the same ID is ignored and returns
    /// false.
    /// </summary>
    internal bool Add(string itemId, object item)
    {
      if (!m_StorageItems.ContainsKey(itemId))
      {
        m_StorageItems.Add(itemId, item);
        return true;
      }
      return false;
    }
  }
}

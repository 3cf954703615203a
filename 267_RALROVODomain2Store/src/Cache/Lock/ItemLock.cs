using Microsoft.Extensions.Logging;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.Cache.Lock
{
  /// <summary>
  /// member to lock an item
  /// </summary>
  public class ItemLock : IDisposable
  {
    /// <summary>
    /// waiting time interval (milliseconds) before re-checking on locked items
    /// </summary>
    const int WaitingIntervalMs = 500;

    /// <summary>
    /// max bwaiting time (milliseconds) for locked item
    /// 1 minnute
    /// </summary>
    const int MaxWaitingTimeMs = 60000;

    /// <summary>
    /// locked items
    /// Key: item type
    /// Value: Key: item Id, value: list of ItemLock
    /// </summary>
    static Dictionary<string, Dictionary<Guid, List<ItemLock>>> m_LockedItems = new Dictionary<string, Dictionary<Guid, List<ItemLock>>>();

    /// <summary>
    /// object for locking the list of locked items to ensure thread safe
    /// </summary>
    static object m_LockedItemsLock = new object();

    /// <summary>
    /// private constructor
    /// </summary>
    private ItemLock(Guid itemId, string itemType, string transactionName)
    {
      m_ItemId = itemId;
      m_ItemType = itemType;
      m_TransactionName = transactionName;
    }

    /// <summary>
    /// instance of lock base
    /// </summary>
    ItemLockBase m_ItemLockBase;

    /// <summary>
    /// item id to be locked
    /// </summary>
    Guid m_ItemId;

    /// <summary>
    /// item type to be locked
    /// </summary>
    string m_ItemType;

    /// <summary>
    /// transaction name
    /// </summary>
    string m_TransactionName;

    /// <summary>
    /// wait for item to un-lock before lock it and create lock instance
    /// </summary>
    /// <param name="itemLockBase">instance of class type of ItemLockBase to be used to lock</param>
    /// <param name="itemId">item id to be locked</param>
    /// <param name="transactionName">transaction name</param>
    /// <param name="throwExcAfterTimeout">throw exception when it waits for too long</param>
    public static async Task<ItemLock> WaitAndCreateLock(ItemLockBase itemLockBase, Guid itemId, string transactionName, bool throwExcAfterTimeout = false)
    {
      string itemType = itemLockBase.GetItemType();
      // The lock entry is built once up front and the same instance is registered, so Dispose can
      // remove exactly it by reference.
      ItemLock itemLock = new ItemLock(itemId, itemType, transactionName);
      bool needToWait = true;
      bool timeout = false;
      int waitingTime = 0;
      while (true)
      {
        // All checks and changes on the shared table happen under one static lock, so testing for
        // an id and adding it happen together.
        lock (m_LockedItemsLock)
        {
          if (!m_LockedItems.ContainsKey(itemType))
          {
            m_LockedItems.Add(itemType, new Dictionary<Guid, List<ItemLock>>());
          }

          Dictionary<Guid, List<ItemLock>> itemLocksForType = m_LockedItems[itemType];
          // No entry for this id means nobody holds it; the first caller takes it at once.
          if (!itemLocksForType.ContainsKey(itemId))
          {
            // if there is not any lock for itemId, then set itemLock to Locked Item of
            // type itemType with itemId, i.e. to be locked.
            needToWait = false;
            itemLocksForType.Add(itemId, new List<ItemLock>() { itemLock });
            break;
          }
          else
          {
            // if there is already the lock for itemId, i.e. itemId is already locked.
            if (itemLocksForType[itemId].Any(x => x.m_TransactionName == transactionName))
            {
              // if there is already lock of itemId with transactionName, i.e. the lock of itemId
              // is owned by the same transaction, i.e. the lock is created by the own transaction
              // Then just add the locked itemLock to the current lock list
              // set block to false, it does not need to wait
              itemLocksForType[itemId].Add(itemLock);
              // Re-entrant: a request from a transaction that already holds the id is let in and
              // added to the list, so a transaction does not wait on itself. Each such entry must
              // be disposed.
              needToWait = false;
              break;
            }
            // Checked only while the id is held by another transaction; with a 500 ms step,
            // timeout is hit after 120 waits, about 60 s.
            if (waitingTime >= MaxWaitingTimeMs)
            {
              timeout = true;
            }
          }
        }
        if (needToWait && !timeout)
        {
          // if it needs to wait, and no timeou happens
          // log information
          itemLockBase.Logger?.LogTrace($"Wating for itemLock: type={itemType}, id={itemId}, transaction={transactionName} ");

          // using Task.Delay to add short delay
          waitingTime += WaitingIntervalMs;
          // The delay runs outside the lock so the holder can dispose meanwhile.
          await Task.Delay(WaitingIntervalMs);
        }
        else
        {
          break;
        }
      }
      // On timeout without throwing, the caller still gets an ItemLock although it was never added
      // to the table; disposing it finds nothing to remove.
      if (timeout)
      {
        // when timeout occurs, log error
        // Posible deadlock
        string logMessage = $"Timeout when waiting for locked item: type={itemType}, id={itemId}, transaction={transactionName} ";
        if (throwExcAfterTimeout)
        {
          // Only thrown when asked; the default logs and returns.
          throw new DomainException(Domain2.Shared.Exception.DomainExceptionType.STORE_ERROR, logMessage);
        }
        else
        {
          itemLockBase.Logger?.LogError(logMessage);
        }
      }
      return itemLock;
    }

    /// <summary>
    /// remove itemLock from Locked Items
    /// </summary>
    public void Dispose()
    {
      lock (m_LockedItemsLock)
      {
        // The type entry always exists once WaitAndCreateLock has run for this type, since type
        // entries are never removed.
        Dictionary<Guid, List<ItemLock>> itemLocksForType = m_LockedItems[m_ItemType];
        if (itemLocksForType.ContainsKey(m_ItemId))
        {
          List<ItemLock> itemLocks = itemLocksForType[m_ItemId];
          // remove the instance from the list
          itemLocks.Remove(this);
          // if item still exist in the locked item list
          // don't remove the itemId key from Item lock collection. 
          if (itemLocks.Count == 0)
          {
            // The id entry is dropped only when the last holder leaves, which is what lets a
            // waiting transaction take the id.
            itemLocksForType.Remove(m_ItemId);
          }
        }
      }
    }
  }
}

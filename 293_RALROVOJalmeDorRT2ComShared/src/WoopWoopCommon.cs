/*
 * Holds the write-side shared types: a conversion interface between local and UTC time, the queued
 * write record, and a queue that keeps at most one pending write per write element. Add replaces
 * the entry whose WriteElement is the same reference, keeping its position, or appends a new one;
 * Dequeue removes from the front. Both work under a lock on the list, and the volatile
 * m_DataToWritePresent flag mirrors whether the list is non-empty, so it can be read without
 * taking the lock.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
#pragma warning disable CS1591
  [Obsolete("Use IDataPointSink")]
  public delegate void OnWrittenToDeviceCallback();

  /// <summary>
  /// Interface pro konverzi datovych typu.
  /// </summary>
  public interface IConversionContext
  {
    DateTime GetLocalTimeFromUtc(DateTime utc);
    DateTime GetUtcTimeFromLocal(DateTime local);
  }

  /// <summary>
  /// Polozka fronty pro zapis.
  /// </summary>
  public struct WriteQueueItem<RGT, RGET, WET>
    where RGT : ReadGroup<RGET>
    where RGET : ReadElement
    where WET : WriteElement
  {
    private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    public IConversionContext ConversionContext;
    public Device<RGT, RGET, WET> Device;
    public WET WriteElement;
    public DateTime UtcTimestamp;
    public Object Value;
  }


  /// <summary>
  /// Generická popisovací (WRITE) fronta.
  /// </summary>
  class WriteQueue<RGT, RGET, WET>
    where RGT : ReadGroup<RGET>
    where RGET : ReadElement
    where WET : WriteElement
  {
    List<WriteQueueItem<RGT, RGET, WET>> m_Queue_ReqOwnLock;
    internal volatile bool m_DataToWritePresent;

    public WriteQueue()
    {
      m_Queue_ReqOwnLock = new List<WriteQueueItem<RGT, RGET, WET>>();
    }

    /// <summary>
    /// Example: with [A=1, B=2] queued, Add(A=3) gives [A=3, B=2], so only the latest value for A
    /// is written and it keeps its place ahead of B.
    /// </summary>
    public void Add(WriteQueueItem<RGT, RGET, WET> item)
    {
      bool itemReplaced = false;

      lock (m_Queue_ReqOwnLock)
      {
        for (int i = 0; i < m_Queue_ReqOwnLock.Count; i++)
        {
          if (ReferenceEquals(m_Queue_ReqOwnLock[i].WriteElement, item.WriteElement))
          {
            m_Queue_ReqOwnLock[i] = item;
            itemReplaced = true;
            break;
          }
        }
        if (!itemReplaced)
        {
          m_Queue_ReqOwnLock.Add(item);
        }
        // Set inside the lock, so a reader that sees true will find at least one item unless
        // another Dequeue takes it first.
        m_DataToWritePresent = true;
      }
    }

    internal WriteQueueItem<RGT, RGET, WET> Dequeue()
    {
      lock (m_Queue_ReqOwnLock)
      {
        if (m_Queue_ReqOwnLock.Count == 0)
        {
          // Dequeue on an empty queue throws ArgumentException instead of returning a default
          // item.
          throw new ArgumentException("No items in the queue.");
        }

        WriteQueueItem<RGT, RGET, WET> item = m_Queue_ReqOwnLock[0];
        m_Queue_ReqOwnLock.RemoveAt(0);
        // The flag is cleared only when the last item leaves, while still holding the lock.
        if (m_Queue_ReqOwnLock.Count == 0)
        {
          m_DataToWritePresent = false;
        }
        return item;
      }
    }

  }

#pragma warning restore CS1591
}

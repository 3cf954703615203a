using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Class contains routines for controlling items registered for a watchdog operation.
  /// </summary>
  public static class SimpleWatchdog
  {
    /// <summary>
    /// Registers an item for watchdog operation.
    /// </summary>
    public static void RegisterWatchdogItem(IWatchdogItem item, TimeSpan checkInterval)
    {
      lock (m_WatchdogItems)
      {
        // Registering the same item twice throws because Dictionary.Add rejects duplicate keys;
        // the timestamp is taken here and updated at each check.
        m_WatchdogItems.Add(item, new Tuple<TimeSpan, DateTime>(checkInterval, DateTime.UtcNow));

        // A new thread is started only if none is marked running; an old thread still sleeping
        // after the flag cleared exits when it wakes.
        if (m_WatchdogThread == null || m_WatchdogThreadRunning == false)
        {
          m_WatchdogThread = new Thread(DriveWatchdogExecute);
          m_WatchdogThreadRunning = true;

          // start it up
          m_WatchdogThread.Start();
        }
      }
    } // RegisterWatchdogItem

    /// <summary>
    /// Unregisters an item from watchdog operation.
    /// </summary>
    /// <param name="item"></param>
    public static void UnregisterWatchdogItem(IWatchdogItem item)
    {
      lock (m_WatchdogItems)
      {
        m_WatchdogItems.Remove(item);

        if (m_WatchdogItems.Count == 0)
        {
          // The thread exits on its next loop after the flag is seen false, up to two seconds
          // later.
          m_WatchdogThreadRunning = false;
        }
      }
    } // UnregisterWatchdogItem

    private static void DriveWatchdogExecute()
    {
      while (m_WatchdogThreadRunning)
      {
        // Items are checked at most every two seconds, so finer check intervals are not honoured.
        Thread.Sleep(2000);

        lock (m_WatchdogItems)
        {
          if (m_WatchdogThread != Thread.CurrentThread)
            break;

          foreach (var item in m_WatchdogItems.ToList())
          {
            // Only after the check interval has passed since the last check is the item asked;
            // CheckAndSetWatchdogState is skipped until then.
            if ((DateTime.UtcNow - item.Value.Item2) > item.Value.Item1)
            {
              m_WatchdogItems[item.Key] = new Tuple<TimeSpan, DateTime>(item.Value.Item1, DateTime.UtcNow);
              if (item.Key.CheckAndSetWatchdogState() == false)
              {
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "__WATCHDOG_MARKER__" + item.Key.GetWatchdogLog());
              }
            }
          } // foreach watchdogItem
        } // lock watchdogItems
      } // while m_WatchdogThreadRunning
    } // DriveWatchdogExecute

    /// <summary>
    /// Store a registered watchdog items along with their
    /// [check interval] and [last update timestamp].
    /// 
    /// Used in the watchdog thread.
    /// </summary>
    private static Dictionary<IWatchdogItem, Tuple<TimeSpan, DateTime>> m_WatchdogItems = new Dictionary<IWatchdogItem, Tuple<TimeSpan, DateTime>>();

    /// <summary>
    /// Thread for the whole watchdog service - tests <see cref="m_WatchdogItems"/>.
    /// </summary>
    private static Thread m_WatchdogThread;

    /// <summary>
    /// Marks watchdog thread as running; cleared when no items remain registered.
    /// </summary>
    private static volatile bool m_WatchdogThreadRunning = false;
  } // class SimpleWatchdog

} // namespace

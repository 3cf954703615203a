using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using RALROVO.Core.License;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Implements a simple watchdog mechanism.
  /// </summary>
  /// <remarks>
  /// <para>
  /// The implementation makes sure that there is one watchdog thread running if there is 
  /// at least one item registered.
  /// </para>
  /// <para>
  /// Each item is watched for each own precisely specified interval.
  /// </para>
  /// </remarks>
  public static class SimpleWatchdog
  {
    static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();

    private static Thread m_WatchdogThread = null;
    private static Dictionary<IWatchdogItem, Tuple<TimeSpan, DateTime>> m_WatchdogItems = new Dictionary<IWatchdogItem, Tuple<TimeSpan, DateTime>>();
    private static volatile bool m_WatchdogThreadRunning = false;

    /// <summary>
    /// Registers an item in the watchdog thread.
    /// </summary>
    /// <param name="item">The item to be watched.</param>
    /// <param name="checkInterval">The interval at which to check the item. Must be greater then <see cref="TimeSpan.Zero"/>.</param>
    public static void RegisterWatchdogItem(IWatchdogItem item, TimeSpan checkInterval)
    {
      lock (m_WatchdogItems)
      {
        // Dictionary.Add throws if the same item is registered twice. The timestamp recorded here
        // is the start of its interval; each check starts the next one.
        m_WatchdogItems.Add(item, new Tuple<TimeSpan, DateTime>(checkInterval, DateTime.UtcNow));

        // A new thread is started when none exists or the previous one was told to stop. A thread
        // still finishing its last 2 s sleep exits when it wakes.
        if (m_WatchdogThread == null || !m_WatchdogThreadRunning)
        {
          m_WatchdogThread = new Thread(DriveWatchdogExecute);
          m_WatchdogThreadRunning = true;
          m_WatchdogThread.Start();
        }
      }
    }

    /// <summary>
    /// Unregisters an item in the watchdog thread.
    /// </summary>
    /// <param name="item"></param>
    public static void UnregisterWatchdogItem(IWatchdogItem item)
    {
      lock (m_WatchdogItems)
      {
        m_WatchdogItems.Remove(item);
        if (m_WatchdogItems.Count == 0)
        {
          // The thread is not stopped here; it exits after its current sleep ends and it sees the
          // flag.
          m_WatchdogThreadRunning = false;
        }
      }
    }

    private static void DriveWatchdogExecute()
    {
      while (m_WatchdogThreadRunning)
      {
        // Items are checked at most every 2 s, so an interval shorter than that still fires with
        // about 2 s granularity.
        Thread.Sleep(2000);
        lock (m_WatchdogItems)
        {
          if (m_WatchdogThread != Thread.CurrentThread)
            break;
          foreach (var item in m_WatchdogItems.ToList())
          {
            if (DateTime.UtcNow - item.Value.Item2 > item.Value.Item1)
            {
              m_WatchdogItems[item.Key] = new Tuple<TimeSpan, DateTime>(item.Value.Item1, DateTime.UtcNow);
              if (!item.Key.CheckAndSetWatchdogState())
              {
                // Pokud item vrati false, je treba provest adekvatni zalohovani logu
                Rt2TraceSource.TraceEvent(TraceEventType.Error, 0, "__WATCHDOG_MARKER__" + item.Key.GetWatchdogLog());
              }
            }
          }
        }
      }
    }
  }
}

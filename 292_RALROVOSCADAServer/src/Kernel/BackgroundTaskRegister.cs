/*
 * Keeps a list of registered background task items and drops those whose task has finished (ran to
 * completion, faulted or canceled). Dropping happens at most once per cleaning period, and only
 * when a new item is registered. Stop makes every pass clean, then polls until the list is empty
 * or the timeout runs out.
 */
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Server.Kernel
{
  internal class BackgroundTaskRegister : IBackgroundTaskRegister
  {
    /// <summary>
    /// Static, so every instance shares it, and setting it in Stop changes it for all of them.
    /// </summary>
    static TimeSpan m_CleaningPeriod = TimeSpan.FromSeconds(10);

    List<BackgroundTaskItem> m_RunningTasks_ReqLock;
    DateTime m_NextCleaning;


    public BackgroundTaskRegister()
    {
      m_RunningTasks_ReqLock = new List<BackgroundTaskItem>();
      m_NextCleaning = DateTime.UtcNow.Add(m_CleaningPeriod);
    }


    /// <summary>
    /// The caller must hold the lock on the list. Removing at i and then stepping i back stops the
    /// next item from being skipped. Example: with [done, running], i=0 removes done, i becomes -1,
    /// and the next pass at i=0 checks running.
    /// </summary>
    void CleanFinishedTasks_ReqLock()
    {
      DateTime now = DateTime.UtcNow;

      if (now >= m_NextCleaning)
      {
        m_NextCleaning = now.Add(m_CleaningPeriod);

        for (int i = 0; i < m_RunningTasks_ReqLock.Count; i++)
        {
          TaskStatus status = m_RunningTasks_ReqLock[i].Task.Status;

          if (status == TaskStatus.RanToCompletion || status == TaskStatus.Faulted || status == TaskStatus.Canceled)
          {
            m_RunningTasks_ReqLock.RemoveAt(i);
            i--;
          }
        }
      }
    }


    public void Register(BackgroundTaskItem item)
    {
      lock (m_RunningTasks_ReqLock)
      {
        CleanFinishedTasks_ReqLock();

        m_RunningTasks_ReqLock.Add(item);
      }
    }


    public void Stop(TimeSpan timeout)
    {
      // The first pass may still wait for the time already scheduled, but once that time is
      // reached each pass cleans, because the next time becomes now plus zero.
      m_CleaningPeriod = TimeSpan.Zero;    // clean tasks at once

      DateTime limit = DateTime.UtcNow.Add(timeout);

      do
      {
        lock (m_RunningTasks_ReqLock)
        {
          CleanFinishedTasks_ReqLock();

          if (m_RunningTasks_ReqLock.Count == 0)
          {
            break;
          }
        }

        // Sleeps outside the lock so Register is not blocked between polls. The method returns
        // when the time limit passes, even if tasks remain.
        Thread.Sleep(100);
      }
      while (DateTime.UtcNow < limit);
    }
  }
}

/*
 * Periodically saves the current data point values of active projects in the background.
 * StartAsBackgroundTask runs DoLoop on a pool task and re-enters it after any error. DoLoop waits
 * out the configured interval, fetches the pending save items from the kernel data and spreads
 * their saves evenly over the interval. Waits run in one-second slices that watch the
 * application-finish token and re-read the interval setting. Cancellation ends the loop through
 * LoopEndException, and a changed setting restarts the countdown.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Configuration;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Server.Kernel
{
  class SaveCurrentValuesLoop
  {
    const int m_LogId = 69;

    KernelData m_Data;
    /// <summary>
    /// Null until the setting is first read; until then Interval falls back to 120 s.
    /// </summary>
    int? m_DataxRepeatIntervalSeconds;

    IServerEnvironment m_ServerEnvironment;
    CancellationToken m_ApplicationFinishCancellationToken;
    int m_StartLock;

    private TimeSpan Interval
    {
      get
      {
        return TimeSpan.FromSeconds(m_DataxRepeatIntervalSeconds.HasValue ? m_DataxRepeatIntervalSeconds.Value : 120);
      }
    }

    public SaveCurrentValuesLoop(KernelData data, IServerEnvironment serverEnvironment)
    {
      m_Data = data ?? throw new ArgumentNullException("data");
      m_ServerEnvironment = serverEnvironment ?? throw new ArgumentNullException("serverEnvironment");
      m_ApplicationFinishCancellationToken = serverEnvironment.ApplicationFinishCancellationToken;
      m_StartLock = 0;
    }
        
    /// <summary>
    /// Returns true as soon as the interval setting changes, or false once the full delay has
    /// passed. Delays of 10 ms or less, including negative ones, return false at once. Example: 2.5
    /// s is waited as 1 s, 1 s and 0.5 s, with the token and the setting checked after each slice.
    /// </summary>
    bool WaitAndCancelIfIntervalChanged(TimeSpan delay)
    {
      if(delay.Ticks > TimeSpan.TicksPerMillisecond * 10)
      {
        DateTime endDelayTime = DateTime.UtcNow + delay;
        TimeSpan remainingDelay = endDelayTime - DateTime.UtcNow;

        do
        {
          m_ApplicationFinishCancellationToken.WaitHandle.WaitOne(remainingDelay.TotalSeconds > 1.0 ? TimeSpan.FromSeconds(1.0) : remainingDelay);

          if(m_ApplicationFinishCancellationToken.IsCancellationRequested)
          {
            // Cancellation becomes LoopEndException so that it unwinds DoLoop and also stops the
            // restart loop in StartAsBackgroundTask.
            throw new LoopEndException();
          }

          if(UpdateIntervalAndDetectChange())
          {
            return true;
          }

          remainingDelay = endDelayTime - DateTime.UtcNow;
        } 
        while(remainingDelay.Ticks > 0);
      }

      return false;
    }

    bool UpdateIntervalAndDetectChange()
    {
      bool detectChange = false;
      // Read on every call, so a configuration change is noticed within about a second while
      // waiting; 24 * 60 * 60 is one day in seconds.
      int dataxRepeatInterval = AppSettingsGetter.GetInt32("DataxRepeatIntervalSeconds", 120, 10, 24 * 60 * 60);
      // The first call always counts as a change, so the starting interval is logged and sent to
      // statistics.
      if(m_DataxRepeatIntervalSeconds == null || dataxRepeatInterval != m_DataxRepeatIntervalSeconds.Value)
      {
        detectChange = true;
        m_DataxRepeatIntervalSeconds = dataxRepeatInterval;
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, m_LogId, "Loop for saving current values changed interval to {0} s.", m_DataxRepeatIntervalSeconds);
        m_ServerEnvironment.StatisticsService.SendServiceValue("system/dataxRepeatInterval", dataxRepeatInterval, "s", RALROVO.StatServer.Shared.MessageOperation.RATE_AVERAGE);
      }
      return detectChange;
    }

    public void StartAsBackgroundTask()
    {
      // The counter allows only one running loop. A second start undoes its own increment and logs
      // an error.
      if(Interlocked.Increment(ref m_StartLock) > 1)
      {
        Interlocked.Decrement(ref m_StartLock);
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, m_LogId, "Cannot start the loop for saving current values. It is already running.");
        return;
      }

      Task.Run(() =>
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, m_LogId, "Loop for saving current values started.");
          bool loop = true;
          while(loop)
          {
            try
            {
              DoLoop();
            }
            catch(LoopEndException)
            {
              loop = false;
              ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, m_LogId, "Loop for saving current values was cancelled.");
            }
            catch(Exception ex)
            {
              // After any other error the while loop calls DoLoop again, which starts a new
              // countdown from the current time.
              ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, m_LogId, "Error in loop for saving current values. {0}", ex.GetMessages(true));
            }
          }

          // Released only after cancellation, so the loop can then be started again.
          Interlocked.Decrement(ref m_StartLock);
        });
    }

    void DoLoop()
    {
      UpdateIntervalAndDetectChange();

      //this DateTime variable and the duration of the whole loop is internally separated from "Interval" variable
      //because "Interval" can change from configuration
      DateTime nextRunTime = DateTime.UtcNow.Add(Interval);
      while(true)
      {
        if(DateTime.UtcNow < nextRunTime)
        {
          if(WaitAndCancelIfIntervalChanged(nextRunTime - DateTime.UtcNow))
          {
            // A changed interval restarts the countdown from now with the new value, rather than
            // keeping the old due time.
            nextRunTime = DateTime.UtcNow.Add(Interval);
          }
          continue;
        }

        TimeSpan repeatInterval = Interval; //once per loop spin
        // The due time advances from the previous due time, not from when the saves finish. If a
        // spin overran, the new due time is already past and the next spin starts without waiting.
        nextRunTime += repeatInterval;

        List<CurrentDataSaveItem> csItems = m_Data.GetCurrentValuesSaveItems();
        if(csItems != null && csItems.Count > 0)
        {
          int doneCount = 0;
          TimeSpan elapsedInProjectSaves = TimeSpan.Zero;
          // Example: 120 s and 4 items give 30 s per item. If a save takes 5 s the loop then waits
          // 25 s; a save longer than 30 s gives a negative wait, which returns at once.
          TimeSpan itemDelay = new TimeSpan(repeatInterval.Ticks / csItems.Count);
          for(int i = 0; i < csItems.Count; i++)
          {
            TimeSpan savingDuration = SaveItem(csItems[i]);
            
            elapsedInProjectSaves += savingDuration;
            doneCount++;
            
            if(i < csItems.Count - 1)
            {
              if(WaitAndCancelIfIntervalChanged(itemDelay - savingDuration))
              {
                // On an interval change the remaining items are skipped for this spin, and no load
                // is reported.
                break;
              }
            }
          }

          if(doneCount == csItems.Count)
          {
            // Example: saves totalling 30 s of a 120 s interval give 25 %, traced as Verbose; 50 %
            // or more is traced as Information.
            double timeLoad = 100.0 * elapsedInProjectSaves.Ticks / repeatInterval.Ticks;
            ScadaServerTraceSource.Engine.TraceEvent(timeLoad < 50 ? TraceEventType.Verbose : TraceEventType.Information, m_LogId,
              "Total time of saving current values takes {0} % of configured RepeatInterval.", (int)timeLoad);
            m_ServerEnvironment.StatisticsService.SendServiceValue("system/dataxTimeLoad", timeLoad, "%", RALROVO.StatServer.Shared.MessageOperation.SET_ACTUAL);
          }
        }
      }
    }

    /// <summary>
    /// Returns the elapsed time in every case: saved, skipped because the project is not loaded or
    /// cannot save, or failed. Only a successful save is traced with its duration.
    /// </summary>
    private TimeSpan SaveItem(CurrentDataSaveItem item)
    {
      TimeSpan duration = new TimeSpan();
      DateTime startTime = DateTime.UtcNow;
      bool saved = false;

      try
      {
        ActiveProjectInfo activeProjectInfo = m_Data.TryGetActiveProjectInfo(item.ProjectId);
        if(activeProjectInfo == null || activeProjectInfo.CanSaveCurrentValues_ThreadSafe() == false)
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, m_LogId, "Current values saved skipped. Project: '{0}' {1}",
            item.ProjectId, (activeProjectInfo == null) ? "no longer loaded" : "is not running");
        }
        else
        {
          // Blocks the background thread until the asynchronous save finishes. The returned
          // duration therefore covers the whole save, and a failure lands in the catch below.
          m_Data.SaveDataPointCurrentValuesAsync(item.ProjectId, item.DataVersion, item.DataPoints).Wait();
          saved = true;
        }
      }
      catch(Exception ex)
      {
        ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, m_LogId, "Failed to save current values. Project: '{0}', Error: {1}", item.ProjectId, ex.GetMessages(true));
      }
      finally
      {
        duration = DateTime.UtcNow - startTime;
        if(saved)
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Information, m_LogId, "Current values saved. Project: '{0}', Duration: {1} ms",
            item.ProjectId, (long)duration.TotalMilliseconds);
        }
      }

      return duration;
    }
  }
}

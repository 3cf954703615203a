/*
 * Runs registered actions from a periodic timer. On each tick it copies the action list under a
 * lock and asks every action to run if its next-run time has come. Afterwards it removes the
 * actions marked for removal. The shared m_Executing flag, set and read under the same lock, keeps
 * ticks from overlapping and lets StopSchedulerTimer wait for a running pass. LoopEndException,
 * declared here too, is how SaveCurrentValuesLoop ends its loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Server.Kernel
{
  class LoopEndException : Exception
  {
    public LoopEndException() : base() { }
  }
  
  class Scheduler
  {
    private Timer m_SchedulerTimer;
    private volatile bool m_Executing;
    private List<SchedulerAction> m_Actions;
    
    public Scheduler()
    {
      m_SchedulerTimer = null;
      m_Actions = new List<SchedulerAction>();
    }

    public bool StartSchedulerTimer(TimeSpan period)
    {
      if(m_SchedulerTimer == null)
      {
        m_Executing = false;
        // The same value is used as due time and as period, so the first tick comes one period
        // after start. Starting again while the timer exists returns false.
        m_SchedulerTimer = new Timer(SchedulerTimerExecute, null, (int)period.TotalMilliseconds, (int)period.TotalMilliseconds);
        return true;
      }
      return false;
    }

    public void StopSchedulerTimer()
    {
      if(m_SchedulerTimer != null)
      {
        using(AutoResetEvent waitHandle = new AutoResetEvent(false))
        {
          // Dispose with a wait handle signals once the timer is disposed. The polling below then
          // waits in 500 ms steps until no pass is running.
          m_SchedulerTimer.Dispose(waitHandle);
          waitHandle.WaitOne();
        }
        m_SchedulerTimer = null;
      }

      //wait for finishing last timer action
      while(true)
      {
        lock(m_Actions)
        {
          if(m_Executing == false)
            break;
        }
        Thread.Sleep(500);
      }
    }

    public void AddAction(SchedulerAction action)
    {
      lock(m_Actions)
      {
        m_Actions.Add(action);
      }
    }

    public void RemoveAction(SchedulerAction action)
    {
      lock(m_Actions)
      {
        m_Actions.Remove(action);
      }
    }
    
    private void SchedulerTimerExecute(object state)
    {
      List<SchedulerAction> synchronousActionList = null;
      lock(m_Actions)
      {
        // A tick that arrives while an earlier pass is still running returns at once, so that tick
        // is skipped rather than queued.
        if(m_Executing)
          return;
        m_Executing = true;
        // Actions added or removed during a pass take effect from the next tick.
        synchronousActionList = new List<SchedulerAction>(m_Actions); //local copy to avoid deadlocks
      }

      try
      {
        List<SchedulerAction> removeList = new List<SchedulerAction>();
        for(int a = 0; a < synchronousActionList.Count; a++)
        {
          SchedulerAction action = synchronousActionList[a];

          if(action.Synchronous)
          {
            try
            {
              action.CheckSchedulePeriodAndPossiblyExecute(DateTime.UtcNow);
            }
            catch(Exception ex)
            {
              // A failing action is logged and the pass moves on to the next one.
              ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Error during execution of a scheduler action {0}: {1}", action.GetType().FullName, ex.ToString());
            }
          }
          else
          {
            throw new NotImplementedException("vypusteni threadu a zpetne nahlaseni, ze akce probehla");
          }
          // Marked actions are removed after every check, whether or not they ran on this tick. A
          // new action's next-run time starts at DateTime.MinValue, so its first check always runs
          // it, which means such actions run exactly once.
          if(action.RemoveAfterExecution)
          {
            removeList.Add(action);
          }
        }

        lock(m_Actions)
        {
          for(int r = 0; r < removeList.Count; r++)
          {
            m_Actions.Remove(removeList[r]);
          }
        }
      }
      finally
      {
        lock(m_Actions)
        {
          // Reset in finally so that an exception thrown out of the pass does not leave later
          // ticks returning early.
          m_Executing = false;
        }
      }
    }
    
  }

  public abstract class SchedulerAction
  {
    bool m_Synchronous;
    bool m_RemoveAfterExecution;
    TimeSpan m_Period;
    DateTime m_NextRun;

    /// <summary>
    /// Provede akci action.
    /// </summary>
    public abstract void Execute();

    public SchedulerAction(bool synchronous, bool removeAfterExecution)
      : this(synchronous, removeAfterExecution, TimeSpan.Zero)
    { 
    }

    /// <summary>
    /// A zero period, the default of the shorter constructor, makes the action due on every tick.
    /// </summary>
    public SchedulerAction(bool synchronous, bool removeAfterExecution, TimeSpan period)
    {
      m_Synchronous = synchronous;
      m_RemoveAfterExecution = removeAfterExecution;
      m_Period = period;
      m_NextRun = DateTime.MinValue;
    }

    public bool Synchronous { get { return m_Synchronous; } }
    public bool RemoveAfterExecution { get { return m_RemoveAfterExecution; } }

    internal void CheckSchedulePeriodAndPossiblyExecute(DateTime utcNow)
    {
      if(m_NextRun <= DateTime.UtcNow)
      {
        try
        {
          this.Execute();
        }
        catch(Exception ex)
        {
          ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Error during scheduling: {0}", ex.ToString());
          // Rethrown after logging so the scheduler also logs the failure with the action's type
          // name.
          throw;
        }
        finally
        {
          // Set in finally, so the next run is scheduled one period after this run ends, even when
          // Execute throws.
          m_NextRun = DateTime.UtcNow.Add(m_Period);
        }
      }
    }
  }

  class SimpleDelegateSchedulerAction : SchedulerAction
  {
    Action m_Action;

    public SimpleDelegateSchedulerAction(bool synchronous, bool removeAfterExecution, TimeSpan period, Action action)
      : base(synchronous, removeAfterExecution, period)
    {
      m_Action = action;
    }

    public override void Execute()
    {
      m_Action.Invoke();
    }
  }

}

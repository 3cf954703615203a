using System;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Ntp.Multithreading
{
  /// <summary>
  /// Runs one async action at a time, started by hand, by a timer or in a retry loop; the action
  /// always receives the token of the controller's own cancellation source.
  /// </summary>
  public class SingleTaskController : IDisposable
  {
    private SingleTaskControllerInfo m_Info;

    private Func<CancellationToken, Task> m_AsyncAction;

    private CancellationToken m_CancellationToken;

    private CancellationTokenSource m_CancellationTokenSource;

    private Timer m_Timer;

    private Task m_Task;

    public SingleTaskController(Func<CancellationToken, Task> asyncAction)
    {
      m_AsyncAction = asyncAction;
      m_Info = new SingleTaskControllerInfo();

      m_CancellationTokenSource = new CancellationTokenSource();
      m_CancellationToken = m_CancellationTokenSource.Token;

      // start with infinite period, with first scheduled after infinite time
      m_Timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
    }

    public void Dispose()
    {
      lock (this)
      {
        if (m_Task != null)
        {
          if (m_Task.IsCompleted)
            m_Task.Dispose();
          m_Task = null;
        }

        if (m_Timer != null)
        {
          m_Timer.Dispose();
          m_Timer = null;
        }
      }
    }

    public SingleTaskControllerInfo GetInfo()
    {
      lock (this)
      {
        return new SingleTaskControllerInfo()
        {
          IsRunning = m_Info.IsRunning,
          LastSuccess = m_Info.LastSuccess,
          IsSchedulerActive = m_Info.IsSchedulerActive,
          LastActionStart = m_Info.LastActionStart,
          LastActionEnd = m_Info.LastActionEnd
        };
      }
    }

    /// <summary>
    /// All state changes happen under lock(this), so a timer tick and a manual run cannot both
    /// start the action.
    /// </summary>
    private void RunAction(Func<SingleTaskControllerInfo, bool> condition = null)
    {
      lock (this)
      {
        // Once Cancel has been called, no new run starts again for the rest of this instance's
        // life.
        if (m_Info.IsRunning || m_CancellationToken.IsCancellationRequested)
          return; // if already in progress or cancellation is ordered than skip it
        if (condition != null && condition(m_Info) == false)
          return; // act code condition is false -> skip it

        m_Info.IsRunning = true;
        // LastSuccess is null while a run is in progress and becomes true or false only when the
        // run ends.
        m_Info.LastSuccess = null;
        m_Info.LastActionStart = DateTime.UtcNow;
        m_Info.LastActionEnd = null;

        // The lock is released before the action finishes, so the action may call GetInfo without
        // deadlocking.
        m_Task = Task.Run(async () =>
        {
          bool success = false;
          try
          {
            await m_AsyncAction(m_CancellationToken);
            success = true;
          }
          finally
          {
            // note that we can't throw any underlying exception, because we are in task
            lock (this)
            {
              m_Info.IsRunning = false;
              m_Info.LastSuccess = success;
              m_Info.LastActionStart = null;
              m_Info.LastActionEnd = DateTime.UtcNow;
            }
          }
        });
      }
    }

    // run - just one time and don't care about result
    public void Run()
    {
      RunAction();
    }

    // run - just one time and wait for it
    public void RunAndWait()
    {
      RunAction();
      Wait();
    }

    // run - if condition is meet
    public void RunActionIf(Func<SingleTaskControllerInfo, bool> condition)
    {
      RunAction(condition);
    }

    // runto - run any time until success and we can't break it manually except cancelation TS
    public void RunToSuccessAndWait(TimeSpan delayAfterFail)
    {
      // If LastSuccess is null when read, it counts as a failure and the loop tries again.
      bool success = false;
      while (success == false && m_CancellationToken.IsCancellationRequested == false)
      {
        RunAndWait();
        lock (this)
          success = m_Info.LastSuccess.GetValueOrDefault();

        if (success == false)
          m_CancellationToken.WaitHandle.WaitOne(delayAfterFail); // wait before next try
      }
    }

    // wait - just wait for task ending
    public void Wait()
    {
      // The task is taken under the lock but waited on outside it, because the task's finally
      // block needs the same lock.
      Task myTask = null;
      lock (this)
      {
        if (m_Info.IsRunning)
          myTask = m_Task;
      }

      if (myTask != null)
      {
        // Cancelling stops only this wait, not the running action; exceptions from the action are
        // swallowed here.
        try
        { myTask.Wait(m_CancellationToken); }
        catch
        { }
      }
    }

    // cancel - cancel any pending operation from run or runto (but not task itself)
    public void Cancel()
    {
      m_CancellationTokenSource.Cancel();
    }

    private void OnTimer(object state)
    {
      RunAction();
    }

    public void StartScheduler(TimeSpan dueTime, TimeSpan period)
    {
      lock (this)
      {
        // After Dispose the timer is null, so starting the scheduler then does nothing.
        if (m_Timer != null)
        {
          m_Info.IsSchedulerActive = true;
          m_Timer.Change(dueTime, period);
        }
      }
    }

    public void StopScheduler()
    {
      lock (this)
      {
        if (m_Timer != null)
        {
          m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
          m_Info.IsSchedulerActive = false;
        }
      }
    }
  }
}

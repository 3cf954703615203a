/*
 * Runs queued asynchronous actions one at a time, in order, on a single background loop, and
 * passes each action's exception, or null on success, to its callback. All state is guarded by a
 * lock on the queue object. Add starts the Execute loop only if none is running, and the loop
 * clears its flag under the same lock when it finds the queue empty, so an item added at that
 * moment starts a new loop. Start must be called before Add.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.Core.Ntp.Multithreading
{
  public readonly struct TaskWorkerItem
  {
    internal readonly Func<Task> TaskAction;
    internal readonly Action<Exception> OnFinish;

    public TaskWorkerItem(Func<Task> taskAction, Action<Exception> onFinish)
    {
      this.TaskAction = taskAction;
      this.OnFinish = onFinish;
    }
  }

  public class TaskWorkerQueue
  {
    // task queue must be checked under REQ lock
    private bool m_Processing_ReqQueueLock;
    private bool m_Enabled_ReqLock;
    private readonly Queue<TaskWorkerItem> m_Queue_ReqLock;
    /// <summary>
    /// Set to UInt32.MaxValue by the parameterless constructor.
    /// </summary>
    private readonly uint m_MaxQueueLength;

    public TaskWorkerQueue()
      : this(UInt32.MaxValue)
    { }

    public TaskWorkerQueue(uint maxLength)
    {
      m_Enabled_ReqLock = false;
      m_Queue_ReqLock = new Queue<TaskWorkerItem>();
      m_MaxQueueLength = maxLength;
      m_Processing_ReqQueueLock = false;
    }

    private void CheckEnabled_ReqLock(bool enabled)
    {
      if (m_Enabled_ReqLock != enabled)
        throw new InvalidOperationException(String.Format("Task queue must be {0}.", enabled));
    }

    public void Start()
    {
      lock (m_Queue_ReqLock)
      {
        CheckEnabled_ReqLock(false);
        m_Enabled_ReqLock = true;
      }
    }

    // timeout = 30 s
    // Vraci, jestli bylo odstaveni a vycisteni uspesne
    public async Task<bool> StopAndClear()
    {
      lock (m_Queue_ReqLock)
      {
        CheckEnabled_ReqLock(true);
        m_Queue_ReqLock.Clear();
        m_Enabled_ReqLock = false;

        // With no loop running there is nothing to wait for, so the stop succeeds immediately.
        if (!m_Processing_ReqQueueLock)
          return true;
      }

      // Polls once a second. Because of the post-decrement check, the body runs 31 times, about 31
      // seconds, before the method returns false while an action is still running.
      int timeoutCount = 30;
      do
      {
        await Task.Delay(1000);
        lock (m_Queue_ReqLock)
        {
          if (!m_Processing_ReqQueueLock)
            return true;
        }
      }
      while (timeoutCount-- > 0);

      return false;
    }

    // Threading = vse pod m_Queue_ReqLock, Processing pod m_Queue_ReqLock
    public void Add(TaskWorkerItem item)
    {
      lock (m_Queue_ReqLock)
      {
        CheckEnabled_ReqLock(true);
        if (m_Queue_ReqLock.Count > m_MaxQueueLength)
          throw new InvalidOperationException("Queue is full.");

        m_Queue_ReqLock.Enqueue(item);
        StartProcessing_ReqQueueLock();
      }
    }

    public void Clear()
    {
      lock (m_Queue_ReqLock)
      {
        m_Queue_ReqLock.Clear();
      }
    }

    // Method calling under REQ lock
    private void StartProcessing_ReqQueueLock()
    {
      if (!m_Processing_ReqQueueLock)
      {
        // The flag is set before Task.Run, under the caller's lock, so a second Add cannot start a
        // parallel loop.
        m_Processing_ReqQueueLock = true;

        Task.Run(Execute);
      }
    }

    // Threading = jen zde, Processing pod m_Queue_ReqLock
    private async Task Execute()
    {
      TaskWorkerItem? item;

      do
      {
        item = null;
        try
        {
          lock (m_Queue_ReqLock)
          {
            if (m_Queue_ReqLock.Count > 0)
              item = m_Queue_ReqLock.Dequeue();
            else
            {
              m_Processing_ReqQueueLock = false;
              break;
            }
          }

          // execute action
          if (item != null)
          {
            try
            {
              await item.Value.TaskAction();

              // An exception from the success callback is swallowed, so it is not reported again
              // as a failure of the action.
              try
              { item.Value.OnFinish?.Invoke(null); }
              catch
              { }
            }
            catch (Exception ex)
            {
              // If this failure callback throws, the outer catch swallows the exception and the
              // loop moves on to the next item.
              item.Value.OnFinish?.Invoke(ex);
            }
          }
        }
        catch
        { }
      }
      while (item != null);
    }
  }
}

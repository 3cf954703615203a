/*
 * IAsyncResult for work that runs on another thread. The worker reports progress through
 * LaunchProgressCallbackAndThrowIfActionIsCancelled and stores any failure in ThrownException. It
 * then calls CompleteTask once, which sets the completion flag, signals the wait handle and
 * invokes the callback on the worker thread.
 */
using System;
using System.Threading;

using RALROVO.Core.Access.Server;
using RALROVO.Core.Persistence.Storage;
using RALROVO.Core.Persistence.Remote.Server;

namespace RALROVO.Core.Access.Client
{
  public class RemoteActionAsyncResult : IAsyncResult
  {
    
    private readonly ManualResetEvent m_CompletedHandle;
    private readonly AsyncCallback m_Callback;
    private readonly Object m_State;

    private Exception m_ThrownException;
    private volatile Boolean m_Completed;
    /// <summary>
    /// Volatile, so a cancel set from another thread is seen by the worker at its next progress
    /// check.
    /// </summary>
    private volatile Boolean m_Cancelled;
    private AsyncActionProgressCallback m_Progress;
    public Exception ThrownException { get { return m_ThrownException; } set { m_ThrownException = value; } }

    internal bool Cancelled { set { m_Cancelled = value; } }
    public RemoteActionAsyncResult(AsyncCallback callback, Object state, AsyncActionProgressCallback progressCallback)
    {
      m_Callback = callback;
      m_State = state;
      m_Progress = progressCallback;
      m_CompletedHandle = new ManualResetEvent(false);
      m_Completed = false;
      m_ThrownException = null;
    }

    public void CompleteTask()
    {
      // The flag and the event are set before the callback runs, so the callback can call an End
      // method without blocking.
      m_Completed = true;
      m_CompletedHandle.Set();
      if (m_Callback != null)
        m_Callback(this);
    }

    public void LaunchProgressCallbackAndThrowIfActionIsCancelled(double percentDone)
    {
      // Either an earlier Cancelled flag or the progress callback setting its out value to true
      // throws ActionInterruptedException; once cancelled, the callback is not invoked.
      Boolean cancel = m_Cancelled;
      if (!cancel && m_Progress != null)
        m_Progress(this, percentDone, out cancel);

      if (cancel)
        throw new ActionInterruptedException();

    }

    #region IAsyncResult Members

    public object AsyncState
    {
      get { return m_State; }
    }

    public WaitHandle AsyncWaitHandle
    {
      get { return m_CompletedHandle; }
    }

    public bool CompletedSynchronously
    {
      get { return false; }
    }

    public bool IsCompleted
    {
      get { return m_Completed; }
    }

    #endregion

  }
}

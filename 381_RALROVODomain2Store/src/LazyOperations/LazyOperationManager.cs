/*
 * Runs queued deferred actions in the background, batched per timer tick, each batch inside one
 * Store transaction. AddAction appends to a static list guarded by a reader-writer lock. A 500 ms
 * auto-reset timer, started by the static constructor, calls the handler. The handler works
 * through the queue from the front, running and then removing each action.
 * WaitAndClearActionListAsync lets a caller wait for the queue to drain, then discards anything
 * left.
 */
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace RALROVO.Domain2.Store.LazyOperations
{
    internal class LazyOperationManager
    {
        /// <summary>
        /// Timer interval in milliseconds.
        /// </summary>
        private const int INTERNAL_TIMER_PERIOD = 500;
        private static List<Action<string>> m_ActionLst = new List<Action<string>>();
        private static ReaderWriterLockSlim m_ActionLstLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Set while a tick is running, so a tick that fires during a long batch returns at once
        /// instead of running the queue a second time.
        /// </summary>
        private static volatile bool m_IsLazyActionsInProgess = false;
        /// <summary>
        /// While set, AddAction rejects new actions and the handler skips its batch.
        /// </summary>
        private static Exception m_LastException = null;
        private static System.Timers.Timer m_InternalTimer = null;

        // static constructor
        static LazyOperationManager()
        {
            // The timer starts the first time the class is used, and System.Timers.Timer raises
            // Elapsed on thread pool threads.
            m_InternalTimer = new System.Timers.Timer();
            m_InternalTimer.Elapsed += new ElapsedEventHandler(DoLazyActionsEvent);
            m_InternalTimer.Interval = INTERNAL_TIMER_PERIOD;
            m_InternalTimer.AutoReset = true;
            m_InternalTimer.Start();
        }

        // public
        public static void AddAction(Action<string> action)
        {
            if (action == null)
            {
                throw new DomainException(DomainExceptionType.GeneralInternalError, "LazyOperationManager: action can't be null!");
            }
            if (m_LastException != null)
            {
                throw new DomainException(DomainExceptionType.GeneralInternalError, "LazyOperationManager: last operation throw an error");
            }

            m_ActionLstLock.EnterWriteLock();
            try
            {
                m_ActionLst.Add(action);
            }
            finally
            {
                m_ActionLstLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Returns the head without removing it. The action stays counted in GetActionLstCount
        /// until it finishes.
        /// </summary>
        private static Action<string> GetNextAction()
        {
            m_ActionLstLock.EnterReadLock();
            try
            {
                if (m_ActionLst.Count > 0)
                {
                    return m_ActionLst[0];
                }
                return null;
            }
            finally
            {
                m_ActionLstLock.ExitReadLock();
            }
        }
        public static int GetActionLstCount()
        {
            m_ActionLstLock.EnterReadLock();
            try
            {
                return m_ActionLst.Count;
            }
            finally
            {
                m_ActionLstLock.ExitReadLock();
            }
        }
        private static void ClearActionList()
        {
            m_ActionLstLock.EnterWriteLock();
            try
            {
                m_ActionLst.Clear();
            }
            finally
            {
                m_ActionLstLock.ExitWriteLock();
            }
        }
        private static void RemoveAction(Action<string> action)
        {
            m_ActionLstLock.EnterWriteLock();
            try
            {
                m_ActionLst.Remove(action);
            }
            finally
            {
                m_ActionLstLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Polls every 100 ms until the queue is empty or timeoutMilisec + 100 ms pass, which is
        /// about 10100 ms by default. It then clears whatever is still queued, so actions not run
        /// by then are dropped. Task.Run keeps the Thread.Sleep polling off the caller's thread.
        /// </summary>
        public async static Task WaitAndClearActionListAsync(int timeoutMilisec = 10 * 1000)
        {
            if (GetActionLstCount() > 0)
            {
                await Task.Run(() =>
                {
                    System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                    timer.Start();
                    while (timer.ElapsedMilliseconds < (timeoutMilisec + 100))
                    {
                        Thread.Sleep(100);
                        if (GetActionLstCount() == 0)
                            break;
                    }
                    timer.Stop();
                });
                ClearActionList();
            }
        }

        // private static
        private static void DoLazyActionsEventHandler()
        {
            if (!m_IsLazyActionsInProgess)
            {
                m_IsLazyActionsInProgess = true;
                try
                {
                // Snapshots the count, so actions added during this batch wait for a later tick.
                int numberOfLazyActions = GetActionLstCount();
                if ((numberOfLazyActions > 0) && (m_LastException == null))
                {
                    // A new Guid per batch gives each transaction a unique name. Every action in
                    // the batch receives this name as its argument.
                    string transactionName = "LazyOperationManager_ActionBundle_" + Guid.NewGuid().ToString();
                    Store store = Store.GetInstance();
                    store.StartTransaction(transactionName, true);
                    using (new StoreStatisticsOperator(transactionName, "LazyOperationManager.ActionBundle"))
                    {
                        try
                        {
                            int i = 0;
                            while (i < numberOfLazyActions)
                            {
                                // Actions run in the order they were added.
                                Action<string> action = GetNextAction();
                                if (action != null)
                                {
                                    try
                                    {
                                        using (new StoreStatisticsOperator(transactionName, "LazyOperationManager.Action"))
                                        {
                                            action(transactionName);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Domain2TraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, Thread.CurrentThread.ManagedThreadId,
                                            " >> RALROVO.Domain2 Server Exception: LazyOperationManager {0}", e.ToString());
                                        Domain2TraceSource.Engine.Flush();
                                    }
                                    finally
                                    {
                                        // Removes the action even when it threw, so a failing
                                        // action is not retried on the next tick.
                                        RemoveAction(action);
                                        i++;
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            store.CommitTransaction(transactionName);
                        }
                    }
                }
                }
                finally
                {
                    m_IsLazyActionsInProgess = false;
                }
            }
        }
        private static void DoLazyActionsEvent(object sender, ElapsedEventArgs e)
        {
            DoLazyActionsEventHandler();
        }
    }
}

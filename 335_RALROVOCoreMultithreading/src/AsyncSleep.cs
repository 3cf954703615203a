using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// It is a collection of sleepers. Each sleeper is like a sleep timer with its timeout. The class sends notifications for 
    /// expired sleepers based on the base timer period. So all timeouts should be a multiple of the base period
    /// this class has been specifically created to improve performance in scenarios where there is a need to await
    /// due to same reasons for big numbers. It basically replaces the task.delay by similar functionality but it is
    /// indeded for a scenario when there are many waiting items and when the time resolution is not important.
    /// The class is thread safe
    /// </summary>
    public class AsyncSleep: IDisposable
    {

        /// <summary>
        /// An awaitable handle for one sleep; it can be reused for later sleeps because Sleep
        /// resets it each time.
        /// </summary>
        public class Sleeper: System.Runtime.CompilerServices.INotifyCompletion {
           
            /// <summary>
            /// A marker stored in place of the continuation once the timer has fired before
            /// anything awaited, so a late OnCompleted can still run it.
            /// </summary>
            private static readonly Action m_Sentinel = () => { };
            internal long TotalMs;
            private Action m_Continuation;
            public bool Active
            {
                get { return m_Active; }
                set { m_Active = value; }
            }
            internal volatile bool m_Active = true;
            
            public Sleeper()
            {
                Reset();
            }
            
            internal void Reset() {
                m_Continuation = null;
            }

            internal void DoContinue() {
                // Either the timer or OnCompleted gets here first; the compare-exchange lets
                // exactly one of them see the other's value and schedule the continuation.
                var c = m_Continuation ?? Interlocked.CompareExchange(ref m_Continuation, m_Sentinel, null);
                if (c != null)
                {
                    // The continuation runs on the pool, so the timer callback never runs caller
                    // code while it holds the queue lock.
                    Task.Run(c);                    
                }
            }
            
           
            public Sleeper GetAwaiter() { return this; }
           
            /// <summary>
            /// Always false, so every await goes through OnCompleted and resumes only after the
            /// timer has passed this sleeper.
            /// </summary>
            public bool IsCompleted { get { return false; } }
           
            /// <summary>
            /// If the sentinel is already set, the timer fired first and the continuation has to be
            /// started here instead.
            /// </summary>
            public void OnCompleted(Action continuation) {
                if (m_Continuation == m_Sentinel ||
                    Interlocked.CompareExchange(ref m_Continuation, continuation, null) == m_Sentinel)
                {
                    Task.Run(continuation);
                }
            }


            public void GetResult() {}

        }


        private volatile bool m_Running;
        private int m_BasePeriodAsMs;
        private List<Sleeper> m_SleepersQueue;
        private Timer m_Timer;
        private Stopwatch m_StopWatch;
        private long m_LastElapsedMs;

         /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseTimerPeriod">The base of time interval in ms. The timeouts of all items should be multiples of the base 
        /// time range to have the best precision, because the items are removed always after the base period expires.</param>
        public AsyncSleep(TimeSpan baseTimerPeriod)
        {
            if (baseTimerPeriod <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("baseTimerPeriod");
            }
            if (baseTimerPeriod >= TimeSpan.FromMilliseconds(Int32.MaxValue))
            {
                throw new ArgumentOutOfRangeException("baseTimerPeriod");
            }

            m_SleepersQueue = new List<Sleeper>(10);
            // The range checks above keep this cast inside int.
            m_BasePeriodAsMs = (int)baseTimerPeriod.TotalMilliseconds;
            m_Running = false;


            m_StopWatch = new Stopwatch();
            m_StopWatch.Start();
            m_LastElapsedMs = m_StopWatch.ElapsedMilliseconds;

            // The callback first fires immediately and then once every base period, so each
            // wake-up can arrive up to one period late.
            m_Timer = new Timer(ExecuteTimer, null, TimeSpan.Zero, baseTimerPeriod);

        }

      

        private void ExecuteTimer(object state)
        {
            lock (m_SleepersQueue)
            {
                // This guards against a reentrant call on the same thread; timer callbacks that
                // overlap on other threads already wait on the lock.
                if (!m_Running)
                {
                    m_Running = true;                    
                }                    
                else
                {
                    return;
                }

                try
                {
                    var currentElapsedMs = m_StopWatch.ElapsedMilliseconds;
                    // This is measured elapsed time, not the nominal period, so late callbacks
                    // still count down correctly. For example, a callback that arrives 250 ms
                    // after the last one takes 250 from every sleeper.
                    var diff = currentElapsedMs - m_LastElapsedMs;
                    if (diff < 0)
                    {
                        diff = -diff;
                    }
                    m_LastElapsedMs = currentElapsedMs;

                    for (int i = 0; i < m_SleepersQueue.Count; i++)
                    {
                        var s = m_SleepersQueue[i];
                        s.TotalMs -= diff;

                        // Setting Active to false wakes the sleeper on the next tick, whatever
                        // time it has left.
                        if (s.TotalMs <= 0 || !s.m_Active)
                        {
                            m_SleepersQueue.RemoveAt(i);
                            // Stepping back keeps the loop from skipping the element that moved
                            // into the removed slot.
                            i--;
                            s.DoContinue();
                        }
                    }

                }
                catch
                {
                }
                finally
                {
                    m_Running = false;
                }
            }
        }


        /// <summary>
        /// Sleep
        /// </summary>
        /// <param name="sleeper">The descriptor of item to sleep</param>
        /// <param name="timeout">The timeout</param>
        public async Task Sleep(Sleeper sleeper, TimeSpan timeout)
        {
            await Sleep(sleeper, (int)timeout.TotalMilliseconds);
        }

        /// <summary>
        /// Sleep
        /// </summary>
        /// <param name="sleeper">The descriptor of item to sleep</param>
        /// <param name="timeout">The timeout in ms</param>
        public async Task Sleep(Sleeper sleeper, int timeout)
        {
            // An inactive sleeper is never queued and completes straight away.
            if (sleeper.m_Active)
            {
                // The continuation is cleared because a reused sleeper may still hold the sentinel
                // from its last wake-up.
                sleeper.Reset();
                // A zero or negative timeout still waits until the next tick.
                sleeper.TotalMs = timeout;
                lock (m_SleepersQueue)
                {
                  
                    m_SleepersQueue.Add(sleeper);
                }
                await sleeper;
            }
            else
            {
                await Task.FromResult(true);
            }
            
        }
            /// <summary>
            /// Dispose
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
            }

            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    m_Timer.Dispose();
                }
            }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    /// <summary>
    /// Lets many awaiting callers sleep on one shared timer instead of one timer each. Wake-ups are
    /// accurate only to the base period.
    /// </summary>
    public class AsyncSleep : IDisposable
    {
        volatile bool m_Running;
        int m_BasePeriodAsMs;
        System.Collections.Generic.List<Sleeper> m_SleepersQueue;
        Timer m_Timer;
        Stopwatch m_StopWatch;
        long m_LastElapsedMs;

        /// <summary>
        /// Constructor
        /// </summary>
        public AsyncSleep(TimeSpan baseTimerPeriod)
        {
            if (baseTimerPeriod <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("baseTimerPeriod");
            }
            // Timer periods must fit in an int count of milliseconds.
            if (baseTimerPeriod >= TimeSpan.FromMilliseconds(int.MaxValue))
            {
                throw new ArgumentOutOfRangeException("baseTimerPeriod");
            }

            m_SleepersQueue = new List<Sleeper>(10);
            m_BasePeriodAsMs = (int)baseTimerPeriod.TotalMilliseconds;
            m_Running = false;

            m_StopWatch = new Stopwatch();
            m_StopWatch.Start();
            m_LastElapsedMs = m_StopWatch.ElapsedMilliseconds;

            m_Timer = new Timer(ExecuteTimer, null, TimeSpan.Zero, baseTimerPeriod);
        }

        /// <summary>
        /// This function is executed by the framework in specified base intervals 
        /// </summary>
        /// <param name="state"></param>
        private void ExecuteTimer(object state)
        {
            lock (m_SleepersQueue)
            {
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
                    // The elapsed time is measured with the stopwatch, not counted in ticks, so
                    // late or skipped timer callbacks still subtract the right amount.
                    long currentElapsedMs = m_StopWatch.ElapsedMilliseconds;
                    long subtractMs = currentElapsedMs - m_LastElapsedMs;

                    if (subtractMs < 0)
                    {   // should not happen
                        subtractMs = -subtractMs;
                    }

                    m_LastElapsedMs = currentElapsedMs;

                    for (int i = 0; i < m_SleepersQueue.Count; i++)
                    {
                        var sleeper = m_SleepersQueue[i];
                        sleeper.TotalMs -= subtractMs;
                        // Removing a sleeper that has been deactivated wakes it early. The index
                        // is stepped back so the next entry is not skipped.
                        if (sleeper.TotalMs <= 0 || !sleeper.m_Active)
                        {
                            m_SleepersQueue.RemoveAt(i);
                            i--;
                            sleeper.DoContinue();
                        }
                    }
                }
                catch { }
                finally
                {
                    this.m_Running = false;
                }
            }
        }

        /// <summary>
        /// This function can be used in 'async Task' as sleep function
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task Sleep(Sleeper sleeper, TimeSpan timeout)
        {
            await this.Sleep(sleeper, (int)timeout.TotalMilliseconds);
        }

        /// <summary>
        /// This function can be used in 'async Task' as sleep function
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task Sleep(Sleeper sleeper, int timeout)
        {
            if (sleeper.m_Active)
            {
                // Clearing the continuation lets the same sleeper be reused for another wait.
                sleeper.Reset();

                lock (m_SleepersQueue)
                {
                    // Adds the time already passed since the last tick, which the next tick subtracts.
                    sleeper.TotalMs = timeout + (m_StopWatch.ElapsedMilliseconds - m_LastElapsedMs);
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
        /// This function disposes of all resources that must be disposed manually
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// This function disposes of all resources that must be disposed manually
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Timer.Dispose();
            }
        }

        /// <summary>
        /// Class holst informarmation about requested sleeper.
        /// </summary>
        public class Sleeper : INotifyCompletion
        {
            internal long TotalMs;
            static Action m_Sentinel = () => { };

            public bool Active { get { return m_Active; } set { m_Active = value; } }

            internal volatile bool m_Active = true;
            /// <summary>
            /// Continue action when the timer finished.
            /// </summary>
            Action m_Continuation;

            public Sleeper()
            {
                Reset();
            }

            internal void Reset()
            {
                this.m_Continuation = null;
            }

            /// <summary>
            /// Runs the continuation if it is already registered. Otherwise it stores the sentinel
            /// so that a later OnCompleted sees the wake-up and runs at once; this closes the race
            /// between the timer and registration.
            /// </summary>
            internal void DoContinue()
            {
                var continuation = this.m_Continuation ?? Interlocked.CompareExchange(ref this.m_Continuation, Sleeper.m_Sentinel, null);

                if (continuation != null)
                {
                    Task.Run(continuation);
                }
            }

            /// <summary>
            /// Sleeps this sleeper on the shared 50 ms time base (the SSCP driver 322 pauses so between requests).
            /// </summary>
            public Task Sleep(int timeout) => RALROVO.SCADA.Shared.Runtime.AsyncSleepHelper.TimeBase50ms.Sleep(this, timeout);

            public Sleeper GetAwaiter() { return this; }
            public bool IsCompleted { get { return false; } }

            /// <summary>
            /// If the timer fired first, the sentinel is already in place and the continuation runs
            /// now; otherwise it is stored for DoContinue to run.
            /// </summary>
            public void OnCompleted(Action continuation)
            {
                if (this.m_Continuation == m_Sentinel || Interlocked.CompareExchange(ref this.m_Continuation, continuation, null) == m_Sentinel)
                {
                    Task.Run(continuation);
                }
            }

            public void GetResult() { }
        }
    }
}

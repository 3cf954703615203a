/*
 * Resumes awaiting code after a delay measured by one shared periodic timer, instead of one timer
 * per wait. Sleep stores the remaining milliseconds on a reusable Sleeper, adds it to a locked
 * list and awaits it. Each timer tick subtracts the time since the previous tick from every entry
 * and releases those that reach zero or were deactivated. The Sleeper is its own awaiter and
 * starts its continuation on the thread pool. A sentinel lets the release and the await happen in
 * either order. Wake-ups are only as precise as the timer period.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Multithreading
{
    public class AsyncSleep : IDisposable
    {
		/// <summary>
		/// Awaitable handle for one wait. It can be reused for later waits because Sleep resets it.
		/// Setting Active to false makes the next tick release it early and makes Sleep return
		/// without queuing it.
		/// </summary>
		public class Sleeper : INotifyCompletion
		{
            /// <summary>
            /// Marker stored in m_Continuation when the sleeper is released before any continuation
            /// was registered. It does nothing itself.
            /// </summary>
            private static readonly Action m_Sentinel = () => { };
            /// <summary>
            /// Milliseconds still to wait. Sleep writes it and each tick decrements it, both under
            /// the list lock.
            /// </summary>
            internal long TotalMs;
            internal volatile bool m_Active = true;
            public bool Active { get => m_Active; set => m_Active = value; }
            private Action m_Continuation;

			public Sleeper()
			{
				Reset();
			}

			internal void Reset()
			{
				m_Continuation = null;
			}

            /// <summary>
            /// If a continuation is already stored, it is run. Otherwise the sentinel is swapped in
            /// so that a later OnCompleted runs its continuation at once. If OnCompleted wins the
            /// swap, the exchange returns its continuation and it is run here instead.
            /// </summary>
            internal void DoContinue()
            {
                Action originalContinuation = m_Continuation
                    ?? Interlocked.CompareExchange(ref m_Continuation, m_Sentinel, null);
                if (originalContinuation != null)
                    Task.Run(originalContinuation);
            }

            public Sleeper GetAwaiter() { return this; }

            /// <summary>
            /// Always false, so every await goes through OnCompleted, even when a tick has already
            /// released the sleeper.
            /// </summary>
            public bool IsCompleted { get { return false; } }

            /// <summary>
            /// Stores the continuation for DoContinue. If the sentinel is already there, or comes
            /// back as the exchange result, the release already happened and the continuation is
            /// started directly.
            /// </summary>
            public void OnCompleted(Action continuation)
            {
                if (m_Continuation == m_Sentinel
                    || Interlocked.CompareExchange(
                        ref m_Continuation, continuation, null) == m_Sentinel)
                {
                    Task.Run(continuation);
                }
            }

            public void GetResult() { }
		}



        /// <summary>
        /// Set during a tick pass. A tick that finds it set returns without processing.
        /// </summary>
        private volatile bool m_Running;

        private int m_BasePeriodAsMs;
        private List<Sleeper> m_SleepersQueue;
        private Timer m_Timer;

        private Stopwatch m_StopWatch;
        private long m_LastElapsedMs;


        public AsyncSleep(TimeSpan baseTimerPeriod)
        {
            // The period must be positive and below Int32.MaxValue milliseconds, because it is
            // kept as an int.
            if (baseTimerPeriod <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("baseTimerPeriod");
            }
            if (baseTimerPeriod >= TimeSpan.FromMilliseconds(Int32.MaxValue))
            {
                throw new ArgumentOutOfRangeException("baseTimerPeriod");
            }
            m_SleepersQueue = new List<Sleeper>(10);
            m_BasePeriodAsMs = (int)baseTimerPeriod.TotalMilliseconds;
            m_Running = false;

            m_StopWatch = new Stopwatch();
            m_StopWatch.Start();
            m_LastElapsedMs = m_StopWatch.ElapsedMilliseconds;

            // A due time of zero makes the first tick run right away, then once per period.
            m_Timer = new Timer(ExecuteTimer, null, TimeSpan.Zero, baseTimerPeriod);
        }



        private void ExecuteTimer(object state)
        {
            lock (m_SleepersQueue)
            {
                if (m_Running)
                {
                    return;
                }
                else
                {
                    m_Running = true;
                }
                try
                {
                    var elapsedMs = m_StopWatch.ElapsedMilliseconds;
                    // Time since the previous tick, subtracted from every queued sleeper. For
                    // example, ticks at 1000 and 1050 ms give 50.
                    var totalElapsedMs = (elapsedMs - m_LastElapsedMs);
                    if (totalElapsedMs < 0)
                        totalElapsedMs = -totalElapsedMs;
                    m_LastElapsedMs = elapsedMs;

                    // iterate and process all sleepers
                    for (int i = 0; i < m_SleepersQueue.Count; i++)
                    {
                        Sleeper sleeper = m_SleepersQueue[i];
                        sleeper.TotalMs -= totalElapsedMs;
                        // Deactivated sleepers are released on the next tick even if they still
                        // have time left.
                        if (sleeper.TotalMs <= 0 || !sleeper.m_Active)
                        {
                            // execute this sleeper
                            m_SleepersQueue.RemoveAt(i);
                            // Steps back after RemoveAt so the element shifted into slot i is not
                            // skipped.
                            i--;
                            sleeper.DoContinue();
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


        public async System.Threading.Tasks.Task Sleep(Sleeper sleeper, TimeSpan timeout)
        {
            // The TimeSpan is truncated to whole milliseconds, e.g. 1.9 ms becomes 1.
            await Sleep(sleeper, (int)timeout.TotalMilliseconds);

        }
        public async System.Threading.Tasks.Task Sleep(Sleeper sleeper, int timeout)
        {
            // An inactive sleeper completes at once and is never queued.
            if (sleeper.m_Active)
            {
                // Clears any continuation or sentinel left from an earlier wait, so this await
                // registers fresh.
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

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only stops the timer. Sleepers still in the list are not released here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Timer.Dispose();
            }
        }
    }
}

/*
 * Runs a set of named parts, each on its own thread, and keeps them in step through a shared state
 * barrier. The engine holds the parts under a reader-writer lock; adding a part raises the barrier
 * count, and removing one while running is deferred until a transition finishes. A transition is
 * issued through EngineStateBarrier, and each part joins it by calling CheckState. The last part
 * to arrive commits the new state and fires TransitionFinished, so the engine can drop pending
 * parts while every other part is still held at the barrier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    public class Engine
    {
        /// <summary>
        /// Recursion is allowed, so Stop can reach OnTransitionFinished while it already holds the
        /// write lock.
        /// </summary>
        private ReaderWriterLockSlim m_RunLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private IList<EnginePart> m_Parts = new List<EnginePart>();
        private IList<EnginePart> m_PartsToRemove = new List<EnginePart>();

        public EngineStateBarrier EngineState
        {
            get; private set;
        }

        /// <summary>
        /// Checked before and again after taking the write lock, so concurrent Run or Stop calls
        /// act once and a racing second call throws.
        /// </summary>
        private bool m_IsRunning;

        public Engine()
        {
            EngineState = new EngineStateBarrier();
            EngineState.TransitionFinished += OnTransitionFinished;
        }

        public void Run()
        {
            if (!m_IsRunning)
            {
                m_RunLock.EnterWriteLock();

                try
                {
                    if (m_IsRunning)
                    {
                        throw new ApplicationException();
                    }

                    m_IsRunning = true;

                    foreach (var part in Parts)
                    {
                        part.Run();
                    }
                }
                finally
                {
                    m_RunLock.ExitWriteLock();
                }
            }
        }

        public void Stop()
        {
            if (m_IsRunning)
            {
                m_RunLock.EnterWriteLock();

                try
                {
                    if (!m_IsRunning)
                    {
                        throw new ApplicationException();
                    }

                    // StopWait joins each part's thread, so all parts have left their loops before
                    // pending removals are applied.
                    foreach (var part in Parts)
                    {
                        part.StopWait();
                    }

                    // Cleared first, so OnTransitionFinished removes pending parts without calling
                    // Stop on parts that are no longer running.
                    m_IsRunning = false;
                    OnTransitionFinished();
                }
                finally
                {
                    m_RunLock.ExitWriteLock();
                }
            }
        }

        public IEnumerable<EnginePart> Parts
        {
            get
            {
                return m_Parts;
            }
        }

        public void AddPart(EnginePart part)
        {
            m_RunLock.EnterWriteLock();

            try
            {
                this.m_Parts.Add(part);
                // Every part counts toward the barrier, so a transition finishes only when this
                // part has also reached CheckState.
                EngineState.IncreaseBarrierCount(1);
                // InsertToEngine throws if the part already belongs to an engine.
                part.InsertToEngine(this);

                if (m_IsRunning)
                {
                    // A part added to a running engine starts at once and begins from the current
                    // state.
                    part.Run();
                }
            }
            finally
            {
                m_RunLock.ExitWriteLock();
            }
        }

        public void RemovePart(EnginePart part)
        {
            m_RunLock.EnterWriteLock();

            try
            {
                // While running, removal waits until a later transition ends or the engine stops,
                // so the barrier count never drops while parts may be waiting on it.
                if (m_IsRunning)
                {
                    this.m_PartsToRemove.Add(part);
                }
                else
                {
                    this.m_Parts.Remove(part);
                    part.RemoveFromEngine(this);
                    EngineState.IncreaseBarrierCount(-1);
                }
            }
            finally
            {
                m_RunLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Linear search by id under a read lock; returns null when no part has the id or the match
        /// is not a T, and the first match wins for duplicate ids.
        /// </summary>
        public T GetPartByName<T>(string id)
            where T : EnginePart
        {
            m_RunLock.EnterReadLock();

            try
            {
                foreach (EnginePart temp in this.m_Parts)
                {
                    if (temp.Id == id)
                    {
                        return temp as T;
                    }
                }

                return null;
            }
            finally
            {
                m_RunLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Called by the barrier on the thread of the last part to arrive, before the new state is
        /// committed, and also by Stop.
        /// </summary>
        private void OnTransitionFinished()
        {
            // A short read elsewhere is waited out; while the lock stays held (e.g. Stop joining
            // the parts, AddPart waiting for the barrier) pending removals are left for a later
            // transition or for Stop.
            if (!m_RunLock.TryEnterWriteLock(1000))
            {
                return;
            }

            try
            {
                foreach (var part in this.m_PartsToRemove)
                {
                    if (m_IsRunning)
                    {
                        // Only sets the stop flag; because RemoveFromEngine marks a running part
                        // removed, the part's thread clears its parent itself when its loop ends.
                        part.Stop();
                    }
                    this.m_Parts.Remove(part);
                    part.RemoveFromEngine(this);
                    // Lowers both the current and the next maximum, and the barrier then copies
                    // the next value, so the removed part no longer counts. For example, three
                    // parts with one pending removal leave a maximum of two.
                    EngineState.IncreaseBarrierCount(-1);
                }

                this.m_PartsToRemove.Clear();
            }
            finally
            {
                m_RunLock.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// A unit of work run on its own thread; subclasses put their loop in RunCore and end it when
    /// IsStopping becomes true.
    /// </summary>
    public class EnginePart
    {
        private Engine m_ParentEngine;

        private volatile bool m_IsRunning;

        private volatile bool m_IsStopping;

        private volatile bool m_IsRemoved;

        /// <summary>
        /// Guards parent assignment and the run and stop flags against concurrent calls.
        /// </summary>
        private object m_RunLock = new object();

        private Thread m_Thr;

        public bool IsRunning
        {
            get
            {
                return m_IsRunning;
            }
        }

        public bool IsStopping
        {
            get
            {
                return m_IsStopping;
            }
        }

        public bool IsRemoved
        {
            get
            {
                return m_IsRemoved;
            }
        }

        protected Engine ParentEngine
        {
            get
            {
                return m_ParentEngine;
            }

            private set
            {
                m_ParentEngine = value;
            }
        }

        public string Id
        {
            get;
            protected set;
        }

        public EnginePart(string id)
        {
            Id = id;
        }

        public EnginePart()
        {
        }

        internal void InsertToEngine(Engine e)
        {
            lock (m_RunLock)
            {
                if (ParentEngine != null)
                {
                    throw new ApplicationException();
                }

                ParentEngine = e;
            }
        }

        /// <summary>
        /// A running part is only marked removed, and its thread clears the parent when RunCore
        /// returns; a stopped part is detached at once.
        /// </summary>
        internal void RemoveFromEngine(Engine e)
        {
            lock (m_RunLock)
            {
                if (ParentEngine == null || IsRemoved)
                {
                    throw new ApplicationException("this element has already been removed");
                }

                if (ParentEngine != e)
                {
                    throw new ApplicationException();
                }

                if (IsRunning)
                {
                    m_IsRemoved = true;
                }
                else
                {
                    ParentEngine = null;
                }
            }
        }

        /// <summary>
        /// Throws if the part is already running; each call creates a new thread.
        /// </summary>
        public void Run()
        {
            lock (m_RunLock)
            {
                if (m_IsRunning)
                {
                    throw new ApplicationException();
                }

                m_IsRunning = true;
                m_Thr = new Thread(this.RunCoreCore);
                m_Thr.Start();
            }
        }

        /// <summary>
        /// Sets the stop flag without waiting; the thread exits the next time RunCore checks
        /// IsStopping.
        /// </summary>
        public void Stop()
        {
            lock (m_RunLock)
            {
                if (!m_IsRunning)
                {
                    throw new ApplicationException();
                }

                m_IsStopping = true;
            }
        }

        /// <summary>
        /// Blocks while holding the part lock until the thread ends, then clears both flags so the
        /// part can be run again.
        /// </summary>
        public void StopWait()
        {
            lock (m_RunLock)
            {
                if (!m_IsRunning)
                {
                    throw new ApplicationException();
                }

                m_IsStopping = true;

                m_Thr.Join();

                m_IsStopping = false;
                m_IsRunning = false;
            }
        }

        /// <summary>
        /// Thread entry: after RunCore returns, a part marked removed is detached and its flags are
        /// cleared; the removed flag is reset in every case.
        /// </summary>
        private void RunCoreCore()
        {
            RunCore();

            if (m_IsRemoved)
            {
                ParentEngine = null;
                m_IsStopping = false;
                m_IsRunning = false;
            }

            m_IsRemoved = false;
        }

        protected virtual void RunCore()
        {
        }
    }

    public class EngineStateBarrier
    {
        object m_StateTransitionLock = new object();

        // waining for a state transition lock
        object m_StateTransitionBarrierLock = new object();

        // the next state
        volatile int m_NextState;

        // the current state
        volatile int m_CurrentState;

        // the number of elements waiting for the transition
        int m_TransitionBarrierCount;

        // the total number of elements which are part of the engine infrastructure
        int m_TransitionBarrierMaxCount;

        // the number of elements which are part of the engine infrastructure after the transition finishes
        int m_TransitionBarrierMaxCountNew;

        // notification
        public Action TransitionFinished;

        /// <summary>
        /// Returns true only when a new, different state was issued. It first waits until the parts
        /// from an earlier barrier have all left it, and it throws if a transition is still
        /// gathering parts. It returns false when a transition is already pending or the state is
        /// already current. With no parts, the state changes at once.
        /// </summary>
        public bool IssueStateTransition(int state)
        {
            bool result = false;

            lock (m_StateTransitionBarrierLock)
            {
                while (m_TransitionBarrierCount != 0 && m_NextState == m_CurrentState)
                {
                    Monitor.Wait(m_StateTransitionBarrierLock);
                }

                if (m_TransitionBarrierCount != 0 && m_NextState != m_CurrentState)
                {
                    throw new ApplicationException("it is not allowed to issue a transition when another transition is in progress");
                }

                if (m_NextState == m_CurrentState && state != m_NextState)
                {
                    result = true;
                    m_NextState = state;

                    if (m_TransitionBarrierMaxCount == 0)
                    {
                        m_CurrentState = m_NextState;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True from the moment a state is issued until the last part reaches the barrier; part
        /// loops poll this to know when to return.
        /// </summary>
        public bool IsTransition()
        {
            return m_NextState != m_CurrentState;
            
        }
        
        /// <summary>
        /// Called by each part between state callbacks. With no pending transition it returns the
        /// current state without locking; otherwise it counts the caller into the barrier and
        /// blocks until all parts arrive, then returns the new state. For example, with three parts
        /// the first two wait, and the third commits the state and wakes them.
        /// </summary>
        public int CheckState()
        {
            int result = m_CurrentState;

            // just to avoid locking if possible
            if (m_NextState != m_CurrentState)
            {
                lock (m_StateTransitionBarrierLock)
                {
                    //just to check again 
                    if (m_NextState != m_CurrentState)
                    {
                        // the element enters transition barrier
                        m_TransitionBarrierCount ++;

                        // all elements reached the barrier
                        if (m_TransitionBarrierCount >= m_TransitionBarrierMaxCount)
                        {
                            // The handler runs under the lock and before the new state is stored,
                            // so the barrier counts it changes are the ones copied two lines
                            // below.
                            this.TransitionFinished?.Invoke();
                            m_CurrentState = m_NextState;
                            m_TransitionBarrierMaxCount = m_TransitionBarrierMaxCountNew;

                            // inform all elements
                            Monitor.PulseAll(m_StateTransitionBarrierLock);
                        }
                        else
                        {
                            // wait 
                            Monitor.Wait(m_StateTransitionBarrierLock);
                        }

                        m_TransitionBarrierCount--;

                        if (m_TransitionBarrierCount == 0)
                        {
                            // inform an element issuing a transition that the transition has finished
                            Monitor.PulseAll(m_StateTransitionBarrierLock);
                        }
                    }

                    result = m_CurrentState;
                }
            }

            return result;
        }

        public int GetIssuedNext()
        {
            return m_NextState;
        }

        public int GetCurrent()
        {
            return m_CurrentState;
        }

        /// <summary>
        /// Adjusts both the live maximum and the one applied after the next transition; a negative
        /// value removes parts.
        /// </summary>
        public void IncreaseBarrierCount(int i)
        {
            lock(m_StateTransitionBarrierLock)
            {
                m_TransitionBarrierMaxCount += i;
                m_TransitionBarrierMaxCountNew += i;
            }
        }
    }
}

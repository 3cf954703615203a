/*
 * Gives each engine part a state-driven loop. On entry it reads the engine's current state and
 * calls the matching callback; after each callback it joins the state barrier through CheckState
 * to get the next state. Callbacks are expected to block until a transition is pending, and
 * WaitUntilTransition and WaitUntil are polling helpers for that. A state a subclass does not
 * override throws NotImplementedException, which, like any other exception, is logged and followed
 * by a one-second pause before the loop continues.
 */
using System;

namespace RALROVO.AlarmServer.Messaging.EngineV2
{
    public class MessagingEnginePartBase : EnginePart
    {
        private object m_Lock = new object();

        /// <summary>
        /// Created lazily with double-checked locking; volatile lets the second check see a value
        /// set by another thread.
        /// </summary>
        private volatile MessagingTraceLogOp_ m_Trace;

        protected MessagingTraceLogOp_ Trace
        {
            get
            {
                if (m_Trace == null)
                {
                    lock (m_Lock)
                    {
                        if (m_Trace == null)
                        {
                            m_Trace = new MessagingTraceLogOp_(MessagingTraces.Engine, this, Id, Id);
                        }   
                    }
                }

                return m_Trace;
            }
        }

        public MessagingEnginePartBase(string id): base(id)
        {
        }

        /// <summary>
        /// Sealed, so subclasses react only through the state callbacks.
        /// </summary>
        protected sealed override void RunCore()
        {
            MessagingTraces.Engine.LogInformation("entered the engine");

            MessagingTraces.Engine.StartLogicalOperation(Id);

            OnEnteredEngine();

            int state = ParentEngine.EngineState.GetCurrent();

            do
            {
                try
                {
                    switch (state)
                    {
                        // BREAK returns straight away, skipping OnExitedEngine and the closing
                        // trace calls.
                        case EngineStates.BREAK: return;
                        case EngineStates.AS_CHANGE_INIT: OnAS_CHANGE_INIT(); break;
                        case EngineStates.MSG_CHANGE_INIT: OnMSG_CHANGE_INIT(); break;
                        case EngineStates.RUNNING: OnRUNNING(); break;
                        case EngineStates.FINISHING: OnFINISHING(); break;
                        case EngineStates.STARTING: OnSTARTING(); break;
                        case EngineStates.GETTING_MSG_CONFIG: OnGETTING_MSG_CONFIG(); break;
                        case EngineStates.GETTING_AS_CONFIG: OnGETTING_AS_CONFIG(); break;
                    }
                }
                catch (NotImplementedException)
                {
                    MessagingTraces.Engine.LogError("not covered state");
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    MessagingTraces.Engine.LogError("an exception occured", e);
                    System.Threading.Thread.Sleep(1000);
                }

                // Blocks here while a transition gathers parts; with none pending it returns the
                // same state, and the callback runs again.
                state = ParentEngine.EngineState.CheckState();
            }
            while (!IsStopping);

            OnExitedEngine();

            MessagingTraces.Engine.StopLogicalOperation();
            MessagingTraces.Engine.LogInformation("exited the engine");
        }

        #region State callbacks
        protected virtual void OnEnteredEngine()
        {
        }

        protected virtual void OnExitedEngine()
        {
        }


        protected virtual void OnFINISHING()
        {
            throw new NotImplementedException();
        }

        protected virtual void OnSTARTING()
        {
            throw new NotImplementedException();
        }

        protected virtual void OnGETTING_MSG_CONFIG()
        {
            throw new NotImplementedException();
        }

        protected virtual void OnGETTING_AS_CONFIG()
        {
            throw new NotImplementedException();
        }

        protected virtual void OnRUNNING()
        {
            throw new NotImplementedException();
        }

        protected virtual void OnAS_CHANGE_INIT()
        {
            throw new NotImplementedException();
        }

        protected virtual void OnMSG_CHANGE_INIT()
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// Polls every 100 ms and returns as soon as a transition is pending.
        /// </summary>
        protected virtual void WaitUntilTransition()
        {
            while (!ParentEngine.EngineState.IsTransition())
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Checks the condition first, so it returns at once if the condition is already true;
        /// otherwise it sleeps dt between checks.
        /// </summary>
        protected virtual void WaitUntil(Func<bool> condition, TimeSpan dt)
        {
            while (!condition())
            {
                System.Threading.Thread.Sleep(dt);
            }
        }
    }
}

/*
 * Runs one instance of a composite reaction as a state machine driven by an enable condition and a
 * trigger condition, issuing the send reactions listed in its ProtoReaction settings when their
 * delays fall due. Action branches on the parent evaluation's state: state 3 builds the helper
 * parts once, state 2 restores the machine from the orchestrator's state cache, and state 1 either
 * advances the machine and saves it back or, on the top wave while running, creates each due
 * reaction. TrimByTrigger selects which of the two transition methods runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.JalmeDor.Domain.Shared.RemoteAccess;
using RALROVO.GSMSMS;
using System.Web.Services;

namespace RALROVO.AlarmServer.Messaging.EngineV2.EvaluationParts
{
    public class ReactionComplexInst : CompositionPart
    {
        /// <summary>
        /// Stopped waits for enable and trigger, and Started prepares a run and moves straight to
        /// Run. Run issues reactions, RunWait waits RepeatDelay before repeating, and Finalized
        /// holds after the last repeat until the trigger restarts it or enable drops.
        /// </summary>
        public enum State {Stopped, Started, Run, RunWait, Finalized}
        private State m_State;
        /// <summary>
        /// Holds the state from before the current transition pass. It is used only to log stopped
        /// and finalized once, on entry, instead of on every pass.
        /// </summary>
        private State m_PrevState;

        private DateTime m_StartTime;
        private DateTime m_WaitTime;
        /// <summary>
        /// Both durations are measured up to NowTime. RunDur decides which reactions are due, and
        /// WaitDur is compared with the repeat delay.
        /// </summary>
        private TimeSpan RunDur { get { return NowTime - m_StartTime; } }
        private TimeSpan WaitDur { get { return NowTime - m_WaitTime; } }

        /// <summary>
        /// Counts the reactions issued in the current run; reaching the reaction count ends the
        /// run.
        /// </summary>
        private int m_RunnedReact;
        private long m_ReactCounter;
       
        /// <summary>
        /// Built in state 3 from the trigger condition's logical value; it is the source of every
        /// change accumulator this instance creates.
        /// </summary>
        private Collection m_TriggerCollection;
        /// <summary>
        /// This accumulator drives the current run: each issued reaction's not-empty condition
        /// watches it, and once it is marked for removal no more reactions are issued in the run.
        /// </summary>
        private Collection m_CurrentFilteredTriggerCollection;
        /// <summary>
        /// Prepared during Run and swapped in as current on the next Started; null when none is
        /// prepared.
        /// </summary>
        private Collection m_NextFilteredTriggerCollection;

        /// <summary>
        /// Termination condition for the accumulators: the enable condition in trim mode, otherwise
        /// a ConditionManual that the non-trim transitions set and clear.
        /// </summary>
        private Condition m_ChildPartsTerminationCondition;

        private string m_EnableCondition;

        private string m_TriggerCondition;
        private string m_ProtoReaction;

        public string EnableCondition
        {
            get { return m_EnableCondition; }
            set { SetDependency(ref m_EnableCondition, value); }
        }

        public Condition EnableConditionRes
        {
            get { return GetPartRes<Condition>(EnableCondition); }
        }

        public string TriggerCondition
        {
            get { return m_TriggerCondition; }
            set { SetDependency(ref m_TriggerCondition, value); }
        }

        public Condition TriggerConditionRes
        {
            get { return GetPartRes<Condition>(TriggerCondition); }
        }

        public string ProtoReaction
        {
            get { return m_ProtoReaction; }
            set { SetDependency(ref m_ProtoReaction, value); }
        }

        public ReactionComplex ProtoReactionRes
        {
            get { return GetPartRes<ReactionComplex>(ProtoReaction); }
        }

        /// <summary>
        /// Stays -1 until a run starts. It is reset to 0 on each start, raised after each completed
        /// wait, and logged as run_counter.
        /// </summary>
        private int m_RepeatCounter = -1;
        /// <summary>
        /// Upper end of the delay window already handled in the current run, so each reaction fires
        /// at most once per run.
        /// </summary>
        private TimeSpan m_LastDur = TimeSpan.Zero;

        public ReactionComplexInst(string id)
            : base(id)
        {
            
        }

        public ReactionComplexInst()
        {
            
        }

        /// <summary>
        /// Max wave is 1 outside a transition and 0 inside one. Action compares the wave number
        /// with this to choose the reaction-issuing branch.
        /// </summary>
        public override int GetActionMaxWave()
        {
            if(!ParentEvaluation.IsTransition)
            {
                return 1;
            }
            return 0;
        }

        public override int Action(int i)      
        {
            // The base result is kept unless the state-1 transition branch replaces it. The flags
            // and the one-second NextIssueTime are set on every call.
            int res = base.Action(i);
            Changed = true;
            StateTransitionApproved = true;
            NextIssueTime = TimeSpan.FromSeconds(1);
            // The orchestrator supplies the state cache used to save and restore this instance by
            // its Id.
            EngineOrchestrator engine = ParentEvaluation.GetEnginePartByName<EngineOrchestrator>("orchestrator");

            switch (ParentEvaluation.CurrentState)
            {
                case 1:
                    {
                        if (!ParentEvaluation.IsTransition)
                        {
                            // On the top wave while running, issue reactions; on any other wave or
                            // state, advance the state machine instead.
                            if (i == GetActionMaxWave() && m_State == State.Run)
                            {
                                foreach (KeyValuePair<string, TimeSpan> tsrct in ProtoReactionRes.Reactions)
                                {
                                    // A removed accumulator ends issuing for this run: setting the
                                    // counter to the reaction count makes the next Run transition
                                    // move to RunWait.
                                    if (m_CurrentFilteredTriggerCollection.MarkedForRemoval)
                                    {
                                        m_RunnedReact = ProtoReactionRes.Reactions.Count; // immediatly stop issue reactions
                                        break;
                                    }
                                    // A reaction is due when its delay lies in (m_LastDur,
                                    // RunDur]. Example: delays 0 s and 30 s, with m_LastDur at
                                    // MinValue after Started. A pass at RunDur 2 s issues the 0 s
                                    // reaction and sets m_LastDur to 2 s; a pass at 31 s issues
                                    // the 30 s one, and neither fires again later in the run.
                                    if (tsrct.Value > m_LastDur && tsrct.Value <= RunDur)
                                    {
                                        
                                        // Looks up the ReactionSend part named by the key and
                                        // builds a live instance for it.
                                        ReactionSend reaction = ParentEvaluation.GetPartByName<ReactionSend>(tsrct.Key);
                                        ReactionSendInst r = CreateReaction(reaction, tsrct.Key);
                                        Trace.LogTransition(MessagingTraces.Evaluation, this, r);
                                        m_RunnedReact++;
                                        engine.StateCache.SaveState(Id, "rc", m_ReactCounter);
                                         
                                    }
                                }
                                // Moves the window forward even when nothing was issued, so later
                                // passes only see newer delays.
                                m_LastDur = RunDur;
                            }
                            else
                            {
                                // Saved before the transition so the transition methods can tell
                                // whether the state changed during this pass.
                                m_PrevState = m_State;
                                if (ProtoReactionRes.TrimByTrigger)
                                {
                                    res = DoTransitionTrim();
                                }
                                else
                                {
                                    res = DoTransitionNotTrim();
                                }
                                // Every field that the state-2 restore reads is written here under
                                // the same key, so the key names in both places must stay in step.
                                engine.StateCache.RegisterEngineObject(Id);
                                engine.StateCache.SaveState(Id, "repeatCounter", this.m_RepeatCounter);
                                engine.StateCache.SaveState(Id, "state", this.m_State);
                                engine.StateCache.SaveState(Id, "lastDur", this.m_LastDur);

                                engine.StateCache.SaveState(Id, "Ts", this.m_StartTime);
                                engine.StateCache.SaveState(Id, "Tw", this.m_WaitTime);

                                engine.StateCache.SaveState(Id, "runned", this.m_RunnedReact);
                                engine.StateCache.SaveState(Id, "rc", this.m_ReactCounter);

                            }
                            
                        }
                        break;
                    }

                case 2:
                    if (ParentEvaluation.IsTransition)
                    {
                            // During a transition the machine is reloaded from the cache. The last
                            // argument of each call equals the field's initial value, for example
                            // -1 for the repeat counter and Stopped for the state.
                            engine.StateCache.RestoreState(Id, "repeatCounter", out this.m_RepeatCounter, -1);
                            engine.StateCache.RestoreState(Id, "state", out this.m_State, State.Stopped);
                            engine.StateCache.RestoreState(Id, "lastDur", out this.m_LastDur, TimeSpan.Zero);

                            engine.StateCache.RestoreState(Id, "Ts", out this.m_StartTime, DateTime.MinValue);
                            engine.StateCache.RestoreState(Id, "Tw", out this.m_WaitTime, DateTime.MinValue);

                            engine.StateCache.RestoreState(Id, "runned", out this.m_RunnedReact, 0);
                            engine.StateCache.RestoreState(Id, "rc", out this.m_ReactCounter, 0L);

                            if(m_State != State.Stopped)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, "restored state");
                            }
                    }
                    break;

                case 3:
                    {
                        // State 3 builds each helper part once, and the null checks keep later
                        // state-3 passes from duplicating them. Order matters: the accumulator
                        // below needs both the trigger collection and the termination condition to
                        // exist.
                        if(m_TriggerCollection == null)
                        {
                            // The appended ReactionSend.ReactCounter value makes each generated
                            // part id distinct.
                            m_TriggerCollection = new CollectionFromMetadata<bool>(Id + " [ trigger coll ]" + ReactionSend.ReactCounter++) { Dependency = this.TriggerCondition, SourceValue = this.TriggerConditionRes.LogicalValue };
                            // Registered as a dependency of this part and added to the parent
                            // evaluation.
                            base.AddDependency(m_TriggerCollection.Id);
                            ParentEvaluation.AddPart(m_TriggerCollection);

                        }
                        if (m_ChildPartsTerminationCondition == null)
                        {

                            // Trim mode reuses the enable condition as the accumulators'
                            // termination condition. Otherwise a manual condition, initially
                            // false, is created, and DoTransitionNotTrim later sets or clears it.
                            if (ProtoReactionRes.TrimByTrigger)
                            {
                                m_ChildPartsTerminationCondition = EnableConditionRes;
                            }
                            else
                            {
                                m_ChildPartsTerminationCondition = new ConditionManual(Id + " [ termination ]" + ReactionSend.ReactCounter++, false);
                                ParentEvaluation.AddPart(m_ChildPartsTerminationCondition);

                            }
                        }
                        if (m_CurrentFilteredTriggerCollection == null)
                        {
                            CollectionChangeAccumulator filteredCollection = new CollectionChangeAccumulator(Id + " [ change acc ]" + ReactionSend.ReactCounter++);
                            filteredCollection.TerminationCondition = m_ChildPartsTerminationCondition.Id;
                            filteredCollection.Source = m_TriggerCollection.Id;

                            ParentEvaluation.AddPart(filteredCollection);
                            m_CurrentFilteredTriggerCollection = filteredCollection;
                        }
                        break;
                    }
            }
            return res;
        }
        

        /// <summary>
        /// Builds a ReactionSendInst for one due reaction, together with its own condition network,
        /// and adds all eight parts to the evaluation. The instance triggers on crec, which is true
        /// when the current accumulator is not empty. cand, initially true, is cor AND cnnew AND
        /// the reaction's enable condition. Here cor is crec OR NOT SendIssued, and cnnew is NOT
        /// cdt, a delayed condition due two hours after now. The instance and all seven conditions
        /// use cand as their termination condition.
        /// </summary>
        private ReactionSendInst CreateReaction(ReactionSend rs, string key)
        {

            const string f = "{0} [ {1}, {2} ]";
            // The id combines this instance's id, the reaction key and the counter, for example "X
            // [ alarm, 5 ]".
            ReactionSendInst rsi = new ReactionSendInst(string.Format(f, Id, key, ReactionSend.ReactCounter++));


            ConditionCollectionNotEmpty crec = new ConditionCollectionNotEmpty(rsi.Id + " [ not empty ]");

            // The getter reads rsi.SendIssued each time it is evaluated, so it follows the
            // instance's later state.
            ConditionGetter cs = new ConditionGetter(Guid.NewGuid().ToString(), 
                () => rsi.SendIssued, false);
            ConditionNot csn = new ConditionNot(Guid.NewGuid().ToString(), true);

            ConditionOr cor = new ConditionOr(Guid.NewGuid().ToString(), false);
            ConditionAnd cand = new ConditionAnd(Guid.NewGuid().ToString(), true);
            ConditionDelayedTrue cdt = new ConditionDelayedTrue(Guid.NewGuid().ToString());
            ConditionNot cnnew = new ConditionNot(Guid.NewGuid().ToString(), true);

            cdt.DueTime = ParentEvaluation.NowTime + TimeSpan.FromHours(2);

            crec.Source = m_CurrentFilteredTriggerCollection.Id;

            // Subconditions are referenced by id, so the network is wired here before its parts
            // are added to the evaluation below.
            cor.AddSubcondition(crec.Id);
            cor.AddSubcondition(csn.Id);

            

            

            cand.AddSubcondition(cor.Id);
            cand.AddSubcondition(cnnew.Id);
            cand.AddSubcondition(rs.EnableCondition);

            cnnew.AddSubcondition(cdt.Id);
            csn.AddSubcondition(cs.Id);

            rsi.ProtoReaction = rs.Id;
            rsi.EnableCondition = rs.EnableCondition;
            rsi.TrigCondition = crec.Id;

            rsi.TerminationCondition = crec.TerminationCondition = cdt.TerminationCondition = csn.TerminationCondition = cs.TerminationCondition = cor.TerminationCondition = cand.TerminationCondition = cnnew.TerminationCondition = cand.Id;



            ParentEvaluation.AddPart(rsi);
            ParentEvaluation.AddPart(crec);
            ParentEvaluation.AddPart(cs);
            ParentEvaluation.AddPart(csn);
            ParentEvaluation.AddPart(cor);
            ParentEvaluation.AddPart(cand);
            ParentEvaluation.AddPart(cdt);
            ParentEvaluation.AddPart(cnnew);

            return rsi;
        }

        /// <summary>
        /// Transition logic for trim mode, where the enable condition also terminates the
        /// accumulators. States chain by recursion within one call: for example, Stopped with
        /// enable and trigger true becomes Started, then Run, and returns 1. The result is 1 when
        /// the pass ends in Run and -1 otherwise.
        /// </summary>
        private int DoTransitionTrim()
        {
            int res = -1;

            bool b_enable = this.EnableConditionRes.LogicalValue.Value;
            bool b_trigg = this.TriggerConditionRes.LogicalValue.Value;

            switch (m_State)
            {
                case State.Stopped:
                    {
                        if (b_enable && b_trigg)
                        {
                            Trace.LogSpecEvent(MessagingTraces.Evaluation, "run", "run_counter=" + m_RepeatCounter.ToString());
                            m_State = State.Started;
                            m_RepeatCounter = 0;
                            res = DoTransitionTrim();
                            break;
                        }
                        else
                        {
                            // Logs the stop only on the pass that entered Stopped.
                            if (m_PrevState != m_State)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, "stopped", "run_counter=" + m_RepeatCounter.ToString());
                                
                            }
                        }
                        break;
                    }
                case State.Started:
                    {

                        // A prepared accumulator replaces the current one. A new one is made only
                        // when there is none or the current one is marked for removal.
                        if (m_NextFilteredTriggerCollection != null)
                        {
                            m_CurrentFilteredTriggerCollection = m_NextFilteredTriggerCollection;
                        }
                        m_NextFilteredTriggerCollection = null;
                        if (m_CurrentFilteredTriggerCollection == null || m_CurrentFilteredTriggerCollection.MarkedForRemoval)
                        {
                            CollectionChangeAccumulator filteredCollection = new CollectionChangeAccumulator(Id + " [ change acc ]" + ReactionSend.ReactCounter++);
                            filteredCollection.TerminationCondition = m_ChildPartsTerminationCondition.Id;
                            filteredCollection.Source = m_TriggerCollection.Id;

                            ParentEvaluation.AddPart(filteredCollection);
                            m_CurrentFilteredTriggerCollection = filteredCollection;
                        }

                        m_RunnedReact = 0;
                        m_StartTime = NowTime;
                        // MinValue lets reactions with zero delay pass the strictly-greater window
                        // check on the first issuing pass.
                        m_LastDur = TimeSpan.MinValue;
                        m_State = State.Run;

                        res = 1;
                        break;
                    }
                case State.Run:
                    {
                        // restart immediately
                        if (b_enable)
                        {
                            // Only with RepeatCount 0, after at least one reaction in this run and
                            // with the repeat counter at most 1, one accumulator is prepared for
                            // the next start.
                            if (m_RunnedReact != 0 && m_RepeatCounter <= 1 && m_NextFilteredTriggerCollection == null && ProtoReactionRes.RepeatCount == 0)
                            {
                                // create new filter for detect trigger collection item changing on next iteration
                                CollectionChangeAccumulator filteredCollection = new CollectionChangeAccumulator(Id + " [ change acc ]" + ReactionSend.ReactCounter++);
                                filteredCollection.TerminationCondition = m_ChildPartsTerminationCondition.Id;
                                filteredCollection.Source = m_TriggerCollection.Id;
                                ParentEvaluation.AddPart(filteredCollection);
                                m_NextFilteredTriggerCollection = filteredCollection;
                            }

                            // A true trigger restarts the run at once, so while enable and trigger
                            // both stay true, each transition pass starts the run again.
                            if (b_trigg)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, "restarting", "run_counter=" + m_RepeatCounter.ToString());
                                m_RepeatCounter = 0;
                                m_State = State.Started;
                                res = DoTransitionTrim();
                                break;
                            }

                            // Once all reactions are issued, record the wait start and evaluate
                            // RunWait in the same pass.
                            if (m_RunnedReact >= ProtoReactionRes.Reactions.Count)
                            {
                                m_WaitTime = NowTime;
                                m_State = State.RunWait;
                                res = DoTransitionTrim();
                                break;
                            }
                        }
                        else
                        {
                            m_State = State.Stopped;
                            res = DoTransitionTrim();
                            break;
                        }
                        res = 1;
                        break;
                    }

                case State.RunWait:
                    {
                        if (b_enable)
                        {
                            if (b_trigg)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, "restarting", "run_counter=" + m_RepeatCounter.ToString());
                                m_RepeatCounter = 0;
                                m_State = State.Started;
                                res = DoTransitionTrim();
                                break;
                            }

                            // Counter check with RepeatCount 2: counter values 1 and 2 start the
                            // run again, and the third completed wait finalizes, giving three runs
                            // in all.
                            if (WaitDur >= ProtoReactionRes.RepeatDelay)
                            {
                                if (++m_RepeatCounter < ProtoReactionRes.RepeatCount + 1)
                                {
                                    Trace.LogSpecEvent(MessagingTraces.Evaluation, "started", String.Empty);

                                    // Clearing the next accumulator means trim mode keeps the
                                    // current one unless it is marked for removal.
                                    m_NextFilteredTriggerCollection = null;
                                    m_State = State.Started;
                                    res = DoTransitionTrim();
                                    break;
                                }

                                m_State = State.Finalized;
                                res = DoTransitionTrim();
                                break;
                            }
                            // Still waiting for RepeatDelay.
                            res = -1;
                            break;
                        }
                        
                        m_State = State.Stopped;
                        res = DoTransitionTrim();
                        break;
                    }

                case State.Finalized:
                    {
                        if (b_enable)
                        {

                            if ((b_trigg))
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, "restarting", "run_counter=" + m_RepeatCounter.ToString());
                                m_RepeatCounter = 0;
                                m_State = State.Started;
                                res = DoTransitionTrim();
                                break;
                            }
                            else
                            {
                                // Finalized is logged only on the pass that entered it, since
                                // m_PrevState holds the state from before the pass.
                                if (m_PrevState != m_State)
                                {
                                    Trace.LogSpecEvent(MessagingTraces.Evaluation, "finalized", "run_counter=" + m_RepeatCounter.ToString());
                                }
                            }
                            
                            res = -1;
                            break;
                        }
                        m_State = State.Stopped;
                        res = DoTransitionTrim();
                        break;
                    }
            }
            return res;
        }

        /// <summary>
        /// Transition logic when trim is off. It mirrors DoTransitionTrim but uses a
        /// ConditionManual as the termination condition, setting it when accumulators are replaced
        /// and clearing it on stopping. The cast holds only because state 3 created that
        /// ConditionManual in this mode. The result is 1 when the pass ends in Run and -1
        /// otherwise.
        /// </summary>
        private int DoTransitionNotTrim()
        {
            int res = -1;

            bool b_enable = this.EnableConditionRes.LogicalValue.Value;
            bool b_trig = this.TriggerConditionRes.LogicalValue.Value;

            switch (m_State)
            {
                case State.Stopped:
                    {
                        if (b_enable && b_trig)
                        {
                            Trace.LogSpecEvent(MessagingTraces.Evaluation, "run", "run_counter=" + m_RepeatCounter.ToString());
                            m_State = State.Started;
                            m_RepeatCounter = 0;
                            res = DoTransitionNotTrim();
                            break;
                        }
                        else
                        {
                            if (m_PrevState != m_State)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, "stopped", "run_counter=" + m_RepeatCounter.ToString());
                            }
                        }

                        break;
                    }
                case State.Started:
                    {
                        // Unlike trim mode, the prepared accumulator is taken unconditionally, so
                        // when none was prepared the current one becomes null and a new one is
                        // created below.
                        m_CurrentFilteredTriggerCollection = m_NextFilteredTriggerCollection;
                        m_NextFilteredTriggerCollection = null;
                        // When replacing, the manual termination condition is set to true before
                        // the new accumulator is created.
                        if (m_CurrentFilteredTriggerCollection == null || m_CurrentFilteredTriggerCollection.MarkedForRemoval)
                        {
                            ((ConditionManual)m_ChildPartsTerminationCondition).IsSet = true;

                            CollectionChangeAccumulator filteredCollection = new CollectionChangeAccumulator(Id + " [ change acc ]" + ReactionSend.ReactCounter++);
                            filteredCollection.TerminationCondition = m_ChildPartsTerminationCondition.Id;
                            filteredCollection.Source = m_TriggerCollection.Id;
                            ParentEvaluation.AddPart(filteredCollection);
                            m_CurrentFilteredTriggerCollection = filteredCollection;
                        }

                        m_StartTime = NowTime;
                        m_RunnedReact = 0;
                        m_LastDur = TimeSpan.MinValue;
                        m_State = State.Run;
 
                        res = 1;
                        break;
                    }
                case State.Run:
                    {
                        // create new filter for detect trigger collection item changing on next iteration
                        if (m_RunnedReact != 0 && m_RepeatCounter <= 1 && m_NextFilteredTriggerCollection == null)
                        {
                            ((ConditionManual)m_ChildPartsTerminationCondition).IsSet = true;
                            // Unlike trim mode, this preparation does not depend on RepeatCount,
                            // and the manual termination condition is set just before it.
                            CollectionChangeAccumulator filteredCollection = new CollectionChangeAccumulator(Id + " [ change acc ]" + ReactionSend.ReactCounter++);
                            filteredCollection.TerminationCondition = m_ChildPartsTerminationCondition.Id;
                            filteredCollection.Source = m_TriggerCollection.Id;

                            ParentEvaluation.AddPart(filteredCollection);
                            m_NextFilteredTriggerCollection = filteredCollection;
                        }

                        // restart immediately
                        if (b_trig)
                        {
                            // A true trigger goes through Stopped, which restarts only if enable
                            // is also true; otherwise the machine stays stopped and logs it.
                            Trace.LogSpecEvent(MessagingTraces.Evaluation, "restarting", "run_counter=" + m_RepeatCounter.ToString());
                            m_State = State.Stopped;
                            res = DoTransitionNotTrim();
                            
                            break;
                        }

                        // Enable is not checked in Run here: with the trigger false the run keeps
                        // issuing until all reactions are done, and RunWait then handles a false
                        // enable.
                        if (m_RunnedReact >= ProtoReactionRes.Reactions.Count)
                        {
                            m_WaitTime = NowTime;
                            m_State = State.RunWait;
                            res = DoTransitionNotTrim();
                            break;
                        }
                        res = 1;
                        break;
                    }

                case State.RunWait:
                    {
                        if (b_enable && b_trig)
                        {
                            Trace.LogSpecEvent(MessagingTraces.Evaluation, "restarting", "run_counter=" + m_RepeatCounter.ToString());
                            m_RepeatCounter = 0;
                            m_State = State.Started;
                            res = DoTransitionNotTrim();
                            break;
                        }

                        if (b_enable)
                        {
                            // Same repeat counting as trim mode: RepeatCount plus one runs in
                            // total.
                            if (WaitDur >= ProtoReactionRes.RepeatDelay)
                            {
                                if (++m_RepeatCounter < ProtoReactionRes.RepeatCount + 1)
                                {
                                    Trace.LogSpecEvent(MessagingTraces.Evaluation, "started", String.Empty);
                                    m_NextFilteredTriggerCollection = null;
                                    m_State = State.Started;
                                    res = DoTransitionNotTrim();
                                    break;
                                }

                                m_State = State.Finalized;
                                res = DoTransitionNotTrim();
                                break;
                            }
                            // Still waiting for RepeatDelay.
                            res = -1;
                            break;
                        }
                        ((ConditionManual)m_ChildPartsTerminationCondition).IsSet = false;
                        // Enable dropped, so the manual termination condition was cleared just
                        // above before stopping.
                        m_State = State.Stopped;
                        res = DoTransitionNotTrim();
                        break;

                    }

                case State.Finalized:
                    {
                        if (b_enable && b_trig)
                        {
                            Trace.LogSpecEvent(MessagingTraces.Evaluation, "restarting", "run_counter=" + m_RepeatCounter.ToString());
                            m_RepeatCounter = 0;
                            m_State = State.Started;
                            res = DoTransitionNotTrim();
                            break;
                        }
                        else if(b_enable)
                        {
                            if(m_PrevState != m_State)
                            {
                                Trace.LogSpecEvent(MessagingTraces.Evaluation, "finalized", "run_counter=" + m_RepeatCounter.ToString());
                            }
                            res = -1;
                            break;
                        }
                        ((ConditionManual)m_ChildPartsTerminationCondition).IsSet = false;
                        // Enable dropped while finalized, so the manual condition was cleared just
                        // above and the machine stops.
                        m_State = State.Stopped;
                        res = DoTransitionNotTrim();
                        break;
                    }
            }
            return res;
        }
    }
}

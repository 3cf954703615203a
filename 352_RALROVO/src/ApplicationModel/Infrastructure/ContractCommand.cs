/*
 * Builds routed commands from collection-initializer lists of actions, Rendezvous and
 * WhenRendezvous entries. Each WhenRendezvous closes the segment gathered so far and opens a new
 * one guarded by it, so the list splits into ordered parts. Each part holds its condition, its
 * rendezvous and its actions. Build closes the last segment and gives CommandFactory two
 * delegates: one runs the parts in order, the other touches every part's rendezvous contexts.
 * ContractCommandPartColl passes a sequence of targets to each action and ItemCommandPartColl
 * passes one target; otherwise the two work alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using static RALROVO.ApplicationModel.Infrastructure.RC;

namespace RALROVO.ApplicationModel.Infrastructure {
    /// <summary>
    /// Entries arrive through the Add overloads in source order, so where an action or rendezvous
    /// sits relative to each WhenRendezvous decides which part it joins.
    /// </summary>
    public sealed class ContractCommandPartColl<TT, T> : IEnumerable<object> where TT : class
    {
        /// <summary>
        /// Joins the open segment; the actions of one segment run in the order they were added.
        /// </summary>
        public void Add(Action<IEnumerable<TT>, T> o) {
            m_ActionsStack.Add(o);
        }
        /// <summary>
        /// Joins the open segment and is resolved to an activity context each time that segment's
        /// action runs.
        /// </summary>
        public void Add(Rendezvous cont) {
            m_RendsStack.Add(cont);
        }
        /// <summary>
        /// Closes the open segment even when it is empty, then starts a new one guarded by cond;
        /// e.g. { a1, W, a2 } gives part 1 (no condition, a1) and, at Build, part 2 (condition W,
        /// a2).
        /// </summary>
        public void Add(WhenRendezvous cond) {
            BuildTail();
            m_LastCondition = cond;
        }

        List<CommandPart> m_CommandParts = new List<CommandPart>();
        List<Rendezvous> m_RendsStack = new List<Rendezvous>();
        List<Action<IEnumerable<TT>, T>> m_ActionsStack = new List<Action<IEnumerable<TT>, T>>();
        private WhenRendezvous m_LastCondition;
        
        /// <summary>
        /// Closes the open segment first. The execute delegate runs the parts in the order they
        /// were closed, and the prepare delegate touches their rendezvous contexts and returns
        /// true.
        /// </summary>
        internal ICommand Build(string lookupKey, RoutedCommand command, Func<IEnumerable<TT>, T, bool> canExecuteHandler)
        {
            BuildTail();

            return CommandFactory.Create(lookupKey, command, (tt, t) => {
                foreach (var pt in m_CommandParts)
                    pt.Execute(tt, t);
            }, null, canExecuteHandler, (tt, t) => {
                foreach (var pt in m_CommandParts)
                    pt.PrepareExecute(tt, t);
                return true;
            }
            );
        }

        private void BuildTail() {
            // Copied to arrays because the lists are cleared below while the new part keeps using
            // these items.
            var conts = m_RendsStack.ToArray();
            var acts = m_ActionsStack.ToArray();
            m_CommandParts.Add(CommandPart.Create(m_LastCondition, conts, (tt, t) => {
                // All actions of one part share a single lookup transaction on the global lookup,
                // opened anew on each execution.
                using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup)) {
                    foreach (var act in acts) {
                        act(tt, t);
                    }
                }
            }));
            m_LastCondition = null;
            m_ActionsStack.Clear();
            m_RendsStack.Clear();
        }

        /// <summary>
        /// One closed segment: its optional condition, the rendezvous to resolve, and the combined
        /// action.
        /// </summary>
        private sealed class CommandPart {
            private WhenRendezvous m_Condition;
            private Rendezvous[] m_Contexts;
            private Action<IEnumerable<TT>, T> m_Action;

            private CommandPart() {   
            }

            /// <summary>
            /// A part built from an empty rendezvous list stores null here and has nothing to
            /// touch.
            /// </summary>
            internal void PrepareExecute(IEnumerable<TT> targets, T param) {
                if (m_Contexts == null)
                    return;
                foreach(var c in m_Contexts)
                    c.TouchContext();
            }

            /// <summary>
            /// Parts without a condition run at once; a conditioned part is posted to its
            /// condition's context, so a later part without a condition can finish before an
            /// earlier conditioned one runs.
            /// </summary>
            internal void Execute(IEnumerable<TT> targets, T param) {
                if (m_Condition == null)
                    m_Action(targets, param);
                else
                    m_Condition.GetContext().ContinueInContextPost(_ => m_Action(targets, param));
            }

            /// <summary>
            /// An empty rendezvous array is stored as null, which is what lets PrepareExecute
            /// return early.
            /// </summary>
            internal static CommandPart Create(WhenRendezvous cond, Rendezvous[] contexts, Action<IEnumerable<TT>, T> action) {
                return new CommandPart {
                    m_Condition = cond,
                    m_Contexts = contexts.Length == 0 ? null : contexts,
                    m_Action = (tt, t) => {
                        if (contexts == null)
                            action(tt, t);
                        else {
                            // Resolves every rendezvous to its context on each run and adds them
                            // to the current contexts around the action. The ToDisposable wrapper
                            // is disposed before that addition is undone.
                            var cs = contexts.Select(c => c.GetContext()).ToArray();
                            using (ActivityContext.AddToCurrent(cs))
                            using (cs.ToDisposable())
                                action(tt, t);
                        }
                    }
                };
            }

            internal static CommandPart Create(WhenRendezvous cond, Rendezvous context) {
                return new CommandPart {
                    m_Condition = cond,
                    m_Action = (tt, t) => context.GetContext().Dispose()
                };
            }
        }


        /// <summary>
        /// Enumeration is what allows collection-initializer syntax; it yields only the parts
        /// already closed.
        /// </summary>
        public IEnumerator<object> GetEnumerator()
        {
            return m_CommandParts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_CommandParts.GetEnumerator();
        }
    }

    /// <summary>
    /// Same segment scheme as ContractCommandPartColl, except that each action receives the single
    /// target given to Build instead of a sequence of targets.
    /// </summary>
    public sealed class ItemCommandPartColl<TT, T> : IEnumerable<object> where TT : class
    {
        public void Add(Action<TT, T> o)
        {
            m_ActionsStack.Add(o);
        }
        public void Add(Rendezvous cont)
        {
            m_RendsStack.Add(cont);
        }
        public void Add(WhenRendezvous cond)
        {
            BuildTail();
            m_LastCondition = cond;
        }

        List<CommandPart> m_CommandParts = new List<CommandPart>();
        List<Rendezvous> m_RendsStack = new List<Rendezvous>();
        List<Action<TT, T>> m_ActionsStack = new List<Action<TT, T>>();
        private WhenRendezvous m_LastCondition;


        /// <summary>
        /// The target goes to CommandFactory together with the command, and every part's action is
        /// called with it.
        /// </summary>
        internal ICommand Build(RoutedCommand command, TT target, Func<TT, T, bool> canExecuteHandler)
        {
            BuildTail();

            return CommandFactory.Create(command, target, (tt, t) => {
                foreach (var pt in m_CommandParts)
                    pt.Execute(tt, t);
            }, null, canExecuteHandler, (tt, t) => {
                foreach (var pt in m_CommandParts)
                    pt.PrepareExecute(tt, t);
                return true;
            }
            );
        }

        private void BuildTail()
        {
            var conts = m_RendsStack.ToArray();
            var acts = m_ActionsStack.ToArray();
            m_CommandParts.Add(CommandPart.Create(m_LastCondition, conts, (tt, t) => {
                using(new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                foreach (var act in acts)
                    act(tt, t);
            }));
            m_LastCondition = null;
            m_ActionsStack.Clear();
            m_RendsStack.Clear();
        }

        private sealed class CommandPart
        {
            private WhenRendezvous m_Condition;
            private Rendezvous[] m_Contexts;
            private Action<TT, T> m_Action;

            private CommandPart()
            {
            }

            internal void PrepareExecute(TT target, T param)
            {
                if (m_Contexts == null)
                    return;
                foreach (var c in m_Contexts)
                    c.TouchContext();
            }

            internal void Execute(TT target, T param)
            {
                if (m_Condition == null)
                    m_Action(target, param);
                else
                    m_Condition.GetContext().ContinueInContextPost(_ => m_Action(target, param));
            }

            internal static CommandPart Create(WhenRendezvous cond, Rendezvous[] contexts, Action<TT, T> action)
            {
                return new CommandPart {
                    m_Condition = cond,
                    m_Contexts = contexts.Length == 0 ? null : contexts,
                    m_Action = (tt, t) => {
                        if (contexts == null)
                            action(tt, t);
                        else {
                            var cs = contexts.Select(c => c.GetContext()).ToArray();
                            using (ActivityContext.AddToCurrent(cs))
                            using (cs.ToDisposable())
                                action(tt, t);
                        }
                    }
                };
            }

            internal static CommandPart Create(WhenRendezvous cond, Rendezvous context)
            {
                return new CommandPart
                {
                    m_Condition = cond,
                    m_Action = (tt, t) => context.GetContext().Dispose()
                };
            }
        }

        public IEnumerator<object> GetEnumerator()
        {
            return m_CommandParts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_CommandParts.GetEnumerator();
        }
    }

}
